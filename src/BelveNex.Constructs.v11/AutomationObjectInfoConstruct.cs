using System;
using System.Collections.Generic;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// Short description of a repository object (tree node or list row). Its Type is the kind of
    /// the object it describes.
    /// </summary>
    public class AutomationObjectInfoConstruct : AutomationConstruct
    {
        public AutomationObjectInfoConstruct()
        {
        }

        public AutomationObjectInfoConstruct(AutomationConstruct Construct)
        {
            ID = Construct.ID;
            Name = Construct.Name;
            ParentID = Construct.ParentID;
            Enabled = Construct.Enabled;
            AutomationObjectType = Construct.Type;
        }

        public ConstructType AutomationObjectType { get; set; }
        public string LockedBy { get; set; }
        public string CreatedBy { get; set; }

        public override ConstructType Type
        {
            get { return AutomationObjectType; }
        }
    }

    /// <summary>
    /// Display order of folder contents: folders first, then by name.
    /// </summary>
    public class AutomationObjectInfoConstructSorter : IComparer<AutomationObjectInfoConstruct>
    {
        public int Compare(AutomationObjectInfoConstruct x, AutomationObjectInfoConstruct y)
        {
            int byKind = (y.Type == ConstructType.Folder).CompareTo(x.Type == ConstructType.Folder);
            return byKind != 0 ? byKind : string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
