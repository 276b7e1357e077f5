/*
 * Sits between WCF and the application's IBPAManagementClient, which BPAManagementServerProxy.Open
 * wraps in an instance of this class. Each interface member captures its argument in a lambda and
 * passes it to Run, which starts a new background thread that calls the same-named member on the
 * target. Because each call gets its own thread, two callbacks can reach the target at the same
 * moment and in either order, so the target has to cope with concurrent, unordered calls.
 * Exceptions from the target stay on that thread and are logged, never returned to WCF. The target
 * reference is the only state.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Client
{
    /// <summary>
    /// The callback object WCF sees: hands every callback to a thread of its own and returns at once, so
    /// callbacks run concurrently and off any synchronization context and a handler may wait for other
    /// replies (Mono delivers callbacks one at a time and ignores CallbackBehaviorAttribute).
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class CallbackForwarder : IBPAManagementClient
    {
        /// <summary>
        /// Set once in the constructor and read by every forwarding thread. It is not null-checked
        /// here, but the proxy's Open rejects a null Callback before creating this class; a null
        /// target passed from elsewhere would fail inside Run as a NullReferenceException and be
        /// logged.
        /// </summary>
        private readonly IBPAManagementClient m_Target;

        /// <summary>
        /// Stores the target only; Run creates threads per call, and none are created at
        /// construction.
        /// </summary>
        public CallbackForwarder(IBPAManagementClient Target)
        {
            m_Target = Target;
        }

        /// <summary>
        /// Creates a dedicated Thread per call instead of queuing to the thread pool, so a handler
        /// that blocks for a long time ties up only its own thread. The cost is one thread creation
        /// per callback: for example, 50 log notifications in a burst start 50 threads.
        /// </summary>
        private void Run(Action<IBPAManagementClient> Call)
        {
            // The anonymous delegate captures Call and reads m_Target when the thread runs;
            // m_Target is readonly, so both are fixed by then.
            Thread theThread = new Thread(delegate()
            {
                // Catch-all because an unhandled exception on a thread started like this ends the
                // process; catching it keeps one failing handler from taking the application down.
                try
                {
                    Call(m_Target);
                }
                catch (Exception ex)
                {
                    // Debug.WriteLine is compiled only when DEBUG is defined, so in other builds
                    // the exception is dropped with no output.
                    Debug.WriteLine("Callback failed: " + ex);
                }
            });
            // A background thread does not keep the process alive, so a handler still running at
            // exit is ended rather than delaying shutdown.
            theThread.IsBackground = true;
            // No reference to the thread is kept, so nothing can later wait for, join or count the
            // forwarded calls.
            theThread.Start();
        }

        #region IBPAManagementClient
        public void OpenSessionResponseAsync(OpenSessionResponseMessage Response)
        {
            // Every member below follows this pattern: the lambda captures the parameter, and the
            // target's member of the same name receives it on the new thread after this method has
            // already returned.
            Run(c => c.OpenSessionResponseAsync(Response));
        }

        public void CloseSessionResponseAsync()
        {
            // No message to capture; the lambda only names the target member.
            Run(c => c.CloseSessionResponseAsync());
        }

        /// <summary>
        /// A handler that throws affects only its own callback: later callbacks still start their
        /// own threads and reach the target.
        /// </summary>
        public void ModifyFolderResponseAsync(ModifyFolderResponseMessage Response)
        {
            Run(c => c.ModifyFolderResponseAsync(Response));
        }

        /// <summary>
        /// For example, if ModifyTaskResponseAsync and then ModifyTriggerResponseAsync arrive back
        /// to back, they run on threads A and B, and B can enter the target first; a target that
        /// needs order has to restore it itself.
        /// </summary>
        public void ModifyTaskResponseAsync(ModifyTaskResponseMessage Response)
        {
            Run(c => c.ModifyTaskResponseAsync(Response));
        }

        public void ModifyTriggerResponseAsync(ModifyTriggerResponseMessage Response)
        {
            Run(c => c.ModifyTriggerResponseAsync(Response));
        }

        public void ModifyWorkflowResponseAsync(ModifyWorkflowResponseMessage Response)
        {
            Run(c => c.ModifyWorkflowResponseAsync(Response));
        }

        public void ModifyProcessResponseAsync(ModifyProcessResponseMessage Response)
        {
            Run(c => c.ModifyProcessResponseAsync(Response));
        }

        public void ModifyAgentResponseAsync(ModifyAgentResponseMessage Response)
        {
            Run(c => c.ModifyAgentResponseAsync(Response));
        }

        public void ModifyAgentGroupResponseAsync(ModifyAgentGroupResponseMessage Response)
        {
            Run(c => c.ModifyAgentGroupResponseAsync(Response));
        }

        public void ModifyUserResponseAsync(ModifyUserResponseMessage Response)
        {
            Run(c => c.ModifyUserResponseAsync(Response));
        }

        public void ModifyUserGroupResponseAsync(ModifyUserGroupResponseMessage Response)
        {
            Run(c => c.ModifyUserGroupResponseAsync(Response));
        }

        public void ModifyServerPropertiesResponseAsync(ModifyServerPropertiesResponseMessage Response)
        {
            Run(c => c.ModifyServerPropertiesResponseAsync(Response));
        }

        public void ModifyWorkflowPropertiesResponseAsync(ModifyWorkflowPropertiesResponseMessage Response)
        {
            Run(c => c.ModifyWorkflowPropertiesResponseAsync(Response));
        }

        public void ModifyTaskPropertiesResponseAsync(ModifyTaskPropertiesResponseMessage Response)
        {
            Run(c => c.ModifyTaskPropertiesResponseAsync(Response));
        }

        public void ModifyAgentPropertiesResponseAsync(ModifyAgentPropertiesResponseMessage Response)
        {
            Run(c => c.ModifyAgentPropertiesResponseAsync(Response));
        }

        public void ModifyWorkflowItemPropertiesResponseAsync(ModifyWorkflowItemPropertiesResponseMessage Response)
        {
            Run(c => c.ModifyWorkflowItemPropertiesResponseAsync(Response));
        }

        public void ModifyItemPermissionsResponseAsync(ModifyItemPermissionsResponseMessage Response)
        {
            Run(c => c.ModifyItemPermissionsResponseAsync(Response));
        }

        public void ModifySystemPermissionsResponseAsync(ModifySystemPermissionsResponseMessage Response)
        {
            Run(c => c.ModifySystemPermissionsResponseAsync(Response));
        }

        public void ModifyApiPermissionsResponseAsync(ModifyApiPermissionsResponseMessage Response)
        {
            Run(c => c.ModifyApiPermissionsResponseAsync(Response));
        }

        public void ModifyItemExclusionsResponseAsync(ModifyItemExclusionsResponseMessage Response)
        {
            Run(c => c.ModifyItemExclusionsResponseAsync(Response));
        }

        /// <summary>
        /// If the target updates shared state from this callback and from others, that state needs
        /// locking, since the calls can overlap.
        /// </summary>
        public void GetAllFoldersResponseAsync(GetAllFoldersResponseMessage Response)
        {
            Run(c => c.GetAllFoldersResponseAsync(Response));
        }

        public void GetFolderContentsResponseAsync(GetFolderContentsResponseMessage Response)
        {
            Run(c => c.GetFolderContentsResponseAsync(Response));
        }

        public void GetAllRepositoryContentsResponseAsync(GetAllRepositoryContentsResponseMessage Response)
        {
            Run(c => c.GetAllRepositoryContentsResponseAsync(Response));
        }

        public void GetAllConnectedAgentsResponseAsync(GetAllConnectedAgentsResponseMessage Response)
        {
            Run(c => c.GetAllConnectedAgentsResponseAsync(Response));
        }

        public void GetAllAgentsResponseAsync(GetAllAgentsResponseMessage Response)
        {
            Run(c => c.GetAllAgentsResponseAsync(Response));
        }

        public void GetAllAgentGroupsResponseAsync(GetAllAgentGroupsResponseMessage Response)
        {
            Run(c => c.GetAllAgentGroupsResponseAsync(Response));
        }

        public void GetAllUsersResponseAsync(GetAllUsersResponseMessage Response)
        {
            Run(c => c.GetAllUsersResponseAsync(Response));
        }

        public void GetAllUserGroupsResponseAsync(GetAllUserGroupsResponseMessage Response)
        {
            Run(c => c.GetAllUserGroupsResponseAsync(Response));
        }

        public void GetLogEventsResponseAsync(GetLogEventsResponseMessage Response)
        {
            Run(c => c.GetLogEventsResponseAsync(Response));
        }

        public void GetExecutedConstructsEventsResponseAsync(GetExecutedConstructsEventsResponseMessage Response)
        {
            Run(c => c.GetExecutedConstructsEventsResponseAsync(Response));
        }

        /// <summary>
        /// Nothing here ties a response to the request that caused it, so the target has to match
        /// them from the message contents.
        /// </summary>
        public void MoveConstructsResponseAsync(MoveConstructsResponseMessage Response)
        {
            Run(c => c.MoveConstructsResponseAsync(Response));
        }

        public void CopyConstructsResponseAsync(CopyConstructsResponseMessage Response)
        {
            Run(c => c.CopyConstructsResponseAsync(Response));
        }

        public void RenameConstructResponseAsync(RenameConstructResponseMessage Response)
        {
            Run(c => c.RenameConstructResponseAsync(Response));
        }

        public void ModifyConstructInfosResponseAsync(ModifyConstructInfosResponseMessage Response)
        {
            Run(c => c.ModifyConstructInfosResponseAsync(Response));
        }

        public void ModifyConstructsResponseAsync(ModifyConstructsResponseMessage Response)
        {
            Run(c => c.ModifyConstructsResponseAsync(Response));
        }

        public void DeleteConstructsResponseAsync(DeleteConstructsResponseMessage Response)
        {
            Run(c => c.DeleteConstructsResponseAsync(Response));
        }

        public void ExportConstructsResponseAsync(ExportConstructsResponseMessage Response)
        {
            Run(c => c.ExportConstructsResponseAsync(Response));
        }

        public void ImportPackagesResponseAsync(ImportPackagesResponseMessage Response)
        {
            Run(c => c.ImportPackagesResponseAsync(Response));
        }

        public void RunTasksResponseAsync(RunTasksResponseMessage Response)
        {
            Run(c => c.RunTasksResponseAsync(Response));
        }

        public void RunProcessesResponseAsync(RunProcessesResponseMessage Response)
        {
            Run(c => c.RunProcessesResponseAsync(Response));
        }

        public void RunWorkflowResponseAsync(RunWorkflowResponseMessage Response)
        {
            Run(c => c.RunWorkflowResponseAsync(Response));
        }

        public void StopWorkflowsResponseAsync(StopWorkflowsResponseMessage Response)
        {
            Run(c => c.StopWorkflowsResponseAsync(Response));
        }

        public void StopAllWorkflowsResponseAsync(StopAllWorkflowsResponseMessage Response)
        {
            Run(c => c.StopAllWorkflowsResponseAsync(Response));
        }

        public void StopWorkflowItemsResponseAsync(StopWorkflowItemsResponseMessage Response)
        {
            Run(c => c.StopWorkflowItemsResponseAsync(Response));
        }

        public void PauseWorkflowResponseAsync(PauseWorkflowResponseMessage Response)
        {
            Run(c => c.PauseWorkflowResponseAsync(Response));
        }

        public void PauseWorkflowItemsResponseAsync(PauseWorkflowItemsResponseMessage Response)
        {
            Run(c => c.PauseWorkflowItemsResponseAsync(Response));
        }

        public void ResumeWorkflowResponseAsync(ResumeWorkflowResponseMessage Response)
        {
            Run(c => c.ResumeWorkflowResponseAsync(Response));
        }

        public void ResumeWorkflowItemsResponseAsync(ResumeWorkflowItemsResponseMessage Response)
        {
            Run(c => c.ResumeWorkflowItemsResponseAsync(Response));
        }

        public void ResumeFailedWorkflowResponseAsync(ResumeFailedWorkflowResponseMessage Response)
        {
            Run(c => c.ResumeFailedWorkflowResponseAsync(Response));
        }

        public void StepWorkflowItemResponseAsync(StepWorkflowItemResponseMessage Response)
        {
            Run(c => c.StepWorkflowItemResponseAsync(Response));
        }

        public void AddWorkflowBreakpointResponseAsync(AddWorkflowBreakpointResponseMessage Response)
        {
            Run(c => c.AddWorkflowBreakpointResponseAsync(Response));
        }

        public void RemoveWorkflowBreakpointResponseAsync(RemoveWorkflowBreakpointResponseMessage Response)
        {
            Run(c => c.RemoveWorkflowBreakpointResponseAsync(Response));
        }

        public void GetAllRunningWorkflowsResponseAsync(GetAllRunningWorkflowsResponseMessage Response)
        {
            Run(c => c.GetAllRunningWorkflowsResponseAsync(Response));
        }

        public void GetAllRunningTasksResponseAsync(GetAllRunningTasksResponseMessage Response)
        {
            Run(c => c.GetAllRunningTasksResponseAsync(Response));
        }

        public void GetAllRunningProcessesResponseAsync(GetAllRunningProcessesResponseMessage Response)
        {
            Run(c => c.GetAllRunningProcessesResponseAsync(Response));
        }

        public void ModifyEventSubscriptionResponseAsync(ModifyEventSubscriptionResponseMessage Response)
        {
            Run(c => c.ModifyEventSubscriptionResponseAsync(Response));
        }

        public void GetReportForTaskResponseAsync(GetReportForTaskResponseMessage Response)
        {
            Run(c => c.GetReportForTaskResponseAsync(Response));
        }

        public void GetReportForProcessResponseAsync(GetReportForProcessResponseMessage Response)
        {
            Run(c => c.GetReportForProcessResponseAsync(Response));
        }

        public void GetReportForWorkflowResponseAsync(GetReportForWorkflowResponseMessage Response)
        {
            Run(c => c.GetReportForWorkflowResponseAsync(Response));
        }

        public void GetReportForTriggerResponseAsync(GetReportForTriggerResponseMessage Response)
        {
            Run(c => c.GetReportForTriggerResponseAsync(Response));
        }

        public void GetReportForAgentResponseAsync(GetReportForAgentResponseMessage Response)
        {
            Run(c => c.GetReportForAgentResponseAsync(Response));
        }

        public void GetReportForAgentGroupResponseAsync(GetReportForAgentGroupResponseMessage Response)
        {
            Run(c => c.GetReportForAgentGroupResponseAsync(Response));
        }

        public void GetReportForUserResponseAsync(GetReportForUserResponseMessage Response)
        {
            Run(c => c.GetReportForUserResponseAsync(Response));
        }

        public void QueryDoesObjectExistResponseAsync(QueryDoesObjectExistResponseMessage Response)
        {
            Run(c => c.QueryDoesObjectExistResponseAsync(Response));
        }

        /// <summary>
        /// The target's handler for this response runs on its own thread and may take as long as it
        /// needs without delaying later callbacks.
        /// </summary>
        public void TrimLoggingTableResponseAsync(TrimLoggingTableResponseMessage Response)
        {
            Run(c => c.TrimLoggingTableResponseAsync(Response));
        }

        public void QueryDoTablesExistResponseAsync(QueryDoTablesExistResponseMessage Response)
        {
            Run(c => c.QueryDoTablesExistResponseAsync(Response));
        }

        public void CreateDatabaseTablesResponseAsync(CreateDatabaseTablesResponseMessage Response)
        {
            Run(c => c.CreateDatabaseTablesResponseAsync(Response));
        }

        public void MigrateFromPreviousToCurrentDataStoreResponseAsync(MigrateFromPreviousToCurrentDataStoreResponseMessage Response)
        {
            Run(c => c.MigrateFromPreviousToCurrentDataStoreResponseAsync(Response));
        }

        public void TestConnectionToDataStoreResponseAsync(TestConnectionToDataStoreResponseMessage Response)
        {
            Run(c => c.TestConnectionToDataStoreResponseAsync(Response));
        }

        public void ValidateItemPermissionResponseAsync(ValidateItemPermissionResponseMessage Response)
        {
            Run(c => c.ValidateItemPermissionResponseAsync(Response));
        }

        public void ValidateSystemPermissionResponseAsync(ValidateSystemPermissionResponseMessage Response)
        {
            Run(c => c.ValidateSystemPermissionResponseAsync(Response));
        }

        public void QueryScheduleForecastResponseAsync(QueryScheduleForecastResponseMessage Response)
        {
            Run(c => c.QueryScheduleForecastResponseAsync(Response));
        }

        public void QueryMessageQueueResponseAsync(QueryMessageQueueResponseMessage Response)
        {
            Run(c => c.QueryMessageQueueResponseAsync(Response));
        }

        public void SearchResponseAsync(SearchResponseMessage Response)
        {
            Run(c => c.SearchResponseAsync(Response));
        }

        /// <summary>
        /// The Notify... members take request messages rather than responses but are forwarded the
        /// same way, so a notification can overtake or trail any response.
        /// </summary>
        public void NotifyOfAgentEventRequestAsync(NotifyOfAgentEventRequestMessage Request)
        {
            Run(c => c.NotifyOfAgentEventRequestAsync(Request));
        }

        public void NotifyOfExecutionEventLoggedRequestAsync(NotifyOfExecutionEventLoggedRequestMessage Request)
        {
            Run(c => c.NotifyOfExecutionEventLoggedRequestAsync(Request));
        }

        public void NotifyOfGeneralEventLoggedRequestAsync(NotifyOfGeneralEventLoggedRequestMessage Request)
        {
            Run(c => c.NotifyOfGeneralEventLoggedRequestAsync(Request));
        }

        public void NotifyOfVariablesChangedRequestAsync(NotifyOfVariablesChangedRequestMessage Request)
        {
            Run(c => c.NotifyOfVariablesChangedRequestAsync(Request));
        }

        public void NotifyOfLicenseChangedRequestAsync(NotifyOfLicenseChangedRequestMessage Request)
        {
            Run(c => c.NotifyOfLicenseChangedRequestAsync(Request));
        }

        public void NotifyOfMetricsReportedRequestAsync(NotifyOfMetricsReportedRequestMessage Request)
        {
            Run(c => c.NotifyOfMetricsReportedRequestAsync(Request));
        }

        public void NotifyOfTriggeringToggleRequestAsync(NotifyOfTriggeringToggleRequestMessage Request)
        {
            Run(c => c.NotifyOfTriggeringToggleRequestAsync(Request));
        }

        /// <summary>
        /// A CloseSessionRequestAsync delivered to the client is forwarded like every other member;
        /// it is separate from the proxy's own CloseSessionRequest.
        /// </summary>
        public void CloseSessionRequestAsync(CloseSessionRequestMessage Request)
        {
            Run(c => c.CloseSessionRequestAsync(Request));
        }

        /// <summary>
        /// Each snapshot response is dispatched independently, so DeleteSnapshotResponseAsync and
        /// GetSnapshotInfosResponseAsync can reach the target in either order.
        /// </summary>
        public void DeleteSnapshotResponseAsync(DeleteSnapshotResponseMessage Response)
        {
            Run(c => c.DeleteSnapshotResponseAsync(Response));
        }

        public void DeleteSnapshotsResponseAsync(DeleteSnapshotsResponseMessage Response)
        {
            Run(c => c.DeleteSnapshotsResponseAsync(Response));
        }

        public void RestoreSnapshotResponseAsync(RestoreSnapshotResponseMessage Response)
        {
            Run(c => c.RestoreSnapshotResponseAsync(Response));
        }

        public void GetSnapshotResponseAsync(GetSnapshotResponseMessage Response)
        {
            Run(c => c.GetSnapshotResponseAsync(Response));
        }

        public void GetSnapshotInfosResponseAsync(GetSnapshotInfosResponseMessage Response)
        {
            Run(c => c.GetSnapshotInfosResponseAsync(Response));
        }

        public void GetDifferenceReportResponseAsync(GetDifferenceReportResponseMessage Response)
        {
            Run(c => c.GetDifferenceReportResponseAsync(Response));
        }

        public void UpdateRevisionResponseAsync(UpdateRevisionResponseMessage Response)
        {
            Run(c => c.UpdateRevisionResponseAsync(Response));
        }

        public void GetRecycleBinContentsResponseAsync(GetRecycleBinContentsResponseMessage Response)
        {
            Run(c => c.GetRecycleBinContentsResponseAsync(Response));
        }

        public void TrimRevisionResponseAsync(TrimRevisionResponseMessage Response)
        {
            Run(c => c.TrimRevisionResponseAsync(Response));
        }

        public void UpgradeAgentResponseAsync(UpgradeAgentResponseMessage Response)
        {
            Run(c => c.UpgradeAgentResponseAsync(Response));
        }

        public void ModifyCredentialsResponseAsync(ModifyCredentialsResponseMessage Response)
        {
            Run(c => c.ModifyCredentialsResponseAsync(Response));
        }

        public void ModifyVaultConnectionsResponseAsync(ModifyVaultConnectionsResponseMessage Response)
        {
            Run(c => c.ModifyVaultConnectionsResponseAsync(Response));
        }

        public void ApplyLicenseKeyResponseAsync(ApplyLicenseKeyResponseMessage Response)
        {
            Run(c => c.ApplyLicenseKeyResponseAsync(Response));
        }

        public void GetLicenseKeyInfoResponseAsync(GetLicenseKeyInfoResponseMessage Response)
        {
            Run(c => c.GetLicenseKeyInfoResponseAsync(Response));
        }

        public void GetTrialLicenseKeyResponseAsync(GetTrialLicenseKeyResponseMessage Response)
        {
            // Every IBPAManagementClient member needs a Run wrapper here; a member added to the
            // interface without one stops this class from compiling.
            Run(c => c.GetTrialLicenseKeyResponseAsync(Response));
        }
        #endregion
    }
}
