/*
 * Messages from notifications through running workflows. Each NotifyOf request carries one piece
 * of event data: an agent event, a logged event, a license change, a metrics report, a triggering
 * switch or changed variables. The other types pair requests with ResponseMessageBase replies for
 * sessions, pausing and resuming, existence and queue queries, forecasts, renaming, snapshot
 * restore, and running tasks and workflows. Several of those replies add nothing to the inherited
 * result fields.
 */
using System;
using System.Collections.Generic;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Importing;
using BelveNex.Messages.WCF.Metrics;

namespace BelveNex.Messages.WCF
{
    /// <summary>
    /// AgentEvent states which AgentEventType occurred. AgentID and Message are plain strings
    /// alongside it.
    /// </summary>
    public class NotifyOfAgentEventRequestMessage : MessageBase
    {
        public AgentEventType AgentEvent { get; set; }
        public string AgentID { get; set; }
        public string Message { get; set; }
    }

    public class NotifyOfExecutionEventLoggedRequestMessage : MessageBase
    {
        public RunningWorkflowItemInstanceInfo Info { get; set; }
    }

    public class NotifyOfGeneralEventLoggedRequestMessage : MessageBase
    {
        public GeneralEventConstruct GeneralEvent { get; set; }
    }

    public class NotifyOfLicenseChangedRequestMessage : MessageBase
    {
        public LicenseKeyInfo LicenseKeyInfo { get; set; }
    }

    /// <summary>
    /// MetricsSource states which kind of server reported the figures in Metrics. ProcessMetrics is
    /// included in GetKnownTypes so that this member can be serialized.
    /// </summary>
    public class NotifyOfMetricsReportedRequestMessage : MessageBase
    {
        public MetricsSource MetricsSource { get; set; }
        public ProcessMetrics Metrics { get; set; }
    }

    public class NotifyOfTriggeringToggleRequestMessage : MessageBase
    {
        public bool TriggeringEnabled { get; set; }
    }

    /// <summary>
    /// The variable data travels as one string, and nothing in this class checks its content.
    /// </summary>
    public class NotifyOfVariablesChangedRequestMessage : MessageBase
    {
        public string VariableDataBase64Serialization { get; set; }
    }

    /// <summary>
    /// Username and Password travel as plain string properties of the request.
    /// </summary>
    public class OpenSessionRequestMessage : MessageBase
    {
        public string ClientID { get; set; }
        public string ClientName { get; set; }
        public ClientType ClientType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Holds its own AuthenticationResultCode beside the inherited AuthenticationResult. Both start
    /// at Success, so a reply that sets neither reads Success in both.
    /// </summary>
    public class OpenSessionResponseMessage : ResponseMessageBase
    {
        public AuthenticationResult AuthenticationResultCode { get; set; }
        public int Version { get; set; }
        public int UsedAccessLicenses { get; set; }
        public int TotalAccessLicenses { get; set; }
    }

    public class PauseWorkflowRequestMessage : MessageBase
    {
        public string InstanceID { get; set; }
    }

    public class PauseWorkflowResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// Unlike PauseWorkflowRequestMessage with its single InstanceID, this request takes two ID
    /// lists, and both are empty on a new request.
    /// </summary>
    public class PauseWorkflowItemsRequestMessage : MessageBase
    {
        public PauseWorkflowItemsRequestMessage()
        {
            WorkflowInstanceIDs = new List<string>();
            WorkflowItemInstanceIDs = new List<string>();
        }

        public List<string> WorkflowInstanceIDs { get; set; }
        public List<string> WorkflowItemInstanceIDs { get; set; }
    }

    public class PauseWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    public class QueryDoTablesExistRequestMessage : MessageBase
    {
        public string CurrentConnectionString { get; set; }
        public DataStoreType CurrentDataStoreType { get; set; }
        public string PreviousConnectionString { get; set; }
        public DataStoreType PreviousDataStoreType { get; set; }
    }

    /// <summary>
    /// Echoes the four store fields and adds two flags, CouldConnectToDatastore and Result, both of
    /// which are false until set.
    /// </summary>
    public class QueryDoTablesExistResponseMessage : ResponseMessageBase
    {
        public string CurrentConnectionString { get; set; }
        public DataStoreType CurrentDataStoreType { get; set; }
        public string PreviousConnectionString { get; set; }
        public DataStoreType PreviousDataStoreType { get; set; }
        public bool CouldConnectToDatastore { get; set; }
        public bool Result { get; set; }
    }

    public class QueryDoesObjectExistRequestMessage : MessageBase
    {
        public string FolderID { get; set; }
        public ConstructType Type { get; set; }
        public string Name { get; set; }
    }

