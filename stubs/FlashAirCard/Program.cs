// Stand-in for a FlashAir card, a device that isn't rebuilt: it serves a local folder as the
// card's files over HTTP on 127.0.0.1, with only what FlashAirDownloader asks of a card: a
// folder's listing as wlansd lines, a file's bytes, and command.cgi's SSID (op=104), password
// (op=105) and firmware version (op=108).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace FlashAirCard
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("usage: FlashAirCard <folder> <port> <ssid> <password> <firmware>");
                return 1;
            }

            string root = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[1]));
            listener.Start();
            Console.WriteLine("Serving {0} as a FlashAir card at http://127.0.0.1:{1}", root, args[1]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, root, args);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context, string root, string[] args)
        {
            // The folder path as the program asks for it: "" for the root, "/DCIM/100" below it.
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimEnd('/');
            string local = Path.Combine(root, path.TrimStart('/'));
            byte[] body;

            if (path == "/command.cgi")
            {
                string op = context.Request.QueryString["op"];
                body = Encoding.UTF8.GetBytes(op == "104" ? args[2] : op == "105" ? args[3] : op == "108" ? args[4] : string.Empty);
            }
            else if (Directory.Exists(local))
            {
                body = Encoding.UTF8.GetBytes(Listing(path, local));
            }
            else if (File.Exists(local))
            {
                body = File.ReadAllBytes(local);
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }

            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// One line an entry: folder path, name, size (0 for a folder), attribute (16 a folder,
        /// 32 a file), and the FAT date and time of its last change.
        /// </summary>
        static string Listing(string folderPath, string local)
        {
            StringBuilder page = new StringBuilder("<html><head><script type=\"text/javascript\">\nwlansd = new Array();\n");
            int i = 0;

            foreach (FileSystemInfo entry in new DirectoryInfo(local).EnumerateFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal))
            {
                FileInfo file = entry as FileInfo;
                DateTime changed = entry.LastWriteTime;
                int date = ((changed.Year - 1980) << 9) | (changed.Month << 5) | changed.Day;
                int time = (changed.Hour << 11) | (changed.Minute << 5) | (changed.Second / 2);

                page.AppendFormat("wlansd[{0}]=\"{1},{2},{3},{4},{5},{6}\";\n", i++, folderPath, entry.Name,
                    file == null ? 0 : file.Length, file == null ? 16 : 32, date, time);
            }

            page.Append("</script></head><body></body></html>\n");
            return page.ToString();
        }
    }
}
