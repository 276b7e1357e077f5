/*
 * Holds the client-side working state: tree and list contents, the construct, triggers and
 * preferences being edited, users, agents, permissions, and many wait and result flags. Edited
 * objects are kept as clean/dirty pairs: each setter stores the object it is given as the clean
 * copy and a clone as the dirty copy, and each getter hands out the dirty one. Both constructors
 * go through one helper, which first calls InitVars and then picks the client type from the UI
 * interface type; for the console it also loads desktop preferences with retries. Init, which the
 * constructors do not call, creates the report message dictionaries and the fixed root folder
 * records, then wires event handlers. Reporting preferences load separately through
 * LoadReportingPreferences.
 */
#pragma warning disable 162, 169, 219, 414

#region Namespaces

using System;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;              //SSL 02.2010
using System.Xml.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Resources;

//AMA
using BelveNex.Importing;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Triggers;
using BelveNex.Tasks;
using BelveNex.WorkflowWizard;
using BelveNex.Utilities.v11;
using BelveNex.Utilities.UI;
using BelveNex.Messages.WCF;
using BelveNex.Communications.Client;
using BelveNex.SMC.GUI;
using BelveNex.Resources.SMC;
using R = BelveNex.Resources.SMC.OperationManager.R;

#endregion // Namespaces

namespace BelveNex.SMC.Managers
{
    #region OperationManager

    /// <summary>
    /// Primary implementation of the OperationManager class.
    /// </summary>
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region Constants
        private const int POLLING_INTERVAL = 20000; //20 seconds
        #endregion

        #region Private Members
        /// <summary>
        /// Backing store for TreeContents and ListContents. Both start null, and only getters are
        /// defined for them, so callers get the same collection instance rather than a copy.
        /// </summary>
        protected List<AutomationObjectInfoConstruct> m_TreeContents = null;
        protected BindingList<AutomationObjectInfoConstruct> m_ListContents = null;

        /// <summary>
        /// Root folder records. All start null, and Init fills most of them with fixed IDs.
        /// </summary>
        protected AutomationObjectInfoConstruct m_RepositoryRootInfo = null;
        protected AutomationObjectInfoConstruct m_WorkflowRootInfo = null;
        protected AutomationObjectInfoConstruct m_TaskRootInfo = null;
        protected AutomationObjectInfoConstruct m_ProcessRootInfo = null;
        protected AutomationObjectInfoConstruct m_TriggerRootInfo = null;
        protected AutomationObjectInfoConstruct m_ScriptRootInfo = null;
        protected AutomationObjectInfoConstruct m_ExecutableRootInfo = null;
        protected AutomationObjectInfoConstruct m_UsersRootInfo = null;
        protected AutomationObjectInfoConstruct m_UserGroupsRootInfo = null;
        protected AutomationObjectInfoConstruct m_TaskAgentsRootInfo = null;
        protected AutomationObjectInfoConstruct m_ProcessAgentsRootInfo = null;
        protected AutomationObjectInfoConstruct m_AgentGroupsRootInfo = null;

        /// <summary>
        /// Record for the selected item. CurrentConstructInfo reads and writes it as-is, with no
        /// cloning, unlike the construct pair below.
        /// </summary>
        protected AutomationObjectInfoConstruct m_CurrentConstructInfo = null;
        /// <summary>
        /// The CurrentConstruct setter writes these two together: clean holds the object passed in
        /// and dirty holds a clone from CloneConstruct. Because the getter returns dirty, edits
        /// made through the getter leave clean untouched.
        /// </summary>
        protected ObjectConstruct m_CurrentCleanConstruct = null;
        protected ObjectConstruct m_CurrentDirtyConstruct = null;
        /// <summary>
        /// Same pairing for the trigger list, filled by the CurrentTriggers setter with a clone
        /// from CloneArrayListOfConstructs. A null value clears both.
        /// </summary>
        protected ArrayList m_CurrentCleanTriggers = null;
        protected ArrayList m_CurrentDirtyTriggers = null;
        /// <summary>
        /// Single trigger with no clean copy; its setter keeps the value exactly as given.
        /// </summary>
        protected TriggerConstruct m_CurrentTrigger = null;

