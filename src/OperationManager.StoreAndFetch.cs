/*
 * Sends requests to the management server for constructs and their properties, stores the
 * construct replies that come back, and keeps local copies of constructs in step. FetchConstruct
 * and FetchConstructProperties clear CurrentConstruct, register a response handler and set a
 * waiting flag for some construct types, record and send an asynchronous request, then poll every
 * 10 ms until CurrentConstruct holds a construct of the requested type or the connection drops.
 * StoreTask, StoreWorkflow and StoreTrigger are registered as those handlers: each sets
 * CurrentConstruct, which ends the matching wait, and then runs a one-shot successor delegate.
 * Server triggering is read and changed with a synchronous read followed by a modify request.
 * Preference files are saved with up to ten attempts, and reflection-based copying lets a clean
 * and a dirty copy of the current construct be accepted or rejected against each other.
 */
#region Imports

using System;
using BelveNex.SMC.GUI;
using BelveNex.Constructs.v11;
using BelveNex.Communications.Client;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using R = BelveNex.Resources.SMC.OperationManager.R;

#endregion Imports

namespace BelveNex.SMC.Managers
{
    /// <summary>
    /// Provide access to all the constructs on the server
    /// </summary>
    /// <datetime>04/02/14</datetime>
    /// <component>SMC.Managers</component>
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region Constructor

        #endregion Constructor

        #region Management Service Calls

        /// <summary>
        /// Store the response from the web service call
        /// to request a task construct
        /// </summary>
        /// <datetime>04/02/14</datetime>
        /// <component>SMC.Managers</component> 
        protected void StoreTask(ModifyTaskResponseMessage Response)
        {
            // Replaces the list entry whose ID matches the returned task with a new info built
            // from the server's task. The loop stops at the first match, so if two entries share
            // an ID only the first is refreshed; if none matches, the list is left as it was.
            for (int i = 0; i < m_ListContents.Count; i++)
            {
                AutomationObjectInfoConstruct oInfo = m_ListContents[i];
                if (oInfo.ID == Response.Task.ID)
                {
                    m_ListContents[i] = new AutomationObjectInfoConstruct(Response.Task);
                    break;
                }
            }
            // The Task case of FetchConstruct polls for a non-null CurrentConstruct of type Task,
            // so this assignment is what releases that waiting thread.
            CurrentConstruct = Response.Task;

            // The flag is cleared before the successor runs, so the successor already sees the
            // task as received. The successor is set to null only after it returns, which makes it
            // run once per reply; a successor registered during that run is also cleared by the
            // line that follows it.
            m_WaitingForTask = false;
            if (StoreTaskSuccessorMethod != null)
            {
                StoreTaskSuccessorMethod();
                StoreTaskSuccessorMethod = null;
            }
        }

        /// <summary>
        /// Store the response from the web service call
        /// to request a workflow construct
        /// </summary>
        /// <datetime>04/02/14</datetime>
        /// <component>SMC.Managers</component>  
        protected void StoreWorkflow(ModifyWorkflowResponseMessage Response)
        {
            // Same ID match as in StoreTask, for workflows: the first entry with the workflow's ID
            // is replaced with a fresh info, and no match leaves the list unchanged.
            for (int i = 0; i < m_ListContents.Count; i++)
            {
                AutomationObjectInfoConstruct oInfo = m_ListContents[i];
                if (oInfo.ID == Response.Workflow.ID)
                {
                    m_ListContents[i] = new AutomationObjectInfoConstruct(Response.Workflow);
                    break;
                }
            }
            // Releases the Workflow wait loop in FetchConstruct, which polls for a construct of
            // type Workflow.
            CurrentConstruct = Response.Workflow;
            m_WaitingForWorkflow = false;
            // Runs the pending successor once and then drops it, so a later workflow reply does
            // not run it again.
            if (StoreWorkflowSuccessorMethod != null)
            {
                StoreWorkflowSuccessorMethod();
                StoreWorkflowSuccessorMethod = null;
            }
        }

        /// <summary>
        /// Unlike StoreTrigger, this stores nothing, does not clear m_WaitingForTriggers and does
        /// not reset the successor. It only calls StoreTriggersSuccessorMethod, so a successor must
        /// be assigned before a reply reaches this method.
        /// </summary>
        protected void StoreTriggers(ModifyTriggerResponseMessage Response)
        {
            StoreTriggersSuccessorMethod();
        }

