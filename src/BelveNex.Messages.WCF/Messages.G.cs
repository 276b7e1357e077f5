using System.Collections;
using System.Collections.Generic;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;

namespace BelveNex.Messages.WCF
{
    public class GetAllAgentGroupsRequestMessage : MessageBase
    {
    }

    public class GetAllAgentGroupsResponseMessage : ResponseMessageBase
    {
        public List<AgentGroupConstruct> AgentGroups { get; set; }
    }

    public class GetAllAgentsRequestMessage : MessageBase
    {
    }

    public class GetAllAgentsResponseMessage : ResponseMessageBase
    {
        public List<AgentConstruct> Agents { get; set; }
    }

    public class GetAllConnectedAgentsRequestMessage : MessageBase
    {
    }

    public class GetAllConnectedAgentsResponseMessage : ResponseMessageBase
    {
        public List<ConnectionInformation> ConnectionInformationList { get; set; }
    }

    public class GetAllFoldersRequestMessage : MessageBase
    {
    }

    public class GetAllFoldersResponseMessage : ResponseMessageBase
    {
        public List<AutomationObjectInfoConstruct> Folders { get; set; }
    }

    public class GetAllRepositoryContentsRequestMessage : MessageBase
    {
    }

    public class GetAllRepositoryContentsResponseMessage : ResponseMessageBase
    {
        public List<AutomationObjectInfoConstruct> Contents { get; set; }
    }

    public class GetAllRunningProcessesRequestMessage : MessageBase
    {
    }

    public class GetAllRunningProcessesResponseMessage : ResponseMessageBase
    {
        public List<RunningWorkflowItemInstanceInfo> RunningProcesses { get; set; }
    }

    public class GetAllRunningTasksRequestMessage : MessageBase
    {
    }

    public class GetAllRunningTasksResponseMessage : ResponseMessageBase
    {
        public List<RunningWorkflowItemInstanceInfo> RunningTasks { get; set; }
    }

    public class GetAllRunningWorkflowsRequestMessage : MessageBase
    {
    }

    public class GetAllRunningWorkflowsResponseMessage : ResponseMessageBase
    {
        public List<RunningWorkflowItemInstanceInfo> RunningWorkflows { get; set; }
    }

    public class GetAllUserGroupsRequestMessage : MessageBase
    {
    }

    public class GetAllUserGroupsResponseMessage : ResponseMessageBase
    {
        public GetAllUserGroupsResponseMessage()
        {
            UserGroups = new List<UserGroupConstruct>();
        }

        public List<UserGroupConstruct> UserGroups { get; set; }
    }

    public class GetAllUsersRequestMessage : MessageBase
    {
    }

    public class GetAllUsersResponseMessage : ResponseMessageBase
    {
        public List<UserConstruct> Users { get; set; }
    }

    public class GetDifferenceReportRequestMessage : MessageBase
    {
        public string Snapshot1ID { get; set; }
        public string Snapshot2ID { get; set; }
    }

    public class GetDifferenceReportResponseMessage : ResponseMessageBase
    {
        public string DifferenceReport { get; set; }
    }

    public class GetExecutedConstructsEventsRequestMessage : MessageBase
    {
        public long PageSize { get; set; }
        public string WhereClause { get; set; }
        public long MinimumIndex { get; set; }
    }

    public class GetExecutedConstructsEventsResponseMessage : ResponseMessageBase
    {
        public List<ExecutionEventConstruct> ExecutionEvents { get; set; }
    }

    public class GetFolderContentsRequestMessage : MessageBase
    {
        public string FolderID { get; set; }
        public ConstructType ConstructType { get; set; }
    }

    public class GetFolderContentsResponseMessage : ResponseMessageBase
    {
        public List<AutomationObjectInfoConstruct> Contents { get; set; }
    }

    public class GetLicenseKeyInfoRequestMessage : MessageBase
    {
    }

    public class GetLicenseKeyInfoResponseMessage : ResponseMessageBase
    {
        public ArrayList LicenseKeyInfos { get; set; }
        public string TrialRequestNotice { get; set; }
    }

    public class GetLogEventsRequestMessage : MessageBase
    {
        public long PageSize { get; set; }
        public string WhereClause { get; set; }
        public long MinimumIndex { get; set; }
    }

    public class GetLogEventsResponseMessage : ResponseMessageBase
    {
        public List<GeneralEventConstruct> GeneralEvents { get; set; }
    }

