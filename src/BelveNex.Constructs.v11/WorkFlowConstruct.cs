/*
 * Describes a workflow as a diagram. The workflow holds lists of step boxes, trigger boxes and
 * links, each of which carries the workflow's ID and its drawing position or points. The workflow
 * serializes itself through the shared construct serializer, under a root element named after its
 * runtime type.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BelveNex.Constructs.v11
{
    public class WorkFlowConstruct : AutomationConstruct
    {
        public WorkFlowConstruct()
        {
            // The lists start empty, so a new workflow can be added to and serialized without null
            // checks.
            Items = new List<WorkFlowItemConstruct>();
            Triggers = new List<WorkFlowTriggerConstruct>();
            Links = new List<WorkFlowLinkConstruct>();
        }

        public List<WorkFlowItemConstruct> Items { get; set; }
        public List<WorkFlowTriggerConstruct> Triggers { get; set; }
        public List<WorkFlowLinkConstruct> Links { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.Workflow; }
        }

        public string SerializeToXml()
        {
            return ConstructXml.ToXml(this);
        }
    }

    /// <summary>
    /// One step box of a workflow: the construct it runs, where and on which agent.
    /// </summary>
    public class WorkFlowItemConstruct : ObjectConstruct
    {
        public WorkFlowItemConstruct()
        {
            // A new step box is 100 wide and 40 high; values in the XML replace these on load.
            Height = 40f;
            Width = 100f;
        }

        public string AgentID { get; set; }
        public string ConstructID { get; set; }
        public ConstructType ConstructType { get; set; }
        public string Name { get; set; }
        public string WorkflowID { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }

        /// <summary>
        /// Trigger boxes inherit this, so they report WorkFlowItem as well.
        /// </summary>
        public override ConstructType Type
        {
            get { return ConstructType.WorkFlowItem; }
        }
    }

    /// <summary>
    /// One trigger box of a workflow.
    /// </summary>
    public class WorkFlowTriggerConstruct : WorkFlowItemConstruct
    {
        public TriggerType TriggerType { get; set; }
    }

    /// <summary>
    /// Arrow between two boxes of a workflow.
    /// </summary>
    public class WorkFlowLinkConstruct
    {
        public string SourceID { get; set; }
        /// <summary>
        /// PointF serializes through its public X and Y.
        /// </summary>
        public PointF SourcePoint { get; set; }
        public string DestinationID { get; set; }
        public PointF DestinationPoint { get; set; }
        public LinkType LinkType { get; set; }
        public string WorkflowID { get; set; }
    }

    public class WorkflowBreakpoint
    {
    }
}