        /// <summary>
        /// Store the response from the web service call
        /// to request a trigger construct
        /// </summary>
        /// <datetime>04/02/14</datetime>
        /// <component>SMC.Managers</component>  
        protected void StoreTrigger(ModifyTriggerResponseMessage Response)
        {
            // Ends the Trigger wait in FetchConstruct. Unlike the task and workflow handlers, this
            // does not update m_ListContents.
            CurrentConstruct = Response.Trigger;
            // The flag is cleared before the successor runs, and the successor is then set to
            // null, so each registration runs at most once.
            m_WaitingForTriggers = false;
            if (StoreTriggersSuccessorMethod != null)
            {
                StoreTriggersSuccessorMethod();
                StoreTriggersSuccessorMethod = null;
            }
        }

        /// <summary>
        /// Raise the agents refresh ended event once the available agents,
        /// the agent groups and the connected agents have all been received
        /// </summary>
        /// <datetime>04/02/14</datetime>  
        /// <component>SMC.Managers</component>   
        protected void StoreAgents()
        {
            // This can be called each time one of the three agent-related waits finishes. Only a
            // call that finds all three flags false raises the event. For example, if the
            // available and connected agents have arrived but m_WaitingForAgentGroups is still
            // true, nothing happens, and a later call after the groups arrive raises it.
            if ((!m_WaitingForAvailableAgents) && (!m_WaitingForAgentGroups) && (!m_WaitingForConnectedAgents))
            {
                RaiseAgentsRefreshEnded();
            }
        }
        #endregion Management Service Calls

        #region Private Helper Methods

        #endregion Private Helper Methods

        #region Public Methods - Access to data sets
        #endregion Public Methods - Access to data sets

        #region GUI Calls
        /// <summary>
        /// Fetch construct - Server retrieve its construct for items in the tree
        /// </summary>
        /// <datetime>04/02/14</datetime>
        /// <component>SMC.Managers</component>  
        public void FetchConstruct(AutomationObjectInfoConstruct theConstructInfo)
        {
            // Takes both the construct type and the ID from the tree item's info and forwards them
            // to the type-and-ID overload.
            FetchConstruct(theConstructInfo.AutomationObjectType, theConstructInfo.ID);
        }

        /// <summary>
        /// Fetch construct - Server retrieve its construct for items in the tree
        /// </summary>
        public void FetchConstruct(ConstructType theType, string theID)
        {
            // Clearing CurrentConstruct here is what lets every wait loop below tell this call's
            // reply from an older one. If it is moved after a send, a stale construct of the same
            // type could end the wait early. A wait also ends when the connection closes, and
            // CurrentConstruct then stays null.
            CurrentConstruct = null;
            // Each editable-construct case builds a Select request that carries only the ID,
            // records it, sends it asynchronously and then blocks the calling thread in a 10 ms
            // sleep loop. The properties cases hand off to FetchConstructProperties, which has its
            // own wait. A type with no case returns at once with CurrentConstruct left null.
            switch (theType)
            {
                case ConstructType.AutomationObject:
                    
                    // This case sets no response handler or waiting flag here. Its wait ends only
                    // when something else sets CurrentConstruct to an AutomationObject construct,
                    // or when the connection closes.
                    AutomationObjectInfoConstruct aConstruct = new AutomationObjectInfoConstruct();
                    aConstruct.ID = theID;
                    ModifyConstructInfosRequestMessage mcr = new ModifyConstructInfosRequestMessage();
                    
                    mcr.Action = ActionType.Select;
                    mcr.ConstructInfos.Add(aConstruct);

                    this.RecordSentMessage(mcr);
                    m_ManagementProxy.ModifyConstructInfosRequestAsync(mcr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null)||(CurrentConstruct.Type != ConstructType.AutomationObject))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.Workflow:
                    // The handler is registered and any leftover successor is cleared before the
                    // request is sent. Because the reply arrives asynchronously, registering after
                    // the send could let a fast reply reach a stale handler or run a successor
                    // left over from an earlier call.
                    GetWorkflowResponseMethod = StoreWorkflow;
                    StoreWorkflowSuccessorMethod = null;
                    WorkFlowConstruct wfConstruct = new WorkFlowConstruct();
                    wfConstruct.ID = theID;
                    ModifyWorkflowRequestMessage mrm = new ModifyWorkflowRequestMessage();
                    mrm.Action = ActionType.Select;
                    mrm.Workflow = wfConstruct;
                    // Set before the send so the flag already shows the wait when StoreWorkflow
                    // clears it.
                    m_WaitingForWorkflow = true;

                    this.RecordSentMessage(mrm);
                    // Send request message to server
                    m_ManagementProxy.ModifyWorkflowRequestAsync(mrm, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.Workflow))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.Task:
                    // Same ordering as the Workflow case: StoreTask is registered and its
                    // successor cleared before the request goes out.
                    GetTaskResponseMethod = StoreTask;
                    StoreTaskSuccessorMethod = null;
                    TaskConstruct pConstruct = new TaskConstruct();
                    pConstruct.ID = theID;
                    ModifyTaskRequestMessage rm = new ModifyTaskRequestMessage();
                    rm.Action = ActionType.Select;
                    rm.Task = pConstruct;
                    
