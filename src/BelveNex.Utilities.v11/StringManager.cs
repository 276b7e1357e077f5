/*
 * Gathers static helpers: tree captions and default names for new items, parsing of "host[:port]"
 * strings and paths, file-name cleaning, a trace log that swallows errors, and AES encryption of
 * strings. GetHostname and GetPort share PortSeparatorIndex, so they agree on where a host ends.
 * EncryptWithMostAdvanced and DecryptWithMostAdvanced share one derived key and one layout, the IV
 * followed by the ciphertext, so each decrypts only what the other produced.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace BelveNex.Utilities.v11
{
    /// <summary>String, path and encryption helpers shared by client and server.</summary>
    public static class StringManager
    {
        #region Captions and default names

        public const string REPOSITORY_ROOTNODE_CAPTION = "Repository";
        public const string WORKFLOW_ROOTNODE_CAPTION = "Workflows";
        public const string TASK_ROOTNODE_CAPTION = "Tasks";
        public const string PROCESS_ROOTNODE_CAPTION = "Processes";
        public const string TRIGGER_ROOTNODE_CAPTION = "Triggers";
        public const string USERS_ROOTNODE_CAPTION = "Users";
        public const string USERSGROUPS_ROOTNODE_CAPTION = "User Groups";
        public const string AGENTS_ROOTNODE_CAPTION = "Task Agents";
        public const string PROCESSAGENT_ROOTNODE_CAPTION = "Process Agents";
        public const string AGENTGROUPS_ROOTNODE_CAPTION = "Agent Groups";

        public const string OPMAN_NEWFOLDER_NAME = "New Folder";
        public const string OPMAN_NEWTASK_NAME = "New Task";
        public const string OPMAN_NEWPROCESS_NAME = "New Process";
        public const string OPMAN_NEWWORKFLOW_NAME = "New Workflow";
        public const string OPMAN_NEWAGENTGROUP_NAME = "New Agent Group";
        public const string OPMAN_NEWUSERGROUP_NAME = "New User Group";

        #endregion

        #region Host, path and file names

        /// <summary>Host part of "host[:port]".</summary>
        public static string GetHostname(string HostAndPort)
        {
            if (HostAndPort == null)
                return string.Empty;
            // Example: "srv01:8080" splits at index 5 and gives "srv01"; "srv01" or "srv01:abc"
            // has no numeric port, so the whole text is returned trimmed.
            int index = PortSeparatorIndex(HostAndPort);
            return (index < 0 ? HostAndPort : HostAndPort.Substring(0, index)).Trim();
        }

        /// <summary>Port part of "host[:port]", or -1 when none is given.</summary>
        public static int GetPort(string HostAndPort)
        {
            if (HostAndPort == null)
                return -1;
            int index = PortSeparatorIndex(HostAndPort);
            // int.Parse is reached only after PortSeparatorIndex has parsed the same text, so it
            // does not throw here; "srv01:8080" gives 8080.
            return index < 0 ? -1 : int.Parse(HostAndPort.Substring(index + 1).Trim());
        }

        private static int PortSeparatorIndex(string HostAndPort)
        {
            int index = HostAndPort.LastIndexOf(':');
            int port;
            // Only the last colon is tried, and it counts as a separator only when everything
            // after it parses as an integer.
            if (index < 0 || !int.TryParse(HostAndPort.Substring(index + 1).Trim(), out port))
                return -1;
            return index;
        }

        /// <summary>Directory part of a path, ending with its separator ('\' or '/'); empty when there is none.</summary>
        public static string GetPath(string File)
        {
            if (File == null)
                return string.Empty;
            // With no separator LastIndexOfAny returns -1, so the substring length is 0;
            // "C:\data\a.xml" gives "C:\data\".
            return File.Substring(0, File.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>File-name part of a Windows or Unix path; empty for null.</summary>
        public static string GetFilename(string FilePath)
        {
            if (FilePath == null)
                return string.Empty;
            // Without a separator the start is 0 and the whole text is returned; a path ending in
            // a separator gives an empty name.
            return FilePath.Substring(FilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>Replaces every character that is invalid in a Windows or Unix file name with '_'.</summary>
        public static string ConvertConstructNameToFileName(string Name)
        {
            StringBuilder result = new StringBuilder(Name);
            for (int i = 0; i < result.Length; i++)
            {
                // Control characters below space and the nine reserved characters are replaced;
                // "a/b:c" becomes "a_b_c".
                if (result[i] < ' ' || "\\/:*?\"<>|".IndexOf(result[i]) >= 0)
                    result[i] = '_';
            }
            return result.ToString();
        }

        #endregion

        #region Internal log

        public static void GuardedWriteToInternalLog(string Source, string Message)
        {
            try
            {
                // Format "s" writes the local time in sortable form before the source and message;
                // any exception from tracing is discarded.
                Trace.WriteLine(string.Format("{0:s} {1}: {2}", DateTime.Now, Source, Message));
            }
            catch
            {
            }
        }

        #endregion

        #region Encryption

        // AES-256; the key is derived from a fixed passphrase so client and server share it.
        private static readonly byte[] m_Key = new Rfc2898DeriveBytes("Belvenex Management Console shared secret",
            Encoding.UTF8.GetBytes("BelveNex.v11"), 1000).GetBytes(32);

        /// <summary>Base64 of a random IV followed by the AES ciphertext; null and empty pass unchanged.</summary>
        public static string EncryptWithMostAdvanced(string Text)
        {
            // Null and empty are returned as given, and DecryptWithMostAdvanced passes them back
            // unchanged.
            if (string.IsNullOrEmpty(Text))
                return Text;
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_Key;
                // A fresh random IV per call makes the same text encrypt to a different string
                // each time; it is stored in front of the ciphertext.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(Text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // With the default 16-byte block and padding, "hello" gives 16 bytes of
                    // ciphertext, 32 bytes in all and 44 Base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>Inverse of EncryptWithMostAdvanced; throws for text it did not produce.</summary>
        public static string DecryptWithMostAdvanced(string Text)
        {
            if (string.IsNullOrEmpty(Text))
                return Text;
            // Text that is not valid Base64 throws FormatException here.
            byte[] data = Convert.FromBase64String(Text);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                // Data no longer than the IV cannot hold any ciphertext, so it is rejected before
                // decrypting.
                if (data.Length <= iv.Length)
                    throw new CryptographicException("Invalid encrypted text.");
                Array.Copy(data, iv, iv.Length);
                aes.Key = m_Key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // The ciphertext starts right after the IV; damaged data usually makes
                    // TransformFinalBlock throw instead of returning text.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        #endregion
    }
}
