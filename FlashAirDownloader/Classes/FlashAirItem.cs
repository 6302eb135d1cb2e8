/*
 * Models one entry of the card's file listing and derives its display and network values from the
 * card path in the constructor. The path gets a leading slash. The download URL, name and
 * thumbnail URL are then built from it and from the card base URL, which is taken from GlobalCache
 * at construction. Items are equal when their full card paths match exactly, and the same rule is
 * offered through IEqualityComparer, both on the item and in FlashAirComparer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlashAirDownloader.Classes;
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public class FlashAirItem : IEqualityComparer<FlashAirItem>
    {
        private string m_baseURL = null;

        public FlashAirItem(int id, bool isFolder, string path)
            : this(id, isFolder, path, 0)
        {
        }

        /// <summary>
        /// The order matters: Url needs File from SetFile, and SetThumbnail needs Name and IsFolder
        /// to be set first. Size is 0 when not given.
        /// </summary>
        public FlashAirItem(int id, bool isFolder, string path, long size)
        {
            this.m_baseURL = GlobalCache.Instance.FlashAirBaseUrl;

            this.Id = id;
            this.IsFolder = isFolder;
            this.SetFile(path);
            this.SetUrl();
            this.Name = System.IO.Path.GetFileName(path);
            this.SetThumbnail(path);
            this.SizeInBytes = size;
            this.IsNew = true;
        }

        private void SetFile(string path)
        {
            // A bare '..' sets only Path; File stays null, so Url becomes the base URL alone.
            if (path == "..")
            {
                Path = path;
                return;
            }

            string prefix = string.Empty;

            // Adds a missing leading slash, so DCIM/IMG.JPG becomes /DCIM/IMG.JPG with Path /DCIM.
            // A top-level /IMG.JPG gets an empty Path.
            if (path.Substring(0, 1) != "/")
            {
                prefix = "/";
            }

            this.File = prefix + path;
            int index = this.File.LastIndexOf("/");
            this.Path = this.File.Substring(0, index);
        }

        private void SetThumbnail(string path)
        {
            if (this.IsFolder)
            {
                this.ThumbnailUrl = this.m_baseURL + @"/SD_WLAN/folder.jpg";
            }
            else
            {
                // Any name containing '.jp' in any case, such as .jpg or .jpeg, asks the card's
                // thumbnail script for a preview of the raw path. Other files and all folders use
                // fixed icons served by the card.
                if (this.Name.ToLower().Contains(".jp"))
                {
                    this.ThumbnailUrl = string.Format("{0}/thumbnail.cgi?{1}", this.m_baseURL, path);
                }
                else
                {
                    this.ThumbnailUrl = this.m_baseURL + @"/SD_WLAN/file.jpg";
                }
            }
        }

        private void SetUrl()
        {
            this.Url = this.m_baseURL + this.File;
        }

        /// <summary>
        /// For files, this is the folder part of File; for folders it is Path, which is the
        /// folder's parent.
        /// </summary>
        private string GetCurrent()
        {
            string retVal = this.Path;

            if (!this.IsFolder)
            {
                int index = File.LastIndexOf("/");
                if (index > 0)
                {
                    retVal = File.Substring(0, index);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Goes one level up from GetCurrent: file /DCIM/100/IMG.JPG gives /DCIM, and folder
        /// /DCIM/100 gives an empty string for the root. Cutting File works because File starts
        /// with the current folder.
        /// </summary>
        private string GetPrevious()
        {
            string retVal = GetCurrent();

            int index = retVal.LastIndexOf("/");

            if (index > 0)
            {
                retVal = File.Substring(0, index);
            }
            else
            {
                retVal = string.Empty;
            }
            return retVal;
        }

        public string File { get; private set; }

        public int Id { get; private set; }

        public bool IsFolder { get; private set; }

        public bool IsNew { get; set; }

        public bool IsSelected { get; set; }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public string CurrentFolder
        {
            get { return this.GetCurrent(); }
        }

        public string PreviousFolder
        {
            get { return this.GetPrevious(); }
        }

        public string SizeFormatted
        {
            get { return FileUtil.GetFormattedFileSize(this.SizeInBytes, 2); }
        }

        public long SizeInBytes { get; private set; }

        public string ThumbnailUrl { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Built on each read; null when Url is blank.
        /// </summary>
        public Uri Uri
        {
            get
            {
                Uri retVal = null;
                if (!string.IsNullOrWhiteSpace(this.Url))
                {
                    retVal = new Uri(this.Url);
                }
                return retVal;

            }
        }

        /// <summary>
        /// Thumbnail display size for each size mode; any other mode gives 0. ImageWidth follows
        /// the same pattern.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                int retVal = 0;

                switch (AppSettings.SizeMode)
                {
                    case TSizeMode.Regular:
                        retVal = 66;
                        break;
                    case TSizeMode.Large:
                        retVal = 120;
                        break;
                }

                return retVal;
            }
        }

        public int ImageWidth
        {
            get
            {
                int retVal = 0;

                switch (AppSettings.SizeMode)
                {
                    case TSizeMode.Regular:
                        retVal = 78;
                        break;
                    case TSizeMode.Large:
                        retVal = 141;
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Hash and equality use the full card path, compared case-sensitively. Two listings of the
        /// same file match, while same-named files in different folders do not.
        /// </summary>
        public override int GetHashCode()
        {
            return this.File.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool retVal = false;
            FlashAirItem a = obj as FlashAirItem;
            if (a != null)
            {
                retVal = a.File.Equals(this.File);
            }
            return retVal;
        }

        /// <summary>
        /// The explicit interface members apply the same path rule to any two items and ignore this
        /// instance.
        /// </summary>
        bool IEqualityComparer<FlashAirItem>.Equals(FlashAirItem x, FlashAirItem y)
        {
            return x.File.Equals(y.File);
        }

        int IEqualityComparer<FlashAirItem>.GetHashCode(FlashAirItem obj)
        {
            return obj.File.GetHashCode();
        }
    }

    public class FlashAirComparer : IEqualityComparer<FlashAirItem>
    {
        bool IEqualityComparer<FlashAirItem>.Equals(FlashAirItem x, FlashAirItem y)
        {
            return x.File.Equals(y.File);
        }

        int IEqualityComparer<FlashAirItem>.GetHashCode(FlashAirItem obj)
        {
            return obj.File.GetHashCode();
        }
    }
}
