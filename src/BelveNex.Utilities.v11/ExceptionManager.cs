using System;
using System.Diagnostics;

namespace BelveNex.Utilities.v11
{
    /// <summary>Central error sink: reports to standard error and the trace, and never throws.</summary>
    public static class ExceptionManager
    {
        /// <summary>ShowUser marks errors the user should see (preference files), as opposed to diagnostics.</summary>
        public static void HandleException(string AppName, Exception Ex, bool ShowUser = false)
        {
            Report(AppName, ShowUser ? "Error" : "Diagnostic", Ex);
        }

        public static void HandleServerException(string AppName, Exception Ex)
        {
            Report(AppName, "Server error", Ex);
        }

        private static void Report(string AppName, string Kind, Exception Ex)
        {
            try
            {
                string text = string.Format("{0} - {1}: {2}", AppName, Kind, Ex);
                Console.Error.WriteLine(text);
                Trace.WriteLine(text);
            }
            catch
            {
            }
        }
    }
}
