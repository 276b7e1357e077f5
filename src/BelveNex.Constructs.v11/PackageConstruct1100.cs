/*
 * Holds everything an import/export package carries as typed lists, one list per kind of
 * construct, and turns itself into XML through the shared construct serializer. Every list starts
 * empty, so code can add to it at once and an empty package still serializes.
 */
using System.Collections.Generic;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// The import/export package. SerializeToXml and ImportManager.ConvertXmlToPackage share one
    /// XML form (XmlSerializer, root element PackageConstruct1100).
    /// </summary>
    public class PackageConstruct1100
    {
        public PackageConstruct1100()
        {
            Folders = new List<FolderConstruct>();
            Tasks = new List<TaskConstruct>();
            TaskProperties = new List<TaskPropertiesConstruct>();
            // Triggers may hold subclasses such as ScheduleTriggerConstruct. Each keeps its own
            // class in the XML because it is registered as an extra type.
            Triggers = new List<TriggerConstruct>();
            // Typed as the root construct class, so this list can hold any construct. Each element
            // keeps its concrete type in the XML because ConstructXml registers every construct
            // class.
            TriggerProperties = new List<ObjectConstruct>();
            Processes = new List<ProcessConstruct>();
            ItemPermissions = new List<ItemPermissionsConstruct>();
            Exclusions = new List<ExclusionPeriod>();
            WorkFlows = new List<WorkFlowConstruct>();
            WorkFlowProperties = new List<WorkflowPropertiesConstruct>();
            WorkflowItemProperties = new List<WorkflowItemPropertiesConstruct>();
        }

        public List<FolderConstruct> Folders { get; set; }
        public List<TaskConstruct> Tasks { get; set; }
        public List<TaskPropertiesConstruct> TaskProperties { get; set; }
        public List<TriggerConstruct> Triggers { get; set; }
        public List<ObjectConstruct> TriggerProperties { get; set; }
        public List<ProcessConstruct> Processes { get; set; }
        public List<ItemPermissionsConstruct> ItemPermissions { get; set; }
        public List<ExclusionPeriod> Exclusions { get; set; }
        public List<WorkFlowConstruct> WorkFlows { get; set; }
        public List<WorkflowPropertiesConstruct> WorkFlowProperties { get; set; }
        public List<WorkflowItemPropertiesConstruct> WorkflowItemProperties { get; set; }

        public string SerializeToXml()
        {
            // The root element is named after this class, the runtime type passed to ConstructXml.
            return ConstructXml.ToXml(this);
        }
    }
}
