/*
 * Declares the WCF service contract that the client calls on the management server. The
 * CallbackContract attribute makes it duplex, so a binding that supports callbacks is needed, and
 * the server answers one-way calls by invoking IBPAManagementClient on the same channel. There are
 * two kinds of operation: a few request-reply calls, where the caller waits for the server's
 * return value or fault, and many one-way …Async calls that give the caller no result. For a
 * one-way call, the outcome arrives later through the client callback with the matching Response
 * name. OpenSessionRequestAsync and CloseSessionRequest take no SessionID; every other operation
 * passes one after its request message.
 */
using System.ServiceModel;
using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Client
{
    /// <summary>Service contract of the management server; replies come back through IBPAManagementClient.</summary>
    [ServiceContract(CallbackContract = typeof(IBPAManagementClient))]
    public interface IBPAManagementServer
    {
        #region Request-reply operations
        /// <summary>
        /// This call is request-reply even though it returns void. The caller waits until the
        /// server finishes and receives any fault, unlike the one-way calls below. It passes no
        /// SessionID, so anything that identifies the session has to travel inside
        /// CloseSessionRequestMessage.
        /// </summary>
        [OperationContract]
        void CloseSessionRequest(CloseSessionRequestMessage Request);

        /// <summary>
        /// Returns the copy result directly, so the caller blocks for the whole operation and is
        /// bound by the binding's send timeout. The client contract also declares
        /// CopyConstructsResponseAsync, which takes this same type.
        /// </summary>
        [OperationContract]
        CopyConstructsResponseMessage CopyConstructsRequest(CopyConstructsRequestMessage Request, string SessionID);

        /// <summary>
        /// Has a one-way twin, GetLicenseKeyInfoRequestAsync, with the same request type. WCF
        /// requires unique operation names, so the twins must keep their different names and must
        /// not be made into overloads.
        /// </summary>
        [OperationContract]
        GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequest(GetLicenseKeyInfoRequestMessage Request, string SessionID);

        /// <summary>
        /// The four Modify… request-reply calls from here each have a one-way …RequestAsync twin
        /// further down. Each returns directly the same response type that the twin's callback
        /// delivers.
        /// </summary>
        [OperationContract]
        ModifyItemExclusionsResponseMessage ModifyItemExclusionsRequest(ModifyItemExclusionsRequestMessage Request, string SessionID);

        [OperationContract]
        ModifyServerPropertiesResponseMessage ModifyServerPropertiesRequest(ModifyServerPropertiesRequestMessage Request, string SessionID);

        /// <summary>
        /// Caller waits for ModifyTaskResponseMessage as the return value. ModifyTaskRequestAsync
        /// sends the same request without waiting, and its result goes through the client's
        /// ModifyTaskResponseAsync.
        /// </summary>
        [OperationContract]
        ModifyTaskResponseMessage ModifyTaskRequest(ModifyTaskRequestMessage Request, string SessionID);

        [OperationContract]
        ModifyWorkflowResponseMessage ModifyWorkflowRequest(ModifyWorkflowRequestMessage Request, string SessionID);

        /// <summary>
        /// Request-reply resume. The client contract's ResumeWorkflowResponseAsync takes the same
        /// ResumeWorkflowResponseMessage, while ResumeWorkflowItemsRequestAsync below is one-way.
        /// </summary>
        [OperationContract]
        ResumeWorkflowResponseMessage ResumeWorkflowRequest(ResumeWorkflowRequestMessage Request, string SessionID);
        #endregion

        #region One-way operations
        /// <summary>
        /// One-way, with no SessionID, so the client learns whether the session opened only when
        /// the server calls OpenSessionResponseAsync. From this operation on, each call is one-way
        /// and passes the SessionID after its message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OpenSessionRequestAsync(OpenSessionRequestMessage Request);

        /// <summary>
        /// SessionID is a separate operation parameter, not part of the message. By default its
        /// name and position belong to the message body, so both ends must keep them the same.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ApplyLicenseKeyRequestAsync(ApplyLicenseKeyRequestMessage Request, string SessionID);

        /// <summary>
        /// Result comes back through CreateDatabaseTablesResponseAsync. Because this call is
        /// one-way, a server-side exception is not reported to the caller here.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CreateDatabaseTablesRequestAsync(CreateDatabaseTablesRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void DeleteSnapshotRequestAsync(DeleteSnapshotRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void DeleteSnapshotsRequestAsync(DeleteSnapshotsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ExportConstructsRequestAsync(ExportConstructsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllAgentGroupsRequestAsync(GetAllAgentGroupsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllAgentsRequestAsync(GetAllAgentsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllConnectedAgentsRequestAsync(GetAllConnectedAgentsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllFoldersRequestAsync(GetAllFoldersRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllRepositoryContentsRequestAsync(GetAllRepositoryContentsRequestMessage Request, string SessionID);

        /// <summary>
        /// Counterpart callback is GetAllRunningWorkflowsResponseAsync. The client contract also
        /// has callbacks for running tasks and processes, which have no request declared in this
        /// contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetAllRunningWorkflowsRequestAsync(GetAllRunningWorkflowsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllUserGroupsRequestAsync(GetAllUserGroupsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetAllUsersRequestAsync(GetAllUsersRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetDifferenceReportRequestAsync(GetDifferenceReportRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetExecutedConstructsEventsRequestAsync(GetExecutedConstructsEventsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetFolderContentsRequestAsync(GetFolderContentsRequestMessage Request, string SessionID);

        /// <summary>
        /// One-way twin of GetLicenseKeyInfoRequest. Its result is delivered through
        /// GetLicenseKeyInfoResponseAsync instead of as a return value.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetLicenseKeyInfoRequestAsync(GetLicenseKeyInfoRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetLogEventsRequestAsync(GetLogEventsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetRecycleBinContentsRequestAsync(GetRecycleBinContentsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForAgentGroupRequestAsync(GetReportForAgentGroupRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForAgentRequestAsync(GetReportForAgentRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForProcessRequestAsync(GetReportForProcessRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForTaskRequestAsync(GetReportForTaskRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForTriggerRequestAsync(GetReportForTriggerRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForUserRequestAsync(GetReportForUserRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetReportForWorkflowRequestAsync(GetReportForWorkflowRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetSnapshotInfosRequestAsync(GetSnapshotInfosRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetSnapshotRequestAsync(GetSnapshotRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void GetTrialLicenseKeyRequestAsync(GetTrialLicenseKeyRequestMessage Request, string SessionID);

        /// <summary>
        /// Import outcome returns through ImportPackagesResponseAsync, so the caller continues
        /// right after sending and must handle the result when the callback arrives.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ImportPackagesRequestAsync(ImportPackagesRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void MigrateFromPreviousToCurrentDataStoreRequestAsync(MigrateFromPreviousToCurrentDataStoreRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentGroupRequestAsync(ModifyAgentGroupRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentPropertiesRequestAsync(ModifyAgentPropertiesRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentRequestAsync(ModifyAgentRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyApiPermissionsRequestAsync(ModifyApiPermissionsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyConstructInfosRequestAsync(ModifyConstructInfosRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyConstructsRequestAsync(ModifyConstructsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyCredentialsRequestAsync(ModifyCredentialsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyEventSubscriptionRequestAsync(ModifyEventSubscriptionRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyFolderRequestAsync(ModifyFolderRequestMessage Request, string SessionID);

        /// <summary>
        /// One-way twin of ModifyItemExclusionsRequest, with the result delivered through
        /// ModifyItemExclusionsResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyItemExclusionsRequestAsync(ModifyItemExclusionsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyItemPermissionsRequestAsync(ModifyItemPermissionsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyProcessRequestAsync(ModifyProcessRequestMessage Request, string SessionID);

        /// <summary>
        /// One-way twin of ModifyServerPropertiesRequest, with the result delivered through
        /// ModifyServerPropertiesResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyServerPropertiesRequestAsync(ModifyServerPropertiesRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifySystemPermissionsRequestAsync(ModifySystemPermissionsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyTaskPropertiesRequestAsync(ModifyTaskPropertiesRequestMessage Request, string SessionID);

        /// <summary>
        /// One-way twin of ModifyTaskRequest. It sends the same ModifyTaskRequestMessage, and the
        /// reply comes through the client callback instead.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyTaskRequestAsync(ModifyTaskRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyTriggerRequestAsync(ModifyTriggerRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyUserGroupRequestAsync(ModifyUserGroupRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyUserRequestAsync(ModifyUserRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyVaultConnectionsRequestAsync(ModifyVaultConnectionsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowItemPropertiesRequestAsync(ModifyWorkflowItemPropertiesRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowPropertiesRequestAsync(ModifyWorkflowPropertiesRequestMessage Request, string SessionID);

        /// <summary>
        /// One-way twin of ModifyWorkflowRequest, with the reply delivered through
        /// ModifyWorkflowResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowRequestAsync(ModifyWorkflowRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void MoveConstructsRequestAsync(MoveConstructsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void PauseWorkflowItemsRequestAsync(PauseWorkflowItemsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void PauseWorkflowRequestAsync(PauseWorkflowRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void QueryDoTablesExistRequestAsync(QueryDoTablesExistRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void QueryDoesObjectExistRequestAsync(QueryDoesObjectExistRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void QueryMessageQueueRequestAsync(QueryMessageQueueRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void QueryScheduleForecastRequestAsync(QueryScheduleForecastRequestMessage Request, string SessionID);

        /// <summary>
        /// Singular Construct, unlike the plural Move and Copy operations. It answers through
        /// RenameConstructResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RenameConstructRequestAsync(RenameConstructRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void RestoreSnapshotRequestAsync(RestoreSnapshotRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ResumeWorkflowItemsRequestAsync(ResumeWorkflowItemsRequestMessage Request, string SessionID);

        /// <summary>
        /// Plural Tasks, while RunWorkflowRequestAsync below is singular. Each name must match its
        /// callback, RunTasksResponseAsync or RunWorkflowResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RunTasksRequestAsync(RunTasksRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void RunWorkflowRequestAsync(RunWorkflowRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void SearchRequestAsync(SearchRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void StopWorkflowItemsRequestAsync(StopWorkflowItemsRequestMessage Request, string SessionID);

        /// <summary>
        /// Plural Workflows, paired with StopWorkflowsResponseAsync. Stopping individual items goes
        /// through StopWorkflowItemsRequestAsync above.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StopWorkflowsRequestAsync(StopWorkflowsRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void TestConnectionToDataStoreRequestAsync(TestConnectionToDataStoreRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void TrimLoggingTableRequestAsync(TrimLoggingTableRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void TrimRevisionRequestAsync(TrimRevisionRequestMessage Request, string SessionID);

        /// <summary>
        /// Counterpart callback is UpdateRevisionResponseAsync. TrimRevisionRequestAsync above
        /// answers through its own TrimRevisionResponseAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateRevisionRequestAsync(UpdateRevisionRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void UpgradeAgentRequestAsync(UpgradeAgentRequestMessage Request, string SessionID);

        [OperationContract(IsOneWay = true)]
        void ValidateItemPermissionRequestAsync(ValidateItemPermissionRequestMessage Request, string SessionID);

        /// <summary>
        /// Last one-way operation. Its result reaches the client through
        /// ValidateSystemPermissionResponseAsync, like ValidateItemPermissionRequestAsync does
        /// through its own callback.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ValidateSystemPermissionRequestAsync(ValidateSystemPermissionRequestMessage Request, string SessionID);
        #endregion
    }
}
