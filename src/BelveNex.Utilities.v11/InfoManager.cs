using System;
using System.IO;

namespace BelveNex.Utilities.v11
{
    /// <summary>Well-known folders and file names; every folder returned ends with a directory separator.</summary>
    public static class InfoManager
    {
        private const string DESKTOP_USER_PREFS_NAME = "AMADesktopUserPrefs.xml";
        private const string SMC_REPORTING_PREFS_NAME = "SMCReportingPrefs.xml";

        public static string GetExePath()
        {
            return WithSeparator(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string GetUsersTempPath()
        {
            return WithSeparator(Path.GetTempPath());
        }

        /// <summary>The console's folder under the user's application data; created when missing.</summary>
        public static string GetDefaultAMADesktopUserPrefsPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belvenex", "Management Console");
            Directory.CreateDirectory(path);
            return WithSeparator(path);
        }

        public static string GetDefaultAMADesktopUserPrefsName()
        {
            return DESKTOP_USER_PREFS_NAME;
        }

        public static string GetDefaultAMADesktopUserPrefsPathAndName()
        {
            return GetDefaultAMADesktopUserPrefsPath() + DESKTOP_USER_PREFS_NAME;
        }

        public static string GetDefaultSMCReportingPrefsName()
        {
            return SMC_REPORTING_PREFS_NAME;
        }

        public static string GetDefaultSMCReportingPrefsPrefsPathAndName()
        {
            return GetDefaultAMADesktopUserPrefsPath() + SMC_REPORTING_PREFS_NAME;
        }

        /// <summary>The "not ended" date: an EndedAt at or below it means the item is still running.</summary>
        public static DateTime GetMinDateTime()
        {
            return DateTime.MinValue;
        }

        private static string WithSeparator(string Folder)
        {
            if (Folder.EndsWith(Path.DirectorySeparatorChar.ToString()) || Folder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return Folder;
            return Folder + Path.DirectorySeparatorChar;
        }
    }
}
