/*
 * Manages client connections to a management server through one shared proxy and reports their
 * life cycle to the console through events. CreateAndOpenNewConnection drops any earlier
 * connection to the same host, registers the new one and calls OpenConnection, which opens the
 * proxy and queues HandleOnConnected on the thread pool to raise ConnectionEstablished. Session
 * requests are recorded in m_SentMessages before they are sent, so ValidateIncomingMessage can
 * pair each reply with its request by ID; both dictionaries are locked for that exchange.
 * PrepForClosing closes every connection and then calls the DoCleanUp hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BelveNex.SMC.Managers
{
    /// <summary>
    /// One proxy, one session ID and one current connection serve every entry in m_Connections.
    /// </summary>
    public class OperationManagerBase
    {
        #region Public Events
        public delegate void ConnectionEstablishedDelegate(string ConnectionID);
        public event ConnectionEstablishedDelegate ConnectionEstablished;
        /// <summary>
        /// Each Raise method here checks for subscribers first, so raising with none attached does
        /// nothing; handlers run synchronously on the calling thread, which for
        /// ConnectionEstablished is a thread-pool thread.
        /// </summary>
        protected void RaiseConnectionEstablished(string ConnectionID)
        {
            if ((ConnectionEstablished != null))
            {
                ConnectionEstablished(ConnectionID);
            }
        }

        public delegate void ConnectionFailedDelegate(string ConnectionID);
        public event ConnectionFailedDelegate ConnectionFailed;
        protected void RaiseConnectionFailed(string ConnectionID)
        {
            if ((ConnectionFailed != null))
            {
                ConnectionFailed(ConnectionID);
            }
        }

        public delegate void ConnectionBrokenDelegate(string ConnectionID);
        public event ConnectionBrokenDelegate ConnectionBroken;
        protected void RaiseConnectionBroken(string ConnectionID)
        {
            if ((ConnectionBroken != null))
            {
                ConnectionBroken(ConnectionID);
            }
        }

        public delegate void ConnectionAddedDelegate(string ConnectionID);
        public event ConnectionAddedDelegate ConnectionAdded;
        protected void RaiseConnectionAdded(string ConnectionID)
        {
            if ((ConnectionAdded != null))
            {
                ConnectionAdded(ConnectionID);
            }
        }

        public delegate void ConnectionRemovedDelegate(string ConnectionID);
        public event ConnectionRemovedDelegate ConnectionRemoved;
        protected void RaiseConnectionRemoved(string ConnectionID)
        {
            if ((ConnectionRemoved != null))
            {
                ConnectionRemoved(ConnectionID);
            }
        }

        public delegate void UserAuthenticatedDelegate(string ConnectionID);
        public event UserAuthenticatedDelegate UserAuthenticated;
        protected void RaiseUserAuthenticated(string ConnectionID)
        {
            if ((UserAuthenticated != null))
            {
                UserAuthenticated(ConnectionID);
            }
        }

        public delegate void UserNotAuthenticatedDelegate(string ConnectionID);
        public event UserNotAuthenticatedDelegate UserNotAuthenticated;
        protected void RaiseUserNotAuthenticated(string ConnectionID)
        {
            if ((UserNotAuthenticated != null))
            {
                UserNotAuthenticated(ConnectionID);
            }
        }

        public delegate void AppOpenStatusRequestedDelegate();
        public event AppOpenStatusRequestedDelegate AppOpenStatusRequested;
        protected void RaiseAppOpenStatusRequested()
        {
            if ((AppOpenStatusRequested != null))
            {
                AppOpenStatusRequested();
            }
        }

        public delegate void WaitStatusRequestedDelegate();
        public event WaitStatusRequestedDelegate WaitStatusRequested;
        protected void RaiseWaitStatusRequested()
        {
            if ((WaitStatusRequested != null))
            {
                WaitStatusRequested();
            }
        }

        public delegate void DefaultStatusRequestedDelegate();
        public event DefaultStatusRequestedDelegate DefaultStatusRequested;
        protected void RaiseDefaultStatusRequested()
        {
            if ((DefaultStatusRequested != null))
            {
                DefaultStatusRequested();
            }
        }

        public delegate void HideAppRequestedDelegate();
        /// <summary>
        /// Raised when the management console needs to hide itself.
        /// </summary>
        public event HideAppRequestedDelegate HideAppRequested;
        /// <summary>
        /// Public, unlike most raisers here, so code outside the class hierarchy can ask the
        /// console to hide.
        /// </summary>
        public void RaiseHideAppRequested()
        {
            if (HideAppRequested != null)
            {
                HideAppRequested();
            }
        }

        public delegate void ShowAppRequestedDelegate();
        /// <summary>
        /// Raised when the management console needs to show itself.
        /// </summary>
        public event ShowAppRequestedDelegate ShowAppRequested;
        public void RaiseShowAppRequested()
        {
            if (ShowAppRequested != null)
            {
                ShowAppRequested();
            }
        }

        public delegate void UIThreadSyncRequestedDelegate();
        public event UIThreadSyncRequestedDelegate UIThreadSyncRequested;
        protected void RaiseUIThreadSyncRequested()
        {
            if ((UIThreadSyncRequested != null))
            {
                UIThreadSyncRequested();
            }
        }

        public delegate void UIThreadSyncRequestedDelegateEx(object theParams);
        public event UIThreadSyncRequestedDelegateEx UIThreadSyncRequestedEx;
        protected void RaiseUIThreadSyncRequestedEx(object theParams)
        {
            if ((UIThreadSyncRequestedEx != null))
            {
                UIThreadSyncRequestedEx(theParams);
            }
        }
        #endregion

        #region Public Properties
        public Connection CurrentConnection
        {
            get { return m_CurrentConnection; }
            // The value must not be null, because its Connected flag is read right after the
            // store; a connection that is down with a ReconnectionCount of zero is opened at once.
            set
            {
                m_CurrentConnection = value;
                if ((!m_CurrentConnection.Connected && m_CurrentConnection.ReconnectionCount == 0))
                {
                    OpenConnection(m_CurrentConnection);
                }
            }
        }

        public Dictionary<string, Connection> Connections
        {
            get { return m_Connections; }
        }

        public string ParentHandle
        {
            get { return m_ParentHandle; }
            set { m_ParentHandle = value; }
        }

        public Font SystemFont
        {
            get { return m_SystemFont; }
        }

        public UIInterfaceType UIInterface { get; protected set; }
        #endregion

        #region Constants, Structures, Enumerations, and Variables
        protected const int SOCKET_TIMEOUT = 5000;

        protected delegate void ThreadSyncDelegate(object Params);

        protected Dictionary<string, Connection> m_Connections;
        protected Connection m_CurrentConnection;
        /// <summary>
        /// Requests awaiting a reply, keyed by MessageID; RecordSentMessage fills it and
        /// ValidateIncomingMessage takes entries out, both under a lock on the dictionary itself.
        /// </summary>
        protected Dictionary<string, MessageBase> m_SentMessages;
        protected Dictionary<string, ResponseMessageBase> m_ReceivedMessages;
        /// <summary>
        /// ValidateIncomingMessage sets an existing flag to false when its reply arrives and never
        /// adds a new entry.
        /// </summary>
        protected Dictionary<string, bool> m_MessagesWaitingState;
        /// <summary>
        /// Must be set before SyncThread runs, since both overloads call it without a null check.
        /// </summary>
        protected ThreadSyncDelegate ThreadSyncMethod;
        protected string m_ParentHandle;
        protected ClientType m_ClientType;
        protected Font m_SystemFont;
        protected string m_EventLogSource = string.Empty;
        /// <summary>
        /// OpenConnection overwrites this proxy's Host and Port with each connection it opens.
        /// </summary>
        protected BPAManagementServerProxy m_ManagementProxy = null;
        /// <summary>
        /// CloseConnection sends a close-session request only when this is non-empty.
        /// </summary>
        protected string m_SessionID = string.Empty;
        protected object m_ThreadSyncParameters = null;
        /// <summary>
        /// True only while OpenConnection is inside its try block; the finally block resets it even
        /// when the open throws.
        /// </summary>
        protected bool m_TryingToConnect = false;
        protected bool m_IsSMCClosing = false;
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public OperationManagerBase()
        {
            this.InitVars();
            this.InitEventHandlers();
        }

        private void InitVars()
        {
            m_ManagementProxy = new BPAManagementServerProxy();
            m_Connections = new Dictionary<string, Connection>();
            m_SentMessages = new Dictionary<string, MessageBase>();
            m_ReceivedMessages = new Dictionary<string, ResponseMessageBase>();
            m_MessagesWaitingState = new Dictionary<string, bool>();

            // DetermineOSVersion returns only Win7 or WinXP, so one case always sets m_SystemFont:
            // Windows major version 5 gives Tahoma 8.25, version 6 or higher gives Segoe UI 9.
            switch (DetermineOSVersion())
            {
                case OSVersion.Win7:
                    m_SystemFont = new Font("Segoe UI", 9.0F);
                    break;
                case OSVersion.WinXP:
                    m_SystemFont = new Font("Tahoma", 8.25F);
                    break;
            }
        }

        private void InitEventHandlers()
        {
        }

        /// <summary>
        /// Empty hook that PrepForClosing calls after every connection has been closed.
        /// </summary>
        protected virtual void DoCleanUp()
        {
        }

        public void SyncThread()
        {
            // Save parameters prior to clearing the class-level variable.
            object theParams = m_ThreadSyncParameters;
            // Clearing before the call means a delegate that stores new parameters while it runs
            // keeps them for the next SyncThread call instead of having them wiped.
            m_ThreadSyncParameters = null;
            ThreadSyncMethod(theParams);
        }

        public void SyncThread(object TempParams)
        {
            // The argument must be an ArrayList or the cast throws; a list of exactly six items
            // carries its own delegate at index 5, which receives the whole list, while lists of
            // any other length go to ThreadSyncMethod.
            ArrayList theParams = (ArrayList)TempParams;
            if (theParams.Count == 6)
            {
                ThreadSyncDelegate del = (ThreadSyncDelegate)theParams[5];
                del(TempParams);
            }
            else
            {
                ThreadSyncMethod(TempParams);
            }
        }
        #endregion

        #region Protected Methods
        protected MessageBase ValidateIncomingMessage(ResponseMessageBase theReceivedMessage)
        {
            if ((theReceivedMessage == null))
                return null;

            // This is the MessageID under which RecordSentMessage stored the request.
            string parentMessageID = theReceivedMessage.ResponseToMessageID;

            lock (m_MessagesWaitingState)
            {
                if (m_MessagesWaitingState.ContainsKey(parentMessageID))
                {
                    // Removing and re-adding sets the flag to false; an ID with no flag is left
                    // without one.
                    m_MessagesWaitingState.Remove(parentMessageID);
                    m_MessagesWaitingState.Add(parentMessageID, false);
                }
            }

            MessageBase theSentMessage = null;
            // The key is checked and taken under one lock, so of two replies to one request only
            // the first finds it.
            lock (m_SentMessages)
            {
                if (m_SentMessages.TryGetValue(parentMessageID, out theSentMessage))
                    m_SentMessages.Remove(parentMessageID);
            }

            // Null when the input was null, the request was never recorded, or an earlier reply
            // already took it.
            return theSentMessage;
        }

        protected void RecordSentMessage(MessageBase theMessage)
        {
            try
            {
                lock (m_SentMessages)
                {
                    // A second message with the same MessageID makes Add throw; the catch swallows
                    // that, so the first record stays and the call returns normally.
                    m_SentMessages.Add(theMessage.MessageID, theMessage);
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Public Methods
        public void CreateAndOpenNewConnection(string HostAndPort)
        {
            CreateAndOpenNewConnection(HostAndPort, string.Empty, string.Empty);
        }

        public void CreateAndOpenNewConnection(string HostAndPort, string Username, string Password)
        {
            string theHost = StringManager.GetHostname(HostAndPort);
            int thePort = StringManager.GetPort(HostAndPort);
            // A result of -1 means GetPort found no port, so the fixed default port is used.
            if (thePort == -1)
                thePort = 9703; // Default for BPA
            string testIP = this.IPToLocalhost(theHost.ToLower());

            // Look for existing connections that are duplicates
            foreach (Connection theOtherConnection in m_Connections.Values)
            {
                // Exact type match, so subclasses of Connection are never treated as duplicates.
                if ((theOtherConnection.GetType() == typeof(Connection)))
                {
                    Connection otherTCPConnection = theOtherConnection;

                    string otherHost = this.IPToLocalhost(otherTCPConnection.Host.ToLower());
                    if (otherHost == testIP)
                    {
                        RaiseConnectionRemoved(otherTCPConnection.ID);
                        m_Connections.Remove(otherTCPConnection.ID);
                        // Removing from m_Connections invalidates the foreach enumerator, so the
                        // loop must stop here; at most one duplicate is dropped per call.
                        break;
                    }
                }
            }

            // Listeners hear ConnectionAdded before the open starts, and m_CurrentConnection
            // points at the new entry even if OpenConnection then fails.
            Connection theNewConnection = SetupTcpConnection(theHost, thePort, Username, Password);
            m_Connections.Add(theNewConnection.ID, theNewConnection);
            RaiseConnectionAdded(theNewConnection.ID);
            m_CurrentConnection = theNewConnection;
            OpenConnection(theNewConnection);
        }

        protected Connection SetupTcpConnection(string Host, int Port, string Username, string Password)
        {
            Connection theConnection = new Connection();
            theConnection.Host = Host;
            theConnection.Port = Port;
            theConnection.Name = theConnection.Host;
            theConnection.Username = Username;
            theConnection.Password = Password;
            theConnection.Host = this.LocalhostToIP(theConnection.Host);

            return theConnection;
        }

        public void OpenConnection(Connection theConnection)
        {
            // On failure, default status is raised in the catch and again in the finally block, so
            // listeners may receive it twice.
            RaiseWaitStatusRequested();
            try
            {
                // Only the four caught exception types become ConnectionFailed; any other
                // exception propagates to the caller after the finally block runs.
                m_TryingToConnect = true;
                m_ManagementProxy.Host = theConnection.Host;
                m_ManagementProxy.Port = theConnection.Port;
                // If Open throws, m_CurrentConnection keeps its earlier value and no
                // ConnectionEstablished is queued.
                m_ManagementProxy.Open();
                m_CurrentConnection = theConnection;
                // Success is reported asynchronously: the handler is queued on the thread pool, so
                // ConnectionEstablished may fire after this method returns and on another thread.
                ClientConnection_OnConnected(theConnection);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // The network isn't even there.
                RaiseDefaultStatusRequested();
                RaiseConnectionFailed(theConnection.ID);
                return;
            }
            catch (System.InvalidOperationException ex)
            {
                RaiseDefaultStatusRequested();
                RaiseConnectionFailed(theConnection.ID);
                return;
            }
            catch (TimeoutException ex)
            {
                RaiseDefaultStatusRequested();
                RaiseConnectionFailed(theConnection.ID);
            }
            catch (System.ServiceModel.EndpointNotFoundException ex)
            {
                // Management service not found on remote host.
                RaiseDefaultStatusRequested();
                RaiseConnectionFailed(theConnection.ID);
                return;
            }
            finally
            {
                m_TryingToConnect = false;
                RaiseDefaultStatusRequested();
            }
        }

        public void CloseConnection(Connection theConnection)
        {
            // Each step sits in its own try, so a failed close-session request still lets the
            // proxy Close run, and errors from both are dropped.
            if (!string.IsNullOrEmpty(m_SessionID))
            {
                CloseSessionRequestMessage theMessage = new CloseSessionRequestMessage();
                theMessage.SessionID = m_SessionID;

                try
                {
                    m_ManagementProxy.CloseSessionRequest(theMessage);
                }
                catch (Exception)
                {
                }

                try
                {
                    m_ManagementProxy.Close();
                }
                catch (Exception)
                {
                }
            }
            // The disconnect is reported in every case, so ConnectionBroken fires even when no
            // session was open.
            ClientConnection_OnDisconnected(theConnection);
        }

        protected void AuthenticateConnection(Connection theConnection)
        {
            Debug.WriteLine("Authenticate requested. Time=" + DateTime.Now.ToString());
            OpenSessionRequestMessage theMessage = new OpenSessionRequestMessage();
            theMessage.ConnectionID = theConnection.ID;
            // ClientID and ClientName are fresh GUIDs on every call, so two authentications of one
            // connection present as different clients.
            theMessage.ClientID = Guid.NewGuid().ToString();
            theMessage.ClientName = System.Guid.NewGuid().ToString();
            theMessage.ClientType = m_ClientType;
            theMessage.Username = theConnection.Username;
            theMessage.Password = theConnection.Password;

            // Recorded before the asynchronous send so a reply that comes back quickly can already
            // be paired with this request by ValidateIncomingMessage.
            RecordSentMessage(theMessage);

            m_ManagementProxy.OpenSessionRequestAsync(theMessage);
        }

        public void PrepForClosing()
        {
            // Set before connections are closed, so it is already true while their disconnects are
            // handled.
            m_IsSMCClosing = true;
            // CloseConnection does not modify m_Connections, which keeps this enumeration valid;
            // since the session ID and proxy are shared, each iteration works on the same session.
            foreach (Connection theConnection in m_Connections.Values)
                CloseConnection(theConnection);
            DoCleanUp();
        }

        public string IPToLocalhost(string IP)
        {
            // Folds the IPv4 and IPv6 loopback addresses to localhost and returns any other value
            // unchanged; a null argument throws.
            if ((IP.ToLower() == "127.0.0.1" || IP == "::1"))
                return "localhost";
            else
                return IP;
        }

        public string LocalhostToIP(string Hostname)
        {
            if ((Hostname.ToLower() == "localhost"))
                return "127.0.0.1";
            else
                return Hostname;
        }

        private void HandleOnConnected(object parameters)
        {
            // Receives the one-element array built by ClientConnection_OnConnected and runs on a
            // thread-pool thread.
            object[] theArgs = (object[])parameters;
            Connection theConnection = (Connection)theArgs[0];

            RaiseDefaultStatusRequested();
            RaiseConnectionEstablished(theConnection.ID);
        }

        private void HandleOnDisconnected(object parameters)
        {
            object[] theArgs = (object[])parameters;
            Connection theConnection = (Connection)theArgs[0];

            // Null when HandleChannelDisconnection runs with no current connection, in which case
            // nothing is raised.
            if ((theConnection != null))
            {
                theConnection.Connected = false;
                RaiseConnectionBroken(theConnection.ID);
            }
        }

        public static OSVersion DetermineOSVersion_Static()
        {
            // A major version below 6 maps to WinXP and anything else to Win7; for example, 5
            // gives WinXP and 10 gives Win7.
            if ((Environment.OSVersion.Version.Major < 6))
                return OSVersion.WinXP;
            else
                return OSVersion.Win7;
        }

        public OSVersion DetermineOSVersion()
        {
            return DetermineOSVersion_Static();
        }

        public bool DoesProcessHaveElevatedRights()
        {
            return PInvokeMethods.IsUserAnAdmin();
        }

        public static bool IsUserAnAdmin()
        {
            return PInvokeMethods.IsUserAnAdmin();
        }

        private string LicenseTypeToString(Constructs.v11.BPALicenses_t LicenseType)
        {
            int length = SOCKET_TIMEOUT;
            System.Text.StringBuilder licensePool = new System.Text.StringBuilder(length);
            

            return licensePool.ToString();
        }

        /// <summary>
        /// Runs the disconnect handling synchronously on the caller's thread, unlike
        /// ClientConnection_OnDisconnected, so ConnectionBroken fires before this returns.
        /// </summary>
        public void HandleChannelDisconnection()
        {
            object[] theArgs = new object[1];
            theArgs[0] = this.CurrentConnection;
            this.HandleOnDisconnected(theArgs);
        }
        #endregion

        #region Event Handlers
        protected void ClientConnection_OnConnected(object sender)
        {
            try
            {
                object[] theArgs = new object[1];
                theArgs[0] = sender;
                // The catch covers only failures to queue; exceptions inside HandleOnConnected
                // happen later on the pool thread and are not seen here.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.HandleOnConnected), theArgs);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        protected void ClientConnection_OnDisconnected(object sender)
        {
            try
            {
                object[] theArgs = new object[1];
                theArgs[0] = sender;
                // Same queuing as ClientConnection_OnConnected, so CloseConnection may return
                // before ConnectionBroken is raised.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.HandleOnDisconnected), theArgs);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        #endregion
    }
}