        protected AMADesktopUserPrefsConstruct m_DirtyDesktopUserPrefs = null; //Working data.
        protected AMADesktopUserPrefsConstruct m_CleanDesktopUserPrefs = null; //Last good state of preferences.

        protected BindingList<UserConstruct> m_Users = null;
        protected List<UserGroupConstruct> m_UserGroups = null;
        /// <summary>
        /// Active user per connection, keyed by connection ID. ActiveUser looks up the current
        /// connection here and returns null when there is no entry.
        /// </summary>
        protected Dictionary<string, UserConstruct> m_ActiveUsers = null;

        protected BindingList<AgentConstruct> m_AvailableAgents = null; //Agent list.
        protected List<ConnectionInformation> m_ConnectedAgents = null;
        protected BindingList<AgentGroupConstruct> m_AgentGroups = null;

        protected List<ItemPermissionsConstruct> m_ItemPermissions = null;
        protected List<SystemPermissionsConstruct> m_SystemPermissions = null;
        protected List<ApiPermissionsConstruct> m_ApiPermissions = null;

        protected List<ExclusionPeriod> m_ItemExclusions = null;

        protected List<string> m_ExecutionEventMessageIDs = null;

        protected BindingList<RunningWorkflowItemInstanceInfo> m_WorkflowItemInstanceInfoRows = null;

        /// <summary>
        /// Wait flags, all false at construction.
        /// </summary>
        protected bool m_WaitingForTask = false;
        protected bool m_WaitingForProcess = false;
        protected bool m_WaitingForWorkflow = false;
        protected bool m_WaitingForFolders = false;
        protected bool m_WaitingForTriggers = false;
        protected bool m_WaitingForScript = false;
        protected bool m_WaitingForExecutable = false;
        protected bool m_WaitingForPasswordValidation = false;
        protected bool m_WaitingForAvailableAgents = false;
        protected bool m_WaitingForConnectedAgents = false;
        protected bool m_WaitingForUsers = false;
        protected bool m_WaitingForExportedConstructs = false;
        protected bool m_WaitingForUser = false;
        protected bool m_WaitingForUserGroups = false;
        protected bool m_WaitingForAgent = false;
        protected bool m_WaitingForAgentGroups = false;
        protected bool m_WaitingForMove = false;
        protected bool m_WaitingForWFD = false;
        protected bool m_WaitingForTB = false;
        protected bool m_WaitingForWorkflowUpdate = false;
        protected bool m_WaitingForNameCheck = false;
        protected bool m_WaitingForCALExceededCheck = false;
        protected bool m_WaitingForDatastoreMigration = false;
        protected bool m_WaitingForStepsUpdate = false;

        protected bool m_WaitingForItemPermissions = false;
        protected bool m_WaitingForSystemPermissions = false;
        protected bool m_WaitingForApiPermissions = false;
        protected bool m_WaitingForItemExclusions = false;

        protected bool m_WaitingForItemOperationValidation = false;
        protected bool m_WaitingForSystemOperationValidation = false;

        protected bool m_WaitingForClearEvents = false;

        protected bool m_WaitingForTestConnection = false;

        protected bool m_WaitingForWorkflowReportRequest = false;
        protected bool m_WaitingForTaskReportRequest = false;
        protected bool m_WaitingForProcessReportRequest = false;
        protected bool m_WaitingForTriggerReportRequest = false;
        protected bool m_WaitingForAgentReportRequest = false;
        protected bool m_WaitingForAgentGroupReportRequest = false;
        protected bool m_WaitingForUserReportRequest = false;

        protected bool m_WaitingForWorkflowAdd = false;

        /// <summary>
        /// Result flags, all false at construction.
        /// </summary>
        protected bool m_MoveSuccessful = false;
        protected bool m_DoesObjectExist = false;
        protected bool m_CALExceeded = false;
        protected bool m_DataMigrationSuccessful = false;

        protected bool m_ItemOperationValidated = false;
        protected bool m_SystemOperationValidated = false;

        protected bool m_ConnectionValid = false;

        protected bool m_ClearEventsSuccessful = false;

        protected bool m_StopReportRecordsFetch = false;

        protected bool m_IsRecycleBinRestore = false;

        private string m_ExportMessageXML = null;
        private string m_ExportMessageFileName = null;

