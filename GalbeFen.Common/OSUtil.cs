/*
 * Reads facts about the running Windows machine on each call, with no state kept between members:
 * an OS version mapped from Environment.OSVersion, folder paths from special folders and
 * environment variables, and names, identifiers and an IPv4 address taken from the registry, WMI
 * and the network stack. Several members return an empty string or null when nothing is found, and
 * only IPAddress catches exceptions.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Security.Permissions;

namespace GalbeFen.Common
{
	/// <summary>
	/// Asserting read access on the key that ComputerSID opens lets that read pass a code-access
	/// security check even when callers further up the stack lack the permission.
	/// </summary>
	[RegistryPermission(SecurityAction.Assert, Read = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion")]
	public static class OSUtil
	{
		public enum OSVersion
		{
			Unknown = 0,
			Windows31 = 1,
			Windows95 = 2,
			Windows98 = 3,
			Windows982ndEd = 4,
			WindowsME = 5,
			WindowsNT351 = 6,
			WindowsNT40 = 7,
			Windows2000 = 8,
			WindowsXP = 9,
			Windows2003 = 10,
			WindowsVista = 11,
			WindowsCE = 12,
			Windows2008 = 13,
			Windows7 = 14,
			XBox = 15
		}
		#region OS detection & checks
		/// <summary>
		/// Any platform and version pair not matched below returns Unknown. Under NT major 6,
		/// Minor 0 is Vista and Minor 1 is Windows 7.
		/// </summary>
		public static OSVersion GetOperatingSystem()
		{
			OSVersion os = OSVersion.Unknown;
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.Win32S:
					os = OSVersion.Windows31;
					break;
				case PlatformID.Win32Windows:
					// For the 9x family only Minor decides the result, plus Build when Minor is
					// 10: 4.0 gives Windows95, 4.10 build 2222 gives Windows982ndEd, any other
					// 4.10 build gives Windows98, and 4.90 gives WindowsME.
					switch (Environment.OSVersion.Version.Minor)
					{
						case 0:
							os = OSVersion.Windows95;
							break;
						case 10:
							if (Environment.OSVersion.Version.Build == 2222)
							{
								os = OSVersion.Windows982ndEd;
							}
							else
							{
								os = OSVersion.Windows98;
							}
							break;
						case 90:
							os = OSVersion.WindowsME;
							break;
					}
					break;
				case PlatformID.Win32NT:
					switch (Environment.OSVersion.Version.Major)
					{
						// Majors 3 and 4 map without looking at Minor, so 3.51 and 3.1 both give
						// WindowsNT351.
						case 3:
							os = OSVersion.WindowsNT351;
							break;
						case 4:
							os = OSVersion.WindowsNT40;
							break;
						case 5:
							// With no default case, an unlisted minor such as 5.3 leaves os at
							// Unknown.
							switch (Environment.OSVersion.Version.Minor)
							{
								case 0:
									os = OSVersion.Windows2000;
									break;
								case 1:
									os = OSVersion.WindowsXP;
									break;
								case 2:
									os = OSVersion.Windows2003;
									break;
							}
							break;
						case 6:
							switch (Environment.OSVersion.Version.Minor)
							{
								case 0: os = OSVersion.WindowsVista; break;
								case 1: os = OSVersion.Windows7; break;
							}
							break;
					}
					break;
				case PlatformID.WinCE:
					os = OSVersion.WindowsCE;
					break;
				case PlatformID.Xbox:
					os = OSVersion.XBox;
					break;
			}
			return os;
		}
		#endregion
		#region folders
		public static string AppDataPath
		{
			get
			{
				return Environment.GetEnvironmentVariable("AppData");
			}
		}
		public static bool Is64Bit
		{
			get
			{
				return Environment.Is64BitOperatingSystem;
			}
		}
		/// <summary>
		/// With check64Bit set on a 64-bit OS the Program Files (x86) path is returned. In every
		/// other case the ProgramFiles folder is returned.
		/// </summary>
		public static string GetProgramFilesFolder(bool check64Bit)
		{
			string ret = null;
			if (Is64Bit && check64Bit)
			{
				ret = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			}
			else
			{
				ret = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			}
			// GetFolderPath yields an empty string when the folder is not found, so fixed paths
			// are tried instead. The x86 path is chosen whenever it exists, whatever the OS
			// bitness and the flag.
			if (string.IsNullOrEmpty(ret))
			{
				ret = @"c:\Program Files (x86)";
				if (!Directory.Exists(ret))
				{
					ret = @"c:\Program Files";
				}
			}
			return ret;
		}
		public static string ProgramData
		{
			get
			{
				return Environment.GetEnvironmentVariable("ProgramData");
			}
		}
		public static string AllUsersProfile
		{
			get
			{
				return Environment.GetEnvironmentVariable("AllUsersProfile");
			}
		}
		#endregion
		#region naming
		public static string ComputerName
		{
			get
			{
				return Environment.MachineName;
			}
		}
		#endregion
		#region unique
		public static string ComputerSID
		{
			get
			{
				string sid = string.Empty;
				string sidPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
				RegistryKey root = null;

				// On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads
				// the real key rather than the redirected WOW6432Node copy.
				if (Environment.Is64BitOperatingSystem)
				{
					root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				}
				else
				{
					root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
				}

				RegistryKey key = root.OpenSubKey(sidPath);
				object val = key.GetValue(@"ProductId");
				if (val != null)
				{
					sid = val.ToString();
				}
				key.Dispose();
				root.Dispose();
				key = null;
				val = null;
				return sid;
			}
		}

		public static string CPUId
		{
			get
			{
				string cpuInfo = string.Empty;
				using (System.Management.ManagementClass mc = new System.Management.ManagementClass("win32_processor"))
				using (System.Management.ManagementObjectCollection moc = mc.GetInstances())
				{
					// Only the first processor instance is read, because the loop breaks after it.
					// A multi-socket machine therefore still yields one ID, and no instances yield
					// the empty string.
					foreach (System.Management.ManagementObject mo in moc)
					{
						// A property that WMI leaves null (as on some virtual machines) reads as empty.
						cpuInfo = Convert.ToString(mo.Properties["processorID"].Value);
						// Each enumerated ManagementObject is disposed explicitly, since the using
						// blocks cover only the class and the collection.
						mo.Dispose();
						break;
					}
				}
				return cpuInfo;
			}
		}
		public static string UUID
		{
			get
			{
				string uuid = string.Empty;
				using (System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_ComputerSystemProduct"))
				using (System.Management.ManagementObjectCollection moc = mc.GetInstances())
				{
					// As with CPUId, only the first product instance is read, and when there are
					// none the result stays the empty string.
					foreach (System.Management.ManagementObject mo in moc)
					{
						// A property that WMI leaves null (as on some virtual machines) reads as empty.
						uuid = Convert.ToString(mo.Properties["UUID"].Value);
						mo.Dispose();
						break;
					}
				}
				return uuid;
			}
		}
		public static string NetworkMACAddress
		{
			get
			{
				string ret = string.Empty;
				// The first interface in enumeration order that is not loopback is used, whether
				// it is up or down. PhysicalAddress.ToString gives bare hex digits with no
				// separators, such as twelve digits for an Ethernet adapter.
				var nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
				for (int i = 0; i < nics.Length; i++)
				{
					if(nics[i].NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
					{
						System.Net.NetworkInformation.NetworkInterface nic = nics[i];
						ret = nic.GetPhysicalAddress().ToString();
						break;
					}
				}
				return ret;
			}
		}
		// use this for a unique id of a pc
		public static string ComputerIdentifier
		{
			get
			{
				// Delegates to UUID, so it shares UUID's first-instance rule and its empty result
				// when WMI returns nothing.
				return UUID;
			}
		}
		#endregion
		#region network
		public static string Domain
		{
			get
			{
				return Environment.UserDomainName;
			}
		}
		/// <summary>
		/// Resolves the machine name through DNS and returns the first IPv4 entry. If there is no
		/// IPv4 entry, or the lookup throws an exception that the catch below swallows, the result
		/// is null.
		/// </summary>
		public static string IPAddress
		{
			get
			{
				string ret = null;

				try
				{
					string strHostName = Environment.MachineName;
					System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(strHostName);

					foreach (System.Net.IPAddress ip in hostEntry.AddressList)
					{

						if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						{
							ret = ip.ToString();
							break;
						}
					}
				}catch
				{
				}
				return ret;
			}
		}
		#endregion
	}
}
