using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.SMC.GUI;
using BelveNex.Utilities.v11;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region Set-up

        /// <summary>
        /// Creates the collections the partials use, both copies of the desktop preferences, and
        /// hands the proxy this object as its callback target.
        /// </summary>
        private void InitVars()
        {
            m_TreeContents = new List<AutomationObjectInfoConstruct>();
            m_ListContents = new BindingList<AutomationObjectInfoConstruct>();
            m_Users = new BindingList<UserConstruct>();
            m_UserGroups = new List<UserGroupConstruct>();
            m_ActiveUsers = new Dictionary<string, UserConstruct>();
            m_AvailableAgents = new BindingList<AgentConstruct>();
            m_AgentGroups = new BindingList<AgentGroupConstruct>();
            m_ConnectedAgents = new List<ConnectionInformation>();
            m_WorkflowItemInstanceInfoRows = new BindingList<RunningWorkflowItemInstanceInfo>();
            m_TaskBuilderProcessIDs = new List<int>();
            m_ConnectionLogEvents = new Dictionary<string, List<string>>();
            DesktopUserPrefs = new AMADesktopUserPrefsConstruct();

            m_ManagementProxy.Callback = this;
        }

        /// <summary>
        /// Subscribes the connection and login handlers and starts the message-polling timer.
        /// </summary>
        private void InitEventHandlers()
        {
            ConnectionEstablished += OperationManager_ConnectionEstablished;
            ConnectionBroken += OperationManager_ConnectionBroken;
            UserAuthenticated += OperationManager_UserAuthenticated;
            UserNotAuthenticated += OperationManager_UserNotAuthenticated;

            m_MessagePollingTimer = new Timer(MessagePollingTimer_TimerFired, null, POLLING_INTERVAL, POLLING_INTERVAL);
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Shows the login dialog for the current connection; on OK puts the entered credentials
        /// on it and authenticates it.
        /// </summary>
        private void ShowAuthenticationForm(object Params)
        {
            LoginDialog theDialog = new LoginDialog(m_CurrentConnection.Host, m_CurrentConnection.Username);
            if (theDialog.ShowDialog() == true)
            {
                m_CurrentConnection.Username = theDialog.Username;
                m_CurrentConnection.Password = theDialog.Password;
                m_RememberAuthentication = theDialog.RememberAuthentication;
                AuthenticateConnection(m_CurrentConnection);
            }
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Protects the e-mail account credentials of a trigger for transport (false), or
        /// restores them on a trigger received from the server (true).
        /// </summary>
        private void SecureEmailTrigger(EmailTriggerConstruct Trigger, bool Decrypt)
        {
            if (Decrypt)
            {
                Trigger.Username = StringManager.DecryptWithMostAdvanced(Trigger.Username);
                Trigger.Password = StringManager.DecryptWithMostAdvanced(Trigger.Password);
            }
            else
            {
                Trigger.Username = StringManager.EncryptWithMostAdvanced(Trigger.Username);
                Trigger.Password = StringManager.EncryptWithMostAdvanced(Trigger.Password);
            }
        }

        #endregion
    }
}
