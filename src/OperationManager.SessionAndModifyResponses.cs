/*
 * Handles the server's asynchronous replies to session-open requests and to get, create and modify
 * requests for folders, tasks, triggers, workflows, processes, agents, agent groups, users, user
 * groups, several property sets and permissions. Nearly every handler first validates the message
 * inside a try block that routes exceptions to the exception manager. It then branches on
 * ResponseResult. On success it switches on Action: GetSelect stores the returned data and clears
 * the matching m_WaitingFor flag, sometimes running a one-shot callback; Create adds the item to
 * the list contents and raises reload events; Modify raises a reload or ends the web wait. On
 * failure most handlers request the default status, raise a two-entry error report and end the web
 * wait.
 */
#region Using Directives

using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.SMC.GUI;
using BelveNex.Utilities.v11;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.ServiceModel;
using System.Security;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region Response Handlers

        /// <summary>
        /// Fires when BPA Server responds to the OpenSession request
        /// </summary>
        /// <param name="Response">contains validation data</param>
        public void OpenSessionResponseAsync(OpenSessionResponseMessage Response)
        {
            // Any exception is passed to the exception manager instead of reaching the caller, and
            // validation runs inside the block too. If validation throws, no authentication state
            // is recorded.
            try
            {
                ValidateIncomingMessage(Response);
                // The authentication result code is stored before the success check, so it is kept
                // for both accepted and rejected logins.
                m_LastAuthenticationResult = Response.AuthenticationResultCode;
                // A false ResponseResult skips the version check and the session ID entirely and
                // only raises the not-authenticated event.
                if (Response.ResponseResult)
                {
                    // These fallback values are used when the server's version number cannot be
                    // converted: a fixed Version, plus a text built from the older-version
                    // mismatch resource. IsSameVersionConnection then compares against the fixed
                    // Version, and the prompt shows the resource text.
                    Version version = new Version(11, 0, 2, 22);
                    string versionText = string.Format(Resources.SMC.OperationManager.R.VersionMismatchOlder, version.ToString());
                    try
                    {
                        // version and versionText are replaced together, and only if the
                        // conversion succeeds. If GetServerVersionFromInt throws, the empty catch
                        // leaves both fallback values in place.
                        version = GetServerVersionFromInt(Response.Version);
                        versionText = version.ToString();
                    }
                    catch { }

                    // On a mismatch the user is asked whether to continue. Declining closes the
                    // current connection and returns before the session ID is stored or any
                    // authenticated or licence event is raised.
                    if (!IsSameVersionConnection(version))
                    {
                        if (!AcceptVersionMismatch(versionText))
                        {
                            CloseConnection(m_CurrentConnection);
                            return;
                        }
                    }

                    // The session ID is stored only after the version is accepted. The
                    // authenticated event then fires with the connection's ID, followed by the
                    // used and total access licence counts in that order.
                    m_SessionID = Response.ConnectionID;                    
                    RaiseUserAuthenticated(m_CurrentConnection.ID);
                    RaiseClientAccessInfoReceived(Response.UsedAccessLicenses, Response.TotalAccessLicenses);
                }
                else
                {
                    // The stored session ID is left as it was; only the rejection event is raised,
                    // for the current connection.
                    RaiseUserNotAuthenticated(m_CurrentConnection.ID);
                }
            }
            catch (Exception ex)
            {
                // Handled exceptions end the handler silently. No authenticated or
                // not-authenticated event is raised, so listeners waiting on either get nothing.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Asks whether to go on with a server of another version (WPF, kept out of the callback
        /// so that the command line never loads it).
        /// </summary>
        private bool AcceptVersionMismatch(string versionText)
        {
            // Returns true only when the result is Yes. The message is formatted with versionText,
            // which is either the converted server version or the fallback mismatch text set by
            // the caller.
            return MessageBoxResult.Yes == MessageBox.Show(string.Format(Resources.SMC.OperationManager.R.VersionMismatchMessage, versionText), Resources.SMC.OperationManager.R.VersionMismatchTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Fires when BPA Server responds to the CloseSession request
        /// </summary>
       
        public void CloseSessionResponseAsync()
        {
            // No functionality for this method is currently present
        }

        /// <summary>
        /// Fired when the BPA Server responds to one a folder modification request
        /// </summary>        
        /// <param name="Response">contains the folder construct</param>
        public void ModifyFolderResponseAsync(ModifyFolderResponseMessage Response)
        {

            // Folder replies are not checked with IsReportingMessage, unlike the task, trigger and
            // workflow handlers below.
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // The info construct is built before the switch, so it is created even for
                    // GetSelect, which does not use it.
                    FolderConstruct folderConstruct = Response.Folder;
                    AutomationObjectInfoConstruct constructInfo =
                        new AutomationObjectInfoConstruct(folderConstruct);

                    // Actions without a case, and GetSelect, leave the switch without raising any
                    // event, including the web-wait end.
                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // This response is no longer used
                            break;
                        // Folders are the only type added to both the tree and the list. The tree
                        // reload is raised before the list reload, which passes the new folder's
                        // ID and true.
                        case ActionType.Create:
                            AddToTreeContents(constructInfo);
                            AddToListContents(constructInfo);
                            RaiseTreeContentsReloaded(true);
                            RaiseListContentsReloaded(constructInfo.ID, true);
                            RaiseWebWaitOver();
                            break;
                        // A successful Modify changes no local contents and triggers no reload
                        // here; it only ends the web wait.
                        case ActionType.Modify:
                            RaiseWebWaitOver();
                            break;
                    }
                }
                else
                {

                    // The status reset comes first, then the report, then the wait end, matching
                    // the order used by the other handlers' failure paths.
                    RaiseDefaultStatusRequested();

                    // The report is a two-entry list: the localized title first, then the server's
                    // error text. RaiseReportErrorMessage receives it in that order.
                    List<string> report = new List<string>();

                    report.Add(Resources.SMC.OperationManager.R.FolderModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);


                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }


        /// <summary>
        /// Handles task replies. Reporting replies are consumed up front. GetSelect hands the task
        /// to a pending one-shot callback, Create adds it to the list, and a failure may clear a
        /// pending steps fetch.
        /// </summary>
        public void ModifyTaskResponseAsync(ModifyTaskResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                // When IsReportingMessage is true, the handler returns before any success or
                // failure handling, so no waiting flag changes and no wait-over event is raised by
                // this method.
                if (IsReportingMessage(Response))
                    return;
                if (Response.ResponseResult)
                {
                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // The flag is cleared before the callback runs, so the task wait
                            // already reads as over inside the callback.
                            m_WaitingForTask = false;

                            // The callback is invoked at most once per reply and then cleared, so
                            // a later GetSelect reply with no new registration only clears the
                            // flag.
                            if (GetTaskResponseMethod != null)
                            {
                                GetTaskResponseMethod(Response);
                                GetTaskResponseMethod = null;
                            }

                            break;
                        case ActionType.Create:

                            // Created tasks go into the list contents only, not the tree. The list
                            // reload passes the new ID with true.
                            TaskConstruct returnTask = Response.Task;
                            AutomationObjectInfoConstruct aoConstructInfo = new AutomationObjectInfoConstruct(returnTask);

                            AddToListContents(aoConstructInfo);
                            RaiseListContentsReloaded(aoConstructInfo.ID, true);
                            RaiseWebWaitOver();
                            break;
                        // Modify only ends the web wait. The list is not reloaded and
                        // m_CurrentConstructInfo is not touched.
                        case ActionType.Modify:
                            RaiseWebWaitOver();
                            break;

                    }
                }
                else
                {
                    RaiseDefaultStatusRequested();

                    // Both references are checked before comparing IDs. When the failed reply
                    // carries the task that is currently selected, its local name is set back to
                    // the server's name, so the shown name follows the server's copy.
                    if (m_CurrentConstructInfo != null && Response.Task != null)
                    {
                        if (m_CurrentConstructInfo.ID == Response.Task.ID)
                        {
                            m_CurrentConstructInfo.Name = Response.Task.Name;
                        }
                    }

                    // show the error

                    List<string> report = new List<string>();
                    // The task title resource heads the report and the server's error text follows
                    // it.
                    report.Add(Resources.SMC.OperationManager.R.TaskModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    // a failed steps fetch frees the steps-update slot and ends its wait
                    if (GetTaskResponseMethod == StoreTaskSteps)
                    {
                        // This block runs only when the pending callback equals StoreTaskSteps by
                        // delegate comparison. Any other pending callback stays registered after a
                        // failure and will run on a later GetSelect reply.
                        GetTaskResponseMethod = null;
                        m_TaskFilename = String.Empty;
                        m_WaitingForStepsUpdate = false;
                    }

                    // The web wait ends on every failure path, after the report is raised.
                    RaiseWebWaitOver();

                }

            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

        }

        /// <summary>
        /// Fires when BPA Server responds to one a trigger modification request
        /// </summary>
        /// <param name="Response">contains the trigger to be changed</param>       
        public void ModifyTriggerResponseAsync(ModifyTriggerResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                // Trigger replies that IsReportingMessage accepts are consumed here, leaving
                // CurrentTriggers, the waiting flag and the callback unchanged.
                if (IsReportingMessage(Response))
                    return;

                if (Response.ResponseResult)
                {
                    TriggerConstruct returnTrigger = Response.Trigger;

                    // Email triggers go through SecureEmailTrigger with true before the info
                    // construct is built and before GetSelect stores the trigger. Other trigger
                    // types skip this call.
                    if (Response.Trigger is EmailTriggerConstruct)
                    {
                        SecureEmailTrigger(Response.Trigger as EmailTriggerConstruct, true);
                    }                 

                    AutomationObjectInfoConstruct returnConstructInfo = new AutomationObjectInfoConstruct(returnTrigger);

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect replaces CurrentTriggers with a new one-item ArrayList
                            // holding only this trigger. Earlier entries are dropped. It then
                            // clears the waiting flag and runs the one-shot triggers callback, if
                            // one is set.
                            ArrayList triggers = new ArrayList();
                            triggers.Add(Response.Trigger);
                            CurrentTriggers = triggers;
                            m_WaitingForTriggers = false;

                            if (GetTriggersResponseMethod != null)
                            {
                                GetTriggersResponseMethod(Response);
                                GetTriggersResponseMethod = null;
                            }

                            break;
                        case ActionType.Create:

                            // Create adds the trigger to the list contents and reloads the list on
                            // the new ID with true.
                            AddToListContents(returnConstructInfo);
                            RaiseListContentsReloaded(returnConstructInfo.ID, true);
                            RaiseWebWaitOver();

                            break;
                        case ActionType.Modify:
                            RaiseWebWaitOver();
                            break;
                    }
                }
                else
                {
                    RaiseDefaultStatusRequested();

                    // As with tasks, a failed reply for the selected trigger resets its local name
                    // to the server's name. Nothing happens if either reference is null.
                    if (m_CurrentConstructInfo != null && Response.Trigger != null)
                    {
                        if (m_CurrentConstructInfo.ID == Response.Trigger.ID)
                        {
                            m_CurrentConstructInfo.Name = Response.Trigger.Name;
                        }
                    }

                    // show the error

                    List<string> report = new List<string>();
                    // Trigger failures use the condition error title resource, followed by the
                    // server's error text.
                    report.Add(Resources.SMC.OperationManager.R.ConditionModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();

                }

            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Fires when BPA Server responds to one a workflow modification request
        /// </summary>  
        public void ModifyWorkflowResponseAsync(ModifyWorkflowResponseMessage Response)
        {

            try
            {

                ValidateIncomingMessage(Response);

                // Workflow replies that IsReportingMessage accepts are consumed before the null
                // check and the switch.
                if (IsReportingMessage(Response))
                    return;

                if (Response.ResponseResult)
                {
                    WorkFlowConstruct returnWorkflow = Response.Workflow;

                    // A successful reply without a workflow is treated as not found. Both report
                    // entries come from resources, not from the server text. The handler returns
                    // before the switch, so m_WaitingForWorkflow and the workflow callback stay as
                    // they were.
                    if (returnWorkflow == null)
                    {
                        RaiseDefaultStatusRequested();

                        List<string> report = new List<string>();
                        report.Add(Resources.SMC.OperationManager.R.WorkflowNotFoundTitle);
                        report.Add(Resources.SMC.OperationManager.R.WorkflowNotFound);
                        RaiseReportErrorMessage(report);
                        RaiseWebWaitOver();
                        return;
                    }

                    AutomationObjectInfoConstruct returnConstructInfo =
                        new AutomationObjectInfoConstruct(returnWorkflow);

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:

                            // The workflow wait flag is cleared before the pending callback runs;
                            // the callback is then cleared so it fires once.
                            m_WaitingForWorkflow = false;

                            if (GetWorkflowResponseMethod != null)
                            {
                                GetWorkflowResponseMethod(Response);
                                GetWorkflowResponseMethod = null;
                            }
                            break;
                        case ActionType.Create:
                            {
                                // The rename flag passed on reload is the inverse of
                                // m_DisableRename, which is reset afterwards so it affects only
                                // one Create reply. For example, with m_DisableRename true the
                                // reload gets false and the field becomes false, so the next
                                // Create reload gets true.
                                AddToListContents(returnConstructInfo);
                                RaiseListContentsReloaded(returnConstructInfo.ID, !m_DisableRename);

                                if (m_DisableRename)
                                {
                                    m_DisableRename = false;
                                }

                                RaiseWebWaitOver();

                                break;
                            }
                        case ActionType.Modify:

                            // Modify clears m_WaitingForWorkflowUpdate before ending the web wait;
                            // the list is not reloaded.
                            m_WaitingForWorkflowUpdate = false;
                            RaiseWebWaitOver();

                            break;
                    }
                }
                else
                {
                    RaiseDefaultStatusRequested();

                    // A failed reply for the selected workflow resets its local name to the
                    // server's name. The null checks guard both references.
                    if (m_CurrentConstructInfo != null && Response.Workflow != null)
                    {
                        if (m_CurrentConstructInfo.ID == Response.Workflow.ID)
                        {
                            m_CurrentConstructInfo.Name = Response.Workflow.Name;
                        }
                    }

                    // show the error

                    List<string> report = new List<string>();
                    // The workflow error title heads the report and the server's error text
                    // follows it.
                    report.Add(Resources.SMC.OperationManager.R.WorkflowModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();

                }

            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a process modification request.
        /// Fires when BPA Server responds to one a process modification request.
        /// </summary>
        /// <param name="Response">ModifyProcessResponseMessage containing relevant information to update responses</param>
        public void ModifyProcessResponseAsync(ModifyProcessResponseMessage Response)
        {
            try
            {
                // Process replies are not checked with IsReportingMessage, so every validated
                // reply reaches the success or failure branch.
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    ProcessConstruct returnProcess = Response.Process;
                    AutomationObjectInfoConstruct returnConstructInfo = new AutomationObjectInfoConstruct(returnProcess);

                    switch (Response.Action)
                    {
                        // GetSelect stores the process as CurrentConstruct and clears
                        // m_WaitingForProcess. It raises no wait-over or reload event.
                        case ActionType.GetSelect:
                            CurrentConstruct = returnProcess;
                            m_WaitingForProcess = false;
                            break;

                        // Create adds the process to the list and reloads on its ID with true.
                        case ActionType.Create:
                            AddToListContents(returnConstructInfo);
                            RaiseListContentsReloaded(returnConstructInfo.ID, true);
                            RaiseWebWaitOver();
                            break;
                        // Unlike the task, trigger and workflow handlers, Modify also reloads the
                        // list on the process ID, passing false, before ending the wait.
                        case ActionType.Modify:
                            RaiseListContentsReloaded(returnConstructInfo.ID, false);
                            RaiseWebWaitOver();
                            break;
                    }
                }
                else
                {
                    // The failure path resets status, reports the process error title with the
                    // server text, and ends the wait. m_WaitingForProcess is not cleared here.
                    RaiseDefaultStatusRequested();

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.ProcessModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Fires when BPA Server responds to one an agent modification request
        /// </summary>      
        public void ModifyAgentResponseAsync(ModifyAgentResponseMessage Response)
        {

            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // The agent handler has no Create case, so a successful Create reply changes
                    // nothing and raises no event.
                    AgentConstruct returnAgent = Response.Agent;

                    switch (Response.Action)
                    {
                        // GetSelect stores the agent as CurrentConstruct and clears
                        // m_WaitingForAgent, without ending the web wait.
                        case ActionType.GetSelect:
                            CurrentConstruct = returnAgent;
                            m_WaitingForAgent = false;

                            break;

                        case ActionType.Modify:
                            // The info construct is built only in the Modify case, so it is used
                            // for the reload ID, with false passed as the flag.
                            AutomationObjectInfoConstruct aoiConstruct = new AutomationObjectInfoConstruct(returnAgent);
                            RaiseListContentsReloaded(aoiConstruct.ID, false);
                            RaiseWebWaitOver();
                            break;

                    }
                }
                else
                {

                    // Failure ends the web wait but leaves m_WaitingForAgent unchanged.
                    RaiseDefaultStatusRequested();

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.AgentModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();

                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Fires when BPA Server responds to one an agent group modification request
        /// </summary>        
        public void ModifyAgentGroupResponseAsync(ModifyAgentGroupResponseMessage Response)
        {

            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // The agent group and its info construct are both built before the switch.
                    AgentGroupConstruct returnAgentGroup = Response.AgentGroup;
                    AutomationObjectInfoConstruct returnAutomationInfoConstruct = new AutomationObjectInfoConstruct(returnAgentGroup);

                    switch (Response.Action)
                    {
                        // GetSelect stores the group as CurrentConstruct and clears
                        // m_WaitingForAgentGroups; no reload or wait event follows.
                        case ActionType.GetSelect:
                            CurrentConstruct = returnAgentGroup;
                            m_WaitingForAgentGroups = false;


                            break;
                        case ActionType.Create:

                            AddToListContents(returnAutomationInfoConstruct);
                            RaiseListContentsReloaded(returnAutomationInfoConstruct.ID, true);
                            // After adding the new group to the list and reloading on its ID,
                            // Create also calls GetAgentGroups, and only then ends the web wait.
                            GetAgentGroups();
                            RaiseWebWaitOver();

                            break;
                        case ActionType.Modify:
                            // Modify reloads the list on the group's ID with false, then ends the
                            // wait.
                            RaiseListContentsReloaded(returnAutomationInfoConstruct.ID, false);
                            RaiseWebWaitOver();
                            break;

                    }
                }
                else
                {
                    // A failed reply reports the agent group error title with the server text. The
                    // waiting flag is left unchanged.
                    RaiseDefaultStatusRequested();

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.AgentGroupModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);


                    RaiseWebWaitOver();

                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a User modification request.
        /// Fires when BPA Server responds to one a User modification request.
        /// </summary>        
        public void ModifyUserResponseAsync(ModifyUserResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    UserConstruct returnUser = Response.User;

                    switch (Response.Action)
                    {
                        // GetSelect stores the user as CurrentConstruct and clears
                        // m_WaitingForUser.
                        case ActionType.GetSelect:
                            CurrentConstruct = returnUser;
                            m_WaitingForUser = false;

                            break;
                        case ActionType.Create:

                            // The new user is appended to m_Users before it is added to the list
                            // contents. The list reload passes false, unlike most other Create
                            // cases, which pass true.
                            m_Users.Add(returnUser);

                            AutomationObjectInfoConstruct aoConstructInfo = new AutomationObjectInfoConstruct(returnUser);
                            AddToListContents(aoConstructInfo);
                            RaiseListContentsReloaded(aoConstructInfo.ID, false);
                            RaiseWebWaitOver();

                            break;
                        case ActionType.Modify:
                            // Modify neither reloads the list nor ends the web wait here; it calls
                            // GetUsers instead.
                            GetUsers();
                            break;
                    }
                }
                else
                {
                    // A failure reports the user error title with the server text and ends the
                    // wait. m_Users is not changed.
                    RaiseDefaultStatusRequested();

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.UserModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Fires when BPA Server responds to one a user group modification request
        /// </summary>        
        public void ModifyUserGroupResponseAsync(ModifyUserGroupResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    UserGroupConstruct returnUserGroup = Response.UserGroup;
                    AutomationObjectInfoConstruct returnConstructInfo = new AutomationObjectInfoConstruct(returnUserGroup);

                    switch (Response.Action)
                    {
                        // GetSelect stores the user group as CurrentConstruct and clears
                        // m_WaitingForUserGroups.
                        case ActionType.GetSelect:
                            CurrentConstruct = returnUserGroup;
                            m_WaitingForUserGroups = false;
                            break;
                        case ActionType.Create:

                            // Create adds the group to the list and reloads on its ID with true,
                            // then ends the wait.
                            AddToListContents(returnConstructInfo);
                            RaiseListContentsReloaded(returnConstructInfo.ID, true);
                            RaiseWebWaitOver();
                            break;
                        case ActionType.Modify:
                            // Modify reloads the list on the group's ID with false, then ends the
                            // wait.
                            RaiseListContentsReloaded(returnConstructInfo.ID, false);
                            RaiseWebWaitOver();
                            break;
                    }
                }
                else
                {
                    // A failed reply reports the user group error title with the server text; the
                    // waiting flag is left unchanged.
                    RaiseDefaultStatusRequested();

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.UserGroupModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();

                }
            }

            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a server modification request.
        /// Fires when BPA Server responds to one a server modification request.
        /// </summary>        
        public void ModifyServerPropertiesResponseAsync(ModifyServerPropertiesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    ServerPropertiesConstruct serverProperties = Response.ServerProperties;

                    // Only GetSelect stores the returned properties. Any other successful action
                    // reaches the signal below without changing CurrentConstruct.
                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            CurrentConstruct = serverProperties;
                            break;
                    }
                    // The signal carries a non-null EventArgs on success and null on failure or
                    // exception, so listeners can tell the outcome from the argument.
                    RaiseSignalResponseReceived(new EventArgs());
                }
                else
                {
                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.PropertiesModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                    RaiseSignalResponseReceived(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                // The signal is raised after the exception is handled, so a waiting listener still
                // receives null when processing throws.
                RaiseSignalResponseReceived(null);
            }
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a workflow modification request.
        /// Fires when BPA Server responds to one a workflow modification request.
        /// </summary>
        public void ModifyWorkflowPropertiesResponseAsync(ModifyWorkflowPropertiesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    WorkflowPropertiesConstruct workflowProperties = Response.WorkflowProperties;

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect marks the properties with the Create action before storing
                            // them as CurrentConstruct. Successful replies raise no wait-over or
                            // signal event here.
                            workflowProperties.ConstructAction = ActionType.Create;
                            CurrentConstruct = workflowProperties;
                            break;
                    }
                }
                else
                {
                    // show the error

                    List<string> report = new List<string>();
                    // The failure path shares the generic properties error title with the other
                    // property handlers, followed by the server text.
                    report.Add(Resources.SMC.OperationManager.R.PropertiesModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a task modification request.
        /// Fires when BPA Server responds to one a task modification request.
        /// </summary>
        public void ModifyTaskPropertiesResponseAsync(ModifyTaskPropertiesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    TaskPropertiesConstruct taskProperties = Response.TaskProperties;

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // The three logon fields are decrypted in place only when the username
                            // is not null, empty or white space. Otherwise the domain, password
                            // and username are stored exactly as received.
                            if (taskProperties != null && !string.IsNullOrWhiteSpace(taskProperties.LogonUsername))
                            {
                                taskProperties.LogonDomain = BelveNex.Utilities.v11.StringManager.DecryptWithMostAdvanced(taskProperties.LogonDomain);
                                taskProperties.LogonPassword = BelveNex.Utilities.v11.StringManager.DecryptWithMostAdvanced(taskProperties.LogonPassword);
                                taskProperties.LogonUsername = BelveNex.Utilities.v11.StringManager.DecryptWithMostAdvanced(taskProperties.LogonUsername);
                            }

                            // After the logon fields are handled, the properties are marked with
                            // the Create action and stored as CurrentConstruct.
                            taskProperties.ConstructAction = ActionType.Create;
                            CurrentConstruct = taskProperties;
                            break;
                    }
                }
                else
                {
                    // show the error

                    List<string> report = new List<string>();
                    // The failure path reports the generic properties title with the server text
                    // and ends the wait.
                    report.Add(Resources.SMC.OperationManager.R.PropertiesModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of an agent modification request.
        /// Fires when BPA Server responds to one an agent modification request.
        /// </summary>
        public void ModifyAgentPropertiesResponseAsync(ModifyAgentPropertiesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    AgentPropertiesConstruct agentProperties = Response.AgentProperties;

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect marks the agent properties with the Create action and
                            // stores them as CurrentConstruct.
                            agentProperties.ConstructAction = ActionType.Create;
                            CurrentConstruct = agentProperties;
                            break;
                    }
                }
                else
                {
                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.PropertiesModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // This call sits outside the try block, so it runs after success, failure and a
            // handled exception alike, always with a non-null EventArgs. The server properties
            // handler signals null on failure instead.
            RaiseSignalResponseReceived(new EventArgs());
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a workflow item modification request.
        /// Fires when BPA Server responds to one a workflow item modification request.
        /// </summary>
        public void ModifyWorkflowItemPropertiesResponseAsync(ModifyWorkflowItemPropertiesResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    WorkflowItemPropertiesConstruct workflowItemProperties = Response.WorkflowItemProperties;

                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect marks the workflow item properties with the Create action
                            // and stores them as CurrentConstruct.
                            workflowItemProperties.ConstructAction = ActionType.Create;
                            CurrentConstruct = workflowItemProperties;
                            break;
                    }
                }
                else
                {
                    // show the error

                    List<string> report = new List<string>();
                    // The failure path reports the generic properties title with the server text
                    // and ends the wait.
                    report.Add(Resources.SMC.OperationManager.R.PropertiesModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);

                    RaiseWebWaitOver();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of an item permission modification request.
        /// Fires when BPA Server responds to one an item permission modification request.
        /// </summary>        
        public void ModifyItemPermissionsResponseAsync(ModifyItemPermissionsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect replaces m_ItemPermissions with the reply's permissions
                            // and clears the waiting flag.
                            m_ItemPermissions = Response.ItemPermissions;
                            m_WaitingForItemPermissions = false;
                            break;
                    }
                    // The refresh event fires on every successful reply, whatever the action,
                    // including actions the switch ignores.
                    RaisePermissionsRefreshed();
                }
                else
                {
                    // The failure path raises no web-wait end, and m_ItemPermissions keeps its
                    // previous value.
                    RaiseDefaultStatusRequested();
                    // a failed reply ends the item permissions wait
                    m_WaitingForItemPermissions = false;

                    // show the error

                    List<string> report = new List<string>();
                    // The item permission error title heads the report and the server's error text
                    // follows it.
                    report.Add(Resources.SMC.OperationManager.R.ItemPermissionModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Provides notification to SMC about the success or failure of a system permission modification request.
        /// Fires when BPA Server responds to one a system permission modification request.
        /// </summary>        
        public void ModifySystemPermissionsResponseAsync(ModifySystemPermissionsResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    switch (Response.Action)
                    {
                        case ActionType.GetSelect:
                            // GetSelect replaces m_SystemPermissions with the reply's permissions
                            // and clears the waiting flag.
                            m_SystemPermissions = Response.SystemPermissions;
                            m_WaitingForSystemPermissions = false;
                            break;
                    }
                    RaisePermissionsRefreshed();
                }
                else
                {
                    // On failure, m_SystemPermissions keeps its previous value and no web-wait end
                    // is raised.
                    RaiseDefaultStatusRequested();
                    // a failed reply ends the system permissions wait
                    m_WaitingForSystemPermissions = false;

                    // show the error

                    List<string> report = new List<string>();
                    report.Add(Resources.SMC.OperationManager.R.SystemPermissionModificationErrorTitle);
                    report.Add(Response.ResponseErrorText);
                    RaiseReportErrorMessage(report);
                }

                // This event follows both branches. On success it fires after
                // RaisePermissionsRefreshed, and on failure after the report. It is skipped only
                // when an exception jumps to the catch block first.
                RaiseSystemPermissionsRefreshed();
            }
            catch (Exception ex)
            {
                // Exceptions here reach the handler without the system permissions event, and the
                // waiting flag stays as it was if the throw came before it was cleared.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }


        #endregion
    }
}