        protected ArrayList m_ReportResults = null;

        /// <summary>
        /// Log lines per connection ID. CurrentLogEvents reads the list for the current connection.
        /// </summary>
        protected Dictionary<string, List<string>> m_ConnectionLogEvents = null;

        protected string m_TaskFilename = string.Empty;

        protected bool m_RememberAuthentication = false;
        protected AuthenticationState m_AuthenticationState = AuthenticationState.Undefined;
        protected bool m_AuthenticationSucceeded = false;

        //transportation objects.
        protected Dictionary<string, MessageBase> m_ReportMessages = null;
        /// <summary>
        /// Init creates this dictionary and the one above anew, so a second Init call discards any
        /// entries they held.
        /// </summary>
        protected Dictionary<string, MessageBase> m_ReportingMessages = null;
        private List<CredentialConstruct> m_FetchedCredentials = null;

        //methods
        protected GetFolderInternalsResponseDelegate GetFolderInternalsResponseMethod = null;
        protected GetTaskResponseDelegate GetTaskResponseMethod = null;
        protected GetWorkflowResponseDelegate GetWorkflowResponseMethod = null;
        protected GetTriggersResponseDelegate GetTriggersResponseMethod = null;
        protected GetAvailableAgentsResponseDelegate GetAvailableAgentsResponseMethod = null;
        protected GetAgentGroupsResponseDelegate GetAgentGroupsResponseMethod = null;
        protected GetConnectedAgentsResponseDelegate GetConnectedAgentsResponseMethod = null;
        protected GetUsersResponseDelegate GetUsersResponseMethod = null;
        protected GetUserGroupsResponseDelegate GetUserGroupsResponseMethod = null;
        protected ExportConstructsResponseDelegate ExportConstructsResponseMethod = null;
        protected GetServerInfoResponseDelegate GetServerInfoResponseMethod = null;
        protected StoreWorkflowSuccessorDelegate StoreWorkflowSuccessorMethod = null;
        protected StoreTaskSuccessorDelegate StoreTaskSuccessorMethod = null;
        protected StoreTriggersSuccessorDelegate StoreTriggersSuccessorMethod = null;
        protected List<int> m_WindowHandles = null;

        //imports
        Dictionary<string, MessageBase> m_ImportRequests = new Dictionary<string, MessageBase>();
        /// <summary>
        /// Import bookkeeping. Unlike most collections here, these are created by field
        /// initializers, so they exist before InitVars and Init run.
        /// </summary>
        Dictionary<string, MessageBase> m_ImportResponses = new Dictionary<string, MessageBase>();
        List<string> m_ImportMessageIDList = new List<string>();

        private List<int> m_TaskBuilderProcessIDs = null;  //For killing task builder after save.

        private ConflictResolutionType ImportingIDAndNameConflictResolution = ConflictResolutionType.Cancel; //Resolution Initialization.
        private ConflictResolutionType ImportingIDConflictResolution = ConflictResolutionType.Cancel;        //Resolution Initialization.
        private ConflictResolutionType ImportingNameConflictResolution = ConflictResolutionType.Cancel;      //Resolution Initialization.
        private bool m_DisableRename = false;      //Import
        private bool m_ImportingCancelled = false; //Import

        private bool m_ImportTriggerDisabled = false; //Import
        private bool m_ApplyImportPreferenceToAllTriggers = false;

        private Encoding TASK_CODEPAGE = Encoding.GetEncoding(28591); //mystery box encoding
        private bool USE_CODEPAGE = false;

        Timer m_MessagePollingTimer = null;
        /// <summary>
        /// Set by a field initializer, so it holds the UTC time at which the instance was
        /// constructed until something updates it.
        /// </summary>
        DateTime m_LastCheckedMessageQueue = DateTime.UtcNow;
        string m_IDOfLastMessageFromServerMessageQueue = string.Empty;

        List<RunningWorkflowItemInstanceInfo> m_QueriedTypeWorkflowItemInstanceInfo = null;
        bool m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;

        bool m_IsDefaultThemeWindowsClassic = true;
        /// <summary>
        /// License records keyed by string. SystemLicenses returns a new list of the values on
        /// every read.
        /// </summary>
        Dictionary<string, LicenseKeyInfo> m_SystemLicenses = new Dictionary<string, LicenseKeyInfo>();
        bool m_UseCurrentCredential = false;

