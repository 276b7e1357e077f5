/*
 * Holds one WCF duplex connection to the management server and passes requests through it
 * unchanged. Open builds a factory and channel from Host, Port and Callback, and stores them only
 * once the channel is open. Every request method then goes through the Channel property, which
 * throws while nothing is stored, and Close clears and tears down both. Callback never reaches WCF
 * directly: Open wraps it in a CallbackForwarder, so anything the server calls back on lands there
 * first. The methods that return a response block until it arrives, while the void ...Async ones
 * return once the message is sent, so any answer to them can only come back through the callback.
 */
using System;
using System.ServiceModel;
using BelveNex.Messages.WCF;

namespace BelveNex.Communications.Client
{
    /// <summary>Duplex client of the management server; replies arrive on Callback.</summary>
    public class BPAManagementServerProxy
    {
        #region Variables
        /// <summary>
        /// Creates the channel held in m_Channel and is kept so Close can release it after aborting
        /// that channel; it is set together with m_Channel, and only after a successful open.
        /// </summary>
        private DuplexChannelFactory<IBPAManagementServer> m_Factory;
        /// <summary>
        /// Null while closed: before the first Open, after Close, and after any failed Open; the
        /// Channel property treats null as the closed state.
        /// </summary>
        private IBPAManagementServer m_Channel;
        #endregion

        #region Properties
        /// <summary>
        /// Read only by Open when the address is built, so changing Host or Port on an open proxy
        /// has no effect until the next Open.
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// Not range-checked here; a port the URI parser rejects, such as 70000, raises
        /// UriFormatException inside Open, which rethrows it as EndpointNotFoundException.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Must be set before Open, which throws otherwise; Open captures it inside a new
        /// CallbackForwarder, so assigning another object later changes nothing until the next
        /// Open.
        /// </summary>
        public IBPAManagementClient Callback { get; set; }

        /// <summary>
        /// Single gate for every request method: while closed, each call fails here with
        /// InvalidOperationException instead of a NullReferenceException on the null field.
        /// </summary>
        private IBPAManagementServer Channel
        {
            get
            {
                if (m_Channel == null)
                    throw new InvalidOperationException("The connection to the management server is not open.");
                return m_Channel;
            }
        }
        #endregion

        #region Connection
        /// <summary>
        /// Builds the binding Open uses; being static, it needs no proxy instance. Size and quota
        /// limits are raised from the binding defaults (65,536 bytes per message, 8,192 characters
        /// per string) to int.MaxValue, so no message under about 2 GB is refused for its size.
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            // SecurityMode.None applies neither transport nor message security; the server's
            // endpoint must use the same mode or the channel cannot open.
            NetTcpBinding theBinding = new NetTcpBinding(SecurityMode.None);
            theBinding.MaxReceivedMessageSize = int.MaxValue;
            // In buffered transfer mode, the binding's default, WCF requires MaxBufferSize to
            // equal MaxReceivedMessageSize, so the two have to change together.
            theBinding.MaxBufferSize = int.MaxValue;
            theBinding.MaxBufferPoolSize = int.MaxValue;
            // Up from the default of 32; a message nested deeper than 256 levels is rejected when
            // it is read.
            theBinding.ReaderQuotas.MaxDepth = 256;
            theBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            theBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            theBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            theBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            // Open fails after 15 seconds, a graceful close after 5, and each send after 5
            // minutes; for the request-reply calls that send time also covers waiting for the
            // reply.
            theBinding.OpenTimeout = TimeSpan.FromSeconds(15);
            theBinding.CloseTimeout = TimeSpan.FromSeconds(5);
            theBinding.SendTimeout = TimeSpan.FromMinutes(5);
            // An idle session must not time out between requests.
            theBinding.ReceiveTimeout = TimeSpan.MaxValue;
            return theBinding;
        }

