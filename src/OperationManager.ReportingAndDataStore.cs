/*
 * Sorts server replies to pending report requests and runs blocking request-and-wait exchanges
 * with the management server. IsReportingMessage matches a reply's ResponseToMessageID against the
 * pending maps m_ReportMessages and m_ReportingMessages and removes the entry. It turns the reply
 * into report events, and for paged event queries it sends the next page request. The blocking
 * methods set a waiting flag, send an async request, then loop until the flag is cleared and
 * return the values left in shared fields. The data-store change is a chain of steps: each step
 * points GetServerInfoResponseMethod at the next step before sending its own request, and the last
 * step clears the wait flag.
 */
using System;
using System.Collections.Generic;
using BelveNex.Messages.WCF;
using System.Threading;
using System.ComponentModel;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Constructs.v11;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using System.Management;
using BelveNex.Resources.SMC;
using BelveNex.SMC.GUI;
using BelveNex.Utilities.v11;

using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Thread = System.Threading.Thread;

namespace BelveNex.SMC.Managers
{
    //
    // Encapsulates a protocol operation for AMA.
    //

    public partial class OperationManager : BelveNex.SMC.Managers.OperationManagerBase, BelveNex.SMC.GUI.IOperationManager, IBPAManagementClient
    {
		/// <summary>
		/// Returns true when the reply has been consumed here and false when it matches neither
		/// pending map. A null response is also reported as true, after raising a server exception
		/// and resetting the status and web-wait indicators, so it goes no further.
		/// </summary>
		protected bool IsReportingMessage(ResponseMessageBase Response)
		{
            if (Response == null)
            {
                BelveNex.Utilities.v11.ExceptionManager.HandleServerException("Belvenex Management Console 2022", new Exception("Null response in reporting"));
                RaiseDefaultStatusRequested();
                RaiseWebWaitOver();
                return true;
            }
			// This ID is the key into both pending maps. m_ReportMessages is checked first, so an
			// ID present in both maps is treated as a plain report message.
			String CorrespondingMessageID = Response.ResponseToMessageID;
			// In this branch no event is raised. The reply is only edited in place, and only when
			// it carries repository contents, before its entry is dropped.
			if (m_ReportMessages.ContainsKey(CorrespondingMessageID))
			{
			    //We are filtering these out, we don't need to expose them
			    //The white box constructs are not visible in the workflow browser
			    Type ResponseMessageType = Response.GetType();
			    if (ResponseMessageType == typeof (GetAllRepositoryContentsResponseMessage))
			    {
			        GetAllRepositoryContentsResponseMessage aRepoMessage = Response as GetAllRepositoryContentsResponseMessage;
			        if (aRepoMessage != null)
			        {
			            List<AutomationObjectInfoConstruct> Constructs = new List<AutomationObjectInfoConstruct>();
			            foreach (AutomationObjectInfoConstruct whiteboxConstruct in aRepoMessage.Contents)
			            {
			                // Constructs whose ParentID equals this fixed ID are dropped. Every
			                // other construct is kept in its original order.
			                if (whiteboxConstruct.ParentID != "{7A6D4D66-90FF-404D-807B-97C403F6198A}")
			                {
			                    Constructs.Add(whiteboxConstruct);
			                }
			            }
			            // Contents is replaced on the message object itself, so anything that
			            // reads this message afterwards sees the filtered list.
			            aRepoMessage.Contents = Constructs;
			        }
			    }
                // Removing the entry means a later reply carrying the same ID no longer matches
                // this branch.
                m_ReportMessages.Remove(CorrespondingMessageID);
				return true;
            }
            else if (m_ReportingMessages.ContainsKey(CorrespondingMessageID))
            {
                Type ResponseMessageType = Response.GetType();
                // When the reply fails, ModifyWorkflow and repository replies only show the error
                // text. The paged event types also raise their finished event so that listeners
                // stop waiting for further pages.
                if (!Response.ResponseResult)
                {
                    // A failed reply is reported and ends its query: paged queries get their finished event.
                    lock (m_ReportingMessages)
                    {
                        m_ReportingMessages.Remove(CorrespondingMessageID);
                    }
                    RaiseReportErrorMessage(new List<string> { BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle, Response.ResponseErrorText });
                    if (ResponseMessageType == typeof(GetLogEventsResponseMessage))
                        RaiseReportsGeneralEventConstructsFinished(new EventArgs());
                    else if (ResponseMessageType == typeof(GetExecutedConstructsEventsResponseMessage) || ResponseMessageType == typeof(QueryScheduleForecastResponseMessage))
                        RaiseReportsExecutionEventConstructsFinished(new EventArgs());
                }
                else if (ResponseMessageType == typeof(GetAllRepositoryContentsResponseMessage))
                {
                    lock (m_ReportingMessages)
                    {
                        m_ReportingMessages.Remove(CorrespondingMessageID);
                    }

                    // Applies the same parent-ID filter as above, but the filtered list goes out
                    // in a new event and the message's own Contents is left as it was.
                    GetAllRepositoryContentsResponseMessage aRepoMessage = Response as GetAllRepositoryContentsResponseMessage;
                    if (aRepoMessage != null)
                    {
                        List<AutomationObjectInfoConstruct> Constructs = new List<AutomationObjectInfoConstruct>();
                        foreach (AutomationObjectInfoConstruct construct in aRepoMessage.Contents)
                        {
                            if (construct.ParentID != "{7A6D4D66-90FF-404D-807B-97C403F6198A}")
                            {
                                Constructs.Add(construct);
                            }
                        }

                        RaiseReportsRepositoryQueryMessageReceived(new RepositoryQueryEventArgs(Constructs));
                    }
                }
                else if (ResponseMessageType == typeof(ModifyWorkflowResponseMessage))
                {
                    lock (m_ReportingMessages)
                    {
                        m_ReportingMessages.Remove(CorrespondingMessageID);
                    }

                    ModifyWorkflowResponseMessage aModifyWorkflowMessage = Response as ModifyWorkflowResponseMessage;
                    if (aModifyWorkflowMessage != null)
                    {
                        // Once m_StopReportRecordsFetch is set, the workflow is not delivered. The
                        // pending entry has already been removed either way.
                        if (!m_StopReportRecordsFetch)
                        {
                            RaiseReportsWorkflowConstructsReceived(new WorkflowQueryEventArgs(aModifyWorkflowMessage.Workflow));
                        }
                    }
                    
                }
                else if (ResponseMessageType == typeof(GetExecutedConstructsEventsResponseMessage))
                {
                    GetExecutedConstructsEventsResponseMessage anEventsMsg = Response as GetExecutedConstructsEventsResponseMessage;
                    // The original request is read before its entry is removed, because its
                    // WhereClause and PageSize seed the request for the next page.
                    GetExecutedConstructsEventsRequestMessage aConstructEventRequestMessage = m_ReportingMessages[CorrespondingMessageID] as GetExecutedConstructsEventsRequestMessage;

                    lock (m_ReportingMessages)
                    {
                        m_ReportingMessages.Remove(CorrespondingMessageID);
                    }

                    if (anEventsMsg != null && !m_StopReportRecordsFetch)
                    {
                        RaiseReportsExecutionEventConstructsReceived(new ExecutionQueryEventArgs(anEventsMsg.ExecutionEvents));
                        // A page shorter than PageSize is the last one. For example, with PageSize
                        // 500, a reply of 320 events ends the query, while a reply of exactly 500
                        // asks for another page.
                        if (anEventsMsg.ExecutionEvents.Count < aConstructEventRequestMessage.PageSize)
                        {
                            RaiseReportsExecutionEventConstructsFinished(new EventArgs());
                        }
                        else if (aConstructEventRequestMessage != null)
                        {
                            // Finds the highest RowIndex on the page, starting from -1, and passes
                            // it as the start index of the next request. For example, rows
                            // numbered 1001 to 1500 give 1500. The WhereClause and PageSize are
                            // reused unchanged.
                            long index = -1;
                            foreach (ExecutionEventConstruct eventconstruct in anEventsMsg.ExecutionEvents)
                            {
                                if (index < eventconstruct.RowIndex) index = eventconstruct.RowIndex;
                            }
                            ReportsGetExecutedConstructsEventsRequestMessage(aConstructEventRequestMessage.WhereClause, index, aConstructEventRequestMessage.PageSize);
                        }
                    }
                    else
                    {
                        // Reached when fetching has been stopped or the reply cast fails. Raising
                        // the finished event still closes the query for listeners.
                        RaiseReportsExecutionEventConstructsFinished(new EventArgs());
                    }
                }
                else if (ResponseMessageType == typeof(QueryScheduleForecastResponseMessage))
                {
                    // This placeholder is replaced by the stored request when the entry is still
                    // present. The inner check covers the case where the entry was removed between
                    // the outer ContainsKey test and here.
                    QueryScheduleForecastRequestMessage aReportMessage = new QueryScheduleForecastRequestMessage();
                    if (m_ReportingMessages.Count > 0 && m_ReportingMessages.ContainsKey(CorrespondingMessageID))
                    {
                        lock (m_ReportingMessages)
                        {
                            aReportMessage = (QueryScheduleForecastRequestMessage)m_ReportingMessages[CorrespondingMessageID];
                            m_ReportingMessages.Remove(CorrespondingMessageID);
                        }

                        QueryScheduleForecastResponseMessage aQueryMessage = Response as QueryScheduleForecastResponseMessage;
                        if (aQueryMessage != null)
                        {
                            if (!m_StopReportRecordsFetch)
                            {
                                RaiseReportsExecutionEventConstructsReceived(new ExecutionQueryEventArgs(aQueryMessage.ExecutionEvents));

                                // Forecast replies are paged by a fixed count of 1000, not by the
                                // request's page size. A full page means more events may follow,
                                // and anything shorter raises the finished event.
                                if (aQueryMessage.ExecutionEvents.Count == 1000)
                                {
                                    // The page holds exactly 1000 events here, so Max always has
                                    // values to compare. The next page starts 1 ms after the
                                    // latest EndDateTime; for example, 10:00:00.000 becomes
                                    // 10:00:00.001, then goes through ToLocalTime.
                                    DateTime aStartTime = aQueryMessage.ExecutionEvents.Max(ee => ee.EndDateTime);
                                    aStartTime = aStartTime.AddMilliseconds(1);
                                    DateTime localAdjustedTime = aStartTime.ToLocalTime();

                                    // The construct IDs and end period come from the stored
                                    // request, so each follow-up page keeps the original range and
                                    // only moves its start forward.
                                    ReportsGetScheduleForecastEventsRequestMessage(aReportMessage.ConstructIDs, localAdjustedTime, aReportMessage.EndPeriod);
                                }
                                else
                                {
                                    RaiseReportsExecutionEventConstructsFinished(new EventArgs());
                                }
                            }
                        }
                    }

                }
                else if (ResponseMessageType == typeof(GetLogEventsResponseMessage))
                {
                    GetLogEventsResponseMessage anEventsMsg = Response as GetLogEventsResponseMessage;
                    // As with execution events, the stored request is read before removal so its
                    // filter and page size can carry over to the next page.
                    GetLogEventsRequestMessage aConstructEventRequestMessage = m_ReportingMessages[CorrespondingMessageID] as GetLogEventsRequestMessage;

                    lock (m_ReportingMessages)
                    {
                        m_ReportingMessages.Remove(CorrespondingMessageID);
                    }

                    if (anEventsMsg != null && !m_StopReportRecordsFetch)
                    {
                        RaiseReportsGeneralEventConstructsReceived(new GeneralQueryEventArgs(anEventsMsg.GeneralEvents));
                        // Uses the same short-page rule as for execution events. A page with fewer
                        // general events than PageSize raises the finished event; a full page asks
                        // for the next one.
                        if (anEventsMsg.GeneralEvents.Count < aConstructEventRequestMessage.PageSize)
                        {
                            RaiseReportsGeneralEventConstructsFinished(new EventArgs());
                        }
                        else if (aConstructEventRequestMessage != null)
                        {
                            // Starts from -1 and keeps the largest RowIndex on the page, which
                            // becomes the start index of the follow-up log-event request.
                            long index = -1;
                            foreach (GeneralEventConstruct eventconstruct in anEventsMsg.GeneralEvents)
                            {
                                if (index < eventconstruct.RowIndex) index = eventconstruct.RowIndex;
                            }
                            ReportsGetLogEventsRequestMessage(aConstructEventRequestMessage.WhereClause, index, aConstructEventRequestMessage.PageSize);
                        }
                    }
                    else
                    {
                        RaiseReportsGeneralEventConstructsFinished(new EventArgs());
                    }
                }
                // Any other reply type found in m_ReportingMessages is also consumed here, with no
                // event raised and its entry left in the map.
                return true;
            }

            return false;
        }
        /// <summary>
        /// Unsubscribes every handler one by one. GetInvocationList returns a separate array, so
        /// removing handlers while looping over it does not disturb the loop.
        /// </summary>
        public void ClearEvent_ShowPropertyPanelRequested()
        {
            if (ShowPropertyPanelRequested != null)
            {
                foreach (ShowPropertyPanelRequestedDelegate del in ShowPropertyPanelRequested.GetInvocationList())
                {
                    ShowPropertyPanelRequested -= del;
                }
            }
        }
        #region Reports
        
