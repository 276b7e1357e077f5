/*
 * Requests and replies for importing packages, migrating data stores, the Modify family and moving
 * constructs. Most Modify requests pair an ActionType with one construct or a list of them. The
 * matching reply carries the ActionType back with the resulting data, so a handler can match a
 * reply to the action it asked for. Several property requests also add ID fields such as ServerID,
 * WorkflowID, AgentID or TaskID next to the properties.
 */
using System.Collections.Generic;
using BelveNex.Constructs.v11;
using BelveNex.Importing;

namespace BelveNex.Messages.WCF
{
    /// <summary>
    /// Only PackagesXml is filled by the constructor, so ImportConflicts stays null on a new
    /// request until a caller sets it.
    /// </summary>
    public class ImportPackagesRequestMessage : MessageBase
    {
        public ImportPackagesRequestMessage()
        {
            PackagesXml = new List<string>();
        }

        public ConstructType FolderContentsType { get; set; }
        public string FolderID { get; set; }
        /// <summary>
        /// The reply uses the same ImportConflict type, so conflicts listed in a reply can be
        /// placed in a later request with a ResolutionType set.
        /// </summary>
        public List<ImportConflict> ImportConflicts { get; set; }
        public bool IsPreviousVersion { get; set; }
        public List<string> PackagesXml { get; set; }
    }

    public class ImportPackagesResponseMessage : ResponseMessageBase
    {
        /// <summary>
        /// Only ImportConflicts starts as an empty list. Packages and SanitizedTasks start null.
        /// </summary>
        public ImportPackagesResponseMessage()
        {
            ImportConflicts = new List<ImportConflict>();
        }

        public List<ImportConflict> ImportConflicts { get; set; }
        public string SanitizedTasks { get; set; }
        public List<string> Packages { get; set; }
    }

    /// <summary>
    /// Has the same four store fields as CreateDatabaseTablesRequestMessage and
    /// QueryDoTablesExistRequestMessage: a connection string and a DataStoreType for the current
    /// store and for the previous one.
    /// </summary>
    public class MigrateFromPreviousToCurrentDataStoreRequestMessage : MessageBase
    {
        public string CurrentConnectionString { get; set; }
        public DataStoreType CurrentDataStoreType { get; set; }
        public string PreviousConnectionString { get; set; }
        public DataStoreType PreviousDataStoreType { get; set; }
    }

