using System;

namespace BelveNex.Constructs.v11
{
    /// <summary>Server or audit log event; RowIndex is the paging cursor.</summary>
    public class GeneralEventConstruct : ObjectConstruct
    {
        public long RowIndex { get; set; }
    }

    /// <summary>Executed or forecast construct event; EndDateTime is UTC.</summary>
    public class ExecutionEventConstruct : ObjectConstruct
    {
        public long RowIndex { get; set; }
        public DateTime EndDateTime { get; set; }
    }

    /// <summary>Revision or recycle-bin entry.</summary>
    public class SnapshotInfoConstruct
    {
        public string ID { get; set; }
        public string ParentID { get; set; }
        public string ConstructID { get; set; }
        public ConstructType Type { get; set; }
    }

    /// <summary>Full revision; Snapshot holds the package XML.</summary>
    public class SnapshotConstruct : SnapshotInfoConstruct
    {
        public string Snapshot { get; set; }
    }
}
