/*
 * Requests and replies for licensing, copying, database setup, snapshot deletion and export. Each
 * request derives from MessageBase and each reply from ResponseMessageBase, so replies carry the
 * shared result fields and add only what is specific to their operation.
 */
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    public class AddWorkflowBreakpointResponseMessage : ResponseMessageBase
    {
    }

    public class ApplyLicenseKeyRequestMessage : MessageBase
    {
        public string LicenseKey { get; set; }
    }

    public class ApplyLicenseKeyResponseMessage : ResponseMessageBase
    {
    }

    public class CloseSessionRequestMessage : MessageBase
    {
        public string SessionID { get; set; }
    }

    /// <summary>
    /// No constructor fills ConstructIDs, so it is null on a new request until a caller sets it.
    /// </summary>
    public class CopyConstructsRequestMessage : MessageBase
    {
        public string DestFolderID { get; set; }
        public List<string> ConstructIDs { get; set; }
    }

    public class CopyConstructsResponseMessage : ResponseMessageBase
    {
        public string RemovedCredentialsInfo { get; set; }
    }

    /// <summary>
    /// Carries both the current and the previous store, each as a connection string plus its
    /// DataStoreType. The reply repeats the same four fields.
    /// </summary>
    public class CreateDatabaseTablesRequestMessage : MessageBase
    {
        public string CurrentConnectionString { get; set; }
        public DataStoreType CurrentDataStoreType { get; set; }
        public string PreviousConnectionString { get; set; }
        public DataStoreType PreviousDataStoreType { get; set; }
    }

    public class CreateDatabaseTablesResponseMessage : ResponseMessageBase
    {
        public string CurrentConnectionString { get; set; }
        public DataStoreType CurrentDataStoreType { get; set; }
        public string PreviousConnectionString { get; set; }
        public DataStoreType PreviousDataStoreType { get; set; }
    }

    public class DeleteConstructsResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Unlike DeleteSnapshotsRequestMessage, this request carries a ConstructID next to the
    /// snapshot IDs.
    /// </summary>
    public class DeleteSnapshotRequestMessage : MessageBase
    {
        public List<string> SnapshotIDs { get; set; }
        public string ConstructID { get; set; }
    }

    public class DeleteSnapshotResponseMessage : ResponseMessageBase
    {
    }

    public class DeleteSnapshotsRequestMessage : MessageBase
    {
        public List<string> SnapshotIDs { get; set; }
    }

    /// <summary>
    /// NotDeletedItems is null on a new reply, and holds entries only when the sender fills it.
    /// </summary>
    public class DeleteSnapshotsResponseMessage : ResponseMessageBase
    {
        public Dictionary<string, string> NotDeletedItems { get; set; }
    }

    public class ExportConstructsRequestMessage : MessageBase
    {
        public List<string> ConstructIDs { get; set; }
    }

    public class ExportConstructsResponseMessage : ResponseMessageBase
    {
        /// <summary>
        /// Starts the name list empty, so a reply built in code can have names added to it without
        /// a null check.
        /// </summary>
        public ExportConstructsResponseMessage()
        {
            NamesOfConstructsNotExported = new List<string>();
        }

        public List<string> NamesOfConstructsNotExported { get; set; }
        public string Filename { get; set; }
        public string PackageXml { get; set; }
    }
}
