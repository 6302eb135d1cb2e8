using System;
using System.Windows.Forms;

namespace SetupSecurity
{
    static class Program
    {
        /// <summary>
        /// The installer starts this with the full path of the file to open up.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Form1(args.Length > 0 ? args[0] : null));
        }
    }
}