        /// <summary>
        /// Starts at Success, so LastAuthenticationResult reports Success before any authentication
        /// attempt has been made.
        /// </summary>
        AuthenticationResult m_LastAuthenticationResult = AuthenticationResult.Success;
        private WorkflowWizardWindow m_WizardWindow;
        bool m_LicenseApplied = false;
        #endregion

        #region Properties

        #region Public
        public string CurrentFolderID { get; set; }

        public AutomationObjectInfoConstruct CurrentConstructInfo
        {
            get { return m_CurrentConstructInfo; }
            set { m_CurrentConstructInfo = value; }
        }
        public AuthenticationState AuthState { get { return m_AuthenticationState; } }

        /// <summary>
        /// The getter returns the dirty clone, not the object last assigned. The assigned object
        /// stays in m_CurrentCleanConstruct.
        /// </summary>
        public ObjectConstruct CurrentConstruct
        {
            get { return m_CurrentDirtyConstruct; }
            set
            {
                // Null clears both copies. Unlike the non-null path, it leaves the current
                // triggers as they are.
                if (value == null)
                {
                    m_CurrentCleanConstruct = null;
                    m_CurrentDirtyConstruct = null;
                }
                else
                {
                    m_CurrentCleanConstruct = value;
                    // Example: assigning construct A stores A as clean and a clone A' as dirty.
                    // CurrentConstruct then returns A', so changing A' does not alter A.
                    m_CurrentDirtyConstruct = CloneConstruct(m_CurrentCleanConstruct);

                    // Loading a new construct drops the triggers of the previous one. A fetched
                    // trigger keeps the one-item list its reply has just set.
                    if (!(value is TriggerConstruct))
                        CurrentTriggers = null;
                }
            }
        }

        /// <summary>
        /// The getter returns the cloned list. The list passed to the setter is kept as the clean
        /// copy.
        /// </summary>
        public ArrayList CurrentTriggers
        {
            get { return m_CurrentDirtyTriggers; }
            set
            {
                if (value == null)
                {
                    m_CurrentCleanTriggers = null;
                    m_CurrentDirtyTriggers = null;
                }
                else
                {
                    m_CurrentCleanTriggers = value;
                    m_CurrentDirtyTriggers = CloneArrayListOfConstructs(m_CurrentCleanTriggers);
                }
            }
        }

        /// <summary>
        /// Plain store with no clone, so the caller and this manager share the same trigger object.
        /// </summary>
        public TriggerConstruct CurrentTrigger
        {
            get { return m_CurrentTrigger; }
            set
            {
                m_CurrentTrigger = value;
            }
        }

        public List<AutomationObjectInfoConstruct> TreeContents
        {
            get { return m_TreeContents; }
        }

        public BindingList<AutomationObjectInfoConstruct> ListContents
        {
            get { return m_ListContents; }
        }

        /// <summary>
        /// Same clean/dirty scheme as CurrentConstruct. The dirty copy comes from CloneConstruct
        /// and is cast back to the preferences type, and the getter returns it.
        /// </summary>
        public AMADesktopUserPrefsConstruct DesktopUserPrefs
        {
            get { return m_DirtyDesktopUserPrefs; }
            set
            {
                if (value == null)
                {
                    m_CleanDesktopUserPrefs = null;
                    m_DirtyDesktopUserPrefs = null;
                }
                else
                {
                    m_CleanDesktopUserPrefs = value;

                    m_DirtyDesktopUserPrefs = (AMADesktopUserPrefsConstruct)CloneConstruct(m_CleanDesktopUserPrefs);
                }
            }
        }

        /// <summary>
        /// LoadReportingPreferences assigns a new object here before trying to load it.
        /// </summary>
        public SMCReportingPrefsConstruct SMCReportingPrefs { get; set; }

        /// <summary>
        /// Indexes the dictionary directly. With no current connection this throws
        /// NullReferenceException, and with no entry for the connection's ID the indexer throws
        /// KeyNotFoundException. ActiveUser guards both cases instead.
        /// </summary>
        public List<string> CurrentLogEvents
        {
            get
            {
                return m_ConnectionLogEvents[m_CurrentConnection.ID];
            }
        }