    /// <summary>
    /// Adds nothing to ResponseMessageBase, so the outcome is read from the inherited result
    /// fields.
    /// </summary>
    public class MigrateFromPreviousToCurrentDataStoreResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Action states what to do with Agent. The reply returns both the agent and the action, so a
    /// handler can match the reply to the requested action.
    /// </summary>
    public class ModifyAgentRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public AgentConstruct Agent { get; set; }
    }

    public class ModifyAgentResponseMessage : ResponseMessageBase
    {
        public AgentConstruct Agent { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyAgentGroupRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public AgentGroupConstruct AgentGroup { get; set; }
    }

    public class ModifyAgentGroupResponseMessage : ResponseMessageBase
    {
        public AgentGroupConstruct AgentGroup { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Gives three IDs as well as the action and the properties. The reply returns only the
    /// properties and the action, without the IDs.
    /// </summary>
    public class ModifyAgentPropertiesRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public string ServerID { get; set; }
        public string WorkflowID { get; set; }
        public string AgentID { get; set; }
        public AgentPropertiesConstruct AgentProperties { get; set; }
    }

    public class ModifyAgentPropertiesResponseMessage : ResponseMessageBase
    {
        public AgentPropertiesConstruct AgentProperties { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyApiPermissionsRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public List<ApiPermissionsConstruct> ApiPermissions { get; set; }
    }

    public class ModifyApiPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<ApiPermissionsConstruct> ApiPermissions { get; set; }
    }

    /// <summary>
    /// The request starts with an empty ConstructInfos list, while the reply's list starts null.
    /// </summary>
    public class ModifyConstructInfosRequestMessage : MessageBase
    {
        public ModifyConstructInfosRequestMessage()
        {
            ConstructInfos = new List<AutomationObjectInfoConstruct>();
        }

        public ActionType Action { get; set; }
        public List<AutomationObjectInfoConstruct> ConstructInfos { get; set; }
    }

    public class ModifyConstructInfosResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<AutomationObjectInfoConstruct> ConstructInfos { get; set; }
    }

    /// <summary>
    /// Constructs is typed as the base AutomationConstruct. Any subtype placed in it can be
    /// serialized only if it is among the known types that MessageBase supplies.
    /// </summary>
    public class ModifyConstructsRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public List<AutomationConstruct> Constructs { get; set; }
    }

    public class ModifyConstructsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<AutomationConstruct> Constructs { get; set; }
    }

    /// <summary>
    /// Sends one credential but receives a list, so the reply can hold more credentials than the
    /// one that was sent.
    /// </summary>
    public class ModifyCredentialsRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public CredentialConstruct Credential { get; set; }
    }

    public class ModifyCredentialsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<CredentialConstruct> Credentials { get; set; }
    }

    /// <summary>
    /// Each message changes one event subscription. The reply holds only the inherited result
    /// fields.
    /// </summary>
    public class ModifyEventSubscriptionRequestMessage : MessageBase
    {
        public EventTypes EventType { get; set; }
        public EventSubscriptionTypes SubscriptionType { get; set; }
    }

    public class ModifyEventSubscriptionResponseMessage : ResponseMessageBase
    {
    }

    public class ModifyFolderRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public FolderConstruct Folder { get; set; }
    }

    public class ModifyFolderResponseMessage : ResponseMessageBase
    {
        public FolderConstruct Folder { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Names the item by ConstructID, WorkflowID, ServerID and SourceType. The reply returns only
    /// the exclusion periods, with no ActionType.
    /// </summary>
    public class ModifyItemExclusionsRequestMessage : MessageBase
    {
        public string ConstructID { get; set; }
        public string WorkflowID { get; set; }
        public string ServerID { get; set; }
        public ConstructType SourceType { get; set; }
        public ActionType Action { get; set; }
        public List<ExclusionPeriod> ItemExclusions { get; set; }
    }

    public class ModifyItemExclusionsResponseMessage : ResponseMessageBase
    {
        public List<ExclusionPeriod> ItemExclusions { get; set; }
    }

    /// <summary>
    /// As with ModifyConstructInfos, the request's list starts empty and the reply's list starts
    /// null.
    /// </summary>
    public class ModifyItemPermissionsRequestMessage : MessageBase
    {
        public ModifyItemPermissionsRequestMessage()
        {
            ItemPermissions = new List<ItemPermissionsConstruct>();
        }

        public ActionType Action { get; set; }
        public List<ItemPermissionsConstruct> ItemPermissions { get; set; }
    }

    public class ModifyItemPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<ItemPermissionsConstruct> ItemPermissions { get; set; }
    }

    public class ModifyProcessRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public ProcessConstruct Process { get; set; }
    }

    public class ModifyProcessResponseMessage : ResponseMessageBase
    {
        public ProcessConstruct Process { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Two of these properties are typed as plain ObjectConstruct, so whatever subtype is put in
    /// them must be a known type. GetKnownTypes adds ObjectConstruct.GetKnownTypes() to the list
    /// for this purpose. The reply echoes all three property objects and the action.
    /// </summary>
    public class ModifyServerPropertiesRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public ObjectConstruct ExecutionServerProperties { get; set; }
        public ObjectConstruct ManagementServerProperties { get; set; }
        public ServerPropertiesConstruct ServerProperties { get; set; }
    }

    public class ModifyServerPropertiesResponseMessage : ResponseMessageBase
    {
        public ServerPropertiesConstruct ServerProperties { get; set; }
        public ObjectConstruct ExecutionServerProperties { get; set; }
        public ObjectConstruct ManagementServerProperties { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifySystemPermissionsRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public List<SystemPermissionsConstruct> SystemPermissions { get; set; }
    }

    public class ModifySystemPermissionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<SystemPermissionsConstruct> SystemPermissions { get; set; }
    }

    public class ModifyTaskRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public TaskConstruct Task { get; set; }
    }

    public class ModifyTaskResponseMessage : ResponseMessageBase
    {
        public TaskConstruct Task { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Has the same shape as the agent properties request with TaskID added. The reply again leaves
    /// out the IDs.
    /// </summary>
    public class ModifyTaskPropertiesRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public string ServerID { get; set; }
        public string WorkflowID { get; set; }
        public string AgentID { get; set; }
        public string TaskID { get; set; }
        public TaskPropertiesConstruct TaskProperties { get; set; }
    }

    public class ModifyTaskPropertiesResponseMessage : ResponseMessageBase
    {
        public TaskPropertiesConstruct TaskProperties { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyTriggerRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public TriggerConstruct Trigger { get; set; }
    }

    public class ModifyTriggerResponseMessage : ResponseMessageBase
    {
        public TriggerConstruct Trigger { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyUserRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public UserConstruct User { get; set; }
    }

    public class ModifyUserResponseMessage : ResponseMessageBase
    {
        public UserConstruct User { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyUserGroupRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public UserGroupConstruct UserGroup { get; set; }
    }

    public class ModifyUserGroupResponseMessage : ResponseMessageBase
    {
        public UserGroupConstruct UserGroup { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Works like the credentials request: one vault connection goes out and a list comes back.
    /// </summary>
    public class ModifyVaultConnectionsRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public VaultConnectionConstruct VaultConnection { get; set; }
    }

    public class ModifyVaultConnectionsResponseMessage : ResponseMessageBase
    {
        public ActionType Action { get; set; }
        public List<VaultConnectionConstruct> VaultConnections { get; set; }
    }

    public class ModifyWorkflowRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public WorkFlowConstruct Workflow { get; set; }
    }

    public class ModifyWorkflowResponseMessage : ResponseMessageBase
    {
        public WorkFlowConstruct Workflow { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Identifies the item properties by ServerID, WorkflowID and WorkflowItemID.
    /// </summary>
    public class ModifyWorkflowItemPropertiesRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public string ServerID { get; set; }
        public string WorkflowID { get; set; }
        public string WorkflowItemID { get; set; }
        public WorkflowItemPropertiesConstruct WorkflowItemProperties { get; set; }
    }

    public class ModifyWorkflowItemPropertiesResponseMessage : ResponseMessageBase
    {
        public WorkflowItemPropertiesConstruct WorkflowItemProperties { get; set; }
        public ActionType Action { get; set; }
    }

    public class ModifyWorkflowPropertiesRequestMessage : MessageBase
    {
        public ActionType Action { get; set; }
        public string ServerID { get; set; }
        public string WorkflowID { get; set; }
        public WorkflowPropertiesConstruct WorkflowProperties { get; set; }
    }

    public class ModifyWorkflowPropertiesResponseMessage : ResponseMessageBase
    {
        public WorkflowPropertiesConstruct WorkflowProperties { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>
    /// Has the same fields as CopyConstructsRequestMessage. Its reply differs from the copy reply
    /// in carrying no RemovedCredentialsInfo.
    /// </summary>
    public class MoveConstructsRequestMessage : MessageBase
    {
        public string DestFolderID { get; set; }
        public List<string> ConstructIDs { get; set; }
    }

    public class MoveConstructsResponseMessage : ResponseMessageBase
    {
    }
}