                    // Cleared again by StoreTask once the reply is stored.
                    m_WaitingForTask = true;

                    this.RecordSentMessage(rm);
                    // Send request message to server
                    m_ManagementProxy.ModifyTaskRequestAsync(rm, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.Task))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.Process:
                    // Process, User, UserGroup, AgentGroup and Agent set only a waiting flag and
                    // assign no response handler here, so their waits rely on whatever handler is
                    // already registered to set CurrentConstruct.
                    ProcessConstruct prConstruct = new ProcessConstruct();
                    prConstruct.ID = theID;
                    ModifyProcessRequestMessage prm = new ModifyProcessRequestMessage();
                    prm.Action = ActionType.Select;
                    prm.Process = prConstruct;
                    m_WaitingForProcess = true;

                    this.RecordSentMessage(prm);
                    // Send request message to server
                    m_ManagementProxy.ModifyProcessRequestAsync(prm, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.Process))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.Trigger:
                    // StoreTrigger, not StoreTriggers, is registered because only StoreTrigger
                    // sets CurrentConstruct, which is what ends the wait loop below.
                    GetTriggersResponseMethod = StoreTrigger;
                    StoreTriggersSuccessorMethod = null;
                    TriggerConstruct tconstruct = new TriggerConstruct();
                    tconstruct.ID = theID;
                    ModifyTriggerRequestMessage mr = new ModifyTriggerRequestMessage();
                    mr.Action = ActionType.Select;
                    mr.Trigger = tconstruct;
                    // StoreTrigger clears this flag when the reply arrives.
                    m_WaitingForTriggers = true;

                    this.RecordSentMessage(mr);
                    // Send request message to server
                    m_ManagementProxy.ModifyTriggerRequestAsync(mr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.Trigger))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.User:
                    UserConstruct uConstruct = new UserConstruct();
                    uConstruct.ID = theID;
                    ModifyUserRequestMessage umr = new ModifyUserRequestMessage();
                    umr.Action = ActionType.Select;
                    umr.User = uConstruct;
                    m_WaitingForUser = true;

                    this.RecordSentMessage(umr);
                    // Send request message to server
                    m_ManagementProxy.ModifyUserRequestAsync(umr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.User))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.UserGroup:
                    UserGroupConstruct ugConstruct = new UserGroupConstruct();
                    ugConstruct.ID = theID;
                    ModifyUserGroupRequestMessage ugmr = new ModifyUserGroupRequestMessage();
                    ugmr.Action = ActionType.Select;
                    ugmr.UserGroup = ugConstruct;
                    m_WaitingForUserGroups = true;

                    this.RecordSentMessage(ugmr);
                    // Send request message to server
                    m_ManagementProxy.ModifyUserGroupRequestAsync(ugmr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.UserGroup))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.AgentGroup:
                    AgentGroupConstruct agConstruct = new AgentGroupConstruct();
                    agConstruct.ID = theID;
                    ModifyAgentGroupRequestMessage agmr = new ModifyAgentGroupRequestMessage();
                    agmr.Action = ActionType.Select;
                    agmr.AgentGroup = agConstruct;
                    // StoreAgents also checks m_WaitingForAgentGroups, so while this fetch is
                    // pending, the agents refresh event cannot be raised.
                    m_WaitingForAgentGroups = true;

                    this.RecordSentMessage(agmr);
                    // Send request message to server
                    m_ManagementProxy.ModifyAgentGroupRequestAsync(agmr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.AgentGroup))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.Agent:
                    AgentConstruct aaConstruct = new AgentConstruct();
                    aaConstruct.ID = theID;
                    ModifyAgentRequestMessage amr = new ModifyAgentRequestMessage();
                    amr.Action = ActionType.Select;
                    amr.Agent = aaConstruct;
                    m_WaitingForAgent = true;

                    this.RecordSentMessage(amr);
                    // Send request message to server
                    m_ManagementProxy.ModifyAgentRequestAsync(amr, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.Agent))) System.Threading.Thread.Sleep(10);
                    break;

                #region Fetch construct for noneditable property (e.g. server)
                // Each properties type places theID in a different argument. ServerProperties
                // passes no IDs. WorkflowProperties passes it as WorkflowID, AgentProperties as
                // AgentID and TaskProperties as TaskID. WorkflowItemProperties uses the
                // seven-argument overload so that theID becomes WorkflowItemID. The prototype is
                // always null from here.
                case ConstructType.ServerProperties:
                    FetchConstructProperties(theType, null, null, null, null, null);
                    break;
                case ConstructType.WorkflowProperties:
                    FetchConstructProperties(theType, null, theID, null, null, null);
                    break;
                case ConstructType.WorkflowItemProperties:
                    FetchConstructProperties(theType, null, null, null, null, theID, null);
                    break;
                case ConstructType.AgentProperties:
                    FetchConstructProperties(theType, null, null, theID, null, null);
                    break;
                case ConstructType.TaskProperties:
                    FetchConstructProperties(theType, null, null, null, theID, null);
                    break;
                #endregion Fetch construct for noneditable property (e.g. server)
            }
        }

        /// <summary>
        /// Fetch construct properties - Server retrieve its construct properties
        /// </summary>
        public void FetchConstructProperties(ConstructType theType, string ServerID, string WorkflowID, string AgentID, string TaskID, AutomationConstruct thePrototype)
        {
            // Forwards with a null WorkflowItemID, so this overload suits every properties type
            // except WorkflowItemProperties, which needs that ID.
            FetchConstructProperties(theType, ServerID, WorkflowID, AgentID, TaskID, null, thePrototype);
        }

        
        /// <summary>
        /// Reads the server's global triggering setting with a blocking call. It returns null when
        /// the reply or its ServerProperties is null, or when the call throws; in that case the
        /// exception goes to ExceptionManager instead of to the caller.
        /// </summary>
        public bool? GetTriggeringState()
        {

            try
            {
                ModifyServerPropertiesRequestMessage rm = new ModifyServerPropertiesRequestMessage();
                rm.Action = ActionType.Select;

                this.RecordSentMessage(rm);
                ModifyServerPropertiesResponseMessage currentProperties;

                // Synchronous, unlike the async sends in the fetch methods, so the result can be
                // returned straight from this method.
                currentProperties = m_ManagementProxy.ModifyServerPropertiesRequest(rm, m_SessionID);
                if (currentProperties != null && currentProperties.ServerProperties != null)
                {
                    return currentProperties.ServerProperties.GlobalTriggering;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            return null;
        }

        /// <summary>
        /// Read-modify-write: it reads the current server properties synchronously, then sends a
        /// Modify request that carries the three property sets from that reply with only
        /// GlobalTriggering changed. Other settings are therefore sent back as they were read. Any
        /// exception is passed to ExceptionManager and not rethrown.
        /// </summary>
        public void ChangeGlobalTriggeringState(bool enable)
        {
            try
            {
                ModifyServerPropertiesRequestMessage rm = new ModifyServerPropertiesRequestMessage();
                rm.Action = ActionType.Select;

                this.RecordSentMessage(rm);
                ModifyServerPropertiesResponseMessage currentProperties;

                currentProperties = m_ManagementProxy.ModifyServerPropertiesRequest(rm, m_SessionID);
                if (currentProperties != null)
                {
                    rm = new ModifyServerPropertiesRequestMessage();
                    rm.Action = ActionType.Modify;
                    rm.ExecutionServerProperties = currentProperties.ExecutionServerProperties;
                    rm.ManagementServerProperties = currentProperties.ManagementServerProperties;
                    rm.ServerProperties = currentProperties.ServerProperties;
                    // If the reply carries no ServerProperties, this assignment throws, the catch
                    // handles it, and no Modify request is sent.
                    rm.ServerProperties.GlobalTriggering = enable;

                    this.RecordSentMessage(rm);

                    // Asynchronous, so the method returns before the server has applied the
                    // change.
                    m_ManagementProxy.ModifyServerPropertiesRequestAsync(rm, m_SessionID);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Fetch construct properties - Server retrieve its construct properties
        /// </summary>
        public void FetchConstructProperties(ConstructType theType, string ServerID, string WorkflowID, string AgentID, string TaskID, string WorkflowItemID, AutomationConstruct thePrototype)
        {
            // The wait status is raised before the blocking loops and the default status after
            // them. A type with no case still passes through both. If thePrototype is not null and
            // not of the case's properties type, its cast throws and the default status is not
            // requested.
            RaiseWaitStatusRequested();
            // Cleared so the loops below can tell this call's reply apart from a construct left by
            // an earlier fetch.
            CurrentConstruct = null;
            switch (theType)
            {
                case ConstructType.ServerProperties:
                    ModifyServerPropertiesRequestMessage rm = new ModifyServerPropertiesRequestMessage();
                    rm.Action = ActionType.Select;

                    this.RecordSentMessage(rm);
                    // The request carries no IDs, so the server returns the properties of the
                    // server the session is connected to.
                    m_ManagementProxy.ModifyServerPropertiesRequestAsync(rm, m_SessionID);
                    // The loop waits until a ServerProperties construct arrives or the connection
                    // closes. There is no timeout.
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.ServerProperties))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.WorkflowProperties:
                    // A null prototype casts to null and is sent as-is, which is what every call
                    // from FetchConstruct does.
                    WorkflowPropertiesConstruct wpConstruct = (WorkflowPropertiesConstruct)thePrototype;
                    ModifyWorkflowPropertiesRequestMessage rmSetProperties = new ModifyWorkflowPropertiesRequestMessage();
                    rmSetProperties.Action = ActionType.Select;
                    rmSetProperties.ServerID = ServerID;
                    rmSetProperties.WorkflowID = WorkflowID;
                    rmSetProperties.WorkflowProperties = wpConstruct;

                    this.RecordSentMessage(rmSetProperties);
                    m_ManagementProxy.ModifyWorkflowPropertiesRequestAsync(rmSetProperties, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.WorkflowProperties))) System.Threading.Thread.Sleep(10);

                    break;
                case ConstructType.WorkflowItemProperties:
                    WorkflowItemPropertiesConstruct wiConstruct = (WorkflowItemPropertiesConstruct)thePrototype;
                    ModifyWorkflowItemPropertiesRequestMessage rmSetItemProperties = new ModifyWorkflowItemPropertiesRequestMessage();
                    rmSetItemProperties.Action = ActionType.Select;
                    rmSetItemProperties.ServerID = ServerID;
                    rmSetItemProperties.WorkflowID = WorkflowID;
                    // Only this case uses WorkflowItemID, which is why it needs the seven-argument
                    // overload.
                    rmSetItemProperties.WorkflowItemID = WorkflowItemID;
                    rmSetItemProperties.WorkflowItemProperties = wiConstruct;

                    this.RecordSentMessage(rmSetItemProperties);
                    m_ManagementProxy.ModifyWorkflowItemPropertiesRequestAsync(rmSetItemProperties, m_SessionID);
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.WorkflowItemProperties))) System.Threading.Thread.Sleep(10);
                    break;
                case ConstructType.AgentProperties:
                    AgentPropertiesConstruct agConstruct = (AgentPropertiesConstruct)thePrototype;
                    ModifyAgentPropertiesRequestMessage rmSetAgentProperties = new ModifyAgentPropertiesRequestMessage();
                    rmSetAgentProperties.Action = ActionType.Select;
                    rmSetAgentProperties.ServerID = ServerID;
                    rmSetAgentProperties.WorkflowID = WorkflowID;
                    rmSetAgentProperties.AgentID = AgentID;
                    rmSetAgentProperties.AgentProperties = agConstruct;

                    this.RecordSentMessage(rmSetAgentProperties);
                    m_ManagementProxy.ModifyAgentPropertiesRequestAsync(rmSetAgentProperties, m_SessionID);

                    // Same unbounded wait as the other cases: it ends only on a matching
                    // AgentProperties construct or a closed connection.
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.AgentProperties)))
                        System.Threading.Thread.Sleep(10);

                    break;
                case ConstructType.TaskProperties:
                    TaskPropertiesConstruct tConstruct = (TaskPropertiesConstruct)thePrototype;
                    ModifyTaskPropertiesRequestMessage rmSetTaskProperties = new ModifyTaskPropertiesRequestMessage();
                    rmSetTaskProperties.Action = ActionType.Select;
                    rmSetTaskProperties.ServerID = ServerID;
                    rmSetTaskProperties.WorkflowID = WorkflowID;
                    rmSetTaskProperties.AgentID = AgentID;
                    rmSetTaskProperties.TaskID = TaskID;
                    rmSetTaskProperties.TaskProperties = tConstruct;

                    this.RecordSentMessage(rmSetTaskProperties);
                    m_ManagementProxy.ModifyTaskPropertiesRequestAsync(rmSetTaskProperties, m_SessionID);
                    
                    while (m_CurrentConnection.Connected && ((CurrentConstruct == null) || (CurrentConstruct.Type != ConstructType.TaskProperties))) System.Threading.Thread.Sleep(10);
                    
                    break;
            }
            // Reached after every case, including a type with no case, so the wait status is
            // always paired with this request when no exception escapes.
            RaiseDefaultStatusRequested();
        }
        
        /// <summary>
        /// Provides the ability to request an agent to be upgraded by the execution server
        /// </summary>
        /// <param name="AgentID">ID of the agent to upgrade</param>
        /// <datetime>9/11/2015</datetime>  
        /// <component>SMC.Managers</component>   
        public void RequestAgentUpgrade(string AgentID)
        {
            // A null, empty or whitespace ID is ignored without any message; otherwise the request
            // is sent and no reply is awaited here.
            if (String.IsNullOrWhiteSpace(AgentID)) return;

            UpgradeAgentRequestMessage UAR = new UpgradeAgentRequestMessage() { AgentID = AgentID };
            this.RecordSentMessage(UAR);
            m_ManagementProxy.UpgradeAgentRequestAsync(UAR, m_SessionID);
        }

        /// <summary>
        /// Save the current desktop user preferences and raise an event that tells the gui they were saved.
        /// </summary>
        public virtual void SaveDesktopUserPrefs()
        {
            // The saved event is raised after the internal save returns. That includes when the
            // save was skipped because UIInterface is not SMC.
            SaveDesktopUserPrefsInternal();

            RaiseDesktopPreferencesSaved();
        }

        /// <summary>
        /// Saves the desktop user preferences to disk, retrying on failure
        /// </summary>
        private void SaveDesktopUserPrefsInternal()
        {
            // Desktop preferences are written only when running as the SMC interface; any other
            // interface writes nothing.
            if (this.UIInterface == UIInterfaceType.SMC)
            {
                bool success = false;
                // Up to 10 attempts. A failed write sleeps 100 ms and retries, and a successful
                // one reaches the break. If all 10 fail, the loop sleeps 10 times, about 1000 ms
                // in total, before reporting the error.
                for (int retry = 0; retry < 10; retry++)
                {
                    try
                    {
                        m_CleanDesktopUserPrefs.Save(InfoManager.GetDefaultAMADesktopUserPrefsPathAndName());
                        success = true;
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    // Reached only when Save did not throw, because the catch block always
                    // continues.
                    break;
                }
                if (!success)
                {
                    // Reports the failure through ExceptionManager and returns; nothing is thrown
                    // to SaveDesktopUserPrefs.
                    ExceptionManager.HandleException("Belvenex Management Console 2022", new Exception(R.ErrorMessageReportingPreferencesFileWriteErrorMessage), true);
                    return;
                }
            }
        }

        /// <summary>
        /// Saves the reporting preferences to disk
        /// </summary>
        public void SaveReportingPrefs()
        {
            // With no reporting preferences loaded, nothing is written and no error is reported.
            if (SMCReportingPrefs != null)
            {
                bool success = false;
                // Same retry pattern as the desktop save: 10 attempts 100 ms apart, with a break
                // on the first success.
                for (int retry = 0; retry < 10; retry++)
                {
                    try
                    {
                        SMCReportingPrefs.Save(InfoManager.GetDefaultSMCReportingPrefsPrefsPathAndName());
                        success = true;
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    break;
                }
                if (!success)
                {
                    ExceptionManager.HandleException("Belvenex Management Console 2022", new Exception(R.ErrorMessageReportingPreferencesFileWriteErrorMessage), true);
                    return;
                }
            }
            
        }
        #endregion GUI Calls


        /// <summary>
        /// Creates a new object of the source's exact runtime type and fills it through
        /// CopyConstructProperties. Activator needs a public parameterless constructor for that
        /// type. Property values are assigned as their getters return them, so nested objects are
        /// not cloned by this method.
        /// </summary>
        protected ObjectConstruct CloneConstruct(ObjectConstruct source)
        {
            ObjectConstruct clone = null;
            clone = (ObjectConstruct)Activator.CreateInstance(source.GetType());
            if (clone == null) throw new TypeInitializationException("Construct type not known.", null);
            CopyConstructProperties(source, clone);
            return clone;
        }

        protected void CopyConstructProperties(ObjectConstruct source, ObjectConstruct dest)
        {
            // The runtime types must be identical. Copying between a base type and a derived type
            // throws, even though both are ObjectConstruct.
            if (source.GetType() != dest.GetType()) throw new InvalidCastException(string.Format("Cannot copy the properties of type {0} to type {1}", source.GetType().ToString(), dest.GetType().ToString()));

            // Only public properties that have both a getter and a setter are copied. Read-only
            // and write-only properties keep their current values in dest.
            PropertyInfo[] sourceProps = source.GetType().GetProperties();
            foreach (PropertyInfo sourceProp in sourceProps)
            {
                if (sourceProp.CanRead && sourceProp.CanWrite)
                {
                    object value = sourceProp.GetValue(source, null);
                    sourceProp.SetValue(dest, value, null);
                }
            }
        }
        #region Management CloneOf objetc data

        /// <summary>
        /// Every element must be an ObjectConstruct, or the foreach cast throws. Each clone is a
        /// new object of its element's runtime type.
        /// </summary>
        protected ArrayList CloneArrayListOfConstructs(ArrayList SourceArray)
        {
            ArrayList cloned = new ArrayList();
            foreach (ObjectConstruct obj in SourceArray)
            {
                ObjectConstruct clone = CloneConstruct(obj);
                cloned.Add(clone);
            }
            return cloned;
        }

        /// <summary>
        /// Makes DestArray match SourceArray while reusing the objects already in DestArray. Shared
        /// positions are copied in place, and then the tail is either appended as clones or
        /// removed. For example, with 5 sources and 3 dests, indexes 0 to 2 are copied and clones
        /// of items 3 and 4 are appended. With 2 sources and 4 dests, indexes 0 and 1 are copied
        /// and two items are removed.
        /// </summary>
        protected void CopyArrayListOfConstructs(ArrayList SourceArray, ArrayList DestArray)
        {
            int start = 0;
            int end = Math.Min(SourceArray.Count, DestArray.Count);
            // Clone over the construct properties
            for (int i = start; i < end; i++) CopyConstructProperties(SourceArray[i] as ObjectConstruct, DestArray[i] as ObjectConstruct);

            // Add the remaining cloned constructs in the SourceArray
            if (SourceArray.Count > DestArray.Count)
            {
                // The copy loop has already covered indexes below DestArray.Count, so only the
                // extra source items are cloned and appended.
                start = DestArray.Count;
                end = SourceArray.Count;
                for (int i = start; i < end; i++)
                {
                    ObjectConstruct clone = CloneConstruct(SourceArray[i] as ObjectConstruct);
                    DestArray.Add(clone);
                }
            }
            // Remove the remaining constructs in the DestArray
            else if (SourceArray.Count < DestArray.Count)
            {
                start = SourceArray.Count;
                end = DestArray.Count;
                // The index stays fixed at SourceArray.Count because each RemoveAt shifts the next
                // item into that slot. With 2 sources and 4 dests, RemoveAt(2) runs twice and
                // removes the old items 3 and 4.
                for (int i = start; i < end; i++) DestArray.RemoveAt(SourceArray.Count);
            }
        }

        #endregion Management CloneOf objects

        /// <summary>
        /// Commits edits by copying the dirty construct's read-write properties onto the clean one.
        /// Both must have the same runtime type, or CopyConstructProperties throws.
        /// </summary>
        public void AcceptChangesToCurrentConstruct()
        {
            CopyConstructProperties(m_CurrentDirtyConstruct, m_CurrentCleanConstruct);
        }
        /// <summary>
        /// Discards edits by copying the clean construct's properties back over the dirty one,
        /// which is the reverse of AcceptChangesToCurrentConstruct.
        /// </summary>
        public void RejectChangesToCurrentConstruct()
        {
            CopyConstructProperties(m_CurrentCleanConstruct, m_CurrentDirtyConstruct);
        }

    } // Public Class OperationManager
} // Namespace SMC.Managers
