/*
 * Folder and process constructs, which only fix their Type so that each kind can be told apart.
 */
namespace BelveNex.Constructs.v11
{
    public class FolderConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.Folder; }
        }
    }

    public class ProcessConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.Process; }
        }
    }
}