        /// <summary>
        /// Opens the duplex channel to net.tcp://Host:Port/BPAManagementServer. Failures surface as
        /// EndpointNotFoundException, TimeoutException, SocketException or InvalidOperationException.
        /// </summary>
        public void Open()
        {
            // Closing first lets Open be called again on a connected proxy: the old channel and
            // factory are dropped rather than left open beside the new ones.
            Close();
            // Checked before anything is built, because a duplex factory needs a callback object
            // for its InstanceContext.
            if (Callback == null)
                throw new InvalidOperationException("No callback object is set.");
            // Declared outside the try so the catch can abort a factory that was created even
            // though its channel failed to open.
            DuplexChannelFactory<IBPAManagementServer> theFactory = null;
            try
            {
                EndpointAddress theAddress = new EndpointAddress(string.Format("net.tcp://{0}:{1}/BPAManagementServer", Host, Port));
                // The InstanceContext wraps a fresh CallbackForwarder around Callback, so server
                // callbacks are dispatched to the forwarder and only then relayed to Callback.
                theFactory = new DuplexChannelFactory<IBPAManagementServer>(new InstanceContext(new CallbackForwarder(Callback)), CreateBinding(), theAddress);
                IBPAManagementServer theChannel = theFactory.CreateChannel();
                ((ICommunicationObject)theChannel).Open();
                // Assigned only after the open succeeded; on failure the fields stay null from the
                // Close call above, so the proxy is left closed.
                m_Factory = theFactory;
                m_Channel = theChannel;
            }
            catch (Exception ex)
            {
                // Aborting the factory also aborts the channels it created, including the one that
                // failed to open.
                if (theFactory != null)
                    theFactory.Abort();
                // A malformed address (UriFormatException) and any CommunicationException other
                // than EndpointNotFoundException itself are wrapped in EndpointNotFoundException,
                // with the original as inner exception. TimeoutException and all other exceptions
                // leave through the bare throw with their stack trace intact.
                if (ex is UriFormatException || (ex is CommunicationException && !(ex is EndpointNotFoundException)))
                    throw new EndpointNotFoundException(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Drops the channel and the factory. The session is ended by CloseSessionRequest beforehand; the
        /// channel is aborted because a graceful close under Mono always waits for its full timeout.
        /// </summary>
        public void Close()
        {
            // Both references are taken and the fields cleared before any teardown call, so the
            // proxy reads as closed even if teardown throws, and Close on an already closed proxy
            // does nothing.
            ICommunicationObject theChannel = m_Channel as ICommunicationObject;
            DuplexChannelFactory<IBPAManagementServer> theFactory = m_Factory;
            m_Channel = null;
            m_Factory = null;
            if (theChannel != null)
                theChannel.Abort();
            if (theFactory != null)
            {
                try
                {
                    // A graceful close is tried first; if it throws, for example on a faulted
                    // factory or after CloseTimeout, Abort is used instead and the exception is
                    // not passed on.
                    theFactory.Close();
                }
                catch (Exception)
                {
                    theFactory.Abort();
                }
            }
        }
        #endregion

        #region Request-reply calls
        /// <summary>
        /// The only request that takes no SessionID argument; like the other request-reply calls it
        /// returns only after the server answers or SendTimeout expires.
        /// </summary>
        public void CloseSessionRequest(CloseSessionRequestMessage Request)
        {
            Channel.CloseSessionRequest(Request);
        }

        /// <summary>
        /// Request-reply calls return the server's response directly on the calling thread. A
        /// dropped connection shows up as an exception from the channel, and the proxy does not
        /// reopen it. CopyConstructs has no one-way form in this class.
        /// </summary>
        public CopyConstructsResponseMessage CopyConstructsRequest(CopyConstructsRequestMessage Request, string SessionID)
        {
            return Channel.CopyConstructsRequest(Request, SessionID);
        }

        /// <summary>
        /// GetLicenseKeyInfoRequestAsync below sends the same request message type one-way; this
        /// form hands the response back to the caller instead.
        /// </summary>
        public GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequest(GetLicenseKeyInfoRequestMessage Request, string SessionID)
        {
            return Channel.GetLicenseKeyInfoRequest(Request, SessionID);
        }

        /// <summary>
        /// This call and the next three also exist as void ...Async twins below that take the same
        /// message types; only these forms return the response message.
        /// </summary>
        public ModifyItemExclusionsResponseMessage ModifyItemExclusionsRequest(ModifyItemExclusionsRequestMessage Request, string SessionID)
        {
            return Channel.ModifyItemExclusionsRequest(Request, SessionID);
        }

        public ModifyServerPropertiesResponseMessage ModifyServerPropertiesRequest(ModifyServerPropertiesRequestMessage Request, string SessionID)
        {
            return Channel.ModifyServerPropertiesRequest(Request, SessionID);
        }

        public ModifyTaskResponseMessage ModifyTaskRequest(ModifyTaskRequestMessage Request, string SessionID)
        {
            return Channel.ModifyTaskRequest(Request, SessionID);
        }

        public ModifyWorkflowResponseMessage ModifyWorkflowRequest(ModifyWorkflowRequestMessage Request, string SessionID)
        {
            return Channel.ModifyWorkflowRequest(Request, SessionID);
        }

        /// <summary>
        /// Has no one-way twin here: the one-way calls include ResumeWorkflowItemsRequestAsync but
        /// no ResumeWorkflowRequestAsync, so through this proxy resuming a whole workflow always
        /// blocks.
        /// </summary>
        public ResumeWorkflowResponseMessage ResumeWorkflowRequest(ResumeWorkflowRequestMessage Request, string SessionID)
        {
            return Channel.ResumeWorkflowRequest(Request, SessionID);
        }
        #endregion

        #region One-way calls
        /// <summary>
        /// Unlike every other one-way call it takes no SessionID, so it can be the first message on
        /// a fresh channel; CallbackForwarder has a matching OpenSessionResponseAsync member.
        /// </summary>
        public void OpenSessionRequestAsync(OpenSessionRequestMessage Request)
        {
            Channel.OpenSessionRequestAsync(Request);
        }

        /// <summary>
        /// One-way calls return once the message is handed to the channel. They throw for local
        /// send failures such as a closed proxy, a faulted channel or an expired SendTimeout, and
        /// the void return carries nothing from the server.
        /// </summary>
        public void ApplyLicenseKeyRequestAsync(ApplyLicenseKeyRequestMessage Request, string SessionID)
        {
            Channel.ApplyLicenseKeyRequestAsync(Request, SessionID);
        }

        public void CreateDatabaseTablesRequestAsync(CreateDatabaseTablesRequestMessage Request, string SessionID)
        {
            Channel.CreateDatabaseTablesRequestAsync(Request, SessionID);
        }

        public void DeleteSnapshotRequestAsync(DeleteSnapshotRequestMessage Request, string SessionID)
        {
            Channel.DeleteSnapshotRequestAsync(Request, SessionID);
        }

        public void DeleteSnapshotsRequestAsync(DeleteSnapshotsRequestMessage Request, string SessionID)
        {
            Channel.DeleteSnapshotsRequestAsync(Request, SessionID);
        }

        public void ExportConstructsRequestAsync(ExportConstructsRequestMessage Request, string SessionID)
        {
            Channel.ExportConstructsRequestAsync(Request, SessionID);
        }

        public void GetAllAgentGroupsRequestAsync(GetAllAgentGroupsRequestMessage Request, string SessionID)
        {
            Channel.GetAllAgentGroupsRequestAsync(Request, SessionID);
        }

        public void GetAllAgentsRequestAsync(GetAllAgentsRequestMessage Request, string SessionID)
        {
            Channel.GetAllAgentsRequestAsync(Request, SessionID);
        }

        public void GetAllConnectedAgentsRequestAsync(GetAllConnectedAgentsRequestMessage Request, string SessionID)
        {
            Channel.GetAllConnectedAgentsRequestAsync(Request, SessionID);
        }

        public void GetAllFoldersRequestAsync(GetAllFoldersRequestMessage Request, string SessionID)
        {
            Channel.GetAllFoldersRequestAsync(Request, SessionID);
        }

        public void GetAllRepositoryContentsRequestAsync(GetAllRepositoryContentsRequestMessage Request, string SessionID)
        {
            Channel.GetAllRepositoryContentsRequestAsync(Request, SessionID);
        }

        public void GetAllRunningWorkflowsRequestAsync(GetAllRunningWorkflowsRequestMessage Request, string SessionID)
        {
            Channel.GetAllRunningWorkflowsRequestAsync(Request, SessionID);
        }

        public void GetAllUserGroupsRequestAsync(GetAllUserGroupsRequestMessage Request, string SessionID)
        {
            Channel.GetAllUserGroupsRequestAsync(Request, SessionID);
        }

        public void GetAllUsersRequestAsync(GetAllUsersRequestMessage Request, string SessionID)
        {
            Channel.GetAllUsersRequestAsync(Request, SessionID);
        }

        public void GetDifferenceReportRequestAsync(GetDifferenceReportRequestMessage Request, string SessionID)
        {
            Channel.GetDifferenceReportRequestAsync(Request, SessionID);
        }

        public void GetExecutedConstructsEventsRequestAsync(GetExecutedConstructsEventsRequestMessage Request, string SessionID)
        {
            Channel.GetExecutedConstructsEventsRequestAsync(Request, SessionID);
        }

        public void GetFolderContentsRequestAsync(GetFolderContentsRequestMessage Request, string SessionID)
        {
            Channel.GetFolderContentsRequestAsync(Request, SessionID);
        }

        /// <summary>
        /// Non-blocking counterpart of GetLicenseKeyInfoRequest above, with the same request
        /// message type.
        /// </summary>
        public void GetLicenseKeyInfoRequestAsync(GetLicenseKeyInfoRequestMessage Request, string SessionID)
        {
            Channel.GetLicenseKeyInfoRequestAsync(Request, SessionID);
        }

        public void GetLogEventsRequestAsync(GetLogEventsRequestMessage Request, string SessionID)
        {
            Channel.GetLogEventsRequestAsync(Request, SessionID);
        }

        public void GetRecycleBinContentsRequestAsync(GetRecycleBinContentsRequestMessage Request, string SessionID)
        {
            Channel.GetRecycleBinContentsRequestAsync(Request, SessionID);
        }

        public void GetReportForAgentGroupRequestAsync(GetReportForAgentGroupRequestMessage Request, string SessionID)
        {
            Channel.GetReportForAgentGroupRequestAsync(Request, SessionID);
        }

        public void GetReportForAgentRequestAsync(GetReportForAgentRequestMessage Request, string SessionID)
        {
            Channel.GetReportForAgentRequestAsync(Request, SessionID);
        }

        public void GetReportForProcessRequestAsync(GetReportForProcessRequestMessage Request, string SessionID)
        {
            Channel.GetReportForProcessRequestAsync(Request, SessionID);
        }

        public void GetReportForTaskRequestAsync(GetReportForTaskRequestMessage Request, string SessionID)
        {
            Channel.GetReportForTaskRequestAsync(Request, SessionID);
        }

        public void GetReportForTriggerRequestAsync(GetReportForTriggerRequestMessage Request, string SessionID)
        {
            Channel.GetReportForTriggerRequestAsync(Request, SessionID);
        }

        public void GetReportForUserRequestAsync(GetReportForUserRequestMessage Request, string SessionID)
        {
            Channel.GetReportForUserRequestAsync(Request, SessionID);
        }

        public void GetReportForWorkflowRequestAsync(GetReportForWorkflowRequestMessage Request, string SessionID)
        {
            Channel.GetReportForWorkflowRequestAsync(Request, SessionID);
        }

        public void GetSnapshotInfosRequestAsync(GetSnapshotInfosRequestMessage Request, string SessionID)
        {
            Channel.GetSnapshotInfosRequestAsync(Request, SessionID);
        }

        public void GetSnapshotRequestAsync(GetSnapshotRequestMessage Request, string SessionID)
        {
            Channel.GetSnapshotRequestAsync(Request, SessionID);
        }

        public void GetTrialLicenseKeyRequestAsync(GetTrialLicenseKeyRequestMessage Request, string SessionID)
        {
            Channel.GetTrialLicenseKeyRequestAsync(Request, SessionID);
        }

        public void ImportPackagesRequestAsync(ImportPackagesRequestMessage Request, string SessionID)
        {
            Channel.ImportPackagesRequestAsync(Request, SessionID);
        }

        public void MigrateFromPreviousToCurrentDataStoreRequestAsync(MigrateFromPreviousToCurrentDataStoreRequestMessage Request, string SessionID)
        {
            Channel.MigrateFromPreviousToCurrentDataStoreRequestAsync(Request, SessionID);
        }

        public void ModifyAgentGroupRequestAsync(ModifyAgentGroupRequestMessage Request, string SessionID)
        {
            Channel.ModifyAgentGroupRequestAsync(Request, SessionID);
        }

        public void ModifyAgentPropertiesRequestAsync(ModifyAgentPropertiesRequestMessage Request, string SessionID)
        {
            Channel.ModifyAgentPropertiesRequestAsync(Request, SessionID);
        }

        public void ModifyAgentRequestAsync(ModifyAgentRequestMessage Request, string SessionID)
        {
            Channel.ModifyAgentRequestAsync(Request, SessionID);
        }

        public void ModifyApiPermissionsRequestAsync(ModifyApiPermissionsRequestMessage Request, string SessionID)
        {
            Channel.ModifyApiPermissionsRequestAsync(Request, SessionID);
        }

        public void ModifyConstructInfosRequestAsync(ModifyConstructInfosRequestMessage Request, string SessionID)
        {
            Channel.ModifyConstructInfosRequestAsync(Request, SessionID);
        }

        public void ModifyConstructsRequestAsync(ModifyConstructsRequestMessage Request, string SessionID)
        {
            Channel.ModifyConstructsRequestAsync(Request, SessionID);
        }

        public void ModifyCredentialsRequestAsync(ModifyCredentialsRequestMessage Request, string SessionID)
        {
            Channel.ModifyCredentialsRequestAsync(Request, SessionID);
        }

        public void ModifyEventSubscriptionRequestAsync(ModifyEventSubscriptionRequestMessage Request, string SessionID)
        {
            Channel.ModifyEventSubscriptionRequestAsync(Request, SessionID);
        }

        public void ModifyFolderRequestAsync(ModifyFolderRequestMessage Request, string SessionID)
        {
            Channel.ModifyFolderRequestAsync(Request, SessionID);
        }

        /// <summary>
        /// Counterpart of the blocking ModifyItemExclusionsRequest;
        /// ModifyServerPropertiesRequestAsync, ModifyTaskRequestAsync and
        /// ModifyWorkflowRequestAsync below pair up with their blocking forms in the same way.
        /// </summary>
        public void ModifyItemExclusionsRequestAsync(ModifyItemExclusionsRequestMessage Request, string SessionID)
        {
            Channel.ModifyItemExclusionsRequestAsync(Request, SessionID);
        }

        public void ModifyItemPermissionsRequestAsync(ModifyItemPermissionsRequestMessage Request, string SessionID)
        {
            Channel.ModifyItemPermissionsRequestAsync(Request, SessionID);
        }

        public void ModifyProcessRequestAsync(ModifyProcessRequestMessage Request, string SessionID)
        {
            Channel.ModifyProcessRequestAsync(Request, SessionID);
        }

        public void ModifyServerPropertiesRequestAsync(ModifyServerPropertiesRequestMessage Request, string SessionID)
        {
            Channel.ModifyServerPropertiesRequestAsync(Request, SessionID);
        }

        public void ModifySystemPermissionsRequestAsync(ModifySystemPermissionsRequestMessage Request, string SessionID)
        {
            Channel.ModifySystemPermissionsRequestAsync(Request, SessionID);
        }

        public void ModifyTaskPropertiesRequestAsync(ModifyTaskPropertiesRequestMessage Request, string SessionID)
        {
            Channel.ModifyTaskPropertiesRequestAsync(Request, SessionID);
        }

        public void ModifyTaskRequestAsync(ModifyTaskRequestMessage Request, string SessionID)
        {
            Channel.ModifyTaskRequestAsync(Request, SessionID);
        }

        public void ModifyTriggerRequestAsync(ModifyTriggerRequestMessage Request, string SessionID)
        {
            Channel.ModifyTriggerRequestAsync(Request, SessionID);
        }

        public void ModifyUserGroupRequestAsync(ModifyUserGroupRequestMessage Request, string SessionID)
        {
            Channel.ModifyUserGroupRequestAsync(Request, SessionID);
        }

        public void ModifyUserRequestAsync(ModifyUserRequestMessage Request, string SessionID)
        {
            Channel.ModifyUserRequestAsync(Request, SessionID);
        }

        public void ModifyVaultConnectionsRequestAsync(ModifyVaultConnectionsRequestMessage Request, string SessionID)
        {
            Channel.ModifyVaultConnectionsRequestAsync(Request, SessionID);
        }

        public void ModifyWorkflowItemPropertiesRequestAsync(ModifyWorkflowItemPropertiesRequestMessage Request, string SessionID)
        {
            Channel.ModifyWorkflowItemPropertiesRequestAsync(Request, SessionID);
        }

        public void ModifyWorkflowPropertiesRequestAsync(ModifyWorkflowPropertiesRequestMessage Request, string SessionID)
        {
            Channel.ModifyWorkflowPropertiesRequestAsync(Request, SessionID);
        }

        public void ModifyWorkflowRequestAsync(ModifyWorkflowRequestMessage Request, string SessionID)
        {
            Channel.ModifyWorkflowRequestAsync(Request, SessionID);
        }

        public void MoveConstructsRequestAsync(MoveConstructsRequestMessage Request, string SessionID)
        {
            Channel.MoveConstructsRequestAsync(Request, SessionID);
        }

        public void PauseWorkflowItemsRequestAsync(PauseWorkflowItemsRequestMessage Request, string SessionID)
        {
            Channel.PauseWorkflowItemsRequestAsync(Request, SessionID);
        }

        public void PauseWorkflowRequestAsync(PauseWorkflowRequestMessage Request, string SessionID)
        {
            Channel.PauseWorkflowRequestAsync(Request, SessionID);
        }

        public void QueryDoTablesExistRequestAsync(QueryDoTablesExistRequestMessage Request, string SessionID)
        {
            Channel.QueryDoTablesExistRequestAsync(Request, SessionID);
        }

        public void QueryDoesObjectExistRequestAsync(QueryDoesObjectExistRequestMessage Request, string SessionID)
        {
            Channel.QueryDoesObjectExistRequestAsync(Request, SessionID);
        }

        public void QueryMessageQueueRequestAsync(QueryMessageQueueRequestMessage Request, string SessionID)
        {
            Channel.QueryMessageQueueRequestAsync(Request, SessionID);
        }

        public void QueryScheduleForecastRequestAsync(QueryScheduleForecastRequestMessage Request, string SessionID)
        {
            Channel.QueryScheduleForecastRequestAsync(Request, SessionID);
        }

        public void RenameConstructRequestAsync(RenameConstructRequestMessage Request, string SessionID)
        {
            Channel.RenameConstructRequestAsync(Request, SessionID);
        }

        public void RestoreSnapshotRequestAsync(RestoreSnapshotRequestMessage Request, string SessionID)
        {
            Channel.RestoreSnapshotRequestAsync(Request, SessionID);
        }

        /// <summary>
        /// Takes its own message type; the blocking ResumeWorkflowRequest above is a separate
        /// operation, not a twin of this one.
        /// </summary>
        public void ResumeWorkflowItemsRequestAsync(ResumeWorkflowItemsRequestMessage Request, string SessionID)
        {
            Channel.ResumeWorkflowItemsRequestAsync(Request, SessionID);
        }

        public void RunTasksRequestAsync(RunTasksRequestMessage Request, string SessionID)
        {
            Channel.RunTasksRequestAsync(Request, SessionID);
        }

        public void RunWorkflowRequestAsync(RunWorkflowRequestMessage Request, string SessionID)
        {
            Channel.RunWorkflowRequestAsync(Request, SessionID);
        }

        public void SearchRequestAsync(SearchRequestMessage Request, string SessionID)
        {
            Channel.SearchRequestAsync(Request, SessionID);
        }

        public void StopWorkflowItemsRequestAsync(StopWorkflowItemsRequestMessage Request, string SessionID)
        {
            Channel.StopWorkflowItemsRequestAsync(Request, SessionID);
        }

        public void StopWorkflowsRequestAsync(StopWorkflowsRequestMessage Request, string SessionID)
        {
            Channel.StopWorkflowsRequestAsync(Request, SessionID);
        }

        public void TestConnectionToDataStoreRequestAsync(TestConnectionToDataStoreRequestMessage Request, string SessionID)
        {
            Channel.TestConnectionToDataStoreRequestAsync(Request, SessionID);
        }

        public void TrimLoggingTableRequestAsync(TrimLoggingTableRequestMessage Request, string SessionID)
        {
            Channel.TrimLoggingTableRequestAsync(Request, SessionID);
        }

        public void TrimRevisionRequestAsync(TrimRevisionRequestMessage Request, string SessionID)
        {
            Channel.TrimRevisionRequestAsync(Request, SessionID);
        }

        public void UpdateRevisionRequestAsync(UpdateRevisionRequestMessage Request, string SessionID)
        {
            Channel.UpdateRevisionRequestAsync(Request, SessionID);
        }

        public void UpgradeAgentRequestAsync(UpgradeAgentRequestMessage Request, string SessionID)
        {
            Channel.UpgradeAgentRequestAsync(Request, SessionID);
        }

        public void ValidateItemPermissionRequestAsync(ValidateItemPermissionRequestMessage Request, string SessionID)
        {
            Channel.ValidateItemPermissionRequestAsync(Request, SessionID);
        }

        /// <summary>
        /// As in every method of this class, neither the message nor the SessionID is checked here;
        /// both go to the channel as they are, null included.
        /// </summary>
        public void ValidateSystemPermissionRequestAsync(ValidateSystemPermissionRequestMessage Request, string SessionID)
        {
            Channel.ValidateSystemPermissionRequestAsync(Request, SessionID);
        }
        #endregion
    }
}
