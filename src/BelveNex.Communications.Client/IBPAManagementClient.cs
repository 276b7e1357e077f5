/*
 * Declares the callback half of a WCF duplex conversation: the server calls these methods on the
 * client's callback object over the channel the client opened through IBPAManagementServer. Every
 * operation is one-way and returns void, so the server gets neither a result nor an error back
 * from the client and does not wait for a reply. Most methods carry the result of an earlier
 * client request whose name differs by Response in place of Request. The Notify… methods and
 * CloseSessionRequestAsync are started by the server itself. Method and parameter names make up
 * the wire contract, so both ends must change together.
 */
using System.ServiceModel;
using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Client
{
    /// <summary>Callback contract: replies and notifications the server sends to the client.</summary>
    public interface IBPAManagementClient
    {
        /// <summary>
        /// Reply to the server's OpenSessionRequestAsync. WCF accepts IsOneWay only on methods that
        /// return void, so giving any callback here a return value makes the contract fail when the
        /// channel is built. OpenSessionRequestAsync and the request-reply CloseSessionRequest are
        /// the only two server operations without a SessionID argument; every other server call
        /// passes one.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OpenSessionResponseAsync(OpenSessionResponseMessage Response);

        /// <summary>
        /// This is the only callback here with no parameter, so it can signal only that the close
        /// finished, with no message to carry a status or error.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CloseSessionResponseAsync();

        /// <summary>
        /// Arrives separately from ModifyFolderRequestAsync, which returns to the caller without a
        /// result. The client must take the outcome from this callback on its callback object, not
        /// from a return value.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyFolderResponseAsync(ModifyFolderResponseMessage Response);

        /// <summary>
        /// The same message type can also come back directly as the return value of the server's
        /// request-reply ModifyTaskRequest. This callback is the counterpart of the one-way
        /// ModifyTaskRequestAsync.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyTaskResponseAsync(ModifyTaskResponseMessage Response);

        /// <summary>
        /// By default WCF uses the parameter name, here Response, as an element name in the message
        /// body. Renaming it on only one side breaks deserialization of the argument.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyTriggerResponseAsync(ModifyTriggerResponseMessage Response);

        /// <summary>
        /// Counterpart of ModifyWorkflowRequestAsync. The server also declares the request-reply
        /// ModifyWorkflowRequest, which returns this message type directly.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowResponseAsync(ModifyWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyProcessResponseAsync(ModifyProcessResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentResponseAsync(ModifyAgentResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentGroupResponseAsync(ModifyAgentGroupResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyUserResponseAsync(ModifyUserResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyUserGroupResponseAsync(ModifyUserGroupResponseMessage Response);

        /// <summary>
        /// Counterpart of ModifyServerPropertiesRequestAsync. The request-reply
        /// ModifyServerPropertiesRequest returns the same type directly.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyServerPropertiesResponseAsync(ModifyServerPropertiesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowPropertiesResponseAsync(ModifyWorkflowPropertiesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyTaskPropertiesResponseAsync(ModifyTaskPropertiesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyAgentPropertiesResponseAsync(ModifyAgentPropertiesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyWorkflowItemPropertiesResponseAsync(ModifyWorkflowItemPropertiesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyItemPermissionsResponseAsync(ModifyItemPermissionsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifySystemPermissionsResponseAsync(ModifySystemPermissionsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyApiPermissionsResponseAsync(ModifyApiPermissionsResponseMessage Response);

        /// <summary>
        /// Counterpart of ModifyItemExclusionsRequestAsync. The request-reply
        /// ModifyItemExclusionsRequest returns the same message type directly.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ModifyItemExclusionsResponseAsync(ModifyItemExclusionsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllFoldersResponseAsync(GetAllFoldersResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetFolderContentsResponseAsync(GetFolderContentsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllRepositoryContentsResponseAsync(GetAllRepositoryContentsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllConnectedAgentsResponseAsync(GetAllConnectedAgentsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllAgentsResponseAsync(GetAllAgentsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllAgentGroupsResponseAsync(GetAllAgentGroupsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllUsersResponseAsync(GetAllUsersResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllUserGroupsResponseAsync(GetAllUserGroupsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetLogEventsResponseAsync(GetLogEventsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetExecutedConstructsEventsResponseAsync(GetExecutedConstructsEventsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void MoveConstructsResponseAsync(MoveConstructsResponseMessage Response);

        /// <summary>
        /// On the server contract, copying is declared as the request-reply CopyConstructsRequest,
        /// which returns this same message type directly to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CopyConstructsResponseAsync(CopyConstructsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void RenameConstructResponseAsync(RenameConstructResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyConstructInfosResponseAsync(ModifyConstructInfosResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyConstructsResponseAsync(ModifyConstructsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void DeleteConstructsResponseAsync(DeleteConstructsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ExportConstructsResponseAsync(ExportConstructsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ImportPackagesResponseAsync(ImportPackagesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void RunTasksResponseAsync(RunTasksResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void RunProcessesResponseAsync(RunProcessesResponseMessage Response);

        /// <summary>
        /// Singular Workflow here, matching the server's RunWorkflowRequestAsync. The tasks variant
        /// above is plural, so the two names cannot be swapped when pairing requests with replies.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RunWorkflowResponseAsync(RunWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void StopWorkflowsResponseAsync(StopWorkflowsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void StopAllWorkflowsResponseAsync(StopAllWorkflowsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void StopWorkflowItemsResponseAsync(StopWorkflowItemsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void PauseWorkflowResponseAsync(PauseWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void PauseWorkflowItemsResponseAsync(PauseWorkflowItemsResponseMessage Response);

        /// <summary>
        /// The server contract declares ResumeWorkflowRequest as request-reply, returning this
        /// message type directly. This callback is the asynchronous path for the same message type.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ResumeWorkflowResponseAsync(ResumeWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ResumeWorkflowItemsResponseAsync(ResumeWorkflowItemsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ResumeFailedWorkflowResponseAsync(ResumeFailedWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void StepWorkflowItemResponseAsync(StepWorkflowItemResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void AddWorkflowBreakpointResponseAsync(AddWorkflowBreakpointResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void RemoveWorkflowBreakpointResponseAsync(RemoveWorkflowBreakpointResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllRunningWorkflowsResponseAsync(GetAllRunningWorkflowsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllRunningTasksResponseAsync(GetAllRunningTasksResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetAllRunningProcessesResponseAsync(GetAllRunningProcessesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyEventSubscriptionResponseAsync(ModifyEventSubscriptionResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForTaskResponseAsync(GetReportForTaskResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForProcessResponseAsync(GetReportForProcessResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForWorkflowResponseAsync(GetReportForWorkflowResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForTriggerResponseAsync(GetReportForTriggerResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForAgentResponseAsync(GetReportForAgentResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForAgentGroupResponseAsync(GetReportForAgentGroupResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetReportForUserResponseAsync(GetReportForUserResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void QueryDoesObjectExistResponseAsync(QueryDoesObjectExistResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void TrimLoggingTableResponseAsync(TrimLoggingTableResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void QueryDoTablesExistResponseAsync(QueryDoTablesExistResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void CreateDatabaseTablesResponseAsync(CreateDatabaseTablesResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void MigrateFromPreviousToCurrentDataStoreResponseAsync(MigrateFromPreviousToCurrentDataStoreResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void TestConnectionToDataStoreResponseAsync(TestConnectionToDataStoreResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ValidateItemPermissionResponseAsync(ValidateItemPermissionResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ValidateSystemPermissionResponseAsync(ValidateSystemPermissionResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void QueryScheduleForecastResponseAsync(QueryScheduleForecastResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void QueryMessageQueueResponseAsync(QueryMessageQueueResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void SearchResponseAsync(SearchResponseMessage Response);

        /// <summary>
        /// The server starts this exchange, which is why the parameter is a Request message named
        /// Request. Because the call is one-way, the server learns nothing about whether the client
        /// handled the notification or threw.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyOfAgentEventRequestAsync(NotifyOfAgentEventRequestMessage Request);

        [OperationContract(IsOneWay = true)]
        void NotifyOfExecutionEventLoggedRequestAsync(NotifyOfExecutionEventLoggedRequestMessage Request);

        [OperationContract(IsOneWay = true)]
        void NotifyOfGeneralEventLoggedRequestAsync(NotifyOfGeneralEventLoggedRequestMessage Request);

        [OperationContract(IsOneWay = true)]
        void NotifyOfVariablesChangedRequestAsync(NotifyOfVariablesChangedRequestMessage Request);

        [OperationContract(IsOneWay = true)]
        void NotifyOfLicenseChangedRequestAsync(NotifyOfLicenseChangedRequestMessage Request);

        [OperationContract(IsOneWay = true)]
        void NotifyOfMetricsReportedRequestAsync(NotifyOfMetricsReportedRequestMessage Request);

        /// <summary>
        /// The last of the Notify… callbacks. Each one passes its RequestMessage type straight to
        /// the client, with no response type defined for it in either contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyOfTriggeringToggleRequestAsync(NotifyOfTriggeringToggleRequestMessage Request);

        /// <summary>
        /// Server-initiated close. It is distinct from the client-to-server CloseSessionRequest,
        /// which is request-reply, but it takes the same CloseSessionRequestMessage type.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CloseSessionRequestAsync(CloseSessionRequestMessage Request);

        /// <summary>
        /// DeleteSnapshotResponseAsync and DeleteSnapshotsResponseAsync are separate WCF operations
        /// because their names differ. Each answers the request with the matching singular or
        /// plural name, so neither stands in for the other.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeleteSnapshotResponseAsync(DeleteSnapshotResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void DeleteSnapshotsResponseAsync(DeleteSnapshotsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void RestoreSnapshotResponseAsync(RestoreSnapshotResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetSnapshotResponseAsync(GetSnapshotResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetSnapshotInfosResponseAsync(GetSnapshotInfosResponseMessage Response);

        /// <summary>
        /// Counterpart of the one-way GetDifferenceReportRequestAsync. The client receives the
        /// report only through this method.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetDifferenceReportResponseAsync(GetDifferenceReportResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void UpdateRevisionResponseAsync(UpdateRevisionResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void GetRecycleBinContentsResponseAsync(GetRecycleBinContentsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void TrimRevisionResponseAsync(TrimRevisionResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void UpgradeAgentResponseAsync(UpgradeAgentResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyCredentialsResponseAsync(ModifyCredentialsResponseMessage Response);

        [OperationContract(IsOneWay = true)]
        void ModifyVaultConnectionsResponseAsync(ModifyVaultConnectionsResponseMessage Response);

        /// <summary>
        /// Reply to ApplyLicenseKeyRequestAsync. Because that request is one-way, this callback is
        /// the client's only view of its outcome.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ApplyLicenseKeyResponseAsync(ApplyLicenseKeyResponseMessage Response);

        /// <summary>
        /// Counterpart of GetLicenseKeyInfoRequestAsync. The server also declares the request-reply
        /// GetLicenseKeyInfoRequest, which returns this message type directly.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetLicenseKeyInfoResponseAsync(GetLicenseKeyInfoResponseMessage Response);

        /// <summary>
        /// Counterpart of GetTrialLicenseKeyRequestAsync. This is the last callback in the
        /// contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetTrialLicenseKeyResponseAsync(GetTrialLicenseKeyResponseMessage Response);
    }
}
