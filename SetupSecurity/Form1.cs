/*
 * Grants the local built-in Users group Modify rights on a given file and on the folder that holds
 * it, then closes its own window. The form is created with a path, and when it loads it resolves
 * the well-known Users SID to an account name and passes that through SetupFolderSecurity to the
 * file and folder ACL helpers. It then starts a half-second timer whose tick disposes the timer
 * and closes the form. Each step writes a timestamped line to installer.log under the roaming
 * application data folder, and the first message of a run recreates that log. ACL failures are
 * logged and swallowed, so the form still closes.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using System.Security.Permissions;

namespace SetupSecurity
{

    [SecurityPermission(SecurityAction.Assert)]
    [PrincipalPermission(System.Security.Permissions.SecurityAction.Assert)]
    [FileIOPermission(SecurityAction.Assert)]
    public partial class Form1 : Form
    {
        /// <summary>
        /// Static, so every instance shares it; the constructor sets it and Form1_Load reads it.
        /// </summary>
        private static string m_filename;
        private Timer m_timer;

        public Form1(string filename)
        {
            InitializeComponent();
            m_filename = filename;
            m_timer = new Timer();
            // The form closes 500 ms after Load starts the timer.
            m_timer.Interval = 500;
            m_timer.Tick += new EventHandler(m_timer_Tick);
        }
        private void m_timer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps a further Tick from firing before the form closes.
            m_timer.Stop();
            m_timer.Dispose();
            this.Close();
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // A null or empty path skips all ACL work, but the timer still starts and the form
            // still closes.
            if (!string.IsNullOrEmpty(m_filename))
            {
                //Get BuiltinUsers (BUILTIN\Users)
                SecurityIdentifier computerSID = new SecurityIdentifier(WellKnownSidType.BuiltinDomainSid, null);
                // Building the group from its well-known SID rather than the literal name "Users"
                // lets Translate return whatever name the local system uses for it.
                SecurityIdentifier usersSID = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, computerSID);

                //Translate to Account name
                var usersNTAccount = (NTAccount)usersSID.Translate(typeof(NTAccount));
                // On an English system this reads "BUILTIN\Users".
                var account = usersNTAccount.Value;

                //Set new priv
                SetupFolderSecurity(account, m_filename);
            }

            //When we are done, close.
            m_timer.Start();
        }

        #region File Security


        /// <summary>
        /// Specify file and user, so the user can read/write/modify the file
        /// </summary>
        /// <param name="account"></param>
        /// <param name="file">Must be the full path to the file please</param>
        private static void SetupFolderSecurity(string account, string file)
        {
            // Passing true deletes any earlier log, so each run starts a fresh file.
            LogMessage("Running Setup Security", true);
            LogMessage("FilePath - " + file);
            var dir = Path.GetDirectoryName(file);

            //All users can modify the file
            GiveUserFileAccess(account, file, FileSystemRights.Modify);
            //All users can modify the file's directory
            GiveUserFolderAccess(account, dir, FileSystemRights.Modify);
        }

        /// <summary>
        /// Give everyone greedy access to a file
        /// </summary>
        /// <param name="filePath"></param>
        [SecurityPermission(SecurityAction.Assert)]
        private static void GiveEveryoneFullControl(string filePath)
        {
            // Uses the same path as the per-user helper, but with the Everyone identity and
            // FullControl.
            GiveUserFileAccess("Everyone", filePath, FileSystemRights.FullControl);
        }


        /// <summary>
        /// Provide read/write access for the file to a user
        /// </summary>
        /// <param name="permission">Please set access level yourself</param>
        /// <param name="filePath"></param>
        [SecurityPermission(SecurityAction.Assert)]
        private static void GiveUserFileAccess(string account, string filePath, FileSystemRights permission)
        {
            try
            {
                FileSystemAccessRule fileAccessRule = new FileSystemAccessRule(account, permission,
                    AccessControlType.Allow);
                // Loads the file's existing descriptor, so rules for other accounts are kept.
                // SetAccessRule replaces any Allow rule already held by this account instead of
                // adding a second one.
                FileSecurity fileSecurity = new FileSecurity(filePath, AccessControlSections.All);
                fileSecurity.SetAccessRule(fileAccessRule);
                File.SetAccessControl(filePath, fileSecurity);
            }
            catch (Exception ex)
            {
                // Errors are logged only and never rethrown to the caller.
                LogMessage("GiveUserFileAccess: User" + account + " Error:" + ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Assert)]
        private static void GiveUserFolderAccess(string account, string folderPath, FileSystemRights permission)
        {
            try
            {
                var di = new DirectoryInfo(folderPath);
                var acl = di.GetAccessControl();
                var accessRule = new FileSystemAccessRule(account, permission, AccessControlType.Allow);

                // Unlike the file helper, AddAccessRule merges with existing rules. This
                // constructor sets no inheritance flags, so the grant covers the folder itself and
                // not the files inside it.
                acl.AddAccessRule(accessRule);
                di.SetAccessControl(acl);
            }
            catch (Exception ex)
            {
                LogMessage("GiveUserFolderAccessError: " + account + " Error:" + ex.Message);
            }

        }

        [SecurityPermission(SecurityAction.Assert)]
        private static void RemoveFolderSecurity(string account, string folderPath)
        {

            var di = new DirectoryInfo(folderPath);
            var acl = di.GetAccessControl();

            // Takes explicit and inherited rules as NTAccount names, so they can be compared as
            // strings with the account argument.
            var rules = acl.GetAccessRules(true, true, typeof(NTAccount));

            foreach (AccessRule rule in rules)
            {
                if (rule.IdentityReference.Value == account)
                {
                    // Both calls drop this identity's explicit rules. Inherited ones remain,
                    // because they come from the parent.
                    acl.PurgeAccessRules(rule.IdentityReference);
                    bool isModified;
                    acl.ModifyAccessRule(AccessControlModification.RemoveAll, rule, out isModified);
                    di.SetAccessControl(acl);
                }
            }

        }


        #endregion
        #region Logging

        /// <summary>
        /// Logging utility
        /// </summary>
        /// <param name="message"></param>
        private static void LogMessage(string message)
        {
            // The default appends to the existing log.
            LogMessage(message, false);
        }

        /// <summary>
        /// Logging utility
        /// </summary>
        /// <param name="message"></param>
        /// <param name="createNew"></param>
        private static void LogMessage(string message, bool createNew)
        {

            // This resolves to %APPDATA%\GalbeFen\installer.log for the current user.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                           "GalbeFen",
                                                                           "installer.log");

            if (File.Exists(path))
                if (createNew)
                    File.Delete(path);

            // Creates the GalbeFen folder on first use and does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            StreamWriter streamWriter = File.AppendText(path);
            // ToShortTimeString records the hour and minute only, with no date.
            var log = string.Format("{0}: {1}", DateTime.Now.ToShortTimeString(), message);
            streamWriter.WriteLine(log);
            // The log is flushed and closed on every call, so each line is on disk before the next
            // step runs.
            streamWriter.Flush();
            streamWriter.Close();
            streamWriter.Dispose();
            streamWriter = null;
        }

        #endregion
    }
}
