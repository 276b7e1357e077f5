/*
 * Plain request and response types for a messaging layer. Each request derives from MessageBase
 * and carries the inputs of one server operation as settable properties. Each response derives
 * from ResponseMessageBase. The names pair up as XRequestMessage and XResponseMessage. Beyond two
 * constructors that start their ID lists empty, no type here holds logic. Several responses
 * declare no members and carry only what their base class gives them.
 */
using System.Collections;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    /// <summary>
    /// Each bool opts one kind of item into the search. The nine kind names match the kind flags of
    /// SearchOptionsViewModel.
    /// </summary>
    public class SearchRequestMessage : MessageBase
    {
        public string Query { get; set; }
        public bool SearchWorkflows { get; set; }
        public bool SearchTasks { get; set; }
        public bool SearchConditions { get; set; }
        public bool SearchProcesses { get; set; }
        public bool SearchTaskAgents { get; set; }
        public bool SearchProcessAgents { get; set; }
        public bool SearchAgentGroups { get; set; }
        public bool SearchUsers { get; set; }
        public bool SearchUserGroups { get; set; }
        public int SearchType { get; set; }
    }

    public class SearchResponseMessage : ResponseMessageBase
    {
        /// <summary>
        /// This is a non-generic IList, so the message does not fix the element type, and a reader
        /// has to check or cast each item.
        /// </summary>
        public IList Results { get; set; }
    }

    /// <summary>
    /// Declares no members, so it carries only what ResponseMessageBase defines.
    /// </summary>
    public class StepWorkflowItemResponseMessage : ResponseMessageBase
    {
    }

    public class StopAllWorkflowsResponseMessage : ResponseMessageBase
    {
    }

    public class StopWorkflowItemsRequestMessage : MessageBase
    {
        /// <summary>
        /// Both lists start empty rather than null, so a caller can Add IDs straight after
        /// construction. The public setters can still replace them, even with null.
        /// </summary>
        public StopWorkflowItemsRequestMessage()
        {
            WorkflowInstanceIDs = new List<string>();
            WorkflowItemInstanceIDs = new List<string>();
        }

        public List<string> WorkflowInstanceIDs { get; set; }
        public List<string> WorkflowItemInstanceIDs { get; set; }
    }

    public class StopWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    public class StopWorkflowsRequestMessage : MessageBase
    {
        /// <summary>
        /// Starts the list empty as StopWorkflowItemsRequestMessage does, but here for workflow
        /// instances only.
        /// </summary>
        public StopWorkflowsRequestMessage()
        {
            WorkflowInstanceIDs = new List<string>();
        }

        public List<string> WorkflowInstanceIDs { get; set; }
    }

    public class StopWorkflowsResponseMessage : ResponseMessageBase
    {
    }

    public class TestConnectionToDataStoreRequestMessage : MessageBase
    {
        public string ConnectionString { get; set; }
        public DataStoreType DataStoreType { get; set; }
    }

    public class TestConnectionToDataStoreResponseMessage : ResponseMessageBase
    {
        /// <summary>
        /// Result holds the outcome of the connection test and is kept apart from anything
        /// ResponseMessageBase reports about the call itself.
        /// </summary>
        public bool Result { get; set; }
    }

    public class TrimLoggingTableRequestMessage : MessageBase
    {
        public TableToTrim TableToTrim { get; set; }
    }

    public class TrimLoggingTableResponseMessage : ResponseMessageBase
    {
    }

    public class TrimRevisionRequestMessage : MessageBase
    {
        public VersioningBehavior VersioningBehaviorToTrim { get; set; }
        public int VersionTrimValue { get; set; }
    }

    public class TrimRevisionResponseMessage : ResponseMessageBase
    {
    }

    public class UpdateRevisionRequestMessage : MessageBase
    {
        public string SnapshotID { get; set; }
        public string Comments { get; set; }
        public string ConstructID { get; set; }
    }

    public class UpdateRevisionResponseMessage : ResponseMessageBase
    {
    }

    public class UpgradeAgentRequestMessage : MessageBase
    {
        public string AgentID { get; set; }
    }

    public class UpgradeAgentResponseMessage : ResponseMessageBase
    {
    }

    public class ValidateItemPermissionRequestMessage : MessageBase
    {
        public string ItemID { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// Operation picks which item permission is checked for the pair of ItemID and UserID. The
        /// matching response carries a bool Result.
        /// </summary>
        public ItemPermissionType Operation { get; set; }
    }

    public class ValidateItemPermissionResponseMessage : ResponseMessageBase
    {
        public bool Result { get; set; }
    }

    public class ValidateSystemPermissionRequestMessage : MessageBase
    {
        public string UserID { get; set; }
        public SystemPermissionType Operation { get; set; }
    }

    public class ValidateSystemPermissionResponseMessage : ResponseMessageBase
    {
        public bool Result { get; set; }
    }
}