    public class GetRecycleBinContentsRequestMessage : MessageBase
    {
        public ConstructType ConstructType { get; set; }
    }

    public class GetRecycleBinContentsResponseMessage : ResponseMessageBase
    {
        public List<SnapshotInfoConstruct> Contents { get; set; }
    }

    public class GetReportForAgentRequestMessage : MessageBase
    {
        public string AgentID { get; set; }
    }

    public class GetReportForAgentResponseMessage : ResponseMessageBase
    {
        public AgentConstruct Agent { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInAgentPath { get; set; }
        public ExecutionEventConstruct LatestTaskEvent { get; set; }
        public AutomationObjectInfoConstruct LatestTaskInfo { get; set; }
        public ExecutionEventConstruct LatestTriggerEvent { get; set; }
        public AutomationObjectInfoConstruct LatestTriggerInfo { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
        public List<AutomationObjectInfoConstruct> TaskInfos { get; set; }
        public List<AutomationObjectInfoConstruct> TriggerInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; }
    }

    public class GetReportForAgentGroupRequestMessage : MessageBase
    {
        public string AgentGroupID { get; set; }
    }

    public class GetReportForAgentGroupResponseMessage : ResponseMessageBase
    {
        public AgentGroupConstruct AgentGroup { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInAgentGroupPath { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
        public List<AutomationObjectInfoConstruct> TaskInfos { get; set; }
        public List<AutomationObjectInfoConstruct> TriggerInfos { get; set; }
    }

    public class GetReportForProcessRequestMessage : MessageBase
    {
        public string ProcessID { get; set; }
    }

    public class GetReportForProcessResponseMessage : ResponseMessageBase
    {
        public ProcessConstruct Process { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInTaskPath { get; set; }
        public ExecutionEventConstruct LatestEvent { get; set; }
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; }
    }

    public class GetReportForTaskRequestMessage : MessageBase
    {
        public string TaskID { get; set; }
    }

    public class GetReportForTaskResponseMessage : ResponseMessageBase
    {
        public TaskConstruct Task { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInTaskPath { get; set; }
        public ExecutionEventConstruct LatestEvent { get; set; }
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; }
    }

    public class GetReportForTriggerRequestMessage : MessageBase
    {
        public string TriggerID { get; set; }
    }

    public class GetReportForTriggerResponseMessage : ResponseMessageBase
    {
        public TriggerConstruct Trigger { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInTriggerPath { get; set; }
        public ExecutionEventConstruct LatestEvent { get; set; }
        public AutomationObjectInfoConstruct LatestAgentInfo { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentInfos { get; set; }
        public List<AutomationObjectInfoConstruct> AgentGroupInfos { get; set; }
    }

    public class GetReportForUserRequestMessage : MessageBase
    {
        public string UserID { get; set; }
    }

    public class GetReportForUserResponseMessage : ResponseMessageBase
    {
        public UserConstruct User { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInUserPath { get; set; }
        public List<AutomationObjectInfoConstruct> UserGroupInfos { get; set; }
    }

    public class GetReportForWorkflowRequestMessage : MessageBase
    {
        public string WorkflowID { get; set; }
    }

    public class GetReportForWorkflowResponseMessage : ResponseMessageBase
    {
        public WorkFlowConstruct Workflow { get; set; }
        public List<AutomationObjectInfoConstruct> FoldersInWorkflowPath { get; set; }
        public ExecutionEventConstruct LatestEvent { get; set; }
        public List<AutomationObjectInfoConstruct> WorkflowInfos { get; set; }
    }

    public class GetSnapshotRequestMessage : MessageBase
    {
        public string SnapshotID { get; set; }
    }

    public class GetSnapshotResponseMessage : ResponseMessageBase
    {
        public SnapshotConstruct Snapshot { get; set; }
    }

    public class GetSnapshotInfosRequestMessage : MessageBase
    {
        public string ConstructID { get; set; }
    }

    public class GetSnapshotInfosResponseMessage : ResponseMessageBase
    {
        public List<SnapshotInfoConstruct> SnapshotInfos { get; set; }
    }

    public class GetTrialLicenseKeyRequestMessage : MessageBase
    {
    }

    public class GetTrialLicenseKeyResponseMessage : ResponseMessageBase
    {
        public string TrialLicenseKey { get; set; }
    }
}