        /// <summary>
        /// Reads the clean preferences, not the dirty copy returned by DesktopUserPrefs.
        /// </summary>
        public ArrayList DefaultConnections
        {
            get { return m_CleanDesktopUserPrefs.DefaultConnections; }
        }

        /// <summary>
        /// Also reads the clean preferences rather than the dirty copy.
        /// </summary>
        public ArrayList RememberedHosts
        {
            get { return m_CleanDesktopUserPrefs.RememberedHosts; }
        }

        public BindingList<AgentConstruct> Agents
        {
            get { return m_AvailableAgents; }
        }

        public BindingList<AgentGroupConstruct> AgentGroups
        {
            get { return m_AgentGroups; }
        }

        public List<ConnectionInformation> ConnectedAgents
        {
            get { return m_ConnectedAgents; }
        }

        public BindingList<UserConstruct> Users
        {
            get { return m_Users; }
        }

        /// <summary>
        /// Returns null when there is no current connection or no user stored for its ID, so
        /// callers must handle null.
        /// </summary>
        public UserConstruct ActiveUser
        {
            get
            {
                if (m_CurrentConnection != null)
                {
                    if (m_ActiveUsers.ContainsKey(m_CurrentConnection.ID))
                    {
                        return m_ActiveUsers[m_CurrentConnection.ID];
                    }
                }
                return null;
            }
        }

        public BindingList<RunningWorkflowItemInstanceInfo> WorkflowItemInstanceInfoRows
        {
            get { return m_WorkflowItemInstanceInfoRows; }
        }

        public bool IsDefaultThemeWindowsClassic { get { return m_IsDefaultThemeWindowsClassic; } }

        /// <summary>
        /// Builds a new List from the dictionary values on every read. Adding to or removing from
        /// it does not change the stored licenses, though the items are the same objects.
        /// </summary>
        public List<LicenseKeyInfo> SystemLicenses
        {
            get { return m_SystemLicenses.Values.ToList(); }
        }

        public AuthenticationResult LastAuthenticationResult { get { return m_LastAuthenticationResult; } }

        #endregion

        #region Protected
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Constructor using the given UI interface type.
        /// </summary>
        public OperationManager(UIInterfaceType UIInterfaceType)
        {
            // Both constructors funnel into OperationManager_Helper so that setup runs one way.
            // The parameterless one chooses the SMC interface.
            OperationManager_Helper(UIInterfaceType);
        }

        /// <summary>
        /// Default constructor defaults Interface type to SMC.
        /// </summary>
        public OperationManager()
        {
            OperationManager_Helper(UIInterfaceType.SMC);
        }

