/*
 * Turns asynchronous notifications and responses from the servers into state changes and raised
 * events for the client UI. Execution-event notifications are filtered by message ID and then used
 * to add, update or remove rows in the shared running-item collection under a lock, with start and
 * end events raised around that change. Each response handler first calls ValidateIncomingMessage,
 * raises a data event on success, and on failure passes a two-string list (title, then server
 * text) to RaiseReportErrorMessage. Exceptions go to ExceptionManager.HandleException and are not
 * rethrown. Several handlers raise their completion event after the try/catch, so listeners still
 * get a false or null result when handling throws. A successful restore is rebuilt as an import
 * request and response pair and run through ImportPackagesResponseAsync while
 * m_IsRecycleBinRestore is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.SMC.GUI;
using BelveNex.SMC.GUI.Constructs;
using BelveNex.Utilities.v11;
using BelveNex.WorkflowWizard;
using OperationManagerResources = BelveNex.Resources.SMC.OperationManager;

namespace BelveNex.SMC.Managers
{
    /// <summary>
    ///     This class is responsible for providing functionality
    ///     that would affect how users work with the BPAWin client.
    ///     Manages all working folders from here. Responsible for handling
    ///     all of the asynchronous event message responses from the Management
    ///     server. Responsible for connecting to servers, requesting
    ///     the processing of messages, and disconnecting from servers.
    ///     Keeps track of certain values, like what servers are currently
    ///     selected.
    /// </summary>
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        /// <summary>
        /// Raised only through RaiseTriggeringToggled. In this file, that happens when the server
        /// sends a triggering-toggle notification; EnableTriggering carries the server's
        /// TriggeringEnabled flag unchanged.
        /// </summary>
        public event TriggeringToggledHandler TriggeringToggled;

        #region IBPAManagementClient Members

        /// <summary>
        ///     Called when the SMC receives an asynchronous event message from
        ///     the server that indicates that a message has been logged to the
        ///     event log. Triggers an event that can be handled by whomever is
        ///     utilizing this classes functionality.
        /// </summary>
        /// <param name="Request"></param>
        public void NotifyOfExecutionEventLoggedRequestAsync(NotifyOfExecutionEventLoggedRequestMessage Request)
        {
            // The whole handler sits inside one try block, so a malformed notification is logged
            // through ExceptionManager and never propagates back into the communication layer that
            // called it.
            try
            {
                // The same info object is used three ways: as the match source, as the new grid
                // row when one is added, and as the payload of RaiseExecutionEventLogged at the
                // end.
                var info = Request.Info;

                #region Evaluate Duplicate Messages, Only Process Unique Messages

                // NOTE: When the PCC and BPAWin client are connected to the same BPA Server and this form
                // is used to change the the state of the PCC and/or BPAWin client, this class can receive
                // two (2) event message notifications and both of these classes need to update their user 
                // interface to indicate these changes are in effect. Therefore, ensure that both of the 
                // dual messages are not processed more than once.
                if (m_ExecutionEventMessageIDs == null)
                    m_ExecutionEventMessageIDs = new List<string>();

                // A repeated MessageID returns here, before any grid change and before
                // RaiseExecutionEventLogged, so listeners see each message at most once. Contains
                // scans the list linearly.
                if (m_ExecutionEventMessageIDs.Contains(Request.MessageID))
                    return;

                // The ID is recorded before processing. The loop below then trims the list from
                // the front down to 2000 IDs, so only the most recent 2000 are remembered. For
                // example, at 2001 entries the oldest ID is dropped, and a message with that ID
                // would be processed again.
                m_ExecutionEventMessageIDs.Add(Request.MessageID);

                // Ensure the list does not grow too large.
                while (m_ExecutionEventMessageIDs.Count > 2000)
                    m_ExecutionEventMessageIDs.RemoveAt(0);

                #endregion Evaluate Duplicate Messages, Only Process Unique Messages


                #region Update Workflow, Task and Event Details Grid

                // Only agent, workflow, task and general-event constructs touch the grid. Any
                // other construct type skips straight to RaiseExecutionEventLogged.
                if (info.ConstructType == ConstructType.Agent || info.ConstructType == ConstructType.Workflow ||
                    info.ConstructType == ConstructType.Task ||
                    info.ConstructType == ConstructType.GeneralEvent)
                {
                    // rowExists and existingWorkflowInfoRow are always set together by the search
                    // below: both are set on a match, or both keep their defaults.
                    var rowExists = false;
                    RunningWorkflowItemInstanceInfo existingWorkflowInfoRow = null;

                    // Listeners are told a grid change is starting before the lock is taken. If
                    // the update throws, control jumps to the catch and the matching Ended event
                    // is not raised.
                    RaiseExecutionEventLoggingStarted();

                    // Locks on the row collection itself. This only excludes other code that also
                    // locks this same collection object while reading or changing it.
                    lock (m_WorkflowItemInstanceInfoRows)
                    {
                        //See if row exists                    
                        foreach (RunningWorkflowItemInstanceInfo workflowInfoRow in m_WorkflowItemInstanceInfoRows)
                        {
                            // The match key depends on the event type. Workflow events compare
                            // WorkflowInstanceID, and all other types compare
                            // WorkflowItemInstanceID. The first matching row wins because of the
                            // break. A workflow event therefore updates whichever row comes first
                            // with that WorkflowInstanceID.
                            if (info.ConstructType == ConstructType.Workflow)
                            {
                                if (workflowInfoRow.WorkflowInstanceID == info.WorkflowInstanceID)
                                {
                                    rowExists = true;
                                    existingWorkflowInfoRow = workflowInfoRow;
                                    break;
                                }
                            }
                            else
                            {
                                // For agent, task and general events, each item instance has its
                                // own row. An event for item instance X touches only the first row
                                // whose WorkflowItemInstanceID equals X.
                                if (workflowInfoRow.WorkflowItemInstanceID == info.WorkflowItemInstanceID)
                                {
                                    rowExists = true;
                                    existingWorkflowInfoRow = workflowInfoRow;
                                    break;
                                }
                            }
                        }

                        // A matched row is updated field by field rather than replaced, so the
                        // same object stays in the collection and in any bound view.
                        // WorkflowInstanceID is not among the copied fields and keeps its value.
                        if (rowExists)
                        {
                            //Update Grid
                            existingWorkflowInfoRow.AgentID = info.AgentID;
                            existingWorkflowInfoRow.AgentName = info.AgentName;
                            existingWorkflowInfoRow.ConstructID = info.ConstructID;
                            existingWorkflowInfoRow.ConstructName = info.ConstructName;
                            existingWorkflowInfoRow.Status = info.Status;
                            existingWorkflowInfoRow.WorkflowItemID = info.WorkflowItemID;
                            existingWorkflowInfoRow.WorkflowItemInstanceID = info.WorkflowItemInstanceID;
                            existingWorkflowInfoRow.EndedAt = info.EndedAt;

                            // An EndedAt at or before InfoManager.GetMinDateTime() counts as "no
                            // end time yet". In that case, whether the row stays depends on the
                            // new status.
                            if (info.EndedAt <= InfoManager.GetMinDateTime())
                            {
                                // With no end time, a row whose new status is a final one
                                // (Succeeded, Failed, Locked, TimedOut, PartialSuccess) leaves
                                // the grid, while a running, queued, paused or stopping status
                                // keeps it.
                                switch (existingWorkflowInfoRow.Status)
                                {
                                    case WorkFlowItemExecutionStatus.Succeeded:
                                    case WorkFlowItemExecutionStatus.Failed:
                                    case WorkFlowItemExecutionStatus.Locked:
                                    case WorkFlowItemExecutionStatus.TimedOut:
                                    case WorkFlowItemExecutionStatus.PartialSuccess:
                                        m_WorkflowItemInstanceInfoRows.Remove(existingWorkflowInfoRow);
                                        break;

                                    default: //Running, notStarted, queued, stopping, paused
                                        break;
                                }
                            }
                            else
                            {
                                // When a real end time is present, the row is removed whatever its
                                // status. For example, a row reported as Running but with EndedAt
                                // set still leaves the grid.
                                m_WorkflowItemInstanceInfoRows.Remove(existingWorkflowInfoRow);
                            }
                        }
                        else
                        {
                            // A new row is added only for an item that has not ended. An event for
                            // an already-ended item with no existing row changes nothing here, but
                            // it is still raised below.
                            if (info.EndedAt <= InfoManager.GetMinDateTime())
                            {
                                //Add New Row
                                m_WorkflowItemInstanceInfoRows.Add(info);
                                // IndexOf finds the position of the object just added. ResetItem
                                // at that index then asks the collection to notify bound views
                                // that the row at that position changed.
                                int rowIndex = m_WorkflowItemInstanceInfoRows.IndexOf(info);
                                m_WorkflowItemInstanceInfoRows.ResetItem(rowIndex);
                            }
                        }
                    }

                    // Raised after the lock is released, so handlers of the Ended event can read
                    // the collection without waiting on this thread.
                    RaiseExecutionEventLoggingEnded();
                }

                #endregion Update Workflow, Task and Event Details Grid

                // Raised for every message that passed the duplicate check, including construct
                // types that skipped the grid and ended items that were never added.
                RaiseExecutionEventLogged(info);
            }
            catch (Exception ex)
            {
                // The exception is handed to ExceptionManager with the fixed application name
                // string and then swallowed, so the notification call returns normally.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// A general-event notification is forwarded unchanged to RaiseGeneralEventLogged. Unlike
        /// execution events, it has no duplicate-ID filtering.
        /// </summary>
        public void NotifyOfGeneralEventLoggedRequestAsync(NotifyOfGeneralEventLoggedRequestMessage Request)
        {
            try
            {
                RaiseGeneralEventLogged(Request.GeneralEvent);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// The variable data arrives as base64-serialized text and is passed as-is. Decoding and
        /// applying it are left to HandleVariablesChanged.
        /// </summary>
        public void NotifyOfVariablesChangedRequestAsync(NotifyOfVariablesChangedRequestMessage Request)
        {
            try
            {
                HandleVariablesChanged(Request.VariableDataBase64Serialization);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Wraps the single pushed license key info in a one-element ArrayList. This fits the
        /// list-based HandleLicenseKeyInfoChanges, which GetLicenseKeyInfoResponseAsync also uses.
        /// </summary>
        public void NotifyOfLicenseChangedRequestAsync(NotifyOfLicenseChangedRequestMessage Request)
        {
            try
            {
                ArrayList licenseKeyDetails = new ArrayList() { Request.LicenseKeyInfo };
                // The success flag is true and the error text is empty, because a pushed change
                // notification has no failure result of its own.
                HandleLicenseKeyInfoChanges(true, licenseKeyDetails, string.Empty);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Converts a metrics report into a MetricsDataConstruct. Common counters are copied first,
        /// then the fields specific to the reporting server type, and one refresh event is raised.
        /// </summary>
        public void NotifyOfMetricsReportedRequestAsync(NotifyOfMetricsReportedRequestMessage Request)
        {
            try
            {
                // Locks on the incoming message object. This only serializes work with other code
                // that locks the same Request instance.
                lock (Request)
                {
                    var metrics = new MetricsDataConstruct();

                    metrics.MetricsSource = Request.MetricsSource;
                    metrics.ProcessorPercentage = Request.Metrics.CPUPercentage;
                    metrics.PrivateMemory = Request.Metrics.PrivateMemory;
                    metrics.WorkingSet = Request.Metrics.WorkingSet;
                    metrics.HandleCount = Request.Metrics.HandleCount;
                    metrics.ThreadCount = Request.Metrics.ThreadCount;
                    metrics.TimeStamp = Request.Metrics.TimeStamp;

                    // The cast in each case must match the reported source. A mismatched Metrics
                    // type throws InvalidCastException, which is caught below, and no refresh
                    // event is raised for that report.
                    switch (Request.MetricsSource)
                    {
                        case MetricsSource.ExecutionServer:
                            var execServerMetrics = (ExecutionServerMetrics) Request.Metrics;

                            // For an execution server, agent, task and workflow instance counts
                            // (current, queued, peak and lifetime) are copied into the shared
                            // construct.
                            metrics.ConnectedAgentsCount = execServerMetrics.ConnectedAgentsCount;
                            metrics.LifeTimeTaskInstanceCount = execServerMetrics.LifetimeTaskInstanceCount;
                            metrics.PeakTaskInstanceCount = execServerMetrics.PeakTaskInstanceCount;
                            metrics.QueuedTaskInstanceCount = execServerMetrics.QueuedTaskInstanceCount;
                            metrics.TaskInstanceCount = execServerMetrics.TaskInstanceCount;
                            metrics.LifetimeWorkflowInstanceCount = execServerMetrics.LifetimeWorkflowInstanceCount;
                            metrics.PeakWorkflowInstanceCount = execServerMetrics.PeakWorkflowInstanceCount;
                            metrics.QueuedWorkflowInstanceCount = execServerMetrics.QueuedWorkflowInstanceCount;
                            metrics.WorkflowInstanceCount = execServerMetrics.WorkflowInstanceCount;
                            break;

                        case MetricsSource.ManagementServer:
                            var managementServerMetrics = (ManagementServerMetrics) Request.Metrics;

                            // A management server adds only its CommBridgeConnected flag to the
                            // common counters.
                            metrics.CommBridgeConnected = managementServerMetrics.CommBridgeConnected;
                            break;

                        // For any other source, only the common processor, memory, handle, thread
                        // and timestamp fields are filled; the source-specific fields keep their
                        // defaults.
                        default:
                            break;
                    }

                    // Raised while still holding the lock on Request, so handlers run inside that
                    // lock.
                    RaiseReportMetricsRefreshed(metrics);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Forwards the server's triggering on/off state to TriggeringToggled subscribers through a
        /// new event-args object.
        /// </summary>
        public void NotifyOfTriggeringToggleRequestAsync(NotifyOfTriggeringToggleRequestMessage Request)
        {
            try
            {
                lock (Request)
                {
                    RaiseTriggeringToggled(new TriggeringToggledEventArgs
                    {
                        EnableTriggering = Request.TriggeringEnabled
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Tears down a session the server closed. The order is: close the connection, close any
        /// open wizard, mark the client disconnected, reset authentication, restore the default UI
        /// status, then tell the user.
        /// </summary>
        public void CloseSessionRequestAsync(CloseSessionRequestMessage Request)
        {
            try
            {
                lock (Request)
                {
                    // Close Connection
                    try
                    {
                        // A failure here is ignored on purpose so the rest of the teardown still
                        // runs. The inner catch keeps it out of ExceptionManager.
                        CloseConnection(m_CurrentConnection);
                    }
                    catch (Exception)
                    {
                        // Do not show this error, because the session has timed out and the UI has already returned to a default state.
                    }

                    // Close the Wizard window if it is open
                    if (m_WizardWindow != null)
                    {
                        // The wizard is closed through the application dispatcher so it runs on
                        // the thread that owns the window. Invoke waits until the close has run.
                        // m_WizardWindow is not cleared here.
                        Application.Current.Dispatcher.Invoke(() => { m_WizardWindow.Close(); });
                    }

                    // Set Connect State
                    ClientConnection_OnDisconnected(m_CurrentConnection);

                    // Cleared after ClientConnection_OnDisconnected has run. The modal MessageBox
                    // below then blocks this thread, still inside the lock on Request, until the
                    // user dismisses it.
                    m_AuthenticationState = AuthenticationState.Undefined;

                    //Update the UI
                    RaiseDefaultStatusRequested();

                    // Inform the user
                    MessageBox.Show("Your session has timed out due to inactivity.",
                        "Session closed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Errors from the outer teardown steps, such as the dispatcher call or the
                // disconnect handler, are logged here. Any steps after the failing one are
                // skipped.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        #endregion

        #region Delete Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of delete snapshots from the Execution Server.
        /// </summary>
        /// <param name="Response"></param>
        public void DeleteSnapshotResponseAsync(DeleteSnapshotResponseMessage Response)
        {
            // Starts as false so that a failed validation or any exception still ends with a "not
            // deleted" finished event.
            var isDeleted = false;

            try
            {
                // Checks the response against what was sent and throws otherwise; a throw skips to
                // the catch with isDeleted still false. Its return value is used as the original
                // request in RestoreSnapshotResponseAsync.
                ValidateIncomingMessage(Response);

                if (!Response.ResponseResult)
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    // The error list is always two strings in this order: window title, then the
                    // server's error text.
                    RaiseReportErrorMessage(messages);
                }
                isDeleted = Response.ResponseResult;
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Raised outside the try block, so listeners waiting for the delete to finish are
            // always released, with false on failure or exception.
            RaiseDeleteRestoreActionFinished(isDeleted);
        }

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of delete snapshot from the Execution Server.
        /// </summary>
        /// <param name="Response"></param>
        public void DeleteSnapshotsResponseAsync(DeleteSnapshotsResponseMessage Response)
        {
            // Batch variant of the delete handler. It shares the finished event with single delete
            // and restore.
            bool isDeleted = false;

            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // Partial success: the server reports overall success but lists items it could
                    // not delete. Each value becomes one line of a single error body, and the keys
                    // are not used. For example, two failures "A busy" and "B missing" give "A
                    // busy\nB missing\n", and isDeleted still ends up true.
                    if (Response.NotDeletedItems != null && Response.NotDeletedItems.Any())
                    {
                        var sb = new StringBuilder();
                        foreach (var kvp in Response.NotDeletedItems)
                        {
                            sb.AppendLine(kvp.Value);
                        }
                        // Partial failures use the general error title rather than a
                        // delete-specific one.
                        List<string> messages = new List<string> { OperationManagerResources.R.CommonGeneralErrorWindowTitle, sb.ToString() };
                        RaiseReportErrorMessage(messages);
                    }
                }
                else
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> { errTitle, errorMsg };
                    RaiseReportErrorMessage(messages);
                }
                // Reflects only the overall server result, not whether every item was deleted.
                isDeleted = Response.ResponseResult;
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // As with single delete, this is always raised, even after an exception.
            RaiseDeleteRestoreActionFinished(isDeleted);
        }

        #endregion

        #region Restore Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of restore snapshot from the Execution Server.
        /// </summary>
        /// <param name="Response"></param>
        public void RestoreSnapshotResponseAsync(RestoreSnapshotResponseMessage Response)
        {
            // Starts as false so an exception anywhere, including the cast or the import step,
            // reports the restore as not done.
            bool isRestored = false;

            try
            {
                // The validated result is cast to the restore request type. If it is another type,
                // the cast throws, the catch runs, and the finished event carries false.
                var requestMsg = (RestoreSnapshotRequestMessage) ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    #region Elevate the restore request

                    //Once the deleted item is restored in the server it is a restore snapshot.
                    //If the restore snapshot result does not return an error, it means that
                    //we can also import the restored snapshot.

                    //Build a new message with the same properties except
                    //that the import packages message type will be used instead
                    //and it will contain the restored snapshot's packages xml.
                    var importMessage = new ImportPackagesRequestMessage();
                    // Copies every field of the original restore request, including its MessageID,
                    // into a new import request, so the import carries the same identity and
                    // packages XML.
                    importMessage.ConnectionID = requestMsg.ConnectionID;
                    importMessage.FolderContentsType = requestMsg.FolderContentsType;
                    importMessage.FolderID = requestMsg.FolderID;
                    importMessage.ImportConflicts = requestMsg.ImportConflicts;
                    importMessage.IsPreviousVersion = requestMsg.IsPreviousVersion;
                    importMessage.MessageID = requestMsg.MessageID;
                    importMessage.PackagesXml = requestMsg.PackagesXml;
                    importMessage.Timestamp = requestMsg.Timestamp;

                    // The synthesized import request is recorded as sent before the synthesized
                    // response is processed at the ImportPackagesResponseAsync call.
                    RecordSentMessage(importMessage);

                    //build a new response message to that will invoke the processing of the import packages response
                    var importResMessage = new ImportPackagesResponseMessage();
                    // Copies every field of the restore response, including ResponseResult (true
                    // on this branch) and ResponseToMessageID, so the import handler receives a
                    // complete successful import response.
                    importResMessage.AuthenticationResult = Response.AuthenticationResult;
                    importResMessage.ConnectionID = Response.ConnectionID;
                    importResMessage.ImportConflicts = Response.ImportConflicts;
                    importResMessage.MessageID = Response.MessageID;
                    importResMessage.Packages = Response.Packages;
                    importResMessage.ResponseErrorText = Response.ResponseErrorText;
                    importResMessage.ResponseResult = Response.ResponseResult;
                    importResMessage.ResponseResultType = Response.ResponseResultType;
                    importResMessage.ResponseToMessageID = Response.ResponseToMessageID;
                    importResMessage.Timestamp = Response.Timestamp;

                    // The flag is true only for the duration of the synchronous import call and is
                    // set back to false right after it returns.
                    m_IsRecycleBinRestore = true;
                    ImportPackagesResponseAsync(importResMessage);
                    m_IsRecycleBinRestore = false;

                    #endregion Elevate the restore request


                    #region Display Custom Messages

                    // Server text beginning with this marker is shown as an informational message
                    // instead of being treated as an error. Replace removes every occurrence of
                    // the marker, not only the leading one. For example, "!@#$%^Restored 3 items"
                    // is shown as "Restored 3 items".
                    var customMessagePrefix = "!@#$%^";
                    if (Response.ResponseErrorText.StartsWith(customMessagePrefix))
                    {
                        var title = "Recycle Bin";
                        var message = Response.ResponseErrorText.Replace(customMessagePrefix, string.Empty);
                        // Shown on the UI thread with the main window as owner. Dispatcher.Invoke
                        // waits until the modal box is dismissed, so the finished event below is
                        // delayed until then.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                            }));
                    }

                    #endregion
                }
                else
                {
                    // A failed restore skips the import step entirely and only reports the
                    // server's error text.
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> { errTitle, errorMsg };
                    RaiseReportErrorMessage(messages);
                }
                // True only when the server reported success and every step above, including the
                // import call and any custom message, completed without throwing.
                isRestored = Response.ResponseResult;
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Shares the finished event with the delete handlers, so one listener can handle both
            // kinds of completion.
            RaiseDeleteRestoreActionFinished(isRestored);
        }

        #endregion

        #region Get Snapshot Methods

        /// <summary>
        ///     Called when the SMC receives an asynchronous event message from
        ///     the server that indicates the status of a snapshot request.
        /// </summary>
        /// <param name="Response"></param>
        public void GetSnapshotResponseAsync(GetSnapshotResponseMessage Response)
        {
            // Stays null unless the server succeeded and validation passed. Listeners therefore
            // receive null args on failure or exception.
            SnapshotEventArgs e = null;

            try
            {
                // A validation failure throws into the catch, leaving e null.
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                    e = new SnapshotEventArgs(Response.Snapshot);
                else
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Always raised, so a caller waiting for a snapshot gets a result. It must treat null
            // as "no snapshot".
            RaiseSnapshotReceived(e);
        }

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of the getting of snapshot infos from the Execution
        ///     Server.
        /// </summary>
        /// <param name="Response"></param>
        public void GetSnapshotInfosResponseAsync(GetSnapshotInfosResponseMessage Response)
        {
            // Unlike GetSnapshotResponseAsync, no event is raised on failure. Listeners of
            // SnapshotsInfoReceived hear nothing, and only the error report is shown.
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                    RaiseSnapshotsInfoReceived(new SnapshotInfosEventArgs(Response.SnapshotInfos));
                else
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// Same pattern as the snapshot handler: success builds event args from the server's
        /// difference report, and failure reports the error and leaves e null.
        /// </summary>
        public void GetDifferenceReportResponseAsync(GetDifferenceReportResponseMessage Response)
        {
            DiffReportEventArgs e = null;

            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                    e = new DiffReportEventArgs(Response.DifferenceReport);
                else
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Always raised, with null args after a failure response or an exception.
            RaiseDiffReportReceived(e);
        }

        #endregion

        #region UpdateRevision Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of the update revision from the Execution
        ///     Server.
        /// </summary>
        /// <param name="Response"></param>
        public void UpdateRevisionResponseAsync(UpdateRevisionResponseMessage Response)
        {
            // Starts as false so exceptions are reported to listeners as a failed update.
            var isUpdated = false;

            try
            {
                ValidateIncomingMessage(Response);

                if (!Response.ResponseResult)
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
                isUpdated = Response.ResponseResult;
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Always raised after the try/catch, carrying the server's result or false.
            RaiseSnapshotUpdateReceived(isUpdated);
        }

        #endregion

        #region Recycle Bin

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of the getting of recycle bin contents from the
        ///     Execution Server.
        /// </summary>
        /// <param name="Response"></param>
        public void GetRecycleBinContentsResponseAsync(GetRecycleBinContentsResponseMessage Response)
        {
            // Recycle bin contents are raised through the same SnapshotsInfoReceived event as
            // snapshot infos, so the event alone does not tell listeners which request produced
            // the list.
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                    RaiseSnapshotsInfoReceived(new SnapshotInfosEventArgs(Response.Contents));
                else
                {
                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        #endregion

        #region Trim Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of the trim revision request from the Execution
        ///     Server.
        /// </summary>
        /// <param name="Response"></param>
        public void TrimRevisionResponseAsync(TrimRevisionResponseMessage Response)
        {
            // Ends the wait on a clear-events request. Success leaves m_ClearEventsSuccessful
            // unchanged, while failure sets it to false and reports the server's error.
            try
            {
                ValidateIncomingMessage(Response);

                if (Response.ResponseResult)
                {
                    // Cleared on success, on failure, and after the try/catch, so the waiting flag
                    // ends false whatever path is taken.
                    m_WaitingForClearEvents = false;
                }
                else
                {
                    // Set before the waiting flag is cleared, so code that sees the wait end also
                    // sees the failed result.
                    m_ClearEventsSuccessful = false;
                    m_WaitingForClearEvents = false;

                    var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                    string errorMsg = Response.ResponseErrorText;
                    var messages = new List<string> {errTitle, errorMsg};
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Runs after the catch as well, so an exception during validation still ends the wait.
            // m_ClearEventsSuccessful is left as it was in that case.
            m_WaitingForClearEvents = false;
        }

        #endregion

        #region Tools Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of the upgrade agent from the Execution Server.
        /// </summary>
        /// <param name="Response"></param>
        public void UpgradeAgentResponseAsync(UpgradeAgentResponseMessage Response)
        {
            // A null response is ignored. This handler raises no event in any case and only
            // reports server errors.
            if (Response != null)
            {
                try
                {
                    ValidateIncomingMessage(Response);
                    if (!Response.ResponseResult)
                    {
                        var errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                        string errorMsg = Response.ResponseErrorText;
                        var messages = new List<string> {errTitle, errorMsg};
                        RaiseReportErrorMessage(messages);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }
        }

        #endregion Tools Methods

        #region Credential Methods

        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of all credentials from the Management Server.
        /// </summary>
        /// <param name="Response"></param>
        public void ModifyCredentialsResponseAsync(ModifyCredentialsResponseMessage Response)
        {
            // Responses
            List<CredentialConstruct> creds = new List<CredentialConstruct>();
            // creds stays empty unless a Get or GetAll succeeds. The credentials event is raised
            // even for a null response, with an empty list and no error flag.
            bool retrieveCredsError = false;

            // Seeing this error when specifically deleting a user record.
            if (Response != null)
            {
                try
                {
                    // If validation throws, creds stays empty and retrieveCredsError stays false,
                    // so listeners get an empty, non-error result.
                    ValidateIncomingMessage(Response);
                    if (Response.ResponseResult)
                    {
                        switch (Response.Action)
                        {
                            case ActionType.Add:
                            case ActionType.Modify:
                                break;
                            case ActionType.Get:
                            case ActionType.GetAll:
                                // ToList finishes the cast before AddRange runs. If an element is
                                // not a CredentialConstruct, or Credentials is null, the call
                                // throws and creds stays empty.
                                creds.AddRange(Response.Credentials.Cast<CredentialConstruct>().ToList());
                                break;
                            // Successful Add, Modify and Delete return no credential list. For
                            // example, a successful Delete raises an empty list with the error
                            // flag false.
                            case ActionType.Delete:
                            case ActionType.Undefined:
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Set before the title is chosen, so listeners can tell a server failure
                        // from an empty successful result.
                        retrieveCredsError = true;
                        string errTitle = string.Empty;
                        // Add and Modify get their own error titles; every other action falls back
                        // to the general error title.
                        switch (Response.Action)
                        {
                            case ActionType.Add:
                                errTitle = OperationManagerResources.R.CredentialAddError;
                                break;
                            case ActionType.Modify:
                                errTitle = OperationManagerResources.R.CredentialModifyError;
                                break;
                            default:
                                errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                                break;
                        }
                        string errorMsg = Response.ResponseErrorText;
                        var messages = new List<string> { errTitle, errorMsg };
                        RaiseReportErrorMessage(messages);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }
            // Raised exactly once per call on every path, including null input and exceptions.
            RaiseCredentialsReceived(new CredentialsEventArgs(creds, retrieveCredsError));
        }


        /// <summary>
        ///     Called when the SMC receives asynchronous messages with respect
        ///     to the status of all Vault Connections from the Management Server.
        /// </summary>
        /// <param name="Response"></param>
        public void ModifyVaultConnectionsResponseAsync(ModifyVaultConnectionsResponseMessage Response)
        {
            // Responses
            List<VaultConnectionConstruct> vaultConnections = new List<VaultConnectionConstruct>();
            // Same rules as the credential handler: the list is filled only by a successful Get or
            // GetAll, and the event is always raised.
            var retrieveVaultConnsError = false;

            if (Response != null)
            {
                try
                {
                    ValidateIncomingMessage(Response);
                    if (Response.ResponseResult)
                    {
                        switch (Response.Action)
                        {
                            case ActionType.Add:
                            case ActionType.Modify:
                                break;
                            case ActionType.Get:
                            case ActionType.GetAll:
                                // As with credentials, ToList completes before AddRange. A bad
                                // element or a null collection throws and leaves the list empty.
                                vaultConnections.AddRange(Response.VaultConnections.Cast<VaultConnectionConstruct>().ToList());
                                break;
                            case ActionType.Delete:
                            case ActionType.Undefined:
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Marks a server-reported failure for listeners, separately from the empty
                        // list.
                        retrieveVaultConnsError = true;
                        string errTitle = string.Empty;
                        switch (Response.Action)
                        {
                            case ActionType.Add:
                                errTitle = OperationManagerResources.R.VaultConnectionAddError;
                                break;
                            case ActionType.Modify:
                                errTitle = OperationManagerResources.R.VaultConnectionModifyError;
                                break;
                            default:
                                errTitle = OperationManagerResources.R.CommonGeneralErrorWindowTitle;
                                break;
                        }
                        string errorMsg = Response.ResponseErrorText;
                        var messages = new List<string> { errTitle, errorMsg };
                        RaiseReportErrorMessage(messages);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }

            // Raised on every path, including a null response, where the list is empty and the
            // error flag is false.
            RaiseVaultConnectionsReceived(new VaultConnectionsEventArgs(vaultConnections, retrieveVaultConnsError));
        }

        #endregion

        #region Licensing

        /// <summary>
        /// On success, marks a license as applied and then either refreshes licenses or
        /// re-authenticates. On failure or exception, reports the licensing failure and restores
        /// the default UI status.
        /// </summary>
        public void ApplyLicenseKeyResponseAsync(ApplyLicenseKeyResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response); // throws else

                if (Response.ResponseResult == true)
                {
                    // Set before the follow-up call, so code reached from UpdateLicenses or
                    // AuthenticateConnection already sees the license as applied.
                    m_LicenseApplied = true;

                    // If the last authentication succeeded, the license list is refreshed
                    // directly. Otherwise the current connection is authenticated again, and the
                    // default status is not requested on this path.
                    if (LastAuthenticationResult == AuthenticationResult.Success)
                    {
                        UpdateLicenses();
                    }
                    else
                    {
                        AuthenticateConnection(CurrentConnection);
                    }
                }
                else
                {
                    // The server's own error text is shown, followed by a return to the default UI
                    // status.
                    RaiseLicensingCallFailed(Response.ResponseErrorText);
                    RaiseDefaultStatusRequested();
                }
            }
            catch (Exception ex)
            {
                // After an exception the user sees fixed text instead of server text. The failure
                // event is raised before logging, and the default status is still requested.
                RaiseLicensingCallFailed("Failed to get license apply results from server.");

                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                RaiseDefaultStatusRequested();
            }
        }

        public void GetLicenseKeyInfoResponseAsync(GetLicenseKeyInfoResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response); // throws else

                // Passes the raw result flag, key infos and error text through, so
                // HandleLicenseKeyInfoChanges handles both success and failure for this response.
                this.HandleLicenseKeyInfoChanges(Response.ResponseResult, Response.LicenseKeyInfos,
                    Response.ResponseErrorText);
            }
            catch (Exception ex)
            {
                // Fixed text is used because the response may not have passed validation.
                RaiseLicensingCallFailed("Failed to get license information from server.");

                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Requested on every path, after either normal handling or an exception.
            RaiseDefaultStatusRequested();
        }

        /// <summary>
        /// A successful result hands the trial key to listeners. A server failure or an exception
        /// raises a licensing failure, and the default status is requested in every case.
        /// </summary>
        public void GetTrialLicenseKeyResponseAsync(GetTrialLicenseKeyResponseMessage Response)
        {
            try
            {
                ValidateIncomingMessage(Response); // throws else

                if (Response.ResponseResult)
                {
                    RaiseTrialLicenseKeyReceived(Response.TrialLicenseKey);
                }
                else
                {
                    RaiseLicensingCallFailed(Response.ResponseErrorText);
                }
            }
            catch (Exception ex)
            {
                // An exception is reported with fixed licensing-server text rather than the
                // response's error text.
                RaiseLicensingCallFailed("Failed to communicate with licensing server.");
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }

            // Runs after both the success and failure paths, and after exceptions.
            RaiseDefaultStatusRequested();
        }

        #endregion Licensing

        /// <summary>
        /// Nothing is raised when there are no subscribers. Handlers run on the calling thread,
        /// inside any lock the caller holds.
        /// </summary>
        protected void RaiseTriggeringToggled(TriggeringToggledEventArgs e)
        {
            if (TriggeringToggled != null)
                TriggeringToggled(this, e);
        }

        public event SearchResultsReceivedHandler SearchResultsReceived;
    } // end class 
}