    public class QueryDoesObjectExistResponseMessage : ResponseMessageBase
    {
        public bool Result { get; set; }
    }

    public class QueryMessageQueueRequestMessage : MessageBase
    {
        public DateTime LastChecked { get; set; }
        public string LastMessageID { get; set; }
    }

    public class QueryMessageQueueResponseMessage : ResponseMessageBase
    {
    }

    public class QueryScheduleForecastRequestMessage : MessageBase
    {
        public List<string> ConstructIDs { get; set; }
        public DateTime EndPeriod { get; set; }
        public DateTime BeginPeriod { get; set; }
    }

    public class QueryScheduleForecastResponseMessage : ResponseMessageBase
    {
        public List<ExecutionEventConstruct> ExecutionEvents { get; set; }
    }

    public class RemoveWorkflowBreakpointResponseMessage : ResponseMessageBase
    {
    }

    public class RenameConstructRequestMessage : MessageBase
    {
        public string ConstructID { get; set; }
        public string NewName { get; set; }
    }

    public class RenameConstructResponseMessage : ResponseMessageBase
    {
        public AutomationObjectInfoConstruct ConstructInfo { get; set; }
    }

    /// <summary>
    /// Takes all the import fields of ImportPackagesRequestMessage plus ConstructID and SnapshotID.
    /// As in that request, only PackagesXml starts filled.
    /// </summary>
    public class RestoreSnapshotRequestMessage : MessageBase
    {
        public RestoreSnapshotRequestMessage()
        {
            PackagesXml = new List<string>();
        }

        public ConstructType FolderContentsType { get; set; }
        public string FolderID { get; set; }
        public List<ImportConflict> ImportConflicts { get; set; }
        public bool IsPreviousVersion { get; set; }
        public List<string> PackagesXml { get; set; }
        public string ConstructID { get; set; }
        public string SnapshotID { get; set; }
    }

    /// <summary>
    /// As in the import reply, ImportConflicts starts empty and Packages starts null.
    /// </summary>
    public class RestoreSnapshotResponseMessage : ResponseMessageBase
    {
        public RestoreSnapshotResponseMessage()
        {
            ImportConflicts = new List<ImportConflict>();
        }

        public List<ImportConflict> ImportConflicts { get; set; }
        public List<string> Packages { get; set; }
    }

    public class ResumeFailedWorkflowResponseMessage : ResponseMessageBase
    {
    }

    public class ResumeWorkflowRequestMessage : MessageBase
    {
        public string InstanceID { get; set; }
    }

    public class ResumeWorkflowResponseMessage : ResponseMessageBase
    {
    }

    public class ResumeWorkflowItemsRequestMessage : MessageBase
    {
        public ResumeWorkflowItemsRequestMessage()
        {
            WorkflowInstanceIDs = new List<string>();
            WorkflowItemInstanceIDs = new List<string>();
        }

        public List<string> WorkflowInstanceIDs { get; set; }
        public List<string> WorkflowItemInstanceIDs { get; set; }
    }

    public class ResumeWorkflowItemsResponseMessage : ResponseMessageBase
    {
    }

    public class RunProcessesResponseMessage : ResponseMessageBase
    {
    }

    /// <summary>
    /// TaskIDs starts empty, while the reply's PathsOfNonuniqueTasks starts null.
    /// </summary>
    public class RunTasksRequestMessage : MessageBase
    {
        public RunTasksRequestMessage()
        {
            TaskIDs = new List<string>();
        }

        public List<string> TaskIDs { get; set; }
    }

    public class RunTasksResponseMessage : ResponseMessageBase
    {
        public List<string> PathsOfNonuniqueTasks { get; set; }
    }

    /// <summary>
    /// Names the workflow by WorkFlowID, WorkFlowPath and WorkFlowName, or carries a
    /// WorkFlowConstruct in LocalWorkflow with UseLocalWorkflow as a separate flag. Breakpoints
    /// maps a string key to a list of WorkflowBreakpoint. Breakpoints and StartingItemIDs both
    /// start null, since no constructor fills them.
    /// </summary>
    public class RunWorkflowRequestMessage : MessageBase
    {
        public string WorkFlowID { get; set; }
        public string WorkFlowPath { get; set; }
        public string WorkFlowName { get; set; }
        public WorkFlowConstruct LocalWorkflow { get; set; }
        public bool UseLocalWorkflow { get; set; }
        public Dictionary<string, List<WorkflowBreakpoint>> Breakpoints { get; set; }
        public List<string> StartingItemIDs { get; set; }
        public bool ResumeFromFailure { get; set; }
    }

    public class RunWorkflowResponseMessage : ResponseMessageBase
    {
        public List<string> PathsOfNonuniqueWorkflows { get; set; }
    }
}
