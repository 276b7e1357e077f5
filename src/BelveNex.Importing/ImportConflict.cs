namespace BelveNex.Importing
{
    public enum ImportConflictType
    {
        None,
        IDAndName,
        ID,
        Name,
    }

    public enum ConflictResolutionType
    {
        None,
        Cancel,
    }

    /// <summary>One conflict the server reports for an imported item, with the resolution the client chooses.</summary>
    public class ImportConflict
    {
        public ImportConflictType ConflictType { get; set; }
        public ConflictResolutionType ResolutionType { get; set; }
    }
}
