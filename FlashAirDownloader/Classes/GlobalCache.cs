/*
 * Process-wide holder for values read once from settings and for the trial-use counter. The single
 * instance is created lazily under a lock with a second null check, and the volatile field keeps
 * other threads from seeing a partly built object. Base URL and timeout are copied from
 * AppSettings on first read, so later changes there are not seen.
 */
using System;
using System.IO;
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public sealed class GlobalCache
    {
        private static volatile GlobalCache instance;
        private static object syncRoot = new Object();

        private string m_flashAirBaseUrl = null;
        private int m_trialFileCount;
        private int? m_timeout = null;
        private int m_trialFileMax = 4;
        private string m_productUrl;
        private string m_logfile;

        private GlobalCache() 
        {
            this.m_productUrl = @"http://www.product-site.example/FlashAirDownloader";
            // Counting starts at 1, so with the maximum of 4 the limit is passed after four files
            // are counted.
            this.m_trialFileCount = 1;
            // Relative to the working directory when Instance is first used, not to the
            // executable's folder.
            this.m_logfile = Path.Combine(Environment.CurrentDirectory, "Error.log");
        }

        public static GlobalCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new GlobalCache();
                        }
                    }
                }

                return instance;
            }
        }

        public string FlashAirBaseUrl
        {
            get 
            {
                if (m_flashAirBaseUrl == null)
                {
                    m_flashAirBaseUrl = AppSettings.FlashAirUrl;
                }

                return m_flashAirBaseUrl; 
            }
        }

        public int TimeOut
        {
            get 
            {
                if (m_timeout == null)
                {
                    m_timeout = AppSettings.TimeOut;
                }
                
                return m_timeout.Value; 
            }
        }

        public int TrialFileMax
        {
            get { return m_trialFileMax; }
        }

        public int TrialFileCount
        {
            get { return m_trialFileCount; }
            set { m_trialFileCount = value; }
        }

        /// <summary>
        /// This is the same test that CopyWorker.Execute applies before counting each file.
        /// </summary>
        public bool TrialLimitReached
        {
            get { return this.TrialFileCount > this.TrialFileMax; }
        }

        public string ProductURL { get { return m_productUrl; } }

        public string LogFile { get { return m_logfile; } }
    }
}
