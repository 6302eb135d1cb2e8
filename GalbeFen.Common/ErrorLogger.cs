/*
 * Writes a message, followed by an exception's message and stack trace, to the Windows event log
 * under a fixed source name; the static overload builds a one-off instance for that source.
 */
using System.Security.Permissions;

namespace GalbeFen.Common
{
	using System;
	using System.Diagnostics;
	using System.Text;

	/// <summary>
	/// The assert lets event log writes go ahead even when callers higher up the stack lack write
	/// permission.
	/// </summary>
	[EventLogPermission(SecurityAction.Assert, Unrestricted = true, PermissionAccess = EventLogPermissionAccess.Write)]
	public class ErrorLogger
	{
		public string Source { get; private set; }

		public static void LogError(string source, string message, Exception ex, EventLogEntryType type)
		{
			var errorLogger = new ErrorLogger(source);
			errorLogger.LogError(message, ex, type);
		}

		public ErrorLogger(string source)
		{
			Source = source;
		}

		public void LogError(string message, Exception ex, EventLogEntryType type)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine(message);
			// The exception is read before the try, so a null exception throws to the caller.
			sb.AppendLine("Exception: " + ex.Message);
			sb.AppendLine("Stack Trace:");
			sb.AppendLine(ex.StackTrace);

			try
			{
				EventLog.WriteEntry(Source, sb.ToString(), type);
			}
			catch { /*lets not the log cause application to break*/ }
		}
	}
}
