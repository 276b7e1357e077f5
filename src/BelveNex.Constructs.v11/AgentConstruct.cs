/*
 * Agent and agent group constructs, both named items that live in a folder; each overrides Type
 * with a fixed kind, and only the agent adds an agent type and an upgrade step.
 */
namespace BelveNex.Constructs.v11
{
    public class AgentConstruct : AutomationConstruct
    {
        public AgentType AgentType { get; set; }
        public AgentUpgradeStep AgentUpgradeStep { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.Agent; }
        }
    }

    public class AgentGroupConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.AgentGroup; }
        }
    }
}
