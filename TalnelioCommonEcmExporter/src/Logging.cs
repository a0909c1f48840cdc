/*
 * Logging, time zone conversion and Windows impersonation shared by the exporters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmExporter
{
    public enum LogLevel { Trace, Debug, Verbose, Detailed, Normal, Info, UserAction, Warning, Error, FATAL }
}

namespace Talnelio.Common
{
    /// <summary>
    /// Appends lines to Talnelio.log in the temp folder, or to the file a source was given by
    /// SetSeparateLogFile. A trailing Exception argument is written after the message.
    /// </summary>
    public static class Log
    {
        private static readonly Dictionary<string, string> SeparateFiles = new Dictionary<string, string>();
        private static readonly object Sync = new object();

        public static string LogFolder = Path.Combine(Path.GetTempPath(), "Talnelio");

        public static void SetSeparateLogFile(string source, string title)
        {
            lock (Sync)
                SeparateFiles[source] = title;
        }

        public static void WriteLine<T>(T source, string format, params object[] args) where T : class
        {
            WriteLine(LogLevel.Error, source, format, args);
        }

        public static void WriteLine(LogLevel level, string message, Exception exception = null)
        {
            WriteLine(level, null, message, exception);
        }

        public static void WriteLine(LogLevel level, object source, string format, params object[] args)
        {
            string name = source as string ?? source?.GetType().Name ?? string.Empty;
            string message = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try { message = string.Format(message, args); }
                catch (FormatException) { message += " " + string.Join(", ", args); }
                if (args[args.Length - 1] is Exception exception)
                    message += Environment.NewLine + exception;
            }
            lock (Sync)
            {
                string title;
                string file = SeparateFiles.TryGetValue(name, out title) ? title : "Talnelio";
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, file + ".log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}{4}", DateTime.Now, level, name, message, Environment.NewLine));
            }
        }
    }

    public class TimeZoneMap
    {
        public string WindowsTimeZone { get; set; }
        public string IANATimeZone { get; set; }
    }

    /// <summary>
    /// Maps Windows zone ids to IANA ids and converts repository local times to UTC from the
    /// selected zone; with no zone selected the machine's local zone is used.
    /// </summary>
    public static class TimeZoneConverter
    {
        public static readonly List<TimeZoneMap> ZoneStandardMaps = global::TimeZoneConverter.TZConvert.KnownWindowsTimeZoneIds
            .Select(id => new TimeZoneMap { WindowsTimeZone = id, IANATimeZone = global::TimeZoneConverter.TZConvert.WindowsToIana(id) })
            .ToList();

        public static string SelectedStandardTimeZone { get; set; }

        public static DateTime ConvertToUtc(DateTime value)
        {
            TimeZoneInfo zone = string.IsNullOrEmpty(SelectedStandardTimeZone)
                ? TimeZoneInfo.Local
                : global::TimeZoneConverter.TZConvert.GetTimeZoneInfo(SelectedStandardTimeZone);
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), zone);
        }
    }

    /// <summary>
    /// Runs the calling thread as another Windows account until Dispose.
    /// </summary>
    public class UserImpersonation : IDisposable
    {
        private WindowsImpersonationContext _context;
        private IntPtr _token = IntPtr.Zero;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Splits DOMAIN\user or user@domain into a credential's user name and domain.
        /// </summary>
        public static NetworkCredential CreateCredential(string userName, string password)
        {
            int slash = userName.IndexOf('\\');
            if (slash >= 0)
                return new NetworkCredential(userName.Substring(slash + 1), password, userName.Substring(0, slash));
            int at = userName.IndexOf('@');
            if (at >= 0)
                return new NetworkCredential(userName.Substring(0, at), password, userName.Substring(at + 1));
            return new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Logs on with the user's own domain, or the given machine when the name has none, using
        /// new-credentials logon so the account is used for remote access such as a database.
        /// </summary>
        public void ImpersonateUser(string machine, string userName, string password)
        {
            Dispose();
            NetworkCredential credential = CreateCredential(userName, password);
            string domain = string.IsNullOrEmpty(credential.Domain) ? machine : credential.Domain;
            if (!LogonUser(credential.UserName, domain, password, 9, 3, out _token))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            _context = WindowsIdentity.Impersonate(_token);
        }

        public void Dispose()
        {
            _context?.Undo();
            _context = null;
            if (_token != IntPtr.Zero)
                CloseHandle(_token);
            _token = IntPtr.Zero;
        }
    }
}