        /// <summary>
        /// Order matters here. InitVars runs first, then the interface type is stored, and the
        /// switch reads it back to set the client type and attach the error handler.
        /// </summary>
        void OperationManager_Helper(UIInterfaceType UIInterfaceType)
        {
            // Runs before the switch, whose SMC case calls Load on m_CleanDesktopUserPrefs.
            InitVars();

            // Initialize the UI interface Type.
            UIInterface = UIInterfaceType;

            // SMC and CommandLine both map to ClientType.SMC, WFD maps to WFD, Web maps to Web,
            // and any other value falls back to SMC. Only the SMC case loads preferences, and
            // neither Web nor the fallback case attaches a ReportErrorMessage handler.
            switch (UIInterface)
            {
                case UIInterfaceType.SMC:
                    m_ClientType = ClientType.SMC;
                    bool success = false; //Case 8265
                    string path = InfoManager.GetDefaultAMADesktopUserPrefsPath();
                    string name = InfoManager.GetDefaultAMADesktopUserPrefsName();
                    int iter = 0;
                    // Up to 10 tries; any exception counts as a failure and is followed by a 200
                    // ms sleep. Example: with the file locked for 500 ms, the tries at 0, 200 and
                    // 400 ms fail and the fourth, at about 600 ms, loads. Ten failures spend about
                    // 2 seconds.
                    while (iter < 10 && !success)
                    {
                        try
                        {
                            m_CleanDesktopUserPrefs.Load(path, name);
                            success = true;
                        }
                        catch (Exception) { Thread.Sleep(200); } //try again
                        ++iter;
                    }
                    // After ten failures an empty preferences object replaces the field directly,
                    // bypassing the DesktopUserPrefs setter, so no dirty clone is made here. The
                    // error is then passed to ExceptionManager.
                    if (!success)
                    {
                        m_CleanDesktopUserPrefs = new AMADesktopUserPrefsConstruct();
                        ExceptionManager.HandleException("Belvenex Management Console 2022", new Exception(R.ErrorMessageUserPreferencesFileReadErrorMessage), true);
                    }
                    // ReportErrorMessage is subscribed to in the UI manager (SMCUIManager.cs)
                    // for performance reasons, we are moving the subscription to occur here
                    // when it is needed.  Otherwise the UI manager forces an early creation
                    // of the OperationManager singleton, that is slow for Management Console
                    // startup.
                    ReportErrorMessage += new ReportErrorMessageDelegate(OperationManager_ReportErrorMessage);
                    break;
                case UIInterfaceType.WFD:
                    m_ClientType = ClientType.WFD;
                    // ReportErrorMessage is subscribed to in the UI manager (SMCUIManager.cs)
                    // for performance reasons, we are moving the subscription to occur here
                    // when it is needed.  Otherwise the UI manager forces an early creation
                    // of the OperationManager singleton, that is slow for Workflow Designer startup.
                    ReportErrorMessage += new ReportErrorMessageDelegate(OperationManager_ReportErrorMessage);
                    break;
                case UIInterfaceType.CommandLine:
                    m_ClientType = ClientType.SMC;
                    // ReportErrorMessage is subscribed to in the CommandLine GUI manager (CommandLineGuiManager.cs)
                    // for performance reasons, we are moving the subscription to occur here
                    // when it is needed.  Otherwise the UI manager forces an early creation
                    // of the OperationManager singleton, that is slow for Management Console startup.
                    ReportErrorMessage += new ReportErrorMessageDelegate(OperationManager_ReportErrorMessage);
                    break;
                case UIInterfaceType.Web:
                    m_ClientType = ClientType.Web;
                    break;
                default:
                    m_ClientType = ClientType.SMC;
                    break;
            }
        }

        /// <summary>
        /// Loads reporting preferences with up to 10 tries, sleeping 100 ms after each failure,
        /// about 1 second in the worst case. A successful try breaks out at once. Every try reuses
        /// the same object, and after ten failures a fresh default object replaces it.
        /// </summary>
        public void LoadReportingPreferences()
        {
            //Case 8265
            SMCReportingPrefs = new SMCReportingPrefsConstruct();
            bool success = false;
            for (int iter = 0; iter < 10; iter++)
            {
                try
                {
                    // Same folder as the desktop preferences, but with the reporting preferences
                    // file name.
                    SMCReportingPrefs.Load(InfoManager.GetDefaultAMADesktopUserPrefsPath(), InfoManager.GetDefaultSMCReportingPrefsName());
                    success = true;
                    break;
                }
                catch (Exception) { Thread.Sleep(100); continue; } //try again
            }
            if (!success)
            {
                SMCReportingPrefs = new SMCReportingPrefsConstruct(); //set clean report prefs
                ExceptionManager.HandleException("Belvenex Management Console 2022", new Exception(R.ErrorMessageReportingPreferencesFileReadErrorMessage), true);
            }
        }

