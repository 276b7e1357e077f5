using System;
using System.IO;
using BelveNex.Tasks.Serializers;

namespace BelveNex.Importing
{
    /// <summary>Brings task files up to the current task format.</summary>
    public static class TaskImporter
    {
        /// <summary>
        /// The current format is the only one there is: a file the task reader can read is left as
        /// it is and gives Success; any other file gives Failure.
        /// </summary>
        public static AML3ConversionResult UpgradeAmlFormat(string IncomingFilePath)
        {
            try
            {
                using (ITaskReader Reader = TaskSerializer.DefaultReader)
                {
                    Reader.Read(new Uri(Path.GetFullPath(IncomingFilePath)), null, false);
                }
                return AML3ConversionResult.Success;
            }
            catch (Exception)
            {
                return AML3ConversionResult.Failure;
            }
        }
    }
}