        #region Log Subscriptions
        /// <summary>
        /// Sends three independent subscription changes, for server, audit and execution events,
        /// each using its subscription type from DesktopUserPrefs. Each message is recorded before
        /// its async send, and nothing here waits for the replies or orders them.
        /// </summary>
        public void UpdateLoggingSubscriptions()
        {
            ModifyEventSubscriptionRequestMessage aGeneralEventMessage = new ModifyEventSubscriptionRequestMessage();
            aGeneralEventMessage.EventType = EventTypes.ServerEvent;
            aGeneralEventMessage.SubscriptionType = DesktopUserPrefs.GeneralEventSubscriptionType;

            this.RecordSentMessage(aGeneralEventMessage);
            m_ManagementProxy.ModifyEventSubscriptionRequestAsync(aGeneralEventMessage, m_SessionID);

            ModifyEventSubscriptionRequestMessage aAuditEventMessage = new ModifyEventSubscriptionRequestMessage();
            aAuditEventMessage.EventType = EventTypes.AuditEvent;
            aAuditEventMessage.SubscriptionType = DesktopUserPrefs.AuditEventSubscriptionType;

            RecordSentMessage(aAuditEventMessage);
            m_ManagementProxy.ModifyEventSubscriptionRequestAsync(aAuditEventMessage, m_SessionID);

            ModifyEventSubscriptionRequestMessage aExecutionEventMessage = new ModifyEventSubscriptionRequestMessage();
            aExecutionEventMessage.EventType = EventTypes.ExecutionEvent;
            aExecutionEventMessage.SubscriptionType = DesktopUserPrefs.ExecutionEventSubscriptionType;

            RecordSentMessage(aExecutionEventMessage);
            m_ManagementProxy.ModifyEventSubscriptionRequestAsync(aExecutionEventMessage, m_SessionID);

        }
        #endregion

