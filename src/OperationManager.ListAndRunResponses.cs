/*
 * Handles the management service's asynchronous replies for the console's operation manager. Each
 * handler validates the message, and the list handlers return early on reporting messages. A
 * successful reply is copied into the manager's cached fields (permissions, exclusions, tree,
 * agents, groups, users), and refresh events are raised. Many handlers then run a one-shot
 * callback delegate stored earlier and set it back to null, and clear their m_WaitingFor flag
 * after the try/catch so the wait also ends when an exception is handled. Failures reset the
 * status bar and raise an error report made of a title followed by the server's text. Import
 * replies with conflicts are serialized across callback threads before being handed on through
 * ThreadSyncMethod.
 */
using System;
using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;
using BelveNex.Importing;
using System.Collections.Generic;
using BelveNex.Messages.WCF;
using System.Windows;
using BelveNex.SMC.GUI;
using BelveNex.Resources.SMC;
using System.Windows.Media;
using BelveNex.Communications.Client;
using System.Threading;
using System.Linq;
using System.Windows.Threading;
using R = BelveNex.Resources.SMC.OperationManager.R;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region IBPAManagementClient interface implementations
        /// <summary>
        /// Only the Modify action stores the returned permissions and ends the API permissions
        /// wait. Any other action on a successful reply leaves m_ApiPermissions as it was, but the
        /// refresh event is still raised.
        /// </summary>
        public void ModifyApiPermissionsResponseAsync(ModifyApiPermissionsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    switch (Response.Action)
                    {
                        case ActionType.Modify:
                            m_ApiPermissions = Response.ApiPermissions;
                            m_WaitingForApiPermissions = false;
                            break;
                        default:
                            break;
                    }
                    // Raised for every successful reply, whichever action it carries, so listeners
                    // re-read whatever m_ApiPermissions currently holds.
                    RaisePermissionsRefreshed();
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();
                    // a failed reply ends the API permissions wait
                    m_WaitingForApiPermissions = false;

                    // report error
                    List<string> errorStrings = new List<string>();
                    // The error report is a two-item list with the title first and the server's
                    // error text second; the failure branches in this file build it the same way.
                    errorStrings.Add(R.SystemApiPermissionModificationErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to ExceptionManager with the console's name and are not
                // rethrown to the thread that delivered the reply.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Replaces the cached exclusions with the reply's list whatever action the reply carries;
        /// no waiting flag is touched here.
        /// </summary>
        public void ModifyItemExclusionsResponseAsync(ModifyItemExclusionsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    m_ItemExclusions = Response.ItemExclusions;
                    RaiseExclusionsRefreshed();
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.CommonGeneralErrorWindowTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void GetAllFoldersResponseAsync(GetAllFoldersResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                // This early return skips the flag reset at the end of the method, so the folder
                // wait is ended here before leaving.
                if (IsReportingMessage(Response))
                {
                    m_WaitingForFolders = false;
                    return;
                }

                if (Response.ResponseResult)
                {
			        // The tree is rebuilt while holding the list's own lock, so other code that
			        // locks m_TreeContents never sees it half cleared or half filled.
			        lock (m_TreeContents)
			        {
				        m_TreeContents.Clear();
                        // The fixed root nodes are re-added first and in this order, and the
                        // reply's folders are appended after them; because the list is cleared
                        // first, each reply replaces the whole tree.
                        m_TreeContents.Add(m_RepositoryRootInfo);
				        m_TreeContents.Add(m_WorkflowRootInfo);
				        m_TreeContents.Add(m_TaskRootInfo);
				        m_TreeContents.Add(m_TriggerRootInfo);
				        m_TreeContents.Add(m_UsersRootInfo);
				        m_TreeContents.Add(m_UserGroupsRootInfo);
				        m_TreeContents.Add(m_TaskAgentsRootInfo);
				        m_TreeContents.Add(m_ProcessAgentsRootInfo);
				        m_TreeContents.Add(m_AgentGroupsRootInfo);
				        m_TreeContents.Add(m_ProcessRootInfo);
				        foreach (AutomationObjectInfoConstruct info in Response.Folders)
					        m_TreeContents.Add(info);
			        }
			        
			        // Raised after the lock is released and only on success; a failed reply leaves
			        // the previous tree in place and raises nothing.
			        RaiseTreeContentsReloaded(false);
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Reached after success, after a failed reply and after a handled exception, so
            // together with the reporting-message return every path ends the folder wait.
            m_WaitingForFolders = false;
        }

        public void GetFolderContentsResponseAsync(GetFolderContentsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                    // The stored one-shot handler receives the whole reply and is then set to
                    // null, so a later reply does not run it again; with no handler stored the
                    // contents are dropped.
                    if (GetFolderInternalsResponseMethod != null)
                    {
                        GetFolderInternalsResponseMethod(Response);
                        GetFolderInternalsResponseMethod = null;
                    }
                }
                else
                {
                    // error happened
                }

                // The status bar is reset after both successful and failed replies, but not after
                // a reporting message or a handled exception.
                RaiseDefaultStatusRequested();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Only validates the reply; both branches are empty, and the method is virtual so a
        /// derived manager can override it.
        /// </summary>
        public virtual void GetAllRepositoryContentsResponseAsync(GetAllRepositoryContentsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void GetAllConnectedAgentsResponseAsync(GetAllConnectedAgentsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                    // The wait flag is cleared before the callback runs, so the callback sees the
                    // connected-agents wait as over.
                    m_WaitingForConnectedAgents = false;
                    // The field now refers to the reply's own list rather than a filled copy of
                    // it.
                    m_ConnectedAgents = Response.ConnectionInformationList;
                    if (GetConnectedAgentsResponseMethod != null)
                    {
                        GetConnectedAgentsResponseMethod();
                        GetConnectedAgentsResponseMethod = null;
                    }
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Also ends the wait after a failed reply or a handled exception.
            m_WaitingForConnectedAgents = false;
        }

        public void GetAllAgentsResponseAsync(GetAllAgentsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                    m_WaitingForAvailableAgents = false;
                    // The existing collection is cleared and refilled in place, so any code
                    // holding a reference to m_AvailableAgents sees the new agents.
                    m_AvailableAgents.Clear();
                    foreach (AgentConstruct agent in Response.Agents)
                        m_AvailableAgents.Add(agent);

                    // The one-shot callback runs only after the collection is refilled, then is
                    // set to null so it fires once per request.
                    if (GetAvailableAgentsResponseMethod != null)
                    {
                        GetAvailableAgentsResponseMethod();
                        GetAvailableAgentsResponseMethod = null;
                    }
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            m_WaitingForAvailableAgents = false;
        }

        public void GetAllAgentGroupsResponseAsync(GetAllAgentGroupsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                    m_WaitingForAgentGroups = false;
                    // The group list is refilled under its own lock so that other code locking
                    // m_AgentGroups never reads it half rebuilt.
                    lock (m_AgentGroups)
                    {
                        m_AgentGroups.Clear();
                        foreach (var agentGroup in Response.AgentGroups)
                            m_AgentGroups.Add(agentGroup);
                    }
                    if (GetAgentGroupsResponseMethod != null)
                    {
                        GetAgentGroupsResponseMethod();
                        GetAgentGroupsResponseMethod = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // There is no failure branch here; a failed reply only reaches this reset, which also
            // runs after a handled exception.
            m_WaitingForAgentGroups = false;

        }

        public void GetAllUsersResponseAsync(GetAllUsersResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                // The refresh-started and refresh-ended events bracket the clear and refill, so
                // listeners know the list is being rebuilt between them.
                if (Response.ResponseResult)
                {
                    // Send defered notification that we're going to rebuild this list.
                    RaiseUsersRefreshStarted();

                    // FLUSH the user list first, then add all returned users.
                    m_Users.Clear();
                    foreach (UserConstruct user in Response.Users)
                        m_Users.Add(user);

                    // The active user for the current connection is swapped for the fresh instance
                    // with the same username, compared case-insensitively through ToLower; for
                    // example "Admin" matches "admin". If no fresh user matches, the old entry
                    // stays.
                    if (m_ActiveUsers.ContainsKey(m_CurrentConnection.ID)) // update logged-in user so we know if their permissions were changed
                    {
                        UserConstruct currentUser = m_ActiveUsers[m_CurrentConnection.ID]; // current user before swap
                        foreach (UserConstruct newUser in m_Users)                         // user list taken directly from DB
                        {
                            if (currentUser.Username.ToLower() == newUser.Username.ToLower()) // instances are different, so just compare usernames
                            {
                                // The old entry is removed before adding because Dictionary.Add
                                // throws when the key already exists.
                                m_ActiveUsers.Remove(m_CurrentConnection.ID);                    // remove original
                                m_ActiveUsers.Add(m_CurrentConnection.ID, newUser);              // add user item retrieved by DB call
                                break;
                            }
                        }
                    }

                    // Cleared after the refresh-ended event but before the callback, so the
                    // callback sees the users wait as over.
                    m_WaitingForUsers = false;
                    RaiseUsersRefreshEnded();

                    if (GetUsersResponseMethod != null)
                    {
                        GetUsersResponseMethod();
                        GetUsersResponseMethod = null;
                    }
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            m_WaitingForUsers = false;
        }

        public void GetAllUserGroupsResponseAsync(GetAllUserGroupsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                    // The previous collection object is emptied and the field then points at the
                    // reply's list, so code still holding the old collection sees it empty.
                    m_UserGroups.Clear();
                    m_UserGroups = Response.UserGroups;
                    m_WaitingForUserGroups = false;

                    if (GetUserGroupsResponseMethod != null)
                    {
                        GetUserGroupsResponseMethod();
                        GetUserGroupsResponseMethod = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Also ends the wait after a failed reply or a handled exception; there is no failure
            // branch above.
            m_WaitingForUserGroups = false;

        }

        /// <summary>
        /// Only validates the reply; both branches are empty.
        /// </summary>
        public void GetLogEventsResponseAsync(GetLogEventsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Only validates the reply; both branches are empty.
        /// </summary>
        public void GetExecutedConstructsEventsResponseAsync(GetExecutedConstructsEventsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (IsReportingMessage(Response)) return;

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // error happened
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void MoveConstructsResponseAsync(MoveConstructsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // A successful move requests the folder list again so the tree is rebuilt by
                    // GetAllFoldersResponseAsync when that reply arrives.
                    GetFolders();
                    m_MoveSuccessful = true;
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ConstructMoveErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                    m_MoveSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Cleared after m_MoveSuccessful is set, so the outcome is stored before the wait
            // ends; after a handled exception m_MoveSuccessful keeps its earlier value.
            m_WaitingForMove = false;
        }

        public virtual void CopyConstructsResponseAsync(CopyConstructsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    RaiseTreeContentsReloaded(false);
                    // The copy still succeeded here; the removed-credentials text is shown through
                    // the same error-report event, with an information title, after the tree
                    // reload.
                    if (!String.IsNullOrEmpty(Response.RemovedCredentialsInfo))
                    {
                        // clean up status bar
                        RaiseDefaultStatusRequested();

                        // report to user that Credentials info removed during copy
                        List<string> continueInfo = new List<string>();
                        continueInfo.Add(R.CredentialsRemovedInfoTitle);
                        continueInfo.Add(Response.RemovedCredentialsInfo);
                        RaiseReportErrorMessage(continueInfo);
                    }
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ConstructMoveErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public virtual void RenameConstructResponseAsync(RenameConstructResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    AutomationObjectInfoConstruct newConstruct = Response.ConstructInfo;
                    // Renamed folders update the tree; any other construct updates the list and is
                    // reloaded by its own ID.
                    if (newConstruct.Type == ConstructType.Folder)
                    {
                        UpdateTreeContents(newConstruct);
                        RaiseTreeContentsReloaded(false);
                    }
                    else
                    {
                        UpdateListContents(newConstruct);
                        RaiseListContentsReloaded(newConstruct.ID, false, ListType.Any);

                        // Agents, agent groups and users are also refetched so the cached agent,
                        // group and user lists pick up the new name.
                        if (newConstruct.Type == ConstructType.Agent)
                        {
                            GetAgents();
                        }
                        else if (newConstruct.Type == ConstructType.AgentGroup)
                        {
                            GetAgentGroups();
                        }
                        else if (newConstruct.Type == ConstructType.User)
                        {
                            GetUsers();
                        }
                    }
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // The reply can still carry the construct when the rename failed, and it is
                    // used below to refresh the views; the reload events here pass true where the
                    // success path passes false.
                    AutomationObjectInfoConstruct newConstruct = Response.ConstructInfo;
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.RenameErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);

                    RaiseReportErrorMessage(errorStrings);
                    // A folder refreshes both tree and list, a missing construct reloads the list
                    // with an empty ID, and any other construct reloads the list by its ID.
                    if (newConstruct != null && newConstruct.Type == ConstructType.Folder)
                    {
                        UpdateTreeContents(newConstruct);
                        UpdateListContents(newConstruct);
                        RaiseTreeContentsReloaded(true);
                        RaiseListContentsReloaded(newConstruct.ID, true, ListType.Any);
                    }
                    else if (newConstruct == null)
                    {
                        RaiseListContentsReloaded(String.Empty, true, ListType.Any);
                    }
                    else
                    {
                        UpdateListContents(newConstruct);
                        RaiseListContentsReloaded(newConstruct.ID, true, ListType.Any);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void ModifyConstructInfosResponseAsync(ModifyConstructInfosResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                // The null test runs after ValidateIncomingMessage has already been called with
                // the reply.
                if (Response != null)
                {
                    if (Response.ResponseResult)
                    {
                        switch (Response.Action)
                        {
                            case ActionType.Modify:
                                // A single modification makes the first returned info the current
                                // construct; no view reload or wait-over event is raised in this
                                // case.
                                CurrentConstruct = Response.ConstructInfos[0];

                                break;

                            // Folders go to the tree and other constructs to the list. For
                            // example, a reply with one task reloads the list by that task's ID,
                            // two tasks reload it with an empty ID, and any folder in the reply
                            // reloads only the tree.
                            case ActionType.MassModify:
                                int folderCount = 0;
                                foreach (AutomationObjectInfoConstruct construct in Response.ConstructInfos)
                                {
                                    if (construct.Type == ConstructType.Folder)
                                    {
                                        UpdateTreeContents(construct);
                                        folderCount++;
                                    }
                                    else
                                        UpdateListContents(construct);
                                }
                                if (folderCount > 0)
                                    RaiseTreeContentsReloaded(false);
                                else
                                {
                                    if (Response.ConstructInfos.Count == 1)
                                    {
                                        RaiseListContentsReloaded(Response.ConstructInfos[0].ID, false, ListType.Any);
                                    }
                                    else
                                        RaiseListContentsReloaded(String.Empty, false, ListType.Any);
                                }

                                // Raised after the views are reloaded, only for MassModify.
                                RaiseWebWaitOver();
                                break;
                        }
                    }
                    else
                    {
                        // A failed delete produces no report here and does not raise the wait-over
                        // event; other failed actions reset the status bar, report the error and
                        // raise it.
                        if (Response.Action != ActionType.Delete)
                        {
                            // clean up status bar
                            RaiseDefaultStatusRequested();

                            // report error
                            List<string> errorStrings = new List<string>();
                            errorStrings.Add(R.ObjectModificationErrorTitle);
                            errorStrings.Add(Response.ResponseErrorText);
                            RaiseReportErrorMessage(errorStrings);
                            RaiseWebWaitOver();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void ModifyConstructsResponseAsync(ModifyConstructsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // Only the Delete action is handled; a successful reply with any other action
                    // does nothing.
                    switch (Response.Action)
                    {
                        case ActionType.Delete:
                            List<UserConstruct> removedUsers = new List<UserConstruct>();
                            // Each deleted construct is removed from the tree, and cached users
                            // with a matching ID are collected for removal.
                            foreach (ObjectConstruct deletedConstruct in Response.Constructs)
                            {
                                RemoveFromTreeContents(deletedConstruct.ID);
                                if (deletedConstruct.Type == ConstructType.User)
                                {
                                    foreach (UserConstruct listedUser in m_Users)
                                    {
                                        if (listedUser.ID == deletedConstruct.ID)
                                        {
                                            removedUsers.Add(listedUser);
                                        }
                                    }
                                }
                            }
                            // Users are removed after the loop over m_Users has finished, because
                            // removing from a List while enumerating it throws.
                            foreach (UserConstruct tobeRemovedUser in removedUsers)
                            {
                                m_Users.Remove(tobeRemovedUser);
                            }
                            // List contents are pruned once for the whole batch, then both views
                            // are reloaded and the status bar is reset.
                            RemoveFromListContents(Response.Constructs);
                            RaiseTreeContentsReloaded(false);
                            RaiseListContentsReloaded(String.Empty, false, ListType.Any);

                            RaiseDefaultStatusRequested();
                            break;
                    }
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ObjectModificationErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Deleted constructs are handled through ModifyConstructsResponseAsync; this reply is
        /// ignored.
        /// </summary>
        public void DeleteConstructsResponseAsync(DeleteConstructsResponseMessage Response)
        {
        }

        public void ExportConstructsResponseAsync(ExportConstructsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // A dialog is shown only when some constructs were not exported and the
                    // pending callback is not ExportConstructsForDropPart1; delegate equality
                    // compares both target and method.
                    if (Response.NamesOfConstructsNotExported.Count > 0 &&
                        ExportConstructsResponseMethod != ExportConstructsForDropPart1)
                    {
                        // show confirmation dialog listing names of constructs not exported
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                        {
                            WarningListViewUC warnings = new WarningListViewUC();
                            warnings.ErrorMessageList = new List<string>();

                            foreach (string constructName in Response.NamesOfConstructsNotExported)
                            {
                                warnings.ErrorMessageList.Add(constructName);
                            }

                            warnings.ErrorMessageTitle = R.ExportWindowMessageTitle;
                            PresentationWindow pwindow = new PresentationWindow(warnings);
                            pwindow.Title = R.ExportWindowTitle;
                            pwindow.Background = System.Windows.Media.Brushes.White;
                            pwindow.SizeToContent = SizeToContent.WidthAndHeight;
                            pwindow.Owner = Application.Current.MainWindow;

                            // show confirmation dialog listing constructs
                            if (pwindow.ShowDialog() == true)
                            {
                                // only go with the export operation if the constructs window is confirmed
                                if (ExportConstructsResponseMethod != null)
                                {
                                    ExportConstructsResponseMethod(Response);
                                    ExportConstructsResponseMethod = null;
                                }
                            }
                            else
                            {
                                // kill the wait flag so the user can keep working
                                m_WaitingForExportedConstructs = false;
                            }
                        }));
                    }
                    else
                    {
                        // if not exporting to file, continue
                        if (ExportConstructsResponseMethod != null)
                        {
                            // With nothing to warn about, or for a drop export, the pending
                            // callback runs straight away and is set to null.
                            ExportConstructsResponseMethod(Response);
                            ExportConstructsResponseMethod = null;
                        }
                    }
                }
                else
                {
                    // a failed reply ends a drop export's wait with no package
                    m_ExportMessageXML = null;
                    // Clearing both the package and the flag here ends the export wait on failure.
                    m_WaitingForExportedConstructs = false;

                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ExportErrorWindowTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }

            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void ImportPackagesResponseAsync(ImportPackagesResponseMessage Response)
        {
            try
            {
                // The returned request is kept for the conflict path; a null request is treated as
                // a failure and reported with the default import message.
                MessageBase request = ValidateIncomingMessage(Response);

                if (request != null && Response.ResponseResult)
                {
                    // Replies without conflicts skip the ordering below and go straight to the
                    // finished handler.
                    if (Response.ImportConflicts.Count > 0)
                    {
                        // The list is shared by the callback threads and the UI thread, so it
                        // is changed and read only under its own lock.
                        string predecessor = null;
                        lock (m_ImportMessageIDList)
                        {
                            m_ImportMessageIDList.Add(Response.MessageID);

                            // serialize each request after the first
                            if (m_ImportMessageIDList.Count > 1)
                            {
                                // Each import that reports conflicts waits for the one that
                                // arrived just before it. For example, with IDs A, B, C in the
                                // list, C waits on B and B waits on A. The
                                // response's own ID was just added under the same lock, so
                                // IndexOf returns at least 1 here.
                                predecessor = m_ImportMessageIDList[m_ImportMessageIDList.IndexOf(Response.MessageID) - 1];
                            }
                        }
                        // Polls every 10 ms until the predecessor's ID leaves
                        // m_ImportMessageIDList; nothing in this handler removes an ID, so the
                        // wait ends only when other code does.
                        if (predecessor != null)
                        {
                            bool waiting = true;
                            while (waiting)
                            {
                                lock (m_ImportMessageIDList)
                                {
                                    waiting = m_ImportMessageIDList.Contains(predecessor);
                                }
                                if (waiting)
                                    Thread.Sleep(10);
                            }
                        }

                        // These dictionary Adds throw if the same message ID arrives twice. The
                        // catch below then reports that exception.
                        m_ImportRequests.Add(Response.MessageID, request);
                        // The request and reply are stored under the same message ID so the
                        // conflict handler can pair them.
                        m_ImportResponses.Add(Response.MessageID, Response);
                        // The chosen handler is stored in ThreadSyncMethod before the sync event
                        // is raised below.
                        ThreadSyncMethod = new ThreadSyncDelegate(HandleImportPackagesResponse);
                    }
                    else
                    {
                        ThreadSyncMethod = new ThreadSyncDelegate(HandleImportPackageFinished);
                    }
                    RaiseUIThreadSyncRequested();

                    // Tasks whose credentials were sanitized are listed after the fixed message
                    // and reported through the error-report event once the import is handed on.
                    if (!String.IsNullOrEmpty(Response.SanitizedTasks))
                    {
                        string continueInfo = R.CredentialsSanitaryMessage + Response.SanitizedTasks;
                        List<string> sanitaryInfo = new List<string>();
                        sanitaryInfo.Add(R.CredentialsSanitaryMessageTitle);
                        sanitaryInfo.Add(continueInfo);
                        RaiseReportErrorMessage(sanitaryInfo);
                    }
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    string errorText = R.ImportErrorWindowDefaultMessage;
                    // The server's text is used whenever the request was found; the default
                    // message covers only a null request.
                    if (request != null) errorText = Response.ResponseErrorText;

                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ImportErrorWindowTitle);
                    errorStrings.Add(errorText);
                    RaiseReportErrorMessage(errorStrings);
                    // A folder contents query is requested after every failed import so the view
                    // is reloaded.
                    RaiseFolderContentsQueryRequested();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void RunTasksResponseAsync(RunTasksResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // More than one matching task path asks the command line to choose one and
                    // returns, skipping RaiseCommandLineFinished; for example two paths lead to
                    // selection, while one path falls through to the error report.
                    if (Response.PathsOfNonuniqueTasks != null && Response.PathsOfNonuniqueTasks.Count > 1)
                    {
                        RaiseCommandLineNeedPathSelection(Response.PathsOfNonuniqueTasks);
                        return;
                    }
                    
                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.TaskStartErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }

                // When running from the command line this finishes it after success or a plain
                // failure, but not when a path selection was requested.
                if (UIInterface == UIInterfaceType.CommandLine)
                {
                    RaiseCommandLineFinished();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Unlike tasks and workflows there is no path selection and no command-line finish here;
        /// only failures have an effect.
        /// </summary>
        public void RunProcessesResponseAsync(RunProcessesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.ProcessStartErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        public void RunWorkflowResponseAsync(RunWorkflowResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                }
                else
                {
                    // clean up status bar
                    RaiseDefaultStatusRequested();

                    // Same rule as for tasks: more than one matching workflow path asks the
                    // command line to choose and returns early.
                    if (Response.PathsOfNonuniqueWorkflows != null && Response.PathsOfNonuniqueWorkflows.Count > 1)
                    {
                        RaiseCommandLineNeedPathSelection(Response.PathsOfNonuniqueWorkflows);
                        return;
                    }
                    
                    // report error
                    List<string> errorStrings = new List<string>();
                    errorStrings.Add(R.WorkflowStartErrorTitle);
                    errorStrings.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(errorStrings);
                }

                // Finishes a command-line run after success or a plain failure.
                if (UIInterface == UIInterfaceType.CommandLine)
                {
                    RaiseCommandLineFinished();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// This and the following workflow control replies have empty bodies and change no state.
        /// </summary>
        public void StopWorkflowsResponseAsync(StopWorkflowsResponseMessage Response)
        {
        }

        public void StopAllWorkflowsResponseAsync(StopAllWorkflowsResponseMessage Response)
        {
        }

        public void StopWorkflowItemsResponseAsync(StopWorkflowItemsResponseMessage Response)
        {
        }

        public void PauseWorkflowResponseAsync(PauseWorkflowResponseMessage Response)
        {
        }

        public void PauseWorkflowItemsResponseAsync(PauseWorkflowItemsResponseMessage Response)
        {
        }

        public void ResumeWorkflowResponseAsync(ResumeWorkflowResponseMessage Response)
        {
        }

        public void ResumeWorkflowItemsResponseAsync(ResumeWorkflowItemsResponseMessage Response)
        {
        }

        /// <summary>
        /// Virtual with an empty body, so a derived manager can supply its own handling.
        /// </summary>
        public virtual void ResumeFailedWorkflowResponseAsync(ResumeFailedWorkflowResponseMessage Response)
        {
        }

        public void StepWorkflowItemResponseAsync(StepWorkflowItemResponseMessage Response)
        {
        }

        public void AddWorkflowBreakpointResponseAsync(AddWorkflowBreakpointResponseMessage Response)
        {
        }
        
        public void RemoveWorkflowBreakpointResponseAsync(RemoveWorkflowBreakpointResponseMessage Response)
        {
        }
        #endregion
    }
}
