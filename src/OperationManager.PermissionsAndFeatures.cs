/*
 * Sends permission, licensing, search, report, snapshot, recycle-bin and exclusion requests for
 * the management client to the server through m_ManagementProxy, always passing m_SessionID. Most
 * methods build a request message, pass it to RecordSentMessage and fire the asynchronous proxy
 * call without waiting, so the results arrive through response handlers. GetSystemPermissions,
 * ValidateItemOperation, ValidateSystemOperation and TestConnectionFromServer instead set an
 * m_WaitingFor flag, send, and poll until another thread clears that flag, then return the shared
 * field the response filled in. License and feature checks read only the m_SystemLicenses
 * collection and m_LastAuthenticationResult. Report requests are entered in m_ReportingMessages
 * before sending, which StopReportRecordsFetch empties.
 */
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.SMC.GUI;
using BelveNex.Utilities.v11;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Mime;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region System Permissions

        #region API Permissions
        /// <summary>
        /// Splits the caller's edited API permissions by their ConstructAction and sends at most
        /// one batched request per action, so unchanged entries produce no traffic and an empty
        /// list sends nothing.
        /// </summary>
        public void SetSystemApiPermissions(List<ApiPermissionsConstruct> SystemApiPermissions)
        {
            // ActionModify entries go into the add list, ActionPurge into the update list and
            // ActionRetire into the delete list; each list becomes the payload of one request
            // carrying that same action.
            List<ApiPermissionsConstruct> addPermissions = new List<ApiPermissionsConstruct>();
            List<ApiPermissionsConstruct> updPermissions = new List<ApiPermissionsConstruct>();
            List<ApiPermissionsConstruct> delPermissions = new List<ApiPermissionsConstruct>();

            foreach (ApiPermissionsConstruct permission in SystemApiPermissions)
            {
                // There is no default branch, so any action other than the three collected ones,
                // ActionGet for example, is dropped just like ActionUnknown.
                switch (permission.ConstructAction)
                {
                    #region Process Permission Added
                    case ActionType.ActionModify:
                        addPermissions.Add(permission);
                        break;
                    #endregion Process Permission Added
                    #region Process Permission Updated
                    case ActionType.ActionPurge:
                        updPermissions.Add(permission);
                        break;
                    #endregion Process Permission Updated
                    #region Process Permission Deleted
                    case ActionType.ActionRetire:
                        delPermissions.Add(permission);
                        break;
                    #endregion Process Permission Deleted
                    #region Unknown Action Type
                    case ActionType.ActionUnknown:
                        break;
                        #endregion Unknown Action Type
                }
            }

            // Batches are sent in the order purge, modify, retire. Each send is asynchronous, so
            // this method returns before any of them is answered. Example: two ActionModify
            // entries and one ActionRetire entry give one modify request holding two permissions,
            // then one retire request holding one.
            if (updPermissions.Count > 0)
            {
                var RequestMessage = new ModifyApiPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionPurge;
                RequestMessage.ApiPermissions = updPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifyApiPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
            if (addPermissions.Count > 0)
            {
                var RequestMessage = new ModifyApiPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionModify;
                RequestMessage.ApiPermissions = addPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifyApiPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
            if (delPermissions.Count > 0)
            {
                var RequestMessage = new ModifyApiPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionRetire;
                RequestMessage.ApiPermissions = delPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifyApiPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
        }
        #endregion API Permissions

        #region User Permissions

        /// <summary>
        /// Blocks until permissions, users and user groups have all arrived, then hands the shared
        /// fields back through the ref parameters, so the caller receives the same list instances
        /// this manager holds.
        /// </summary>
        public void GetSystemPermissions(ref List<SystemPermissionsConstruct> SystemPermissions, ref BindingList<UserConstruct> Users, ref List<UserGroupConstruct> Groups)
        {

            // All three flags are raised before any request goes out, so a fast response cannot
            // clear its flag before it has been set.
            m_WaitingForUsers = true;
            m_WaitingForUserGroups = true;
            m_WaitingForSystemPermissions = true;

            // ActionGet with no SystemPermissions attached asks the server for the current set
            // rather than changing it.
            ModifySystemPermissionsRequestMessage requestMessage = new ModifySystemPermissionsRequestMessage();
            requestMessage.Action = ActionType.ActionGet;

            RecordSentMessage(requestMessage);
            m_ManagementProxy.ModifySystemPermissionsRequestAsync(requestMessage, m_SessionID);
            // GetUsers and GetUserGroups are expected to clear m_WaitingForUsers and
            // m_WaitingForUserGroups once their replies arrive; this method itself never clears
            // any of the three flags.
            GetUsers();
            GetUserGroups();

            // The loop ends only after all three flags are false. DispatcherHelper.DoEvents runs
            // between 10 ms sleeps, unlike the validation waits below, which only sleep.
            while (m_WaitingForSystemPermissions || m_WaitingForUsers || m_WaitingForUserGroups)
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(10);
            }

            SystemPermissions = m_SystemPermissions;
            Users = m_Users;
            Groups = m_UserGroups;

        }
        /// <summary>
        /// Same partitioning and send order as SetSystemApiPermissions, applied to system
        /// permissions: purge batch first, then modify, then retire, each sent only when it has
        /// entries.
        /// </summary>
        public void SetSystemPermissions(List<SystemPermissionsConstruct> SystemPermissions)
        {

            List<SystemPermissionsConstruct> addPermissions = new List<SystemPermissionsConstruct>();
            List<SystemPermissionsConstruct> updPermissions = new List<SystemPermissionsConstruct>();
            List<SystemPermissionsConstruct> delPermissions = new List<SystemPermissionsConstruct>();

            foreach (SystemPermissionsConstruct permission in SystemPermissions)
            {
                // Values outside ActionModify, ActionPurge and ActionRetire fall through the
                // switch and are not sent.
                switch (permission.ConstructAction)
                {
                    #region Process Permission Added
                    case ActionType.ActionModify:
                        addPermissions.Add(permission);
                        break;
                    #endregion Process Permission Added
                    #region Process Permission Updated
                    case ActionType.ActionPurge:
                        updPermissions.Add(permission);
                        break;
                    #endregion Process Permission Updated
                    #region Process Permission Deleted
                    case ActionType.ActionRetire:
                        delPermissions.Add(permission);
                        break;
                    #endregion Process Permission Deleted
                    #region Unknown Action Type
                    case ActionType.ActionUnknown:
                        break;
                        #endregion Unknown Action Type
                }
            }

            if (updPermissions.Count > 0)
            {
                var RequestMessage = new ModifySystemPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionPurge;
                RequestMessage.SystemPermissions = updPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifySystemPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
            if (addPermissions.Count > 0)
            {
                var RequestMessage = new ModifySystemPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionModify;
                RequestMessage.SystemPermissions = addPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifySystemPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
            if (delPermissions.Count > 0)
            {
                var RequestMessage = new ModifySystemPermissionsRequestMessage();
                RequestMessage.Action = ActionType.ActionRetire;
                RequestMessage.SystemPermissions = delPermissions;
                RecordSentMessage(RequestMessage);
                m_ManagementProxy.ModifySystemPermissionsRequestAsync(RequestMessage, m_SessionID);
            }
        }

        #endregion User Permissions

        /// <summary>
        /// Convenience overload that passes a null ParentID.
        /// </summary>
        public bool ValidateItemOperation(string ConstructID, ItemPermissionType Operation)
        {
            return ValidateItemOperation(ConstructID, Operation, null);
        }

        /// <summary>
        /// Asks the server whether the active user may perform Operation on the item and blocks the
        /// calling thread until the answer arrives. ParentID is accepted but not placed in the
        /// request.
        /// </summary>
        public bool ValidateItemOperation(string ConstructID, ItemPermissionType Operation, string ParentID)
        {
            // The result is reset before sending, so a stale true from an earlier call is not
            // returned if the response handler does not set it.
            m_ItemOperationValidated = false;
            ValidateItemPermissionRequestMessage RequestMessage = new ValidateItemPermissionRequestMessage();
            RequestMessage.ItemID = ConstructID;
            RequestMessage.UserID = ActiveUser.ID;
            RequestMessage.Operation = Operation;
            // The flag is raised before the asynchronous send so the reply cannot clear it before
            // the wait begins.
            m_WaitingForItemOperationValidation = true;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.ValidateItemPermissionRequestAsync(RequestMessage, m_SessionID);

            // Polls every 10 ms without pumping any message loop; the loop exits only when
            // something else sets m_WaitingForItemOperationValidation to false.
            while (m_WaitingForItemOperationValidation)
            {
                Thread.Sleep(10);
            }

            return m_ItemOperationValidated;
        }

        /// <summary>
        /// System-wide counterpart of ValidateItemOperation: no item ID, same reset, send and poll
        /// pattern, and it returns m_SystemOperationValidated once
        /// m_WaitingForSystemOperationValidation is cleared.
        /// </summary>
        public bool ValidateSystemOperation(SystemPermissionType Operation)
        {
            m_SystemOperationValidated = false;
            ValidateSystemPermissionRequestMessage RequestMessage = new ValidateSystemPermissionRequestMessage();
            RequestMessage.UserID = ActiveUser.ID;
            RequestMessage.Operation = Operation;
            m_WaitingForSystemOperationValidation = true;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.ValidateSystemPermissionRequestAsync(RequestMessage, m_SessionID);

            // Like the item check, this only sleeps, so it depends entirely on another thread
            // clearing the flag.
            while (m_WaitingForSystemOperationValidation)
            {
                Thread.Sleep(10);
            }

            return m_SystemOperationValidated;
        }

        /// <summary>
        /// Reports whether any installed license turns the feature on. A feature with no case here,
        /// or an empty license collection, gives false.
        /// </summary>
        public bool EnableFeature(LicensedFeature feature)
        {
            bool ReturnValue = false;
            switch (feature)
            {

                case LicensedFeature.Users:
                    ReturnValue = EnableFeature_Users();
                    break;
                case LicensedFeature.AuditTracking:
                    ReturnValue = EnableFeature_AuditTracking();
                    break;
                case LicensedFeature.Security:
                    ReturnValue = EnableFeature_Security();
                    break;
                case LicensedFeature.Staging:
                    ReturnValue = EnableFeature_Staging();
                    break;
                case LicensedFeature.VersionControl:
                    ReturnValue = EnableFeature_VersionControl();
                    break;
                case LicensedFeature.API:
                    ReturnValue = EnableFeature_API();
                    break;
                case LicensedFeature.Processes:
                    ReturnValue = EnableFeature_Processes();
                    break;
                case LicensedFeature.RecycleBin:
                    ReturnValue = EnableFeature_RecycleBin();
                    break;
            }
            return ReturnValue;
        }
        #region Features
       
        /// <summary>
        /// Each EnableFeature_ helper returns true on the first license whose matching flag is set,
        /// so one enabling license is enough no matter what the others say.
        /// </summary>
        private bool EnableFeature_Users()
        {
            bool ReturnValue = false;
            // With no licenses the loop never runs and false is returned. Unlike IsValidLicense,
            // these helpers do not lock m_SystemLicenses.
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.UsersEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_AuditTracking()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.AuditTrackingEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_Security()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.SecurityEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_Staging()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.StagingEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_VersionControl()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.VersionControlEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_API()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.ApiEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        /// <summary>
        /// LicensedFeature.Processes is answered by the ProcessAgentsEnabled flag of each license.
        /// </summary>
        private bool EnableFeature_Processes()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.ProcessAgentsEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }

        private bool EnableFeature_RecycleBin()
        {
            bool ReturnValue = false;
            foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
            {
                if (keyInfo.RecycleBinEnabled)
                {
                    ReturnValue = true;
                    break;
                }
            }

            return ReturnValue;
        }
        #endregion Features
        /// <summary>
        /// True only when the last authentication succeeded, at least one license is loaded, and
        /// every license's StatusFlag is TrialValid, LicenseValid or OverriddenValid.
        /// </summary>
        public bool IsValidLicense()
        {
            bool isValid = m_LastAuthenticationResult == AuthenticationResult.Success;
            if (isValid)
            {
                // An empty license collection makes the result false even after a successful
                // authentication.
                isValid = m_SystemLicenses.Count > 0;
                // The enumeration is locked on m_SystemLicenses; the Count read just above happens
                // before the lock is taken.
                lock (m_SystemLicenses)
                {
                    foreach (LicenseKeyInfo keyInfo in m_SystemLicenses.Values)
                    {
                        // The nested checks reject a license only when its status matches none of
                        // the three valid flags. Example: one LicenseValid key plus one key with
                        // any other status gives false, and the loop stops at that second key.
                        if (keyInfo.StatusFlag != LicenseKeyStatusFlag.TrialValid)
                        {
                            if (keyInfo.StatusFlag != LicenseKeyStatusFlag.LicenseValid)
                            {
                                if (keyInfo.StatusFlag != LicenseKeyStatusFlag.OverriddenValid)
                                {
                                    isValid = false;
                                    break;
                                }
                            }
                        }

                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Finds the construct type for a tree entry by looking its ID up in TreeContents and, if
        /// the entry is not one of the fixed IDs listed below, walking up through its parents until
        /// one of them is.
        /// </summary>
        public ConstructType GetItemTypeFromFolderID(string ID)
        {
            // This is a linear scan; an ID absent from TreeContents ends at the final Unknown
            // return.
            foreach (AutomationObjectInfoConstruct obj in TreeContents)
            {
                if (obj.ID == ID)
                {
                    // Each fixed ID maps to one construct type. Two different IDs both map to
                    // MachineConstruct.
                    if (obj.ID == "{589D12C2-1282-4466-B7E3-FE547509AF31}")
                        return BelveNex.Constructs.v11.ConstructType.WorkFlowConstruct;
                    if (obj.ID == "{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}")
                        return BelveNex.Constructs.v11.ConstructType.MachineConstruct;
                    if (obj.ID == "{65B26C46-C286-45d8-88AE-2E16774F0DAB}")
                        return BelveNex.Constructs.v11.ConstructType.AgentGroupConstruct;
                    if (obj.ID == "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}")
                        return BelveNex.Constructs.v11.ConstructType.TriggerConstruct;
                    if (obj.ID == "{E893A7FD-2758-4315-9181-93F8728332E5}")
                        return BelveNex.Constructs.v11.ConstructType.TaskConstruct;
                    if (obj.ID == "{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}")
                        return BelveNex.Constructs.v11.ConstructType.ProcessConstruct;
                    if (obj.ID == "{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}")
                        return BelveNex.Constructs.v11.ConstructType.UserConstruct;
                    if (obj.ID == "{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}")
                        return BelveNex.Constructs.v11.ConstructType.UserGroupConstruct;
                    if (obj.ID == "{84334DCF-3643-4988-83CA-79019097AA7D}")
                        return BelveNex.Constructs.v11.ConstructType.MachineConstruct;
                    // An entry that has a non-empty ParentID recurses on that parent, so a nested
                    // folder takes the type of the nearest listed ancestor. An entry with an empty
                    // ParentID that is not listed yields Unknown.
                    if (obj.ParentID != string.Empty) 
                        return GetItemTypeFromFolderID(obj.ParentID);
                    
                    return BelveNex.Constructs.v11.ConstructType.Unknown;
                }
            }
            return BelveNex.Constructs.v11.ConstructType.Unknown;
        }

        #region Server Connectivity

        /// <summary>
        /// Has the server test a data-store connection string and blocks until the result arrives,
        /// showing a wait status for the duration.
        /// </summary>
        public bool TestConnectionFromServer(DataStoreType theDataStoreType, string ConnectionString)
        {
            // The wait status is raised before sending and swapped back to the default status
            // after the wait ends, so the UI shows busy for the whole round trip.
            RaiseWaitStatusRequested();
            m_ConnectionValid = false;
            TestConnectionToDataStoreRequestMessage RequestMessage = new TestConnectionToDataStoreRequestMessage();
            // The connection string is encrypted with StringManager.EncryptWithMostAdvanced before
            // it is placed in the message.
            RequestMessage.ConnectionString = StringManager.EncryptWithMostAdvanced(ConnectionString);
            RequestMessage.DataStoreType = theDataStoreType;
            m_WaitingForTestConnection = true;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.TestConnectionToDataStoreRequestAsync(RequestMessage, m_SessionID);

            // Sleep-only wait; m_ConnectionValid stays false unless the response handler sets it
            // before clearing m_WaitingForTestConnection.
            while (m_WaitingForTestConnection)
            {
                Thread.Sleep(10);
            }

            RaiseDefaultStatusRequested();
            return m_ConnectionValid;
        }

        #endregion Server Connectivity

        #region Searching


        /// <summary>
        /// Copies the per-type search switches from the options view model into one request and
        /// sends it asynchronously; results come back through the search response handler, not from
        /// this call.
        /// </summary>
        public void Search(string Query, SearchOptionsViewModel options)
        {
            SearchRequestMessage RequestMessage = new SearchRequestMessage();
            RequestMessage.Query = Query;
            RequestMessage.SearchWorkflows = options.SearchWorkflows;
            RequestMessage.SearchTasks = options.SearchTasks;
            RequestMessage.SearchConditions = options.SearchConditions;
            RequestMessage.SearchProcesses = options.SearchProcesses;
            RequestMessage.SearchTaskAgents = options.SearchTaskAgents;
            RequestMessage.SearchProcessAgents = options.SearchProcessAgents;
            RequestMessage.SearchAgentGroups = options.SearchAgentGroups;
            RequestMessage.SearchUsers = options.SearchUsers;
            RequestMessage.SearchUserGroups = options.SearchUserGroups;

            // The three text-scope options are packed into bit flags: name is 1, content 2,
            // properties 4. Example: name plus properties gives 1 | 4 = 5, and all three give 7.
            RequestMessage.SearchType = (options.SearchName ? 1 : 0) | (options.SearchContent ? 2 : 0) | (options.SearchProperties ? 4 : 0);

            m_ManagementProxy.SearchRequestAsync(RequestMessage, m_SessionID);
        }

        #endregion Searching

        #region Control Event Handlers

        #region Version Control


        private Version GetServerVersionFromInt(int versionNumber)
        {
            char[] VersionChars = versionNumber.ToString().ToCharArray();
            StringBuilder ReturnValue = new StringBuilder();
            int Position = 0;
            // Needs at least six digits; with fewer, VersionChars runs out and indexing it throws
            // IndexOutOfRangeException.
            for (int Counter = 0; Counter < 3; Counter++)
            {
                ReturnValue.Append(VersionChars[Position++]);
                ReturnValue.Append(VersionChars[Position++]);
                ReturnValue.Append(".");
            }

            // Whatever digits are left after the first six form the fourth part. With exactly six
            // digits it is empty, the string ends in ".", and the Version constructor rejects it.
            for (int Counter = Position; Counter < VersionChars.Length; Counter++)
            {
                ReturnValue.Append(VersionChars[Counter]);
            }

            return new Version(ReturnValue.ToString());
        }
        private bool IsSameVersionConnection(Version serverVersion)
        {
            Version clientVersion = new Version("22.1.0.64");
            return (serverVersion.Major == clientVersion.Major && serverVersion.Minor == clientVersion.Minor && serverVersion.Build == clientVersion.Build);
        }
        #endregion Version Control

        #region Reports

        /// <summary>
        /// Registers the request in m_ReportingMessages under its MessageID before sending, so
        /// StopReportRecordsFetch can drop it.
        /// </summary>
        public void ReportsGetAllRepositoryContentsRequestMessage()
        {
            GetAllRepositoryContentsRequestMessage requestMessage = new GetAllRepositoryContentsRequestMessage();
            // m_ReportingMessages is locked for every add and clear because report requests are
            // also registered from the background task in ReportsWorkflowTriggersRequestMessage.
            lock (m_ReportingMessages)
            {
                m_ReportingMessages.Add(requestMessage.MessageID, requestMessage);
            }
            RecordSentMessage(requestMessage);
            m_ManagementProxy.GetAllRepositoryContentsRequestAsync(requestMessage, m_SessionID);
        }

        /// <summary>
        /// Starts a new executed-events fetch at index 0 and clears the stop flag that
        /// StopReportRecordsFetch sets.
        /// </summary>
        public void ReportsGetExecutedConstructsEventsRequestMessage(string executedEventsWhereClause, long executedEventsPageSize)
        {
            m_StopReportRecordsFetch = false;

            ReportsGetExecutedConstructsEventsRequestMessage(executedEventsWhereClause, 0, executedEventsPageSize);
        }

        /// <summary>
        /// Sends one page of executed-events records that begins at executedEventsMinimumIndex and
        /// holds up to executedEventsPageSize rows, registering the request first.
        /// </summary>
        private void ReportsGetExecutedConstructsEventsRequestMessage(string executedEventsWhereClause, long executedEventsMinimumIndex, long executedEventsPageSize)
        {
            GetExecutedConstructsEventsRequestMessage requestMessage = new GetExecutedConstructsEventsRequestMessage();
            requestMessage.WhereClause = executedEventsWhereClause;
            requestMessage.MinimumIndex = executedEventsMinimumIndex;
            requestMessage.PageSize = executedEventsPageSize;
            lock (m_ReportingMessages)
            {
                m_ReportingMessages.Add(requestMessage.MessageID, requestMessage);
            }
            RecordSentMessage(requestMessage);
            m_ManagementProxy.GetExecutedConstructsEventsRequestAsync(requestMessage, m_SessionID);
        }

        /// <summary>
        /// Clears the stop flag and requests forecast schedule events for the given constructs
        /// between the two dates. The whole period is asked for in one request, with no paging.
        /// </summary>
        public void ReportsGetScheduleForecastEventsRequestMessage(List<string> constructIDs, DateTime forcasetedEventsBeginPeriod, DateTime forcasetedEventsEndPeriod)
        {
            m_StopReportRecordsFetch = false;

            QueryScheduleForecastRequestMessage requestMessage = new QueryScheduleForecastRequestMessage();
            requestMessage.ConstructIDs = constructIDs;
            requestMessage.BeginPeriod = forcasetedEventsBeginPeriod;
            requestMessage.EndPeriod = forcasetedEventsEndPeriod;

            lock (m_ReportingMessages)
            {
                m_ReportingMessages.Add(requestMessage.MessageID, requestMessage);
            }
            RecordSentMessage(requestMessage);
            m_ManagementProxy.QueryScheduleForecastRequestAsync(requestMessage, m_SessionID);
        }

        /// <summary>
        /// Starts a new log-events fetch at index 0 and clears the stop flag.
        /// </summary>
        public void ReportsGetLogEventsRequestMessage(string logEventsWhereClause, long logEventsPageSize)
        {
            m_StopReportRecordsFetch = false;

            ReportsGetLogEventsRequestMessage(logEventsWhereClause, 0, logEventsPageSize);
        }

        /// <summary>
        /// Sends one page of log events, registering it in m_ReportingMessages first, the same
        /// pattern as the executed-events page request.
        /// </summary>
        private void ReportsGetLogEventsRequestMessage(string logEventsWhereClause, long logEventsMinimumIndex, long logEventsPageSize)
        {
            GetLogEventsRequestMessage requestMessage = new GetLogEventsRequestMessage();
            requestMessage.WhereClause = logEventsWhereClause;
            requestMessage.MinimumIndex = logEventsMinimumIndex;
            requestMessage.PageSize = logEventsPageSize;
            lock (m_ReportingMessages)
            {
                m_ReportingMessages.Add(requestMessage.MessageID, requestMessage);
            }
            RecordSentMessage(requestMessage);
            m_ManagementProxy.GetLogEventsRequestAsync(requestMessage, m_SessionID);
        }

        /// <summary>
        /// Fetches each listed workflow on a background task so the caller is not blocked while the
        /// synchronous per-workflow calls run.
        /// </summary>
        public void ReportsWorkflowTriggersRequestMessage(List<string> ids)
        {
            Task.Factory.StartNew(new Action(() =>
           {
               m_StopReportRecordsFetch = false;

               // Workflows are requested one at a time, in list order. An ActionGet request
               // carrying only the ID retrieves the workflow rather than changing it.
               foreach (string id in ids)
               {
                   //using Modify workflow for consistancy
                   var requestMessage = new ModifyWorkflowRequestMessage();
                   requestMessage.Action = ActionType.ActionGet;
                   requestMessage.Workflow = new WorkFlowConstruct();
                   requestMessage.Workflow.ID = id;
                   lock (m_ReportingMessages)
                   {
                       m_ReportingMessages.Add(requestMessage.MessageID, requestMessage);
                   }
                   RecordSentMessage(requestMessage);

                   // Uses the blocking ModifyWorkflowRequest and then passes the reply straight to
                   // ModifyWorkflowResponseAsync, so it goes through the same handler as an
                   // asynchronous reply would.
                   ModifyWorkflowResponseMessage modifyWorkflowResponse = m_ManagementProxy.ModifyWorkflowRequest(requestMessage, m_SessionID);
                   ModifyWorkflowResponseAsync(modifyWorkflowResponse);
               }
           }));
        }
        /// <summary>
        /// Sets the stop flag and forgets every outstanding report request so that any late replies
        /// are no longer registered.
        /// </summary>
        public void StopReportRecordsFetch()
        {
            m_StopReportRecordsFetch = true;
            // The null check keeps this safe to call before m_ReportingMessages exists.
            if (m_ReportingMessages != null)
            {
                lock (m_ReportingMessages)
                {
                    m_ReportingMessages.Clear();
                }
            }
        }
        /// <summary>
        /// Sends a prepared report request through the proxy call that matches its runtime type
        /// after adding it to m_ReportMessages. Any type not listed throws, although by then the
        /// message has already been added.
        /// </summary>
        private void SendReportRequest(MessageBase ReportsRequest)
        {
            Type MessageType = ReportsRequest.GetType();
            // The exact type is compared, so a subclass of a listed message type reaches the
            // throwing else branch.
            m_ReportMessages.Add(ReportsRequest.MessageID, ReportsRequest);

            #region GetAllRepositoryContentsRequestMessage
            if (MessageType == typeof(GetAllRepositoryContentsRequestMessage))
            {
                GetAllRepositoryContentsRequestMessage requestMessage = ReportsRequest as GetAllRepositoryContentsRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.GetAllRepositoryContentsRequestAsync(requestMessage, m_SessionID);
            }
            #endregion GetAllRepositoryContentsRequestMessage
            #region GetAllRunningProccessesRequestMessage
            else if (MessageType == typeof(GetAllRunningProcessesRequestMessage))
            {
            }
            #endregion GetAllRunningProccessesRequestMessage
            #region GetAllAgentsRequestMessage
            else if (MessageType == typeof(GetAllAgentsRequestMessage))
            {
                GetAllAgentsRequestMessage requestMessage = ReportsRequest as GetAllAgentsRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.GetAllAgentsRequestAsync(requestMessage, m_SessionID);
            }
            #endregion GetAllAgentsRequestMessage
            #region ExecutedEvents Messages
            else if (MessageType == typeof(GetExecutedConstructsEventsRequestMessage))
            {
                GetExecutedConstructsEventsRequestMessage requestMessage = ReportsRequest as GetExecutedConstructsEventsRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.GetExecutedConstructsEventsRequestAsync(requestMessage, m_SessionID);
            }
            #endregion ExecutedEvents
            else if (MessageType == typeof(GetLogEventsRequestMessage))
            {
                GetLogEventsRequestMessage requestMessage = ReportsRequest as GetLogEventsRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.GetLogEventsRequestAsync(requestMessage, m_SessionID);
            }
            else if (MessageType == typeof(ModifyWorkflowRequestMessage))
            {
                ModifyWorkflowRequestMessage requestMessage = ReportsRequest as ModifyWorkflowRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.ModifyWorkflowRequestAsync(requestMessage, m_SessionID);
            }
            else if (MessageType == typeof(GetAllUsersRequestMessage))
            {
                GetAllUsersRequestMessage requestMessage = ReportsRequest as GetAllUsersRequestMessage;
                RecordSentMessage(requestMessage);
                m_ManagementProxy.GetAllUsersRequestAsync(requestMessage, m_SessionID);
            }
            else
            {
                // The exception message names the unhandled type so the failing caller can be
                // found.
                throw new Exception("Message of Type " + MessageType.Name + " not handled in 'OperationManager SendReportRequest'");
            }
        }
        #endregion Reports

        #region Snapshot Requests

        public void RequestSnapshotInfos(string constructID)
        {
            GetSnapshotInfosRequestMessage RequestMessage = new GetSnapshotInfosRequestMessage();
            RequestMessage.ConstructID = constructID;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.GetSnapshotInfosRequestAsync(RequestMessage, m_SessionID);
        }

        public void RequestSnapshot(string snapshotID)
        {
            GetSnapshotRequestMessage RequestMessage = new GetSnapshotRequestMessage();
            RequestMessage.SnapshotID = snapshotID;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.GetSnapshotRequestAsync(RequestMessage, m_SessionID);
        }

        /// <summary>
        /// Restores from a full snapshot: its package XML travels with the request and
        /// IsPreviousVersion is true.
        /// </summary>
        public void RestoreSnapshot(SnapshotConstruct snapshot)
        {
            RestoreSnapshotRequestMessage RequestMessage = new RestoreSnapshotRequestMessage();
            RequestMessage.FolderID = snapshot.ParentID;
            RequestMessage.FolderContentsType = snapshot.Type;
            RequestMessage.ConstructID = snapshot.ConstructID;
            RequestMessage.SnapshotID = snapshot.ID;
            // PackagesXml is added to rather than assigned, so the request is expected to create
            // that collection itself.
            RequestMessage.PackagesXml.Add(snapshot.Snapshot);
            RequestMessage.IsPreviousVersion = true;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.RestoreSnapshotRequestAsync(RequestMessage, m_SessionID);
        }

        /// <summary>
        /// Restores from snapshot info only: IDs and type are sent with no package XML, and
        /// IsPreviousVersion is false.
        /// </summary>
        public void RestoreSnapshot(SnapshotInfoConstruct snapshot)
        {
            RestoreSnapshotRequestMessage RequestMessage = new RestoreSnapshotRequestMessage();
            RequestMessage.FolderID = snapshot.ParentID;
            RequestMessage.FolderContentsType = snapshot.Type;
            RequestMessage.ConstructID = snapshot.ConstructID;
            RequestMessage.SnapshotID = snapshot.ID;
            RequestMessage.IsPreviousVersion = false;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.RestoreSnapshotRequestAsync(RequestMessage, m_SessionID);
        }
        /// <summary>
        /// Deletes the given snapshots of one construct; DeleteSnapshots below sends the IDs
        /// without a construct ID, using a different message type.
        /// </summary>
        public void DeleteSnapshot(List<string> snapshotIDs, string ConstructID)
        {
            DeleteSnapshotRequestMessage RequestMessage = new DeleteSnapshotRequestMessage();
            RequestMessage.SnapshotIDs = snapshotIDs;
            RequestMessage.ConstructID = ConstructID;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.DeleteSnapshotRequestAsync(RequestMessage, m_SessionID);
        }
        public void DeleteSnapshots(List<string> snapshotIDs)
        {
            DeleteSnapshotsRequestMessage RequestMessage = new DeleteSnapshotsRequestMessage();
            RequestMessage.SnapshotIDs = snapshotIDs;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.DeleteSnapshotsRequestAsync(RequestMessage, m_SessionID);
        }

        public void UpdateRevision(string snapshotID, string comments, string ConstructID)
        {
            UpdateRevisionRequestMessage RequestMessage = new UpdateRevisionRequestMessage();
            RequestMessage.SnapshotID = snapshotID;
            RequestMessage.Comments = comments;
            RequestMessage.ConstructID = ConstructID;
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.UpdateRevisionRequestAsync(RequestMessage, m_SessionID);
        }

        /// <summary>
        /// Compares exactly two snapshots: the first ID becomes Snapshot1ID and the second
        /// Snapshot2ID.
        /// </summary>
        public void GetDifferenceReport(List<string> snapshotIDs)
        {
            GetDifferenceReportRequestMessage RequestMessage = new GetDifferenceReportRequestMessage();
            // Fewer than two IDs throws ArgumentOutOfRangeException here, and any IDs after the
            // second are ignored.
            RequestMessage.Snapshot1ID = snapshotIDs[0];
            RequestMessage.Snapshot2ID = snapshotIDs[1];
            RecordSentMessage(RequestMessage);
            m_ManagementProxy.GetDifferenceReportRequestAsync(RequestMessage, m_SessionID);
        }

        #endregion Snapshot Requests

        #endregion Control Event Handlers


        #region RecycleBin
        /// <summary>
        /// Asks asynchronously for the recycle-bin entries of one construct type; the contents
        /// arrive through the response handler.
        /// </summary>
        public void RequestRecycleBinContent(ConstructType contructType)
        {
            GetRecycleBinContentsRequestMessage requestMesssage = new GetRecycleBinContentsRequestMessage() { ConstructType = contructType };
            RecordSentMessage(requestMesssage);
            m_ManagementProxy.GetRecycleBinContentsRequestAsync(requestMesssage, m_SessionID);
        }
        #endregion RecycleBin

        #region Exclusions
        /// <summary>
        /// Sends an exclusions request synchronously and returns the resulting exclusion periods.
        /// On any failure the list is empty and an error is reported to the UI.
        /// </summary>
        private List<ExclusionPeriod> ModifyItemExclusions(ModifyItemExclusionsRequestMessage request)
        {
            // Resetting to an empty list first means a failed call returns an empty list rather
            // than the previous results.
            m_ItemExclusions = new List<ExclusionPeriod>();

            // The proxy call blocks the calling thread; a null response is treated the same as
            // ResponseResult false.
            ModifyItemExclusionsResponseMessage responseMessage = m_ManagementProxy.ModifyItemExclusionsRequest(request, m_SessionID);

            if ((responseMessage != null) && (responseMessage.ResponseResult))
            {
                m_ItemExclusions = responseMessage.ItemExclusions;
                m_WaitingForItemExclusions = false;
                RaiseExclusionsRefreshed();
            }
            else
            {
                //hide the wait user
                RaiseDefaultStatusRequested();

                //show the Error
                string errorText = Resources.SMC.OperationManager.R.ItemsExclusionErrorMessage;
                // The server's error text replaces the generic resource message only when a
                // response actually came back.
                if (responseMessage != null) errorText = responseMessage.ResponseErrorText;
                List<string> ErrorParameters = new List<string>();//List contains either 2 strings (Error Title, Error Text) or one string (Error Text) 
                ErrorParameters.Add(Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle);
                ErrorParameters.Add(errorText);
                RaiseReportErrorMessage(ErrorParameters);
            }
            return m_ItemExclusions;
        }
        #endregion Exclusions

        #endregion System Permissions
    }
}
