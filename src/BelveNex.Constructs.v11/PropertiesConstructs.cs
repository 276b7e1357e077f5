/*
 * Property constructs for the server, workflows, workflow items and agents. Each fixes its Type,
 * and the server one also adds versioning and global triggering settings.
 */
namespace BelveNex.Constructs.v11
{
    public class ServerPropertiesConstruct : ObjectConstruct
    {
        public enum VersioningBehaviorType
        {
            /// <summary>
            /// This is the only member, so it is also the value VersionBehavior has on a new
            /// instance.
            /// </summary>
            NO_VERSIONING
        }

        public VersioningBehaviorType VersionBehavior { get; set; }
        public bool GlobalTriggering { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.ServerProperties; }
        }
    }

    public class WorkflowPropertiesConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.WorkflowProperties; }
        }
    }

    public class WorkflowItemPropertiesConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.WorkflowItemProperties; }
        }
    }

    public class AgentPropertiesConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.AgentProperties; }
        }
    }
}
