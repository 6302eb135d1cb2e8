using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Drawing;

namespace GalbeFen.Common
{
    public static class FileUtil
    {

        public static string TimeStamp
        {
            get
            {
                // One-second resolution: two calls within the same second return the same stamp.
                return DateTime.Now.ToString("yyyyMMdd_HHmmss");
            }
        }

        /// <summary>
        /// Deletes file by the given path, if it exists.
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteIfExists(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Gets a backup file name for the given filepath. Gets the file name from the given file path, appends a date/time
        /// stamp (in the format - yyyyMMdd_HHmmss) at the end, then recombines the filename with the file path and returns it.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>Backup file path</returns>
        public static string GetBackupFileName(string filePath)
        {
            // Example: "C:\logs\app.log" gives "C:\logs\app_<stamp>.log", and "notes" gives
            // "notes_<stamp>".
            string backupFilePath = null;

            string path         = Path.GetDirectoryName(filePath);
            string fileName     = Path.GetFileNameWithoutExtension(filePath);
            string fileEnding   = Path.GetExtension(filePath);
            string timeStamp    = TimeStamp;

            backupFilePath = fileName + "_" + timeStamp + fileEnding;
            // A bare file name has no directory part, so the result stays relative.
            if (!string.IsNullOrEmpty(path))
            {
                backupFilePath = Path.Combine(path, backupFilePath);
            }

            return backupFilePath;
        }

        /// <summary>
        /// Units step by 1024 and stop at Tb, so larger sizes show as thousands of Tb. Example:
        /// 1536 bytes gives "1.50 Kb" with 2 places and "2 Kb" with 0 places.
        /// </summary>
        public static string GetFormattedFileSize(double fileSizeInBytes, int decimalPlaces)
        {
            //an Array of Suffixes of Bytes
            string[] Suffix = { "B", "Kb", "Mb", "Gb", "Tb" };

            //Index of the current suffix
            int i = 0;
            
            //File size in the current unit
            double dblFileSize = fileSizeInBytes;

            //While the FileSize is equal or greater than 1024, move to the next unit
            while (dblFileSize >= 1024 && ((i + 1) < Suffix.Length))
            {
                //Go for the next Suffix...
                ++i;

                //Divide the FileSize by 1024
                dblFileSize /= 1024;
            }

            string output;
            //If we want to show a formatted float, append decimals as configured
            if (decimalPlaces > 0)
            {
                string format = "";

                //Write the File Size showing the specified decimal places with a Suffix
                for (int j = 0; j < decimalPlaces; j++)
                {
                    format += "0";
                }

                // The zeros force trailing digits, so 3 places gives "0.000"; the separator
                // follows the current culture.
                output = string.Format("{0:0." + format + "} {1}", dblFileSize, Suffix[i]);
            }
            else
            {
                output = string.Format("{0:0} {1}", dblFileSize, Suffix[i]);
            }

            return output;
        }

        public static void GiveEveryoneFullControl(string filePath)
        {
            FileSystemAccessRule accessRule = new FileSystemAccessRule("Everyone"
                , FileSystemRights.FullControl, AccessControlType.Allow);
            // SetAccessRule replaces any Allow rule Everyone already has instead of adding a
            // second one; other entries stay.
            FileSecurity sec = new FileSecurity(filePath, AccessControlSections.All);
            sec.SetAccessRule(accessRule);
            File.SetAccessControl(filePath, sec);
        }

        public static bool IsImage(string fileName)
        {
            bool isValid = true;

            try
            {
                // Image.FromFile reports a file it cannot decode as OutOfMemoryException; a
                // missing file still throws FileNotFoundException to the caller.
                Image valid = Image.FromFile(fileName);
                valid.Dispose();
                valid = null;
            }
            catch (OutOfMemoryException)
            {
                isValid = false;
            }

            return isValid;
        }
    }
}
