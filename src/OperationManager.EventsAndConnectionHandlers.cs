/*
 * Exposes the manager's notifications as events and drives the client side of a server connection
 * from connect through authentication to readiness. Nearly every event has a protected Raise
 * method that checks for subscribers and then invokes them on the raising thread. When a
 * connection is established, the handler waits for any connect attempt in progress to finish. It
 * then resolves the Connection, makes it current, and either queues the authentication form onto
 * the UI thread or authenticates at once. A successful authentication records the active user and
 * checks the license. With a valid license it requests users, agents, running instances and
 * folders, then pumps the dispatcher until the folders arrive. The session then ends in
 * SystemReady, which failures and broken connections also feed, either directly or by clearing the
 * cached lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Constructs.v11;
using BelveNex.SMC.GUI.Constructs;
using BelveNex.SMC.GUI;
using BelveNex.Messages.WCF;
using System.Threading;
using System.Windows.Controls;
using System.Net;
using BelveNex.Utilities.v11;
using BelveNex.Utilities.v11.UI;
using BelveNex.Communications.Client;
using BelveNex.Messages.WCF.Metrics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        public delegate void SearchResultsReceivedHandler(object sender, SearchResultsEventArgs e);
        /// <summary>
        /// Calls SearchResultsReceived with this manager as sender, but only when at least one
        /// handler is attached. Invoking an event field with no subscribers would throw
        /// NullReferenceException. Every Raise method below follows this same check-then-invoke
        /// shape.
        /// </summary>
        protected void RaiseSearchResultsReceived(SearchResultsEventArgs e)
        {
            if (SearchResultsReceived != null)
                SearchResultsReceived(this, e);
        }

        /// <summary>
        /// This event is typed as plain EventHandler, so handlers receive the
        /// SnapshotInfosEventArgs passed to the raiser as EventArgs and must cast it back. The same
        /// applies to the other EventHandler events in this file, each with its own args type.
        /// </summary>
        public event EventHandler SnapshotsInfoReceived;
        protected void RaiseSnapshotsInfoReceived(SnapshotInfosEventArgs e)
        {
            if (SnapshotsInfoReceived != null)
                SnapshotsInfoReceived(this, e);
        }

        public event EventHandler SnapshotReceived;
        protected void RaiseSnapshotReceived(SnapshotEventArgs e)
        {
            if (SnapshotReceived != null)
                SnapshotReceived(this, e);
        }

        public event EventHandler DiffReportReceived;
        protected void RaiseDiffReportReceived(DiffReportEventArgs e)
        {
            if (DiffReportReceived != null)
                DiffReportReceived(this, e);
        }

        public event EventHandler DeleteRestoreActionFinished;
        /// <summary>
        /// Wraps the success flag in a GenericObjectEventArgs so it can travel through the
        /// EventHandler signature; handlers unwrap it to learn whether the delete or restore
        /// succeeded.
        /// </summary>
        protected void RaiseDeleteRestoreActionFinished(bool isSucceess)
        {
            if (DeleteRestoreActionFinished != null)
                DeleteRestoreActionFinished(this, new GenericObjectEventArgs(isSucceess));
        }

        public event EventHandler SnapshotUpdateReceived;
        /// <summary>
        /// The outcome is carried by the args reference itself, not by any field. Success sends a
        /// new, empty EventArgs and failure sends null, so handlers must test e for null and must
        /// not dereference it blindly.
        /// </summary>
        protected void RaiseSnapshotUpdateReceived(bool isSuccess)
        {
            if (SnapshotUpdateReceived != null)
            {
                if (isSuccess)
                {
                    SnapshotUpdateReceived(this, new EventArgs());
                }
                else
                {
                    SnapshotUpdateReceived(this, null);
                }
            }
        }

        public event EventHandler CredentialsReceived;
        protected void RaiseCredentialsReceived(CredentialsEventArgs e)
        {
            if (CredentialsReceived != null)
                CredentialsReceived(this, e);
        }

        public event EventHandler VaultConnectionsReceived;
        protected void RaiseVaultConnectionsReceived(VaultConnectionsEventArgs e)
        {
            if (VaultConnectionsReceived != null)
                VaultConnectionsReceived(this, e);
        }

        public event EventHandler ReportsExecutionEventConstructsFinished;
        protected void RaiseReportsExecutionEventConstructsFinished(EventArgs e)
        {
            if (ReportsExecutionEventConstructsFinished != null)
                ReportsExecutionEventConstructsFinished(this, e);
        }

        public event EventHandler ReportsExecutionEventConstructsReceived;
        protected void RaiseReportsExecutionEventConstructsReceived(ExecutionQueryEventArgs e)
        {
            if (ReportsExecutionEventConstructsReceived != null)
                ReportsExecutionEventConstructsReceived(this, e);
        }

        public event EventHandler ReportsGeneralEventConstructsFinished;
        protected void RaiseReportsGeneralEventConstructsFinished(EventArgs e)
        {
            if (ReportsGeneralEventConstructsFinished != null)
                ReportsGeneralEventConstructsFinished(this, e);
        }

        public event EventHandler ReportsGeneralEventConstructsReceived;
        protected void RaiseReportsGeneralEventConstructsReceived(GeneralQueryEventArgs e)
        {
            if (ReportsGeneralEventConstructsReceived != null)
                ReportsGeneralEventConstructsReceived(this, e);
        }

        public event EventHandler ReportsWorkflowConstructsReceived;
        protected void RaiseReportsWorkflowConstructsReceived(WorkflowQueryEventArgs e)
        {
            if (ReportsWorkflowConstructsReceived != null)
                ReportsWorkflowConstructsReceived(this, e);
        }

        public event EventHandler ReportsRepositoryQueryMessageReceived;
        protected void RaiseReportsRepositoryQueryMessageReceived(RepositoryQueryEventArgs e)
        {
            if (ReportsRepositoryQueryMessageReceived != null)
                ReportsRepositoryQueryMessageReceived(this, e);
        }

        public event EventHandler SignalResponseReceived;
        public delegate void SignalResponseReceivedDelegate();
        protected void RaiseSignalResponseReceived(EventArgs e)
        {
            if (SignalResponseReceived != null)
                SignalResponseReceived(this, e);
        }

        /// <summary>
        /// Unlike the EventHandler events above, this event and the ones declared after it use
        /// parameterless or custom-argument delegates, so handlers get no sender.
        /// </summary>
        public event PermissionsRefreshedDelegate PermissionsRefreshed;
        public delegate void PermissionsRefreshedDelegate();
        protected void RaisePermissionsRefreshed()
        {
            if (PermissionsRefreshed != null)
                PermissionsRefreshed();
        }

        public event SystemPermissionsRefreshedDelegate SystemPermissionsRefreshed;
        /// <summary>
        /// No event uses SystemPermissionsChangedDelegate.
        /// </summary>
        public delegate void SystemPermissionsChangedDelegate();
        public delegate void SystemPermissionsRefreshedDelegate();
        protected void RaiseSystemPermissionsRefreshed()
        {
            if (SystemPermissionsRefreshed != null)
                SystemPermissionsRefreshed();
        }

        public event ExclusionsRefreshedDelegate ExclusionsRefreshed;
        public delegate void ExclusionsRefreshedDelegate();
        protected void RaiseExclusionsRefreshed()
        {
            if (ExclusionsRefreshed != null)
                ExclusionsRefreshed();
        }

        public event ReportMetricsRefreshedDelegate ReportMetricsRefreshed;
        /// <summary>
        /// The metrics object is passed straight through, so every handler sees the same instance.
        /// </summary>
        public delegate void ReportMetricsRefreshedDelegate(MetricsDataConstruct metricsData);
        protected void RaiseReportMetricsRefreshed(MetricsDataConstruct metricsData)
        {
            if (ReportMetricsRefreshed != null)
                ReportMetricsRefreshed(metricsData);
        }

        public event DesktopPreferencesSavedDelegate DesktopPreferencesSaved;
        public delegate void DesktopPreferencesSavedDelegate();
        protected void RaiseDesktopPreferencesSaved()
        {
            if (DesktopPreferencesSaved != null)
                DesktopPreferencesSaved();
        }

        public event ShowPropertiesListPanelDelegate ShowPropertiesListPanel;
        /// <summary>
        /// The object info is handed to handlers unchanged, and handlers receive exactly the
        /// argument given to the raiser.
        /// </summary>
        public delegate void ShowPropertiesListPanelDelegate(AutomationObjectInfoConstruct automationObjectInfoConstruct);
        protected void RaiseShowPropertiesListPanel(AutomationObjectInfoConstruct automationObjectInfoConstruct)
        {
            if (ShowPropertiesListPanel != null)
                ShowPropertiesListPanel(automationObjectInfoConstruct);
        }

        public event CommandLineNeedPathSelectionDelegate CommandLineNeedPathSelection;
        /// <summary>
        /// The same List instance goes to every handler in turn, so a handler that edits it changes
        /// what the handlers after it receive.
        /// </summary>
        public delegate void CommandLineNeedPathSelectionDelegate(List<string> paths);
        protected void RaiseCommandLineNeedPathSelection(List<string> paths)
        {
            //Send a Command line wait event
            if (CommandLineNeedPathSelection != null)
                CommandLineNeedPathSelection(paths);
        }

        public event CommandLineFinishedDelegate CommandLineFinished;
        public delegate void CommandLineFinishedDelegate();
        protected void RaiseCommandLineFinished()
        {
            if (CommandLineFinished != null)
                CommandLineFinished();
        }
        
        public event WebWaitOverDelegate WebWaitOver;
        public delegate void WebWaitOverDelegate();
        protected void RaiseWebWaitOver()
        {
            if (WebWaitOver != null)
                WebWaitOver();
        }
        
        public event ReportErrorMessageDelegate ReportErrorMessage;
        /// <summary>
        /// By the convention OperationManager_ReportErrorMessage relies on, index 0 is the heading
        /// and index 1 is the message body. A list with fewer than two entries makes that handler
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public delegate void ReportErrorMessageDelegate(List<string> messageInfo);
        protected void RaiseReportErrorMessage(List<string> messageInfo)
        {
            if (ReportErrorMessage != null)
                ReportErrorMessage(messageInfo);
        }

        /// <summary>
        /// Sends an error to the output suited to UIInterface. CommandLine writes to the console,
        /// WFD shows a message box on the current thread, and SMC marshals the box onto the
        /// application dispatcher. Any other UIInterface value matches no case, so this handler
        /// shows nothing for it.
        /// </summary>
        private void OperationManager_ReportErrorMessage(List<string> messageInfo)
        {
            switch (UIInterface)
            {
                case UIInterfaceType.CommandLine:
                    // Worked example: for the list ["Login failed", "Bad password"] the console
                    // gets "Login failed" on one line and "Bad password" on the next.
                    Console.WriteLine(messageInfo[0]);
                    Console.WriteLine(messageInfo[1]);
                    break;
                case UIInterfaceType.WFD:
                    ShowErrorBox(messageInfo);
                    break;
                case UIInterfaceType.SMC:
                    // SMC goes through the dispatcher because this handler may run off the UI
                    // thread, and WPF windows may only be created on the thread that owns the
                    // dispatcher.
                    ShowErrorBoxOnDispatcher(messageInfo);
                    break;
            }
        }

        // The two WPF message boxes of OperationManager_ReportErrorMessage, kept out of it so that
        // the command line never loads WPF.
        private void ShowErrorBox(List<string> messageInfo)
        {
            // MessageBox.Show takes the body first and the caption second, so index 1 becomes the
            // text and index 0 the title. No owner window is given here.
            MessageBox.Show(messageInfo[1], messageInfo[0], MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowErrorBoxOnDispatcher(List<string> messageInfo)
        {
            // Dispatcher.Invoke is synchronous, so the calling thread stays blocked until the user
            // dismisses the box. Passing MainWindow as owner ties the box to the main window. This
            // path needs Application.Current to be set.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { MessageBox.Show(System.Windows.Application.Current.MainWindow, messageInfo[1], messageInfo[0], MessageBoxButton.OK, MessageBoxImage.Error); }));
        }

        public event SystemReadyDelegate SystemReady;
        /// <summary>
        /// Handlers receive the ID of the connection whose startup has finished, whether it
        /// authenticated, failed, or was turned away.
        /// </summary>
        public delegate void SystemReadyDelegate(string ConnectionID);
        protected void RaiseSystemReady(string ConnectionID)
        {
            if (SystemReady != null)
                SystemReady(ConnectionID);
        }

        public event TaskExecutionFinishedDelegate TaskExecutionFinished;
        public delegate void TaskExecutionFinishedDelegate();
        protected void RaiseTaskExecutionFinished()
        {
            if (TaskExecutionFinished != null)
                TaskExecutionFinished();
        }

        public event ListContentsReloadedDelegate ListContentsReloaded;
        public delegate void ListContentsReloadedDelegate(string ConstructIDToSelect, bool RenameConstruct, ListType theListType);
        /// <summary>
        /// The list type defaults to ListType.Any, so callers that omit it still send a value to
        /// handlers.
        /// </summary>
        protected void RaiseListContentsReloaded(string ConstructIDToSelect, bool RenameConstruct, ListType theListType = ListType.Any)
        {
            if (ListContentsReloaded != null)
                ListContentsReloaded(ConstructIDToSelect, RenameConstruct, theListType);
        }

        public event ListContentsRefreshStartedDelegate ListContentsRefreshStarted;
        public delegate void ListContentsRefreshStartedDelegate();
        protected void RaiseListContentsRefreshStarted()
        {
            if (ListContentsRefreshStarted != null)
                ListContentsRefreshStarted();
        }

        public event ListContentsRefreshEndedDelegate ListContentsRefreshEnded;
        public delegate void ListContentsRefreshEndedDelegate();
        /// <summary>
        /// Paired with RaiseListContentsRefreshStarted; OperationManager_ConnectionBroken raises
        /// the two around clearing the cached collections.
        /// </summary>
        protected void RaiseListContentsRefreshEnded()
        {
            if (ListContentsRefreshEnded != null)
                ListContentsRefreshEnded();
        }

        public event TreeContentsReloadedDelegate TreeContentsReloaded;
        public delegate void TreeContentsReloadedDelegate(bool Renaming);
        /// <summary>
        /// The Renaming flag is forwarded unchanged, so handlers decide for themselves how to treat
        /// a reload during a rename.
        /// </summary>
        protected void RaiseTreeContentsReloaded(bool Renaming)
        {
            if (TreeContentsReloaded != null)
                TreeContentsReloaded(Renaming);
        }

        //Repository
        public event RepositoryContentsReloadedDelegate RepositoryContentsReloaded;
        public delegate void RepositoryContentsReloadedDelegate();
        protected void RaiseRepositoryContentsReloaded()
        {
            if (RepositoryContentsReloaded != null)
                RepositoryContentsReloaded();
        }

        public event FolderContentsQueryRequestedDelegate FolderContentsQueryRequested;
        public delegate void FolderContentsQueryRequestedDelegate();
        protected void RaiseFolderContentsQueryRequested()
        {
            if (FolderContentsQueryRequested != null)
                FolderContentsQueryRequested();
        }

        public event UsersRefreshStartedDelegate UsersRefreshStarted;
        public delegate void UsersRefreshStartedDelegate();
        protected void RaiseUsersRefreshStarted()
        {
            if (UsersRefreshStarted != null)
                UsersRefreshStarted();
        }

        public event UsersRefreshEndedDelegate UsersRefreshEnded;
        public delegate void UsersRefreshEndedDelegate();
        protected void RaiseUsersRefreshEnded()
        {
            if (UsersRefreshEnded != null)
                UsersRefreshEnded();
        }

        public event AgentsRefreshStartedDelegate AgentsRefreshStarted;
        public delegate void AgentsRefreshStartedDelegate();
        protected void RaiseAgentsRefreshStarted()
        {
            if (AgentsRefreshStarted != null)
                AgentsRefreshStarted();
        }

        public event AgentsRefreshEndedDelegate AgentsRefreshEnded;
        public delegate void AgentsRefreshEndedDelegate();
        protected void RaiseAgentsRefreshEnded()
        {
            if (AgentsRefreshEnded != null)
                AgentsRefreshEnded();
        }

        public event ReportReadyDelegate ReportReady;
        public delegate void ReportReadyDelegate();
        protected void RaiseReportReady()
        {
            if (ReportReady != null)
                ReportReady();
        }

        public event ShowPropertyPanelRequestedDelegate ShowPropertyPanelRequested;
        public delegate void ShowPropertyPanelRequestedDelegate(PropertyUCBase thePanel);
        protected void RaiseShowPropertyPanelRequested(PropertyUCBase thePanel)
        {
            if (ShowPropertyPanelRequested != null)
                ShowPropertyPanelRequested(thePanel);
        }

        public event GeneralEventLoggedDelegate GeneralEventLogged;
        /// <summary>
        /// The logged event object is passed as-is to every handler.
        /// </summary>
        public delegate void GeneralEventLoggedDelegate(GeneralEventConstruct theGeneralEvent);
        protected void RaiseGeneralEventLogged(GeneralEventConstruct theGeneralEvent)
        {
            if (GeneralEventLogged != null)
                GeneralEventLogged(theGeneralEvent);
        }

        public event ShowOutputPanelEntryDelegate ShowOutputPanelEntry;
        public delegate void ShowOutputPanelEntryDelegate(string message);
        protected void RaiseShowOutputPanelEntry(string message)
        {
            if (ShowOutputPanelEntry != null)
                ShowOutputPanelEntry(message);
        }

        public event ExecutionEventLoggedDelegate ExecutionEventLogged;
        /// <summary>
        /// Handlers receive the running workflow item info that the raiser is given, without
        /// copying or filtering.
        /// </summary>
        public delegate void ExecutionEventLoggedDelegate(RunningWorkflowItemInstanceInfo SentWorkflowItemInstanceInfo);
        protected void RaiseExecutionEventLogged(RunningWorkflowItemInstanceInfo SentWorkflowItemInstanceInfo)
        {
            if (ExecutionEventLogged != null)
                ExecutionEventLogged(SentWorkflowItemInstanceInfo);
        }

        public event ExecutionEventLoggingStartedDelegate ExecutionEventLoggingStarted;
        public delegate void ExecutionEventLoggingStartedDelegate();
        protected void RaiseExecutionEventLoggingStarted()
        {
            if (ExecutionEventLoggingStarted != null)
                ExecutionEventLoggingStarted();
        }

        public event ExecutionEventLoggingEndedDelegate ExecutionEventLoggingEnded;
        public delegate void ExecutionEventLoggingEndedDelegate();
        protected void RaiseExecutionEventLoggingEnded()
        {
            if (ExecutionEventLoggingEnded != null)
                ExecutionEventLoggingEnded();
        }

        public event LicensesRefreshedDelegate LicensesRefreshed;
        /// <summary>
        /// The two lists and the agent total are forwarded together in one call, so handlers see
        /// all three from the same refresh.
        /// </summary>
        public delegate void LicensesRefreshedDelegate(List<string> Licenses, List<string> LicenseTypes, int TotalAgents);
        protected void RaiseLicensesRefreshed(List<string> Licenses, List<string> LicenseTypes, int TotalAgents)
        {
            if (LicensesRefreshed != null)
                LicensesRefreshed(Licenses, LicenseTypes, TotalAgents);
        }

        public event UpgradeLicenseRequiredDelegate UpgradeLicenseRequired;
        public delegate void UpgradeLicenseRequiredDelegate(string License);
        protected void RaiseUpgradeLicenseRequired(string License)
        {
            if (UpgradeLicenseRequired != null)
                UpgradeLicenseRequired(License);
        }

        public event LicenseAddedDelegate LicenseAdded;
        public delegate void LicenseAddedDelegate();
        protected void RaiseLicenseAdded()
        {
            if (LicenseAdded != null)
                LicenseAdded();
        }


        public event AgentEventReceivedDelegate AgentEventReceived;
        /// <summary>
        /// Each agent notification carries its type, the agent ID and a free-text message, in that
        /// order.
        /// </summary>
        public delegate void AgentEventReceivedDelegate(AgentEventType agentEventType, string agentID, string message);

        protected void RaiseAgentEventReceived(AgentEventType agentEventType, string agentID, string message)
        {
            if (AgentEventReceived != null)
            {
                AgentEventReceived(agentEventType, agentID, message);
            }
        }

        public event LicenseReceivedDelegate LicenseReceived;
        public delegate void LicenseReceivedDelegate(bool isChanged);
        /// <summary>
        /// The flag passed to handlers says whether the received license differs from the one held
        /// before.
        /// </summary>
        protected void RaiseLicenseReceived(bool isChanged)
        {
            if (LicenseReceived != null)
            {
                LicenseReceived(isChanged);
            }
        }

        public event LicensingCallFailedDelegate LicensingCallFailed;
        public delegate void LicensingCallFailedDelegate(string message);
        protected void RaiseLicensingCallFailed(string message)
        {
            if (LicensingCallFailed != null)
            {
                LicensingCallFailed(message);
            }
        }

        public event ApplyLicenseKeySucceedDelegate ApplyLicenseKeySucceed;
        public delegate void ApplyLicenseKeySucceedDelegate();
        protected void RaiseApplyLicenseKeySucceed()
        {
            if (ApplyLicenseKeySucceed != null)
            {
                ApplyLicenseKeySucceed();
            }
        }

        public event TrialLicenseKeyReceivedDelegate TrialLicenseKeyReceived;
        public delegate void TrialLicenseKeyReceivedDelegate(string trialKeys);
        protected void RaiseTrialLicenseKeyReceived(string trialKeys)
        {
            if (TrialLicenseKeyReceived != null)
            {
                TrialLicenseKeyReceived(trialKeys);
            }
        }

        public event ClientAccessInfoReceivedDelegate ClientAccessInfoReceived;
        /// <summary>
        /// The counts are passed in the order used first, total second, so handlers must not swap
        /// them.
        /// </summary>
        public delegate void ClientAccessInfoReceivedDelegate(int usedCAL, int totalCAL);
        protected void RaiseClientAccessInfoReceived(int usedCAL, int totalCAL)
        {
            if (ClientAccessInfoReceived != null)
            {
                ClientAccessInfoReceived(usedCAL, totalCAL);
            }
        }

        /// <summary>
        /// Signatures for callbacks that follow server replies. Only the delegate types are
        /// declared here; GetUsersResponseDelegate matches GetUsersResponseMethod, which
        /// OperationManager_UserAuthenticated clears.
        /// </summary>
        protected delegate void ExportConstructsResponseDelegate(ExportConstructsResponseMessage Response);
        protected delegate void GetAgentGroupsResponseDelegate();
        protected delegate void GetAvailableAgentsResponseDelegate();
        protected delegate void GetConnectedAgentsResponseDelegate();
        protected delegate void GetFolderInternalsResponseDelegate(GetFolderContentsResponseMessage Response);
        protected delegate void GetServerInfoResponseDelegate(ResponseMessageBase Message);
        protected delegate void GetTaskResponseDelegate(ModifyTaskResponseMessage Response);
        protected delegate void GetTriggersResponseDelegate(ModifyTriggerResponseMessage Response);
        protected delegate void GetUserGroupsResponseDelegate();
        protected delegate void GetUsersResponseDelegate();
        protected delegate void GetWorkflowResponseDelegate(ModifyWorkflowResponseMessage Response);
        protected delegate void StoreTaskSuccessorDelegate();
        protected delegate void StoreTriggersSuccessorDelegate();
        protected delegate void StoreWorkflowSuccessorDelegate();
        public delegate void TriggeringToggledHandler(object sender, TriggeringToggledEventArgs e);

        /// <summary>
        /// Runs when the transport reports a connection. It resolves which Connection that is,
        /// makes it current, and then starts authentication, either directly or through the
        /// authentication form. Any failure is routed to ExceptionManager instead of propagating to
        /// the caller.
        /// </summary>
        protected void OperationManager_ConnectionEstablished(string ConnectionID)
        {
            try
            {
                //During a request for authentication, we may get a spurrious "connect" event.
                //If we're getting a connect _while_ trying to authenticate _at_ authentication,
                //then we'll never get a resolution to the authenticate-event from the server.
                //So, here we wait for the client to clear whatever it's doing.
                do
                {
                    // The do-while body always runs at least once, so even with no connect in
                    // progress the method pumps the dispatcher once and sleeps for about 10 ms.
                    // While m_TryingToConnect stays true, DoEvents keeps the UI message loop
                    // running so the flag can be cleared.
                    DispatcherHelper.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                while (m_TryingToConnect);

                // If the ID is unknown but exactly one connection exists, that one is used
                // whatever the ID said. With zero or several connections a
                // ProtocolViolationException is thrown; the catch below reports it and no
                // authentication starts.
                Connection theConnection = null;
                if (!m_Connections.ContainsKey(ConnectionID))
                {
                    switch (m_Connections.Values.Count)
                    {
                        case 0:
                            throw new ProtocolViolationException("No connections could be found.");
                        case 1:
                            // The loop with an immediate break just takes the single value from
                            // the values collection.
                            foreach (Connection aConnection in m_Connections.Values)
                            {
                                theConnection = aConnection;
                                break;
                            }
                            break;
                        default:
                            throw new ProtocolViolationException("The ConnectionID cannot be found in list of connections.");
                    }
                }
                else
                {
                    theConnection = m_Connections[ConnectionID];
                }

                // The connection is marked connected and stored as current before authentication.
                // That way later code, such as the m_CurrentConnection.Connected check in
                // OperationManager_UserAuthenticated, sees it, and RememberConnection runs even
                // when the form is shown.
                theConnection.Connected = true;
                m_CurrentConnection = theConnection;
                RememberConnection(theConnection);

                // The form is shown if either stored credential equals string.Empty; a null
                // Username or Password does not match this test. It is also forced for the SMC
                // client type when the user preference always asks and the current credential is
                // not being reused.
                if ((theConnection.Username == string.Empty) || (theConnection.Password == string.Empty) ||
                    (DesktopUserPrefs.AlwaysAskToAuthenticate && m_ClientType == ClientType.SMC && m_UseCurrentCredential == false))
                {
                    // The reuse flag is cleared here, so after this forced prompt the preference
                    // clause depends on what m_UseCurrentCredential is set to next.
                    m_UseCurrentCredential = false;
                    // Showing the form is deferred. The delegate is stored in ThreadSyncMethod,
                    // and RaiseUIThreadSyncRequested then asks the UI side to run it, so the
                    // assignment must come before the raise.
                    ThreadSyncMethod = new ThreadSyncDelegate(ShowAuthenticationForm);
                    RaiseUIThreadSyncRequested();
                }
                else
                {
                    AuthenticateConnection(theConnection);
                }
            }
            catch (Exception theEx)
            {
                // Exceptions are reported here, not rethrown, so the code that raised the connect
                // event never sees them.
                ExceptionManager.HandleException("Belvenex Management Console 2022", theEx);
            }
        }
        /// <summary>
        /// Resets authentication to Undefined and empties the tree, list, agent and user caches so
        /// screens show nothing stale. The clearing sits between the refresh started and ended
        /// events so listeners can redraw once from the empty collections. m_Connections and
        /// m_CurrentConnection are left untouched here.
        /// </summary>
        protected void OperationManager_ConnectionBroken(string ConnectionID)
        {
            try
            {
                m_AuthenticationState = AuthenticationState.Undefined;
                // clear out the list contents so the screen displays properly
                RaiseListContentsRefreshStarted();
                m_TreeContents.Clear();
                m_ListContents.Clear();
                m_AvailableAgents.Clear();
                m_Users.Clear();
                RaiseListContentsRefreshEnded();
            }
            catch (Exception theEx)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", theEx);
            }
        }

        /// <summary>
        /// Completes a successful login. It records the session and active user, checks the
        /// license, and with a valid license loads the initial lists and then waits for the
        /// folders. SystemReady is raised at the end whether or not the license is valid. If any
        /// step throws, the catch reports the error and SystemReady is not raised.
        /// </summary>
        protected void OperationManager_UserAuthenticated(string ConnectionID)
        {
            try
            {
                m_AuthenticationState = AuthenticationState.Succeeded;
                // set session ID for logging purpose
                m_SessionID = ConnectionID;

                // There is no single-connection fallback here as in
                // OperationManager_ConnectionEstablished, so an ID missing from m_Connections goes
                // straight to the catch below.
                Connection theConnect = m_Connections[ConnectionID];
                theConnect.Connected = true;

                // The active user is built only from the connection's stored credentials. Name and
                // Username both get the login name, and the stored password is copied into
                // CipherPassword as it is.
                UserConstruct activeUser = new UserConstruct();
                activeUser.Name = theConnect.Username;
                activeUser.Username = theConnect.Username;
                activeUser.CipherPassword = theConnect.Password;

                // Remove then Add replaces any entry already kept for this connection ID, for
                // example after a reconnect. Calling Add alone on an existing key would throw for
                // a dictionary.
                m_ActiveUsers.Remove(theConnect.ID);
                m_ActiveUsers.Add(theConnect.ID, activeUser);

                if (m_RememberAuthentication)
                    RememberConnectionAuthenticationInfo(theConnect);

                // Licenses are refreshed before IsValidLicense is checked. With an invalid
                // license, logging subscriptions, users, agents, instances, folders and the
                // message queue are all skipped.
                UpdateLicenses();

                if (IsValidLicense())
                {
                    UpdateLoggingSubscriptions();

                    //Get the users
                    GetUsersResponseMethod = null;
                    GetUsers();
                    GetAgents();

                    // Get the currently executing instances just in case we're connecting after creation begins.
                    QueryCurrentlyExecutingInstances();

                    //Get the tree contents
                    GetFolders();

                    //Hold up until the folders are obtained
                    int NumberOfLoops = 0;
                    // Polls every 10 ms until the folders arrive or the connection closes; users
                    // and agents are only shown in the diagnostic. At the 2000th pass (about
                    // 2000 × 10 ms = 20 s plus pump time) the stuck state is reported once, and
                    // the wait then continues.
                    do
                    {
                        NumberOfLoops++;
                        if (NumberOfLoops == 2000)
                        {
                            string theMessage = string.Format("Stuck waiting for the initial lists.\nWaiting For Users = {0}\nWaiting For Agents = {1}\nWaiting For Folders = {2}", m_WaitingForUsers, m_WaitingForAvailableAgents, m_WaitingForFolders);
                            Exception theEx = new ProtocolViolationException(theMessage);
                            ExceptionManager.HandleException("Belvenex Management Console 2022", theEx, false);
                        }
                        // The loop ends only when m_WaitingForFolders is cleared during DoEvents
                        // or elsewhere, or when theConnect.Connected turns false.
                        DispatcherHelper.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    while (m_WaitingForFolders && theConnect.Connected);

                    // The last-message ID is reset before the first queue query of this session.
                    // The check uses m_CurrentConnection, which
                    // OperationManager_ConnectionEstablished set to the connection it resolved.
                    m_IDOfLastMessageFromServerMessageQueue = string.Empty;
                    if (m_CurrentConnection.Connected)
                        QueryMessageQueue();
                }

                // Reached on both the valid-license and invalid-license paths, so listeners learn
                // that startup has ended but not whether the lists were loaded.
                RaiseSystemReady(ConnectionID);
            }
            catch (Exception theEx)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", theEx);
            }
        }
        /// <summary>
        /// Handles a rejected login. m_LastAuthenticationResult decides the follow-up, having been
        /// set before this handler runs. For the five credential or licensing results listed, the
        /// SMC interface, or any interface other than CommandLine and WFD, queues the
        /// authentication form again. Every other combination raises SystemReady so the client can
        /// end its startup.
        /// </summary>
        protected void OperationManager_UserNotAuthenticated(string ConnectionID)
        {
            try
            {
                m_AuthenticationState = AuthenticationState.Failed;
                // Worked example: PasswordExpired under the SMC interface re-queues the form, the
                // same result under WFD raises SystemReady, and any result outside the five listed
                // raises SystemReady whatever the interface.
                switch (m_LastAuthenticationResult)
                {
                    case AuthenticationResult.BadUsernameOrPassword:
                    case AuthenticationResult.TooManyLicensedConnectionsPostCAL:
                    case AuthenticationResult.UserNotExist:
                    case AuthenticationResult.PasswordExpired:
                    case AuthenticationResult.UserNotApprovedForDesigners:
                        switch (UIInterface)
                        {
                            case UIInterfaceType.CommandLine:
                            case UIInterfaceType.WFD:
                                // When it is Command Line Client or Workflow Designer Application, we need to notify the ClientProcess
                                // that the Client fails to authenticate already connects the server. 
                                // At that case, we need to quit the client application and does no other things.
                                RaiseSystemReady(ConnectionID);
                                break;

                            default:
                                // The form is queued the same way as in
                                // OperationManager_ConnectionEstablished, by storing the delegate
                                // and then raising the UI sync request.
                                ThreadSyncMethod = new ThreadSyncDelegate(ShowAuthenticationForm);
                                RaiseUIThreadSyncRequested();
                                break;
                        }
                        break;
                    default:
                        RaiseSystemReady(ConnectionID);
                        break;
                }
            }
            catch (Exception theEx)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", theEx);
            }
        }

        /// <summary>
        /// The signature matches System.Threading.TimerCallback. The message queue is queried only
        /// once more than 60 seconds have passed since m_LastCheckedMessageQueue, while currently
        /// executing instances are queried on every firing while connected.
        /// </summary>
        private void MessagePollingTimer_TimerFired(Object stateInfo)
        {
            try
            {
                // The comparison is strictly greater-than in UTC. A firing 59 or exactly 60
                // seconds after the last check skips the queue, while one at 61 seconds queries
                // it.
                if ((DateTime.UtcNow - m_LastCheckedMessageQueue) > new TimeSpan(0, 0, 60))
                {
                    if (m_CurrentConnection != null && m_CurrentConnection.Connected)
                        QueryMessageQueue();
                }
                // Both queries require a non-null, connected current connection, so firings after
                // a disconnect or before the first connect do nothing.
                if (m_CurrentConnection != null && m_CurrentConnection.Connected)
                {
                    QueryCurrentlyExecutingInstances();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
