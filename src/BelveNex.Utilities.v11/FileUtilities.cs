/*
 * Wraps System.IO.File calls as static helpers; the writers turn a null text into an empty file,
 * and the one instance method hands file-name cleaning to StringManager.
 */
using System.IO;
using System.Text;

namespace BelveNex.Utilities.v11
{
    /// <summary>Thin file wrappers.</summary>
    public class FileUtilities
    {
        /// <summary>Creates or overwrites the file; a null text writes an empty file.</summary>
        public static void WriteAllText(string Path, string Text)
        {
            File.WriteAllText(Path, Text ?? string.Empty);
        }

        public static void WriteAllText(string Path, string Text, Encoding TheEncoding)
        {
            File.WriteAllText(Path, Text ?? string.Empty, TheEncoding);
        }

        public static string ReadAllText(string Path)
        {
            // Exceptions from File, such as for a missing file or an invalid path, pass straight
            // to the caller.
            return File.ReadAllText(Path);
        }

        public static string ReadAllText(string Path, Encoding TheEncoding)
        {
            return File.ReadAllText(Path, TheEncoding);
        }

        public static string[] ReadAllLines(string Path)
        {
            return File.ReadAllLines(Path);
        }

        public static string[] ReadAllLines(string Path, Encoding TheEncoding)
        {
            return File.ReadAllLines(Path, TheEncoding);
        }

        public static void Delete(string Path)
        {
            File.Delete(Path);
        }

        /// <summary>
        /// Unlike the other members, this needs an instance; each character that is invalid in a
        /// file name becomes '_'.
        /// </summary>
        public string PurifyFileName(string Name)
        {
            return StringManager.ConvertConstructNameToFileName(Name);
        }
    }
}
