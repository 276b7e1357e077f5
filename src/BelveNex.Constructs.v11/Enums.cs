/*
 * Enumerations shared by constructs, messages and the console: construct kinds, request actions,
 * agent, event, permission and execution states, and trigger kinds. Several members are aliases
 * with the same underlying value, so they compare equal and are interchangeable when stored or
 * sent as numbers. Enums without explicit values count up from 0 in the order they are declared,
 * so inserting a member in the middle shifts every later value.
 */
namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// Kinds of constructs. Names that the code uses for one kind under two spellings share a value.
    /// </summary>
    public enum ConstructType
    {
        /// <summary>
        /// Unknown is 0, so a ConstructType that was never set reads as Unknown, the same value
        /// ObjectConstruct.Type returns by default.
        /// </summary>
        Unknown = 0,
        Folder = 1,
        /// <summary>
        /// Job and AutomationObject have the same value as Folder, so a switch may use only one of
        /// them as a case label; SendCurrentConstructsChanges uses Job, and that case also matches
        /// folders.
        /// </summary>
        Job = Folder,
        AutomationObject = Folder,
        FolderConstruct = Folder,
        Workflow = 2,
        /// <summary>
        /// With aliases, ToString and Enum.GetName return a single name per value, and which alias
        /// they pick is not fixed, so compare values rather than names.
        /// </summary>
        WorkFlow = Workflow,
        WorkFlowConstruct = Workflow,
        Task = 3,
        TaskConstruct = Task,
        Trigger = 4,
        TriggerConstruct = Trigger,
        Process = 5,
        ProcessConstruct = Process,
        User = 6,
        UserConstruct = User,
        UserGroup = 7,
        UserGroupConstruct = UserGroup,
        Agent = 8,
        MachineConstruct = Agent,
        AgentGroup = 9,
        AgentGroupConstruct = AgentGroup,
        ServerProperties = 10,
        ServerPropertiesConstruct = ServerProperties,
        WorkflowProperties = 11,
        WorkflowItemProperties = 12,
        AgentProperties = 13,
        TaskProperties = 14,
        WorkFlowItem = 15,
        Step = 16,
        WorkflowTemplate = 17,
        Credential = 18,
        VaultConnection = 19,
        GeneralEvent = 20
    }

    /// <summary>
    /// Action of a request, reply or pending construct change. Delete is the default (0); request
    /// names share the value of the reply name the handlers act on. Query stays apart: the server
    /// answers it per message.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Delete is 0, so an unset ActionType means Delete; the ObjectConstruct constructor sets
        /// None so that a new construct is not read as a pending delete.
        /// </summary>
        Delete = 0,
        Remove = Delete,
        Add = 1,
        Create = Add,
        GetSelect = 2,
        Get = GetSelect,
        Select = GetSelect,
        GetAML = GetSelect,
        ActionGet = GetSelect,
        Modify = 3,
        MassModify = 4,
        Update = MassModify,
        Query = 5,
        None = 6,
        Fetch = 7,
        RefreshCache = 8,
        GetAll = 9,
        Undefined = 10,
        ActionModify = 11,
        ActionPurge = 12,
        ActionRetire = 13,
        ActionUnknown = 14
    }

    public enum AgentType
    {
        Normal,
        Dark,
        Cluster,
        BelvenexAgent
    }

    public enum AgentUpgradeStep
    {
        None,
        Upgrading
    }

    public enum BPALicenses_t
    {
    }

    public enum CountLimitationType
    {
        ConcurrentTasks
    }

    public enum DataStoreType
    {
        Default
    }

    public enum EventSubscriptionTypes
    {
        All
    }

    public enum EventTypes
    {
        ServerEvent,
        AuditEvent,
        ExecutionEvent
    }

    public enum ItemPermissionType
    {
        Read,
        Write,
        Run
    }

    public enum LinkType
    {
        NormalLink
    }

    public enum PriorityAction
    {
        Wait
    }

    public enum ServerInfoTypes
    {
        WorkflowInstanceInfo,
        InstanceCount,
        RealTimeExecutionInfo
    }

    public enum SystemPermissionType
    {
        Default
    }

    public enum TableToTrim
    {
        Default
    }

    public enum TaskFailureAction
    {
        Continue
    }

    public enum TaskIsolationOverrideType
    {
        None
    }

    public enum VersioningBehavior
    {
        Default
    }

    public enum WorkFlowItemExecutionStatus
    {
        Running,
        Waiting,
        Stuck,
        Succeeded,
        Failed,
        Locked,
        TimedOut,
        PartialSuccess
    }

    /// <summary>
    /// Kind of a trigger; each trigger class reports its own.
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// No explicit values are given here, so Process is 0 and an unset trigger type reads as
        /// Process.
        /// </summary>
        Process,
        Key,
        Schedule,
        EventLog,
        File,
        Idle,
        Startup,
        Performance,
        Service,
        SNMP,
        Window,
        WMI,
        Database,
        SharePoint,
        Email
    }
}