        /// <summary>
        /// Not called by the constructors. It recreates both report message dictionaries, builds
        /// the fixed root folder records, then calls InitEventHandlers. Since it is virtual, an
        /// override that skips the base call leaves these fields as they were.
        /// </summary>
        public virtual void Init()
        {
            m_ReportMessages = new Dictionary<string, MessageBase>();
            m_ReportingMessages = new Dictionary<string, MessageBase>();

            // The repository root is the only record here with an empty ParentID. Every other root
            // built below uses its ID as ParentID, so these records form a tree with it at the
            // top.
            m_RepositoryRootInfo = new AutomationObjectInfoConstruct();
            m_RepositoryRootInfo.ID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_RepositoryRootInfo.ParentID = string.Empty;
            m_RepositoryRootInfo.Name = StringManager.REPOSITORY_ROOTNODE_CAPTION;
            m_RepositoryRootInfo.AutomationObjectType = ConstructType.Folder;
            m_RepositoryRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            // Each root below follows the same pattern: a fixed ID, the repository root ID as
            // parent, a caption from StringManager, type Folder, and the same CreatedBy value as
            // the repository root.
            m_WorkflowRootInfo = new AutomationObjectInfoConstruct();
            m_WorkflowRootInfo.ID = "{589D12C2-1282-4466-B7E3-FE547509AF31}";
            m_WorkflowRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_WorkflowRootInfo.Name = StringManager.WORKFLOW_ROOTNODE_CAPTION;
            m_WorkflowRootInfo.AutomationObjectType = ConstructType.Folder;
            m_WorkflowRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_TaskRootInfo = new AutomationObjectInfoConstruct();
            m_TaskRootInfo.ID = "{E893A7FD-2758-4315-9181-93F8728332E5}";
            m_TaskRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_TaskRootInfo.Name = StringManager.TASK_ROOTNODE_CAPTION;
            m_TaskRootInfo.AutomationObjectType = ConstructType.Folder;
            m_TaskRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_ProcessRootInfo = new AutomationObjectInfoConstruct();
            m_ProcessRootInfo.ID = "{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}";
            m_ProcessRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_ProcessRootInfo.Name = StringManager.PROCESS_ROOTNODE_CAPTION;
            m_ProcessRootInfo.AutomationObjectType = ConstructType.Folder;
            m_ProcessRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_TriggerRootInfo = new AutomationObjectInfoConstruct();
            m_TriggerRootInfo.ID = "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}";
            m_TriggerRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_TriggerRootInfo.Name = StringManager.TRIGGER_ROOTNODE_CAPTION;
            m_TriggerRootInfo.AutomationObjectType = ConstructType.Folder;
            m_TriggerRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_UsersRootInfo = new AutomationObjectInfoConstruct();
            m_UsersRootInfo.ID = "{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}";
            m_UsersRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_UsersRootInfo.Name = StringManager.USERS_ROOTNODE_CAPTION;
            m_UsersRootInfo.AutomationObjectType = ConstructType.Folder;
            m_UsersRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_UserGroupsRootInfo = new AutomationObjectInfoConstruct();
            m_UserGroupsRootInfo.ID = "{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}";
            m_UserGroupsRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_UserGroupsRootInfo.Name = StringManager.USERSGROUPS_ROOTNODE_CAPTION;
            m_UserGroupsRootInfo.AutomationObjectType = ConstructType.Folder;
            m_UserGroupsRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            // Task agents and process agents each get their own root, with separate IDs and
            // captions.
            m_TaskAgentsRootInfo = new AutomationObjectInfoConstruct();
            m_TaskAgentsRootInfo.ID = "{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}";
            m_TaskAgentsRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_TaskAgentsRootInfo.Name = StringManager.AGENTS_ROOTNODE_CAPTION;
            m_TaskAgentsRootInfo.AutomationObjectType = ConstructType.Folder;
            m_TaskAgentsRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_ProcessAgentsRootInfo = new AutomationObjectInfoConstruct();
            m_ProcessAgentsRootInfo.ID = "{84334DCF-3643-4988-83CA-79019097AA7D}";
            m_ProcessAgentsRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_ProcessAgentsRootInfo.Name = StringManager.PROCESSAGENT_ROOTNODE_CAPTION;
            m_ProcessAgentsRootInfo.AutomationObjectType = ConstructType.Folder;
            m_ProcessAgentsRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            m_AgentGroupsRootInfo = new AutomationObjectInfoConstruct();
            m_AgentGroupsRootInfo.ID = "{65B26C46-C286-45d8-88AE-2E16774F0DAB}";
            m_AgentGroupsRootInfo.ParentID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
            m_AgentGroupsRootInfo.Name = StringManager.AGENTGROUPS_ROOTNODE_CAPTION;
            m_AgentGroupsRootInfo.AutomationObjectType = ConstructType.Folder;
            m_AgentGroupsRootInfo.CreatedBy = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";

            // Runs last, after both dictionaries and every root record above have been set.
            InitEventHandlers();
        }

        #endregion
    }

    #endregion // OperationManager
}
