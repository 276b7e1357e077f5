/*
 * Sends the user's edits to constructs and trigger batches to the management proxy. Each edit
 * becomes a request message that is logged with RecordSentMessage and then sent asynchronously
 * with m_SessionID. The file also keeps m_ListContents and m_TreeContents in step with added,
 * updated and removed construct infos; list edits are wrapped in refresh-started and refresh-ended
 * events. It has name helpers: FindUniqueName scans the list contents, and DoesObjectExist blocks
 * until m_WaitingForNameCheck is cleared. It also enumerates local processes through WMI and
 * top-level windows through P/Invoke. The window methods share m_WindowHandles, which they reset
 * before the EnumWindows callback fills it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Text;

using BelveNex.SMC.GUI;

using BelveNex.Constructs.v11;
using BelveNex.Communications.Client;

using BelveNex.Messages.WCF;

using BelveNex.Triggers.Email;

using BelveNex.Utilities.v11;
using System.Windows;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region IOperationManager Members

        /*---IOperationManager Methods---*/

        public void SendCurrentConstructsChanges()
        {
            // Picks the request message by the type of the current clean construct and casts the
            // construct to that message's payload type, so the Type value must match the object's
            // real class or the cast throws. Types not listed here send nothing. Each branch
            // builds the message, records it and then sends it, in that order.
            switch (m_CurrentCleanConstruct.Type)
            {
                case ConstructType.Job:
                    ModifyConstructInfosRequestMessage cirm = new ModifyConstructInfosRequestMessage();
                    cirm.Action = ActionType.Modify;
                    // Jobs go out as a list of construct infos that holds just this one item, not
                    // as a dedicated job message.
                    cirm.ConstructInfos.Add((AutomationObjectInfoConstruct)m_CurrentCleanConstruct);
                    RecordSentMessage(cirm);
                    m_ManagementProxy.ModifyConstructInfosRequestAsync(cirm, m_SessionID);
                    break;

                case ConstructType.Workflow:
                    ModifyWorkflowRequestMessage wm = new ModifyWorkflowRequestMessage();
                    wm.Action = ActionType.Modify;
                    wm.Workflow = (WorkFlowConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(wm);
                    m_ManagementProxy.ModifyWorkflowRequestAsync(wm, m_SessionID);
                    break;

                case ConstructType.Task:
                    ModifyTaskRequestMessage tm = new ModifyTaskRequestMessage();
                    tm.Action = ActionType.Modify;
                    tm.Task = (TaskConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(tm);
                    m_ManagementProxy.ModifyTaskRequestAsync(tm, m_SessionID);
                    break;

                case ConstructType.Process:
                    ModifyProcessRequestMessage pm = new ModifyProcessRequestMessage();
                    pm.Action = ActionType.Modify;
                    pm.Process = (ProcessConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(pm);
                    m_ManagementProxy.ModifyProcessRequestAsync(pm, m_SessionID);
                    break;

                case ConstructType.Trigger:
                    ModifyTriggerRequestMessage trm = new ModifyTriggerRequestMessage();
                    trm.Action = ActionType.Modify;
                    trm.Trigger = (TriggerConstruct)m_CurrentCleanConstruct;
                    // Email triggers go through SecureEmailTrigger with false before the message
                    // is recorded, so both the log and the proxy get the trigger in whatever form
                    // that call leaves it.
                    if (trm.Trigger is EmailTriggerConstruct)
                    {
                        SecureEmailTrigger(trm.Trigger as EmailTriggerConstruct, false);
                    }
                    RecordSentMessage(trm);
                    m_ManagementProxy.ModifyTriggerRequestAsync(trm, m_SessionID);
                    break;

                case ConstructType.Agent:
                    ModifyAgentRequestMessage am = new ModifyAgentRequestMessage();
                    am.Action = ActionType.Modify;
                    am.Agent = (AgentConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(am);
                    m_ManagementProxy.ModifyAgentRequestAsync(am, m_SessionID);
                    break;

                case ConstructType.AgentGroup:
                    ModifyAgentGroupRequestMessage agm = new ModifyAgentGroupRequestMessage();
                    agm.Action = ActionType.Modify;
                    agm.AgentGroup = (AgentGroupConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(agm);
                    m_ManagementProxy.ModifyAgentGroupRequestAsync(agm, m_SessionID);
                    break;

                case ConstructType.User:
                    ModifyUserRequestMessage um = new ModifyUserRequestMessage();
                    um.Action = ActionType.Modify;
                    um.User = (UserConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(um);
                    m_ManagementProxy.ModifyUserRequestAsync(um, m_SessionID);
                    break;

                case ConstructType.UserGroup:
                    ModifyUserGroupRequestMessage ugm = new ModifyUserGroupRequestMessage();
                    ugm.Action = ActionType.Modify;
                    ugm.UserGroup = (UserGroupConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(ugm);
                    m_ManagementProxy.ModifyUserGroupRequestAsync(ugm, m_SessionID);
                    break;

                case ConstructType.ServerProperties:
                    ServerPropertiesConstruct psc = (ServerPropertiesConstruct)m_CurrentCleanConstruct;
                    ModifyServerPropertiesRequestMessage psm = new ModifyServerPropertiesRequestMessage();
                    psm.Action = ActionType.Modify;
                    psm.ServerProperties = psc;
                    RecordSentMessage(psm);
                    m_ManagementProxy.ModifyServerPropertiesRequestAsync(psm, m_SessionID);
                    break;

                case ConstructType.WorkflowProperties:
                    ModifyWorkflowPropertiesRequestMessage wpm = new ModifyWorkflowPropertiesRequestMessage();
                    // Unlike the branches above, the property constructs send the construct's own
                    // ConstructAction rather than a fixed Modify, so the action set on the
                    // construct carries straight into the request.
                    wpm.Action = m_CurrentCleanConstruct.ConstructAction;
                    wpm.WorkflowProperties = (WorkflowPropertiesConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(wpm);
                    m_ManagementProxy.ModifyWorkflowPropertiesRequestAsync(wpm, m_SessionID);
                    break;

                case ConstructType.WorkflowItemProperties:
                    ModifyWorkflowItemPropertiesRequestMessage wipm = new ModifyWorkflowItemPropertiesRequestMessage();
                    wipm.Action = m_CurrentCleanConstruct.ConstructAction;
                    wipm.WorkflowItemProperties = (WorkflowItemPropertiesConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(wipm);
                    m_ManagementProxy.ModifyWorkflowItemPropertiesRequestAsync(wipm, m_SessionID);
                    break;

                case ConstructType.AgentProperties:
                    ModifyAgentPropertiesRequestMessage apm = new ModifyAgentPropertiesRequestMessage();
                    apm.Action = m_CurrentCleanConstruct.ConstructAction;
                    apm.AgentProperties = (AgentPropertiesConstruct)m_CurrentCleanConstruct;
                    RecordSentMessage(apm);
                    m_ManagementProxy.ModifyAgentPropertiesRequestAsync(apm, m_SessionID);
                    break;

                case ConstructType.TaskProperties:
                    ModifyTaskPropertiesRequestMessage tpm = new ModifyTaskPropertiesRequestMessage();
                    tpm.Action = m_CurrentCleanConstruct.ConstructAction;
                    tpm.TaskProperties = (TaskPropertiesConstruct)m_CurrentCleanConstruct;

                    // Credentials are encrypted only when a non-blank username is present. A null
                    // TaskProperties or a blank username sends the fields as they are. Domain and
                    // password are encrypted here even when they are empty.
                    if(tpm.TaskProperties != null && !String.IsNullOrWhiteSpace(tpm.TaskProperties.LogonUsername))
                    {
                        tpm.TaskProperties.LogonDomain   = StringManager.EncryptWithMostAdvanced(tpm.TaskProperties.LogonDomain);
                        tpm.TaskProperties.LogonPassword = StringManager.EncryptWithMostAdvanced(tpm.TaskProperties.LogonPassword);
                        tpm.TaskProperties.LogonUsername = StringManager.EncryptWithMostAdvanced(tpm.TaskProperties.LogonUsername);
                    }

                    RecordSentMessage(tpm);
                    m_ManagementProxy.ModifyTaskPropertiesRequestAsync(tpm, m_SessionID);
                    break;
            }
        }

        /// <summary>
        /// Uses the same helper as RejectChangesToCurrentTriggers, but with the two lists in the
        /// opposite order.
        /// </summary>
        public void AcceptChangesToCurrentTriggers()
        {
            CopyArrayListOfConstructs(m_CurrentDirtyTriggers, m_CurrentCleanTriggers);
        }

        public void RejectChangesToCurrentTriggers()
        {
            CopyArrayListOfConstructs(m_CurrentCleanTriggers, m_CurrentDirtyTriggers);
        }

        /// <summary>
        /// Sorts the clean triggers into delete, add and modify buckets by ConstructAction, then
        /// sends the changes in a fixed order: each modify on its own, then every delete in one
        /// batch, then each add on its own. Triggers with any other action count as unchanged and
        /// are skipped.
        /// </summary>
        public void SendCurrentTriggersChanges()
        {
            ArrayList itemsToAdd = new ArrayList();
            List<AutomationConstruct> itemsToDelete = new List<AutomationConstruct>();
            ArrayList itemsToModify = new ArrayList();
            foreach (TriggerConstruct trigger in m_CurrentCleanTriggers)
            {
                if (trigger.ConstructAction == ActionType.Delete)
                {
                    // Each marked trigger is reset to RefreshCache as it is queued, so calling
                    // this again without new edits finds nothing to send.
                    trigger.ConstructAction = ActionType.RefreshCache;
                    itemsToDelete.Add(trigger);
                }
                else if (trigger.ConstructAction == ActionType.Add)
                {
                    trigger.ConstructAction = ActionType.RefreshCache;
                    itemsToAdd.Add(trigger);
                }
                else if (trigger.ConstructAction == ActionType.Modify)
                {
                    trigger.ConstructAction = ActionType.RefreshCache;
                    itemsToModify.Add(trigger);
                }
                else
                {
                    // Do nothing - there is no change.
                }
            }

            // One ModifyTriggerRequestMessage per modified trigger; email triggers are passed to
            // SecureEmailTrigger first, as in the single-construct path.
            foreach (TriggerConstruct trigger in itemsToModify)
            {
                //Modify
                ModifyTriggerRequestMessage trm = new ModifyTriggerRequestMessage();
                trm.Action = ActionType.Modify;
                trm.Trigger = trigger;
                if (trm.Trigger is EmailTriggerConstruct)
                {
                    SecureEmailTrigger(trm.Trigger as EmailTriggerConstruct, false);
                }
                RecordSentMessage(trm);
                m_ManagementProxy.ModifyTriggerRequestAsync(trm, m_SessionID);
            }
            
            // Deletes go out as one ModifyConstructsRequestMessage carrying the whole list, and
            // only when at least one trigger was marked for deletion.
            if (itemsToDelete.Count > 0)
            {
                ModifyConstructsRequestMessage ccrm = new ModifyConstructsRequestMessage();
                ccrm.Constructs = itemsToDelete;
                RecordSentMessage(ccrm);
                m_ManagementProxy.ModifyConstructsRequestAsync(ccrm, m_SessionID);
            }

            foreach (TriggerConstruct trigger in itemsToAdd)
            {
                ModifyTriggerRequestMessage trm = new ModifyTriggerRequestMessage();
                // Added triggers reuse the trigger request message, but with Action set to Add
                // instead of Modify.
                trm.Action = ActionType.Add;
                trm.Trigger = trigger;
                if (trm.Trigger is EmailTriggerConstruct)
                {
                    SecureEmailTrigger(trm.Trigger as EmailTriggerConstruct, false);
                }
                RecordSentMessage(trm);
                m_ManagementProxy.ModifyTriggerRequestAsync(trm, m_SessionID);
            }


        }

        /// <summary>
        /// Builds a name by adding " (n)" to the base name until no item of the same type in
        /// m_ListContents matches. Items of other types with the same name do not count. Example:
        /// with "Job" and "Job (1)" present, the first pass turns "Job" into "Job (1)", may also
        /// hit "Job (1)" and go to "Job (2)", and a later clean pass returns "Job (2)".
        /// </summary>
        protected string FindUniqueName(string name, ConstructType type)
        {
            int i = 0;
            string uniqueName = name;
            bool recheckNames;
            do
            {
                recheckNames = false;
                foreach (AutomationObjectInfoConstruct maoi in m_ListContents)
                {
                    if (maoi.AutomationObjectType == type)
                    {
                        if (maoi.Name == uniqueName)
                        {
                            i++;
                            // The suffix is always built from the original name and a counter that
                            // only goes up, so names never nest, as "Job (1) (1)" would.
                            uniqueName = string.Format("{0} ({1})", name, i.ToString());
                            recheckNames = true;
                        }
                    }
                }
            }
            while (recheckNames);
            return uniqueName;
        }

        /// <summary>
        /// Clears the remembered hosts on the clean preferences object and saves them at once.
        /// </summary>
        public void ClearRememberedHosts()
        {
            m_CleanDesktopUserPrefs.RememberedHosts.Clear();
            SaveDesktopUserPrefsInternal();
        }

        /// <summary>
        /// Removes the first default connection whose ID matches; an absent ID changes nothing.
        /// </summary>
        public void RemoveDefaultConnInfo(MachineConnConstruct DefaultConnInfoToRemove)
        {
            foreach (MachineConnConstruct conn in DefaultConnections)
            {
                if (conn.ID == DefaultConnInfoToRemove.ID)
                {
                    DefaultConnections.Remove(conn);
                    // Returns right after Remove, so the foreach never steps on after its
                    // collection has changed.
                    return;
                }
            }
        }

        /// <summary>
        /// Turns a user ID into a display name. A null or empty ID gives "???", and the two fixed
        /// IDs give the common system label. Otherwise m_Users is searched in order for a matching
        /// ID. An ID that is not found, or a null m_Users, gives back the ID itself.
        /// </summary>
        public string GetUsernameFromID(string ID)
        {
            if (String.IsNullOrEmpty(ID))
                return "???";

            else if (ID == "{D861132E-8459-4201-A487-7349CA0AAA80}" || ID == "{F910794D-0969-409d-9096-BB9A5BF3D5FE}")
            {
                return BelveNex.Resources.SMC.OperationManager.R.CommonSystem;
            }
            else
            {
                if (m_Users != null)
                {
                    BindingList<UserConstruct> users = m_Users;
                    for (int i = 0; i < users.Count; i++)
                    {
                        if (users[i].ID == ID)
                            return users[i].Name;
                    }
                }
                return ID;
            }
        }

        /// <summary>
        /// Asks WMI for processes named after the entry assembly plus ".exe" on the local machine.
        /// Example: two running copies of "App.exe" give a count of 2, so the result is true. This
        /// method has no try block, so WMI errors reach the caller.
        /// </summary>
        public bool InstanceAlreadyRunning()
        {
            //Grab information about the main assembly and return true if our name pops up more than once
            string myName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".exe";

            // "\\.\root\CIMV2" is the local machine's standard WMI namespace, which holds
            // Win32_Process.
            System.Management.ManagementScope scope = new System.Management.ManagementScope("\\\\.\\root\\CIMV2");

            string queryText = "Select * from Win32_Process where Name='{0}'";

            System.Management.ObjectQuery theQuery = new System.Management.ObjectQuery(String.Format(queryText, myName));

            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, theQuery);

            System.Management.ManagementObjectCollection theCollectionResult = searcher.Get();

            // The calling process is in the result itself, so only a count above one means another
            // copy is running.
            if (theCollectionResult.Count > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Shows a modal OK-only warning using the resource strings for restricted access.
        /// </summary>
        protected void ShowAdminRequiredWarning()
        {
            MessageBox.Show(BelveNex.Resources.SMC.OperationManager.R.AdminErrorRestrictedAccessMessage, BelveNex.Resources.SMC.OperationManager.R.AdminErrorRestrictedAccessWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Returns the handle of the first visible top-level window whose title equals WindowTitle
        /// exactly, in enumeration order, or 0 if none does. m_WindowHandles is replaced first
        /// because EnumWindowsCallbackMethod adds to it.
        /// </summary>
        public int FindWindowHandleByTitle(string WindowTitle)
        {
            m_WindowHandles = new List<int>();
            PInvokeMethods.EnumWindowsCallBackDelegate callBackDelegate = new PInvokeMethods.EnumWindowsCallBackDelegate(EnumWindowsCallbackMethod);
            PInvokeMethods.EnumWindows(callBackDelegate, 0);

            foreach (int winHandle in m_WindowHandles)
            {
                StringBuilder strbTitle = new StringBuilder(256);
                // GetWindowText copies at most 255 characters into the 256-character buffer, so a
                // longer title is cut short and cannot equal a longer WindowTitle.
                PInvokeMethods.GetWindowText(winHandle, strbTitle, 256);
                if (strbTitle.ToString() == WindowTitle)
                    return winHandle;
            }

            return 0;
        }

        /// <summary>
        /// Lists the executable path of each process WMI can report. Processes whose ExecutablePath
        /// comes back null are skipped. Any exception ends the loop and returns the paths gathered
        /// so far, which may be none.
        /// </summary>
        public List<string> AllProcessPathes()
        {
            List<string> theProcess = new List<string>();
            try
            {
                System.Management.ManagementScope scope = new System.Management.ManagementScope("\\\\.\\root\\CIMV2");

                string queryText = "Select * from Win32_Process";

                System.Management.ObjectQuery theQuery = new System.Management.ObjectQuery(queryText);

                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, theQuery);

                System.Management.ManagementObjectCollection theCollectionResult = searcher.Get();

                foreach (System.Management.ManagementObject mo in theCollectionResult)
                {
                    if (mo["ExecutablePath"] != null)
                    {
                        string processName = mo["ExecutablePath"].ToString();
                        theProcess.Add(processName);
                    }
                }
            }
            catch (Exception) // Exception - Catch the exception here to avoid a crash
            {
               
            }
            return theProcess;
        }

        /// <summary>
        /// Same WMI query as AllProcessPathes, but it collects the Name property. Duplicates stay
        /// when several processes share a name, and an exception returns the partial list.
        /// </summary>
        public List<string> AllProcessNames()
        {
            List<string> theProcess = new List<string>();
            try
            {

                System.Management.ManagementScope scope = new System.Management.ManagementScope("\\\\.\\root\\CIMV2");

                string queryText = "Select * from Win32_Process";

                System.Management.ObjectQuery theQuery = new System.Management.ObjectQuery(queryText);

                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, theQuery);

                System.Management.ManagementObjectCollection theCollectionResult = searcher.Get();
                foreach (System.Management.ManagementObject mo in theCollectionResult)
                {
                    if (mo["Name"] != null)
                    {
                        string processName = mo["Name"].ToString();
                        theProcess.Add(processName);
                    }
                }
          
            }
            catch (Exception) // Exception - Catch the exception here to avoid a crash
            {
                
            }
            return theProcess;
        }

        /// <summary>
        /// Gives one title per visible top-level window, in enumeration order. Windows without a
        /// title add an empty string, and titles longer than 255 characters are cut short.
        /// </summary>
        public List<string> AllWindowTitles()
        {
            List<string> theWindowProgs = new List<string>();
            m_WindowHandles = new List<int>();
            PInvokeMethods.EnumWindowsCallBackDelegate callBackDelegate = new PInvokeMethods.EnumWindowsCallBackDelegate(EnumWindowsCallbackMethod);
            PInvokeMethods.EnumWindows(callBackDelegate, 0);

            foreach (int winHandle in m_WindowHandles)
            {
                StringBuilder strbTitle = new StringBuilder(256);
                PInvokeMethods.GetWindowText(winHandle, strbTitle, 256);
                theWindowProgs.Add(strbTitle.ToString());
            }

            return theWindowProgs;
        }

        /// <summary>
        /// Same enumeration as AllWindowTitles, but it reads each window's class name through a
        /// 256-character buffer.
        /// </summary>
        public List<string> AllWindowClassNames()
        {
            List<string> theWindowProgs = new List<string>();
            m_WindowHandles = new List<int>();
            PInvokeMethods.EnumWindowsCallBackDelegate callBackDelegate = new PInvokeMethods.EnumWindowsCallBackDelegate(EnumWindowsCallbackMethod);
            PInvokeMethods.EnumWindows(callBackDelegate, 0);

            foreach (int winHandle in m_WindowHandles)
            {
                StringBuilder strbClassName = new StringBuilder(256);
                PInvokeMethods.GetClassName(winHandle, strbClassName, 256);
                theWindowProgs.Add(strbClassName.ToString());
            }

            return theWindowProgs;
        }

        /// <summary>
        /// EnumWindows calls this once for each top-level window. Only visible windows are added to
        /// m_WindowHandles. Returning true tells EnumWindows to keep going, so every window is
        /// visited.
        /// </summary>
        protected bool EnumWindowsCallbackMethod(int hWnd, int lParam)
        {
            if (PInvokeMethods.IsWindowVisible(hWnd))
                m_WindowHandles.Add(hWnd);

            return true;
        }

        public void BringToTop(IntPtr handle)
        {
            PInvokeMethods.BringWindowToTop(handle);
        }

        /// <summary>
        /// Only raises the show-property-panel event with the given panel; the work happens in
        /// whatever subscribed.
        /// </summary>
        public void ShowPropertyPanel(PropertyUCBase thePropertyPanel)
        {
            RaiseShowPropertyPanelRequested(thePropertyPanel);
        }

        #endregion
        #region Wait for name check

        /// <summary>
        /// The nine listed IDs always count as existing and return true without a server call. Any
        /// other construct sends a query with its parent folder, type and name, then waits. The
        /// loop ends only when m_WaitingForNameCheck becomes false, and the result is whatever
        /// m_DoesObjectExist holds at that point.
        /// </summary>
        public bool DoesObjectExist(AutomationObjectInfoConstruct ConstructInfo)
        {
            // These objects should always be treated as existing.
            switch (ConstructInfo.ID)
            {
                case ("{B1114A8C-6429-49ca-85AA-B09711BBCAB6}"):
                case ("{E893A7FD-2758-4315-9181-93F8728332E5}"):
                case ("{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}"):
                case ("{589D12C2-1282-4466-B7E3-FE547509AF31}"):
                case ("{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}"):
                case ("{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}"):
                case ("{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}"):
                case ("{65B26C46-C286-45d8-88AE-2E16774F0DAB}"):
                case ("{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}"):
                    return true;

                default:
                    QueryDoesObjectExistRequestMessage dem = new QueryDoesObjectExistRequestMessage();
                    dem.FolderID = ConstructInfo.ParentID;
                    dem.Type = ConstructInfo.AutomationObjectType;
                    dem.Name = ConstructInfo.Name;
                    // The flag is set before the request is sent, so a reply that clears it
                    // quickly is not undone by setting it afterwards.
                    m_WaitingForNameCheck = true;
                    RecordSentMessage(dem);
                    m_ManagementProxy.QueryDoesObjectExistRequestAsync(dem, m_SessionID);
                    break;
            }

            while (m_WaitingForNameCheck)
            {
                // Lets the dispatcher run pending work while this call blocks, and sleeps 10 ms
                // between passes to avoid a tight spin.
                DispatcherHelper.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            return m_DoesObjectExist;
        }

        #endregion

        /// <summary>
        /// Only constructs whose parent is the current folder are added, so m_ListContents holds
        /// just that folder's items.
        /// </summary>
        private void AddToListContents(AutomationObjectInfoConstruct ConstructInfoToAdd)
        {
            if (ConstructInfoToAdd.ParentID == CurrentFolderID)
            {
                m_ListContents.Add(ConstructInfoToAdd);
            }
        }

        /// <summary>
        /// Replaces the first item with a matching ID at the same index, so list order is kept.
        /// Refresh events are raised only when a match is found. The break stops the foreach after
        /// the list has changed.
        /// </summary>
        private void UpdateListContents(AutomationObjectInfoConstruct ConstructInfoToUpdate)
        {
            foreach (AutomationObjectInfoConstruct aoic in m_ListContents)
            {
                if (aoic.ID == ConstructInfoToUpdate.ID)
                {
                    RaiseListContentsRefreshStarted();
                    int index = m_ListContents.IndexOf(aoic);
                    m_ListContents.Remove(aoic);
                    m_ListContents.Insert(index, ConstructInfoToUpdate);
                    RaiseListContentsRefreshEnded();
                    break;
                }
            }
        }

        private void RemoveFromListContents(AutomationObjectInfoConstruct ConstructInfoToRemove)
        {
            RemoveFromListContents(ConstructInfoToRemove.ID);
        }

        /// <summary>
        /// Removes the first item with a matching ID, between refresh events. An unknown ID raises
        /// no events.
        /// </summary>
        private void RemoveFromListContents(string ConstructIDToRemove)
        {
            foreach (AutomationObjectInfoConstruct aoic in m_ListContents)
            {
                if (aoic.ID == ConstructIDToRemove)
                {
                    RaiseListContentsRefreshStarted();
                    m_ListContents.Remove(aoic);
                    RaiseListContentsRefreshEnded();
                    break;
                }
            }
        }

        /// <summary>
        /// Raises one refresh-started and refresh-ended pair around the whole batch, even when
        /// nothing matches. Each construct removes at most one list item with the same ID.
        /// </summary>
        private void RemoveFromListContents(List<AutomationConstruct> ConstructsToRemove)
        {
            RaiseListContentsRefreshStarted();

            foreach (AutomationConstruct aoic in ConstructsToRemove)
            {
                foreach (AutomationObjectInfoConstruct aoic2 in m_ListContents)
                {
                    if (aoic2.ID == aoic.ID)
                    {
                        m_ListContents.Remove(aoic2);
                        break;
                    }
                }
            }

            RaiseListContentsRefreshEnded();
        }

        /// <summary>
        /// Only Job constructs go into m_TreeContents; other types are ignored.
        /// </summary>
        private void AddToTreeContents(AutomationObjectInfoConstruct ConstructInfoToAdd)
        {
            if (ConstructInfoToAdd.AutomationObjectType == ConstructType.Job)
                m_TreeContents.Add(ConstructInfoToAdd);
        }

        /// <summary>
        /// Unlike UpdateListContents, this removes the match and appends the replacement, so the
        /// updated item moves to the end of m_TreeContents.
        /// </summary>
        protected void UpdateTreeContents(AutomationObjectInfoConstruct ConstructInfoToUpdate)
        {
            foreach (AutomationObjectInfoConstruct aoic in m_TreeContents)
            {
                if (aoic.ID == ConstructInfoToUpdate.ID)
                {
                    m_TreeContents.Remove(aoic);
                    m_TreeContents.Add(ConstructInfoToUpdate);
                    break;
                }
            }
        }

        private void RemoveFromTreeContents(AutomationObjectInfoConstruct ConstructInfoToRemove)
        {
            RemoveFromTreeContents(ConstructInfoToRemove.ID);
        }

        /// <summary>
        /// Removes the first tree item with a matching ID and stops, so the enumeration does not go
        /// on over the changed collection.
        /// </summary>
        private void RemoveFromTreeContents(string ConstructIDToRemove)
        {
            foreach (AutomationObjectInfoConstruct aoic in m_TreeContents)
            {
                if (aoic.ID == ConstructIDToRemove)
                {
                    m_TreeContents.Remove(aoic);
                    break;
                }
            }
        }
    }
}
