/*
 * Reads folder listings from the card over HTTP and turns them into FlashAirItem lists. GetItems
 * fetches the listing page for a card path, splits it into lines and hands them to ParseContent,
 * which picks out the entry lines. All members are static, and the success flag m_returned is
 * shared, so Ping and any other caller see the outcome of the latest request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace FlashAirDownloader.Classes
{
    class FlashAirWebReader
    {
        /// <summary>
        /// Body handed from GetResponseCallback to GetWebResponseByCallback; allDone signals that
        /// it is ready.
        /// </summary>
        static string m_content;
        private static bool m_returned = false;
        private static ManualResetEvent allDone = new ManualResetEvent(false);

        public static List<FlashAirItem> GetItems(string path)
        {
            string url = string.Format(@"{0}{1}", GlobalCache.Instance.FlashAirBaseUrl, path);
            string response = GetWebResponse(url);

            // A failed request yields an empty string, which gives no lines and an empty list,
            // plus the '..' entry for a subfolder.
            string[] lines = response.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            List<FlashAirItem> retVal = ParseContent(lines);

            // Any folder other than the root gets a leading '..' folder entry with Id 0; for /DCIM
            // its File is /DCIM/.. and its Path is /DCIM.
            if (!string.IsNullOrEmpty(path))
            {
                string folderPath = path;
                if (!string.IsNullOrWhiteSpace(folderPath))
                {
                    folderPath += @"/";
                }
                folderPath += @"..";
                FlashAirItem upItem = new FlashAirItem(0, true, folderPath);
                retVal.Insert(0, upItem);
            }
            return retVal;
        }

        /// <summary>
        /// True when the base URL answered with a readable body; timeouts and errors give false.
        /// </summary>
        public static bool Ping()
        {
            GetWebResponse(GlobalCache.Instance.FlashAirBaseUrl);

            return m_returned;
        }

        /// <summary>
        /// Entry lines start with wlansd[ and form one run. Lines before the first entry are
        /// skipped, and the first non-entry line after them ends parsing. Ids number the entries
        /// from 1 in listing order.
        /// </summary>
        internal static List<FlashAirItem> ParseContent(string[] lines)
        {
            List<FlashAirItem> retVal = new List<FlashAirItem>();
            string val = string.Empty;
            string[] segments = null;

            bool itemsFound = false;
            int index = 0;

            foreach (string line in lines)
            {
                if (line.StartsWith("wlansd["))
                {
                    index++;
                    int pos = line.IndexOf("=");
                    // Skips the '=' and the one character after it, then splits on commas: field 0
                    // is the folder, field 1 the name and field 2 the size. Later fields are
                    // ignored.
                    val = line.Substring(pos + 2);
                    segments = val.Split(new string[] { "," }, StringSplitOptions.None);

                    FlashAirItem fileItem = null;

                    long size = 0;
                    long.TryParse(segments[2], out size);

                    // A size of 0, or one that doesn't parse, makes a folder item. The fields
                    // /DCIM, IMG.JPG and 2048 give a 2048-byte file /DCIM/IMG.JPG.
                    if (size == 0)
                    {
                        // folder
                        string path = string.Format(@"{0}/{1}", segments[0], segments[1]);
                        fileItem = new FlashAirItem(index, true, path);
                    }
                    else
                    {
                        string path = string.Format(@"{0}/{1}", segments[0], segments[1]);
                        fileItem = new FlashAirItem(index, false, path, size);
                    }
                    retVal.Add(fileItem);
                    itemsFound = true;
                }
                else
                {
                    if (itemsFound)
                    {
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Blocking GET that uses the cached timeout and default credentials and reads the body as
        /// ASCII. Any exception is swallowed, leaving an empty result and m_returned false, so the
        /// flag, not the text, tells success.
        /// </summary>
        private static string GetWebResponse(string url)
        {
            m_returned = false;
            string webResponse = string.Empty;
            HttpWebResponse response = null;
            Stream stream = null;
            StreamReader streamReader = null;

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest; 
            request.UseDefaultCredentials = true;
            request.Timeout = GlobalCache.Instance.TimeOut;

            try
            {
                response = request.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();

                if (stream != null)
                {
                    streamReader = new StreamReader(stream, System.Text.Encoding.ASCII);
                    webResponse = streamReader.ReadToEnd();
                }

                m_returned = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                    streamReader = null;
                }

                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }

                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }
            return webResponse;
        }

        /// <summary>
        /// Asynchronous variant that blocks on allDone until GetResponseCallback has stored the
        /// body in m_content, then takes the body and clears it.
        /// </summary>
        private static string GetWebResponseByCallback(string url)
        {
            m_returned = false;
            string webResponse = string.Empty;
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.UseDefaultCredentials = true;
            
            try
            {
                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
                allDone.WaitOne();
                webResponse = m_content;
                m_content = string.Empty;
                m_returned = true;
            }
            catch (Exception)
            {
            }
            return webResponse;
        }

        /// <summary>
        /// Completes the request on the callback thread, reads the body as ASCII into m_content and
        /// only then sets allDone.
        /// </summary>
        private static void GetResponseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest myHttpRequest = (HttpWebRequest)asyncResult.AsyncState;
            HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpRequest.EndGetResponse(asyncResult);

            Stream responseStream = myHttpWebResponse.GetResponseStream();
            StreamReader streamRead = new StreamReader(responseStream, System.Text.Encoding.ASCII);

            m_content = streamRead.ReadToEnd();
            responseStream.Close();
            streamRead.Close();
            myHttpWebResponse.Close();
            allDone.Set();
        }
    }
}
