using System;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace GalbeFen.Common
{
    public static class MediaInfo
    {
        // EXIF DateTimeOriginal: when the camera took the picture, as "yyyy:MM:dd HH:mm:ss".
        private const int DateTimeOriginal = 0x9003;
        private const string ExifDateFormat = "yyyy:MM:dd HH:mm:ss";

        /// <summary>
        /// The shoot date the camera wrote into the file, or null when the file has none or is not
        /// an image.
        /// </summary>
        public static DateTime? GetShootDate(string file)
        {
            DateTime? shootDate = null;

            try
            {
                using (Image image = Image.FromFile(file))
                {
                    if (Array.IndexOf(image.PropertyIdList, DateTimeOriginal) >= 0)
                    {
                        string text = Encoding.ASCII.GetString(image.GetPropertyItem(DateTimeOriginal).Value).TrimEnd('\0');
                        DateTime date;
                        if (DateTime.TryParseExact(text, ExifDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            shootDate = date;
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // Image.FromFile reports a file it cannot decode this way (see FileUtil.IsImage).
            }

            return shootDate;
        }
    }
}