        #region Running Workflow Instance Information
        /// <summary>
        /// Removes every row except those with Stuck status, under the list's lock. The loop runs
        /// backwards so that RemoveAt does not shift rows not yet visited. For example, [A running,
        /// B stuck, C done] is checked C, B, A and leaves [B].
        /// </summary>
        public void RemoveAllExecutionEvents()
        {
            lock (m_WorkflowItemInstanceInfoRows)
            {
                RunningWorkflowItemInstanceInfo aRow = null;
                for (int i = m_WorkflowItemInstanceInfoRows.Count - 1; i >= 0; i--)
                {
                    aRow = m_WorkflowItemInstanceInfoRows[i];
                    if (aRow.Status != WorkFlowItemExecutionStatus.Stuck)
                        m_WorkflowItemInstanceInfoRows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Does nothing unless the interface type is AMA or WFD. The request carries the previous
        /// check time and the last message ID.
        /// </summary>
        public void QueryMessageQueue()
        {
            if (UIInterface == UIInterfaceType.AMA || UIInterface == UIInterfaceType.WFD)
            {
                QueryMessageQueueRequestMessage requestMessage = new QueryMessageQueueRequestMessage();
                requestMessage.LastChecked = m_LastCheckedMessageQueue;
                requestMessage.LastMessageID = m_IDOfLastMessageFromServerMessageQueue;



                m_ManagementProxy.QueryMessageQueueRequestAsync(requestMessage, m_SessionID);
                // The timestamp is taken in UTC after the send is issued, so the next call reports
                // this call's time as its LastChecked.
                m_LastCheckedMessageQueue = DateTime.UtcNow;
            }
        }
        void ClearWorkflowItemInstanceInfoRows()
        {
            m_WorkflowItemInstanceInfoRows.Clear();
        }
        

        
        
        /// <summary>
        /// Acts only when the execution-event subscription is All. The local rows are cleared
        /// first, then all running workflows are requested, without waiting for the reply.
        /// </summary>
        public void QueryCurrentlyExecutingInstances()
        {
            if (DesktopUserPrefs.ExecutionEventSubscriptionType == EventSubscriptionTypes.All)
            {
                ClearWorkflowItemInstanceInfoRows();

                GetAllRunningWorkflowsRequestMessage aRunningWorkflowsMessage = new GetAllRunningWorkflowsRequestMessage();
                this.RecordSentMessage(aRunningWorkflowsMessage);
                m_ManagementProxy.GetAllRunningWorkflowsRequestAsync(aRunningWorkflowsMessage, m_SessionID);
            }
        }
        /// <summary>
        /// Used to query and return the pertinent automation objects
        /// </summary>
        public List<RunningWorkflowItemInstanceInfo> QueryCurrentlyExecutingInstances(ServerInfoTypes queryRunningTypes)
        {
            // Any other ServerInfoTypes value returns this empty list without contacting the
            // server.
            List<RunningWorkflowItemInstanceInfo> aToReturnList = new List<RunningWorkflowItemInstanceInfo>();

            if (queryRunningTypes == ServerInfoTypes.WorkflowInstanceInfo || 
                queryRunningTypes == ServerInfoTypes.InstanceCount || 
                queryRunningTypes == ServerInfoTypes.RealTimeExecutionInfo)
            {
                // The result list is created and the wait flag raised before the request goes out,
                // so the reply cannot clear the flag before the wait loop starts.
                m_QueriedTypeWorkflowItemInstanceInfo = new List<RunningWorkflowItemInstanceInfo>();
                m_WaitingForQueriedTypeWorkflowItemInstanceInfo = true;

                // All three accepted types send the same running-workflows request, so the type
                // changes nothing in what is asked for.
                switch (queryRunningTypes)
                {
                    case ServerInfoTypes.WorkflowInstanceInfo:
                    case ServerInfoTypes.InstanceCount:
                    case ServerInfoTypes.RealTimeExecutionInfo:
                        GetAllRunningWorkflowsRequestMessage aRunningWorkflowsMessage = new GetAllRunningWorkflowsRequestMessage();
                        this.RecordSentMessage(aRunningWorkflowsMessage);
                        m_ManagementProxy.GetAllRunningWorkflowsRequestAsync(aRunningWorkflowsMessage, m_SessionID);
                        break;
                }

                // The wait polls every 20 ms until the running-workflows reply clears the flag.
                while (m_WaitingForQueriedTypeWorkflowItemInstanceInfo)
                {
                    // Only sleeps, so the calling thread does nothing else while waiting. There is
                    // no time limit: the loop ends only when the flag is cleared.
                    Thread.Sleep(20);
                }

                
                
                // Rows are copied into a separate list, then the shared field is set to null so
                // that this call's results are not kept.
                foreach (RunningWorkflowItemInstanceInfo aRow in m_QueriedTypeWorkflowItemInstanceInfo)
                {
                    aToReturnList.Add(aRow);
                }

                m_QueriedTypeWorkflowItemInstanceInfo = null;
            }

            return aToReturnList;
        }

        #endregion

        #region Information with Reporting Only

        
        /// <summary>
        /// Empty virtual method. The base behaviour ignores the serialized variables, and a derived
        /// class can override it.
        /// </summary>
        protected virtual void HandleVariablesChanged(string Base64Serialization)
        {
            
        }
        #endregion
        #endregion

        
        /// <summary>
        /// Calculates text related to licensing of the automation server
        /// </summary>
        /// <returns>Displays a message about licensing of the server</returns>
        public string GetAboutDialogText()
        {
            // Returns the expiry suffix when any key is a primary execution or primary management
            // server key. Otherwise it returns the not-licensed text.
            string retVal = string.Empty;

            bool managementServerLicense = false;
            bool executionServerLicense = false;

            string licenseStatus = string.Empty;

            // look for an automation server key. If we find a primary license for either of the flavors consider it licensed
            foreach (LicenseKeyInfo key in m_SystemLicenses.Values)
            {
                // Every primary key overwrites licenseStatus, so whichever primary key is visited
                // last decides the result. For example, an expired key followed by a valid one
                // gives an empty status.
                if (key.PrimaryExecutionServer || key.PrimaryManagementServer)
                {
                    managementServerLicense = true;
                    // now find out about expiration                
                    if (key.ExpirationDate > DateTime.MinValue && key.ExpirationDate < DateTime.Now)
                    {

                        licenseStatus = string.Format(" ({0})", BelveNex.Resources.SMC.OperationManager.R.LicensingPanelExpired);

                    }
                    else
                    {
                        licenseStatus = string.Empty;

                    }

                }
            }

            if (managementServerLicense)
            {
                retVal = licenseStatus;
            }
            else if (executionServerLicense)
            {
                retVal = licenseStatus;
            }
            else
            {
                retVal = BelveNex.Resources.SMC.OperationManager.R.LicensingPanelNotLicensed;
            }

            return retVal;
        }
		/// <summary>
		/// Performs necessary server operations when the data store type changes
		/// </summary>
		public bool ChangeDataStore(string NewConnectionString, DataStoreType NewDataStoreType,
			string PreviousConnectionString, DataStoreType PreviousDataStoreType)
		{
			// The wait flag is set before part one sends anything. The loop returns only after
			// ChangeDataStorePart4 clears it, and returns the success value that part four stored.
			RaiseWaitStatusRequested();
			this.m_WaitingForDatastoreMigration = true;
			ChangeDataStorePart1(NewConnectionString, NewDataStoreType, PreviousConnectionString, PreviousDataStoreType);

			while (m_WaitingForDatastoreMigration)
			{
				// DispatcherHelper.DoEvents is called on every 10 ms pass of the wait, unlike the
				// trim methods, which only sleep.
				DispatcherHelper.DoEvents();
				Thread.Sleep(10);
			}
			RaiseDefaultStatusRequested();
			return m_DataMigrationSuccessful;
		}

		private void ChangeDataStorePart1(string NewConnectionString, DataStoreType NewDataStoreType,
			string PreviousConnectionString, DataStoreType PreviousDataStoreType)
		{
			// The handler is set before the request is sent, so the table-existence reply is
			// routed to part two.
			GetServerInfoResponseMethod = new GetServerInfoResponseDelegate(ChangeDataStorePart2);
			QueryDoTablesExistRequestMessage aRequest = new QueryDoTablesExistRequestMessage();
			aRequest.CurrentConnectionString = NewConnectionString;
			aRequest.CurrentDataStoreType = NewDataStoreType;
			aRequest.PreviousConnectionString = PreviousConnectionString;
			aRequest.PreviousDataStoreType = PreviousDataStoreType;

			this.RecordSentMessage(aRequest);
			m_ManagementProxy.QueryDoTablesExistRequestAsync(aRequest, m_SessionID);
		}

		private void ChangeDataStorePart2(ResponseMessageBase Message)
		{
			// A direct cast: a reply of any other type throws InvalidCastException here.
			QueryDoTablesExistResponseMessage aResponse = (QueryDoTablesExistResponseMessage)Message;
			string currentConnectionString = aResponse.CurrentConnectionString;
			DataStoreType currentDataStoreType = aResponse.CurrentDataStoreType;
			string previousConnectionString = aResponse.PreviousConnectionString;
			DataStoreType previousDataStoreType = aResponse.PreviousDataStoreType;
			bool couldConnect = aResponse.CouldConnectToDatastore;
			bool tablesExist = aResponse.Result;

			// When there is no connection, the error is shown and part four is called with null,
			// so the migration ends as unsuccessful and the waiting caller is released.
			if (!couldConnect)
			{
				List<string> errorLines = new List<string>();
				errorLines.Add(BelveNex.Resources.SMC.OperationManager.R.DataMigrationWindowTitle);
				errorLines.Add(BelveNex.Resources.SMC.OperationManager.R.DataMigrationErrorNoConnection);
				RaiseReportErrorMessage(errorLines);
				ChangeDataStorePart4(null);
			}
			else
			{
				if (tablesExist)
				{
					// When tables already exist the user is asked first. Yes routes the next reply
					// to migration in part three; No routes it straight to part four, which still
					// counts as success once that reply arrives.
					MessageBoxResult answer = MessageBox.Show(BelveNex.Resources.SMC.OperationManager.R.DataMigrationErrorOverwriteData,
						BelveNex.Resources.SMC.OperationManager.R.DataMigrationWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
					switch (answer)
					{
						case MessageBoxResult.Yes:
							GetServerInfoResponseMethod = new GetServerInfoResponseDelegate(ChangeDataStorePart3);
							break;
						case MessageBoxResult.No:
							GetServerInfoResponseMethod = new GetServerInfoResponseDelegate(ChangeDataStorePart4);
							break;
					}
				}
				else
				{
					GetServerInfoResponseMethod = new GetServerInfoResponseDelegate(ChangeDataStorePart3);
				}

				// The create-tables request is sent on every connected path, including after a No
				// answer. Its reply goes to whichever part was chosen above.
				CreateDatabaseTablesRequestMessage aRequest = new CreateDatabaseTablesRequestMessage();
				aRequest.CurrentConnectionString = currentConnectionString;
				aRequest.CurrentDataStoreType = currentDataStoreType;
				aRequest.PreviousConnectionString = previousConnectionString;
				aRequest.PreviousDataStoreType = previousDataStoreType;

				this.RecordSentMessage(aRequest);
				m_ManagementProxy.CreateDatabaseTablesRequestAsync(aRequest, m_SessionID);
			}
		}

		private void ChangeDataStorePart3(ResponseMessageBase Message)
		{
			CreateDatabaseTablesResponseMessage aResponse = (CreateDatabaseTablesResponseMessage)Message;
			string currentConnectionString = aResponse.CurrentConnectionString;
			DataStoreType currentDataStoreType = aResponse.CurrentDataStoreType;
			string previousConnectionString = aResponse.PreviousConnectionString;
			DataStoreType previousDataStoreType = aResponse.PreviousDataStoreType;

			// Part four is set as the handler before the migration request goes out, so the
			// migration reply ends the chain.
			GetServerInfoResponseMethod = new GetServerInfoResponseDelegate(ChangeDataStorePart4);

			MigrateFromPreviousToCurrentDataStoreRequestMessage aRequest = new MigrateFromPreviousToCurrentDataStoreRequestMessage();
			aRequest.CurrentConnectionString = currentConnectionString;
			aRequest.CurrentDataStoreType = currentDataStoreType;
			aRequest.PreviousConnectionString = previousConnectionString;
			aRequest.PreviousDataStoreType = previousDataStoreType;

			this.RecordSentMessage(aRequest);
			m_ManagementProxy.MigrateFromPreviousToCurrentDataStoreRequestAsync(aRequest, m_SessionID);
		}

		private void ChangeDataStorePart4(ResponseMessageBase Message)
		{
			// Success means only that a reply object arrived. Its contents are not inspected, and
			// only the null passed in from part two counts as failure.
			if (Message == null)
				m_DataMigrationSuccessful = false;
			else
				m_DataMigrationSuccessful = true;
			m_WaitingForDatastoreMigration = false;
		}

	    public bool TrimLoggingTable(TableToTrim tableToTrim)
	    {
			// Both trim methods share this pair of flags and leave success preset to true. The
			// loop only sleeps, so the caller blocks until the flag is cleared.
			m_WaitingForClearEvents = true;
			m_ClearEventsSuccessful = true;
			TrimLoggingTableRequestMessage aRequest = new TrimLoggingTableRequestMessage();			

			aRequest.TableToTrim = tableToTrim;

			this.RecordSentMessage(aRequest);
            m_ManagementProxy.TrimLoggingTableRequestAsync(aRequest, m_SessionID);

			while (m_WaitingForClearEvents)
				Thread.Sleep(10);	    
		    return m_ClearEventsSuccessful;
	    }

	    public bool TrimRevision(VersioningBehavior versioningBehavior, int versionTrimValue)
	    {
			// Uses the same wait pattern as TrimLoggingTable, with the same flags. The versioning
			// behaviour and trim value go to the server unchanged.
			m_WaitingForClearEvents = true;
			m_ClearEventsSuccessful = true;
			TrimRevisionRequestMessage aRequest = new TrimRevisionRequestMessage();

		    aRequest.VersioningBehaviorToTrim = versioningBehavior;
		    aRequest.VersionTrimValue = versionTrimValue;

			this.RecordSentMessage(aRequest);
            m_ManagementProxy.TrimRevisionRequestAsync(aRequest, m_SessionID);

			while (m_WaitingForClearEvents)
				Thread.Sleep(10);
			return m_ClearEventsSuccessful;
	    }

		public bool AreTaskBuildersStillOpen()
		{
			// Returns true at the first stored ID that GetProcessById resolves. IDs with no
			// running process throw ArgumentException, which is caught so the loop moves on to the
			// next ID.
			lock (m_TaskBuilderProcessIDs)
			{
				foreach (int processID in m_TaskBuilderProcessIDs)
				{
					try
					{
						Process aProcess = Process.GetProcessById(processID);
						if (aProcess != null)
							return true;
					}
					catch (Exception)
					{
					}
				}
			}
			return false;
		}

	    /// <summary>
		/// Determines user group permissions for an item.
		/// </summary>
		public void GetPermissionsForItem(String ConstructID,
            ref List<ItemPermissionsConstruct> ItemPermissions,
			ref BindingList<UserConstruct> Users,
            ref List<UserGroupConstruct> Groups)
		{

			// All three flags are raised before any request is sent. The loop then waits for the
			// permissions, users and groups replies alike.
			this.m_WaitingForUsers = true;
			this.m_WaitingForUserGroups = true;
			this.m_WaitingForItemPermissions = true;

			// The query carries a single construct holding only the item's ID.
			ItemPermissionsConstruct itemPermissionsConstruct = new ItemPermissionsConstruct();
			itemPermissionsConstruct.ConstructID = ConstructID;


			ModifyItemPermissionsRequestMessage aRequest = new ModifyItemPermissionsRequestMessage();
			aRequest.Action = ActionType.Query;
			aRequest.ItemPermissions.Add(itemPermissionsConstruct);
			this.RecordSentMessage(aRequest);
            m_ManagementProxy.ModifyItemPermissionsRequestAsync(aRequest, m_SessionID);


            GetUsers();
            GetUserGroups();
			

			while ((this.m_WaitingForItemPermissions || this.m_WaitingForUsers) || this.m_WaitingForUserGroups)
			{
				DispatcherHelper.DoEvents();
				Thread.Sleep(10);
			}
            // The ref parameters receive the field references themselves, so the caller gets the
            // same list objects the fields hold.
            ItemPermissions = m_ItemPermissions;
            Users = m_Users;
            Groups = m_UserGroups;
		}

		/// <summary>
		/// Saves item permissions to the server.
		/// </summary>
		public void SetPermissionsForItem(List<ItemPermissionsConstruct> ItemPermissions)
		{
			// in this list we need to determine which actions pertain. If there are deletions use the delete message
			// if there are additions use the add message.
			// use update for each of the other categories
            List<ItemPermissionsConstruct> TheDeletions = new List<ItemPermissionsConstruct>();
            List<ItemPermissionsConstruct> TheAdditions = new List<ItemPermissionsConstruct>();
            List<ItemPermissionsConstruct> OtherActions = new List<ItemPermissionsConstruct>();
            
			// Sorts permissions by action. Add and Delete get their own lists, None goes with
			// Update, and any other ActionType value is not sent.
			foreach (ItemPermissionsConstruct itemPermission in ItemPermissions)
			{
                switch (itemPermission.ConstructAction)
                {
                    case ActionType.Add:
                        TheAdditions.Add(itemPermission);
						break;
					case ActionType.Delete:
                        TheDeletions.Add(itemPermission);
						break;
					case ActionType.None:
					case ActionType.Update:
                        OtherActions.Add(itemPermission);
						break;
				}
			}
		    
			// Sends up to three messages, deletions first, then additions, then updates, skipping
			// any empty group. For example, [Add X, Delete Y, None Z] sends three one-item
			// messages. The sends are async, and nothing here waits for them.
			if(TheDeletions.Count > 0)
			{
				ModifyItemPermissionsRequestMessage aRequest = new ModifyItemPermissionsRequestMessage();
				aRequest.Action = ActionType.Delete;
                aRequest.ItemPermissions = TheDeletions;
				this.RecordSentMessage(aRequest);
                m_ManagementProxy.ModifyItemPermissionsRequestAsync(aRequest, m_SessionID);
			}

            if(TheAdditions.Count > 0)
			{
				ModifyItemPermissionsRequestMessage aRequest = new ModifyItemPermissionsRequestMessage();
				aRequest.Action = ActionType.Add;
                aRequest.ItemPermissions = TheAdditions;
				this.RecordSentMessage(aRequest);
                m_ManagementProxy.ModifyItemPermissionsRequestAsync(aRequest, m_SessionID);
            }

            if (OtherActions.Count > 0)
			{
				ModifyItemPermissionsRequestMessage aRequest = new ModifyItemPermissionsRequestMessage();
				aRequest.Action = ActionType.Update;
                aRequest.ItemPermissions = OtherActions;
				this.RecordSentMessage(aRequest);
                m_ManagementProxy.ModifyItemPermissionsRequestAsync(aRequest, m_SessionID);
            }
            
		}

		public List<ExclusionPeriod> GetItemExclusions( string workflowID, string constructID, ConstructType SourceType)
		{
			// The shared exclusion list is reset before the query, so results from an earlier call
			// are not carried over.
			m_ItemExclusions = new List<ExclusionPeriod>();
			ModifyItemExclusionsRequestMessage aRequest = new ModifyItemExclusionsRequestMessage();
			aRequest.ConstructID = constructID;
			aRequest.WorkflowID = workflowID;
            // Every query carries this fixed ServerID string.
            aRequest.ServerID = "{F910794D-0969-409d-9096-BB9A5BF3D5FE}";
			aRequest.SourceType = SourceType;
			aRequest.Action = ActionType.Query;
			
            // Hands the request to the overload that takes the message and returns that overload's
            // list.
            return ModifyItemExclusions(aRequest);
		}

		/// <summary>
		/// Sets only the exclusion list and the action, with no construct, workflow or server ID,
		/// and returns without waiting for the reply.
		/// </summary>
		public void ModifyItemExclusions(List<ExclusionPeriod> excludeList, ActionType action)
		{
			ModifyItemExclusionsRequestMessage aRequest = new ModifyItemExclusionsRequestMessage();
			aRequest.ItemExclusions = excludeList;
			aRequest.Action = action;

			RecordSentMessage(aRequest);
            m_ManagementProxy.ModifyItemExclusionsRequestAsync(aRequest, m_SessionID);
		}

		public void GetSystemApiPermissions(ref List<ApiPermissionsConstruct> SystemApiPermissions, ref BindingList<UserConstruct> Users, ref List<UserGroupConstruct> Groups)
        {
			// Uses the same three-flag wait as GetPermissionsForItem, except that the query asks
			// for system-wide API permissions and names no item.
			this.m_WaitingForUsers = true;
			this.m_WaitingForUserGroups = true;
			this.m_WaitingForApiPermissions = true;
			ModifyApiPermissionsRequestMessage aRequest = new ModifyApiPermissionsRequestMessage();
			aRequest.Action = ActionType.Query;			
			this.RecordSentMessage(aRequest);
            m_ManagementProxy.ModifyApiPermissionsRequestAsync(aRequest, m_SessionID);

            GetUsers();
            GetUserGroups();

			while ((this.m_WaitingForApiPermissions || this.m_WaitingForUsers) || this.m_WaitingForUserGroups)
			{
				DispatcherHelper.DoEvents();
				Thread.Sleep(10);
			}			
			SystemApiPermissions = m_ApiPermissions;
			Users = m_Users;
			Groups = m_UserGroups;
		}
    }
}
