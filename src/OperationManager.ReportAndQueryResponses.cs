/*
 * Handles the server's replies to the management client: lists of running workflows, tasks and
 * processes, item reports, existence and permission checks, data-store setup steps, message-queue
 * polling, search results and agent notifications. Each handler first passes the message to
 * ValidateIncomingMessage. On success it stores the result in a shared field or raises an event.
 * On failure it raises a two-line error message made of a title and the server's error text. Many
 * handlers then clear an m_WaitingFor… flag, which is how a thread that sent the request learns
 * the reply has arrived and the stored result can be read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;
using BelveNex.Constructs.v11;
using BelveNex.Communications.Client;
using BelveNex.Messages.WCF;
using BelveNex.Resources.SMC;
using BelveNex.SMC.GUI;
using BelveNex.Triggers;
using BelveNex.Utilities.v11;
using System.Diagnostics;
using System.Windows;

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region Public Methods
        /// <summary>
        /// Get all running workflows
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetAllRunningWorkflowsResponseAsync(GetAllRunningWorkflowsResponseMessage Response)
        {
            // The try covers the whole handler, so any exception, including one from validation,
            // ends in the catch below instead of leaving the callback.
            try
            {
                // A null reply is ignored here: no error is raised and the typed-query flag keeps
                // its current value.
                if (Response != null)
                {
                    // Validation runs before any reply field is read; if it throws, nothing below
                    // runs and the catch takes over.
                    ValidateIncomingMessage(Response);
                    // ResponseResult decides between taking the returned rows and reporting
                    // ResponseErrorText to the user.
                    if (Response.ResponseResult)
                    {
                        // If either list is null, a successful reply changes nothing but ends
                        // a typed query's wait.
                        if (Response.RunningWorkflows != null && m_WorkflowItemInstanceInfoRows != null)
                        {
                            // The reply's own list is read directly; each element is added below
                            // to one of the two destination lists.
                            List<RunningWorkflowItemInstanceInfo> runningWorkflows = Response.RunningWorkflows;
                            // The flag picks the destination: true means a typed query is waiting
                            // for its own list; false means the shared rows are refreshed. Rows
                            // are appended to m_QueriedTypeWorkflowItemInstanceInfo without
                            // clearing it first, so anything it already held stays in front of
                            // them.
                            if (m_WaitingForQueriedTypeWorkflowItemInstanceInfo)
                            {
                                // Items are added one at a time in the order the server sent them.
                                foreach (RunningWorkflowItemInstanceInfo rwiii in runningWorkflows)
                                {
                                    m_QueriedTypeWorkflowItemInstanceInfo.Add(rwiii);
                                }
                                // This is reset only after the rows are added, so a reader that
                                // waits for false sees the complete list.
                                m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                            }
                            else
                            {
                                // Locking on the row list itself makes the clear-and-refill one
                                // step for any other code that locks the same object. For example,
                                // 3 old rows and a reply with 2 leaves exactly those 2, never a
                                // mix of old and new.
                                lock (m_WorkflowItemInstanceInfoRows)
                                {
                                    // Clearing inside the lock, before the loop, means the list is
                                    // replaced rather than added to.
                                    ClearWorkflowItemInstanceInfoRows();
                                    foreach (RunningWorkflowItemInstanceInfo rwiii in runningWorkflows)
                                    {
                                        m_WorkflowItemInstanceInfoRows.Add(rwiii);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // a reply without rows ends a typed query's wait
                            m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                        }
                    }
                    else
                    {
                        // a failed reply ends a typed query's wait
                        m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                        // The title comes from the resource strings and the message from the
                        // server, so the user sees the server's own reason.
                        var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                        var message = Response.ResponseErrorText;
                        // The list is title first, then message; RaiseReportErrorMessage receives
                        // both in that order.
                        List<string> messages = new List<string>()
                        {
                            { title },
                            { message }
                        };
                        RaiseReportErrorMessage(messages);
                    }
                }
            }
            catch (Exception ex)
            {
                // a reply that throws ends a typed query's wait too
                m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                // The exception is passed to ExceptionManager and not rethrown, so the callback
                // returns normally to its caller.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// Get all running tasks 
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetAllRunningTasksResponseAsync(GetAllRunningTasksResponseMessage Response)
        {
            // Same structure as the running-workflows reply, but for running tasks; every step
            // sits inside the try, so failures end in the catch.
            try
            {
                // Any exception thrown during validation is routed to the catch below.
                ValidateIncomingMessage(Response);
                // On a false result the error branch reports the server's text; the row lists are
                // left as they were.
                if (Response.ResponseResult)
                {
                    // Both the returned list and the shared row list must exist; if either is
                    // null, a successful reply changes neither list.
                    if (Response.RunningTasks != null && m_WorkflowItemInstanceInfoRows != null)
                    {
                        // Task rows use the same RunningWorkflowItemInstanceInfo type as workflow
                        // rows, so they share the same destination lists.
                        List<RunningWorkflowItemInstanceInfo> runningTasks = Response.RunningTasks;
                        // True means a typed query is waiting and the rows go to its list; false
                        // means they replace the shared rows.
                        if (m_WaitingForQueriedTypeWorkflowItemInstanceInfo)
                        {
                            foreach (RunningWorkflowItemInstanceInfo rwiii in runningTasks)
                            {
                                // Appended after any entries the typed-query list already holds.
                                m_QueriedTypeWorkflowItemInstanceInfo.Add(rwiii);
                            }
                            // Reset only after every task row is added, so a reader that waits for
                            // false sees the complete list.
                            m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                        }
                        else
                        {
                            // The lock on the row list keeps the clear and the refill together for
                            // other code that locks the same list.
                            lock (m_WorkflowItemInstanceInfoRows)
                            {
                                // The old rows are removed first, so after the loop the list holds
                                // only this reply's tasks.
                                ClearWorkflowItemInstanceInfoRows();
                                foreach (RunningWorkflowItemInstanceInfo rwiii in runningTasks)
                                {
                                    m_WorkflowItemInstanceInfoRows.Add(rwiii);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The error title is the same common resource string used by every handler in
                    // this class.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // The two-item list is passed on as title followed by the server's error text.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled and swallowed; the caller of this callback sees no exception.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetAllRunningProcessesResponseAsync(GetAllRunningProcessesResponseMessage Response)
        {
            // Third handler of the same kind, here for running processes; data flow and
            // destinations match the tasks reply.
            try
            {
                // A validation exception skips straight to the catch, leaving both lists
                // unchanged.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // A successful reply with no process list, or with no shared row list, changes
                    // nothing.
                    if (Response.RunningProcesses != null && m_WorkflowItemInstanceInfoRows != null)
                    {
                        // Processes arrive in the same row type, so they can fill the same lists
                        // as workflows and tasks.
                        List<RunningWorkflowItemInstanceInfo> runningProcesses = Response.RunningProcesses;
                        // The typed-query flag decides whether these rows answer a waiting query
                        // or refresh the shared list.
                        if (m_WaitingForQueriedTypeWorkflowItemInstanceInfo)
                        {
                            foreach (RunningWorkflowItemInstanceInfo rwiii in runningProcesses)
                            {
                                // Rows are appended in reply order after whatever the list held
                                // before.
                                m_QueriedTypeWorkflowItemInstanceInfo.Add(rwiii);
                            }
                            // Cleared after the loop, so a waiting reader never sees a partly
                            // filled list.
                            m_WaitingForQueriedTypeWorkflowItemInstanceInfo = false;
                        }
                        else
                        {
                            // Holding the row list's lock while clearing and refilling makes the
                            // replacement one step for other code that locks it.
                            lock (m_WorkflowItemInstanceInfoRows)
                            {
                                // The earlier rows are dropped before the new ones are added, so
                                // the list reflects only this reply.
                                ClearWorkflowItemInstanceInfoRows();
                                foreach (RunningWorkflowItemInstanceInfo rwiii in runningProcesses)
                                {
                                    m_WorkflowItemInstanceInfoRows.Add(rwiii);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A failed reply leaves both lists as they were and only reports the error.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised with the title first and the server's message second.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Any exception is handed to ExceptionManager and not rethrown.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }

        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void ModifyEventSubscriptionResponseAsync(ModifyEventSubscriptionResponseMessage Response)
        {
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForTaskResponseAsync(GetReportForTaskResponseMessage Response)
        {
            // Builds the task report and publishes it in m_ReportResults;
            // m_WaitingForTaskReportRequest is cleared after the try.
            try
            {
                // If validation throws, m_ReportResults is not replaced, but the waiting flag
                // below is still cleared.
                ValidateIncomingMessage(Response);
                // Only a successful reply replaces the stored report; on failure the previous
                // contents of m_ReportResults remain.
                if (Response.ResponseResult)
                {
                    // The items carry no keys, so position is the only way to tell them apart; for
                    // this report index 0 is the task, 1 the folders in its path and 2 the latest
                    // event. The add order must therefore stay as it is.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.Task);
                    arrayList.Add(Response.FoldersInTaskPath);
                    arrayList.Add(Response.LatestEvent);
                    arrayList.Add(Response.LatestAgentInfo);
                    arrayList.Add(Response.WorkflowInfos);
                    arrayList.Add(Response.AgentInfos);
                    arrayList.Add(Response.AgentGroupInfos);
                    // The list is assigned only after all seven items are added, so
                    // m_ReportResults never holds a partly built report.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // The error path reports the server's text and leaves m_ReportResults
                    // untouched.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised before the waiting flag is cleared below.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled and not rethrown, so control still reaches the flag reset.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // This sits outside the try, so it runs after a success, a reported failure or a
            // handled exception, and the waiting caller is released in each case.
            m_WaitingForTaskReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForProcessResponseAsync(GetReportForProcessResponseMessage Response)
        {
            // Builds the process report in the same seven-slot layout as the task report and
            // clears m_WaitingForProcessReportRequest after the try.
            try
            {
                // A validation exception leaves m_ReportResults as it was; the flag is still
                // cleared afterwards.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Slot 0 holds the process; slot 1 comes from FoldersInTaskPath, as in the
                    // task report; slots 2 to 6 follow the task report's order.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.Process);
                    arrayList.Add(Response.FoldersInTaskPath);
                    arrayList.Add(Response.LatestEvent);
                    arrayList.Add(Response.LatestAgentInfo);
                    arrayList.Add(Response.WorkflowInfos);
                    arrayList.Add(Response.AgentInfos);
                    arrayList.Add(Response.AgentGroupInfos);
                    // Published in one assignment after the list is complete.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // On failure the stored report is not replaced.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // The error reaches the user before the waiting flag is released.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Swallowed after handling, so the reset below still runs.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so any reply, failed or not, releases the waiting caller.
            m_WaitingForProcessReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForWorkflowResponseAsync(GetReportForWorkflowResponseMessage Response)
        {
            // Builds the workflow report, which has only four slots, and clears
            // m_WaitingForWorkflowReportRequest after the try.
            try
            {
                // If this throws, m_ReportResults keeps its old contents.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Four items: workflow, folders in its path, latest event, workflow infos.
                    // There are no agent slots, so index 3 here holds WorkflowInfos, while in the
                    // task report it holds LatestAgentInfo.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.Workflow);
                    arrayList.Add(Response.FoldersInWorkflowPath);
                    arrayList.Add(Response.LatestEvent);
                    arrayList.Add(Response.WorkflowInfos);
                    // Assigned only once all four items are in place.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // A failure reports the server's text and leaves the previous report stored.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised before the flag reset below.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled without rethrowing, so the reset still runs.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the waiting caller is released whatever the outcome.
            m_WaitingForWorkflowReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForTriggerResponseAsync(GetReportForTriggerResponseMessage Response)
        {
            // Builds the trigger report in the seven-slot layout shared with the task and process
            // reports and clears m_WaitingForTriggerReportRequest after the try.
            try
            {
                // A validation exception skips the report and goes to the catch.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Slot 0 is the trigger and slot 1 the folders in its path; the rest match the
                    // task report's order.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.Trigger);
                    arrayList.Add(Response.FoldersInTriggerPath);
                    arrayList.Add(Response.LatestEvent);
                    arrayList.Add(Response.LatestAgentInfo);
                    arrayList.Add(Response.WorkflowInfos);
                    arrayList.Add(Response.AgentInfos);
                    arrayList.Add(Response.AgentGroupInfos);
                    // Published in one step after all seven items are added.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // On failure nothing is stored and only the error is shown.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Title first, then the server's message.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled and swallowed.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so it is cleared after success, failure or a handled exception.
            m_WaitingForTriggerReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForAgentResponseAsync(GetReportForAgentResponseMessage Response)
        {
            // Builds the agent report, the longest layout here, and clears
            // m_WaitingForAgentReportRequest after the try.
            try
            {
                // If validation throws, m_ReportResults keeps its earlier value.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Ten items: agent, folders, latest task event, latest task info, latest
                    // trigger event, latest trigger info, then workflow, task, trigger and agent
                    // group infos. For example, index 4 is the latest trigger event.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.Agent);
                    arrayList.Add(Response.FoldersInAgentPath);
                    arrayList.Add(Response.LatestTaskEvent);
                    arrayList.Add(Response.LatestTaskInfo);
                    arrayList.Add(Response.LatestTriggerEvent);
                    arrayList.Add(Response.LatestTriggerInfo);
                    arrayList.Add(Response.WorkflowInfos);
                    arrayList.Add(Response.TaskInfos);
                    arrayList.Add(Response.TriggerInfos);
                    arrayList.Add(Response.AgentGroupInfos);
                    // Assigned after all ten items are added, so readers never see a shorter list
                    // from this reply.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // A failure leaves the stored report unchanged.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised before the waiting flag is released.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled and not rethrown.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so every path through the handler releases the waiting caller.
            m_WaitingForAgentReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForAgentGroupResponseAsync(GetReportForAgentGroupResponseMessage Response)
        {
            // Builds the agent group report and clears m_WaitingForAgentGroupReportRequest after
            // the try.
            try
            {
                // A throw here skips straight to the catch.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Five items: agent group, folders in its path, then workflow, task and
                    // trigger infos. It has no latest-event slot, so index 2 here is
                    // WorkflowInfos.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.AgentGroup);
                    arrayList.Add(Response.FoldersInAgentGroupPath);
                    arrayList.Add(Response.WorkflowInfos);
                    arrayList.Add(Response.TaskInfos);
                    arrayList.Add(Response.TriggerInfos);
                    // Published once all five items are in place.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // On failure the previous report remains stored.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised before the flag reset.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled and swallowed, so the reset below still runs.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the waiting caller is released on every outcome.
            m_WaitingForAgentGroupReportRequest = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void GetReportForUserResponseAsync(GetReportForUserResponseMessage Response)
        {
            // Builds the user report and clears m_WaitingForUserReportRequest after the try.
            try
            {
                // A validation exception skips the report.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Three items: user, folders in its path, user group infos.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    arrayList.Add(Response.User);
                    arrayList.Add(Response.FoldersInUserPath);
                    arrayList.Add(Response.UserGroupInfos);
                    // Assigned after the three items are added.
                    m_ReportResults = arrayList;
                }
                else
                {
                    // A failed reply shows the server's error and keeps the previous report.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // Raised before the flag reset.
                    RaiseReportErrorMessage(messages);
                }
            }
            catch (Exception ex)
            {
                // Handled without rethrowing.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so every path clears it.
            m_WaitingForUserReportRequest = false;
        }

        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void QueryDoesObjectExistResponseAsync(QueryDoesObjectExistResponseMessage Response)
        {
            // Stores the server's answer in m_DoesObjectExist and then clears
            // m_WaitingForNameCheck.
            try
            {
                // If this throws, m_DoesObjectExist is not written by this reply.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // The server's Result is copied as it is.
                    m_DoesObjectExist = Response.Result;
                }
                else
                {
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // Set to false on failure, so a waiter cannot read a true left over from an
                    // earlier check.
                    m_DoesObjectExist = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the name-check wait ends whatever happened above.
            m_WaitingForNameCheck = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void TrimLoggingTableResponseAsync(TrimLoggingTableResponseMessage Response)
        {
            // Reports the outcome of trimming the logging table and clears
            // m_WaitingForClearEvents.
            try
            {
                // A validation exception goes to the catch and leaves m_ClearEventsSuccessful
                // unchanged.
                ValidateIncomingMessage(Response);
                // The success branch does nothing, so m_ClearEventsSuccessful is written only when
                // the server reports a failure.
                if (Response.ResponseResult)
                {
                }
                else
                {
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // Written after the error is raised, so a waiter reading it afterwards sees
                    // false.
                    m_ClearEventsSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the wait ends on every path.
            m_WaitingForClearEvents = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void QueryDoTablesExistResponseAsync(QueryDoTablesExistResponseMessage Response)
        {
            // A step in the data-store setup sequence; success hands the reply to the pending
            // GetServerInfoResponseMethod callback, and failure ends the change.
            try
            {
                // A throw here skips both the callback and the failure handling and goes to the
                // catch.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // With no pending callback, a successful reply has no effect.
                    if (GetServerInfoResponseMethod != null)
                    {
                        // The callback is saved first so it can be compared after the call. If the
                        // callback sets a new GetServerInfoResponseMethod for the next step, the
                        // comparison below fails and the new one survives; if not, the field is
                        // cleared so the same callback cannot run twice.
                        GetServerInfoResponseDelegate method = GetServerInfoResponseMethod;
                        // The reply is passed as it is; the delegate accepts this reply type as
                        // well as the others below.
                        GetServerInfoResponseMethod(Response);
                        if (GetServerInfoResponseMethod == method) GetServerInfoResponseMethod = null;
                    }
                }
                else
                {
                    // On failure the pending callback is not invoked.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    // The error is shown before the data-store change is ended below.
                    RaiseReportErrorMessage(messages);
                    // A failed step ends the data-store change as unsuccessful.
                    ChangeDataStorePart4(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void CreateDatabaseTablesResponseAsync(CreateDatabaseTablesResponseMessage Response)
        {
            // Same one-shot callback hand-off as the table-existence reply, here after the tables
            // are created.
            try
            {
                // Validation runs first; a throw goes to the catch and calls neither the callback
                // nor ChangeDataStorePart4.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Nothing happens on success if no callback is pending.
                    if (GetServerInfoResponseMethod != null)
                    {
                        // Kept so that a callback that installs the next step's handler is not
                        // cleared below.
                        GetServerInfoResponseDelegate method = GetServerInfoResponseMethod;
                        GetServerInfoResponseMethod(Response);
                        // Cleared only if the callback left the field unchanged.
                        if (GetServerInfoResponseMethod == method) GetServerInfoResponseMethod = null;
                    }
                }
                else
                {
                    // A failed table creation is reported to the user.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // Passing null ends the data-store change as unsuccessful, as in the
                    // table-existence reply.
                    ChangeDataStorePart4(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void MigrateFromPreviousToCurrentDataStoreResponseAsync(MigrateFromPreviousToCurrentDataStoreResponseMessage Response)
        {
            // Same one-shot callback pattern, used after the data store is migrated.
            try
            {
                // A validation exception skips the callback and the failure step.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Runs the pending step only if one is registered.
                    if (GetServerInfoResponseMethod != null)
                    {
                        // The saved copy tells apart a callback that stays registered from one
                        // that installed a successor.
                        GetServerInfoResponseDelegate method = GetServerInfoResponseMethod;
                        GetServerInfoResponseMethod(Response);
                        // Reset only when the field still points to the callback just run.
                        if (GetServerInfoResponseMethod == method) GetServerInfoResponseMethod = null;
                    }
                }
                else
                {
                    // The server's migration error text is reported.
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // Ends the data-store change with null after the error is shown.
                    ChangeDataStorePart4(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void TestConnectionToDataStoreResponseAsync(TestConnectionToDataStoreResponseMessage Response)
        {
            // Stores whether the data-store connection test passed and then clears
            // m_WaitingForTestConnection.
            try
            {
                // A throw here leaves m_ConnectionValid as this reply found it.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // The server's Result becomes the stored verdict.
                    m_ConnectionValid = Response.Result;
                }
                else
                {
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // A failed reply counts as an invalid connection.
                    m_ConnectionValid = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the test's wait always ends once this line is reached.
            m_WaitingForTestConnection = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void ValidateItemPermissionResponseAsync(ValidateItemPermissionResponseMessage Response)
        {
            // Stores the item permission verdict and then clears
            // m_WaitingForItemOperationValidation.
            try
            {
                // If validation throws, m_ItemOperationValidated is not written by this reply.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Copied from the server's Result.
                    m_ItemOperationValidated = Response.Result;
                }
                else
                {
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // Set to false on failure, so a failed check never leaves an earlier true in
                    // place.
                    m_ItemOperationValidated = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so every path ends the wait.
            m_WaitingForItemOperationValidation = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void ValidateSystemPermissionResponseAsync(ValidateSystemPermissionResponseMessage Response)
        {
            // Stores the system permission verdict and then clears
            // m_WaitingForSystemOperationValidation.
            try
            {
                // A throw here skips both assignments below.
                ValidateIncomingMessage(Response);
                if (Response.ResponseResult)
                {
                    // Copied from the server's Result.
                    m_SystemOperationValidated = Response.Result;
                }
                else
                {
                    var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                    var message = Response.ResponseErrorText;
                    List<string> messages = new List<string>()
                    {
                        { title },
                        { message }
                    };
                    RaiseReportErrorMessage(messages);
                    // A failed reply is treated as not permitted.
                    m_SystemOperationValidated = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
            // Outside the try, so the wait ends on every path.
            m_WaitingForSystemOperationValidation = false;
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void QueryScheduleForecastResponseAsync(QueryScheduleForecastResponseMessage Response)
        {
            // A null reply is the signal that reporting has finished; it raises the finished event
            // instead of being processed.
            if (Response != null)
            {
                try
                {
                    // A non-null reply is validated first; a throw goes to the catch.
                    ValidateIncomingMessage(Response);
                    // Replies that IsReportingMessage accepts are handled there and end this
                    // handler early.
                    if (IsReportingMessage(Response))
                        return;
                    // Both branches are empty, so other non-null replies have no effect beyond
                    // validation.
                    if (Response.ResponseResult)
                    {
                    }
                    else
                    {
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }
            else
            {
                // A new, empty EventArgs is passed; the event carries no reply data.
                RaiseReportsExecutionEventConstructsFinished(new EventArgs());
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void QueryMessageQueueResponseAsync(QueryMessageQueueResponseMessage Response)
        {
            // A null reply skips processing but still reaches the re-query below.
            if (Response != null)
            {
                try
                {
                    // A validation exception is handled here, and the re-query below still runs.
                    ValidateIncomingMessage(Response);
                    // A successful reply needs no action here; only failures are reported.
                    if (Response.ResponseResult)
                    {
                    }
                    else
                    {
                        // The server's queue error text is reported with the common error title.
                        var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                        var message = Response.ResponseErrorText;
                        List<string> messages = new List<string>()
                        {
                            { title },
                            { message }
                        };
                        // Raised inside the first try, so an exception here still lets the
                        // re-query run.
                        RaiseReportErrorMessage(messages);
                    }
                }
                catch (Exception ex)
                {
                    // Handled and swallowed; the method continues to the re-query.
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }
            else
            {
            }
            // A second, separate try means a failing re-query is handled on its own, after the
            // reply has been dealt with.
            try
            {
                // One second, the minimum gap between two queue checks.
                TimeSpan timeSpan = new TimeSpan(0, 0, 1);
                // Waits in 50 ms steps until a second has passed since m_LastCheckedMessageQueue,
                // blocking the thread that delivered the reply. For example, a check made 300 ms
                // ago leads to about 14 sleeps. The field is compared with DateTime.UtcNow, so it
                // is expected to hold a UTC time.
                while (DateTime.UtcNow - m_LastCheckedMessageQueue < timeSpan)
                    Thread.Sleep(50);
                // The queue is queried again only while connected; otherwise nothing more is sent
                // from here.
                if (m_CurrentConnection.Connected)
                    QueryMessageQueue();
                else
                {
                }
            }
            catch (Exception ex)
            {
                // Any exception from the wait or the query is handled and not rethrown.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Response"></param>
        public void SearchResponseAsync(SearchResponseMessage Response)
        {
            // A null reply is ignored: no event and no error.
            if (Response != null)
            {
                try
                {
                    // A validation exception goes to the catch, and no results are raised.
                    ValidateIncomingMessage(Response);
                    if (Response.ResponseResult)
                    {
                        // Response.Results is placed in the event args' List as it is; this code
                        // makes no copy.
                        RaiseSearchResultsReceived(new SearchResultsEventArgs() { List = Response.Results });
                    }
                    else
                    {
                        // A failed search reports the server's error text instead of raising
                        // results.
                        var title = BelveNex.Resources.SMC.OperationManager.R.CommonGeneralErrorWindowTitle;
                        var message = Response.ResponseErrorText;
                        List<string> messages = new List<string>()
                        {
                            { title },
                            { message }
                        };
                        RaiseReportErrorMessage(messages);
                    }
                }
                catch (Exception ex)
                {
                    // Handled and not rethrown.
                    ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
                }
            }
        }
        /// <summary>
        /// asyncronous callback
        /// </summary>
        /// <param name="Request"></param>
        public void NotifyOfAgentEventRequestAsync(NotifyOfAgentEventRequestMessage Request)
        {
            // Reacts to agent notifications sent by the server; exceptions from any branch end in
            // the catch.
            try
            {
                // There is no default case, so event types not listed here are ignored.
                switch (Request.AgentEvent)
                {
                    // A new agent resyncs the agent data and then requests folder contents.
                    case AgentEventType.Added:
                        {
                            SyncAgents();
                            RaiseFolderContentsQueryRequested();
                            break;
                        }
                    case AgentEventType.BecameAvailable:
                        {
                            // Scans m_ConnectedAgents by AgentID; if the agent is already listed,
                            // nothing more is done.
                            bool agentConnected = false;
                            foreach (ConnectionInformation ci in m_ConnectedAgents)
                            {
                                if (ci.AgentID == Request.AgentID)
                                {
                                    agentConnected = true;
                                    break;
                                }
                            }
                            if (!agentConnected)
                            {
                                // Requests the connected-agent list; m_WaitingForConnectedAgents
                                // is polled below until it is cleared.
                                GetConnectedAgents();
                                // While that request is outstanding, the agent with a matching ID
                                // in m_AvailableAgents is looked up.
                                foreach (AgentConstruct ac in m_AvailableAgents)
                                {
                                    if (ac.ID == Request.AgentID)
                                    {
                                        // Only agents of the BelvenexAgent type are marked as
                                        // upgrading. The loop stops at the first match on ID.
                                        if (ac.AgentType==AgentType.BelvenexAgent)
                                        {
                                            ac.AgentUpgradeStep = AgentUpgradeStep.Upgrading;
                                            break;
                                        }
                                    }
                                }
                                // Sleeps in 10 ms steps until the connected-agent reply clears the
                                // flag, blocking this thread, so the reload below uses the
                                // refreshed list.
                                while (m_WaitingForConnectedAgents)
                                    Thread.Sleep(10);
                                // Raised only after the wait, and only when the agent was not
                                // already connected.
                                RaiseListContentsReloaded(string.Empty, false, ListType.Agents);
                            }
                            break;
                        }
                    case AgentEventType.BecameUnavailable:
                        {
                            // Matches are collected first and removed in a second loop, since
                            // removing items while the standard collections are being enumerated
                            // by foreach throws.
                            var removeMe = new List<ConnectionInformation>();
                            foreach (ConnectionInformation ci in m_ConnectedAgents)
                            {
                                // The break stops at the first entry with this AgentID, so at most
                                // one entry is removed.
                                if (ci.AgentID == Request.AgentID)
                                {
                                    removeMe.Add(ci);
                                    break;
                                }
                            }
                            foreach (ConnectionInformation ci in removeMe)
                                m_ConnectedAgents.Remove(ci);
                            // Raised even when no entry matched and the list is unchanged.
                            RaiseListContentsReloaded(string.Empty, false, ListType.Agents);
                            break;
                        }
                    case AgentEventType.ErrorMessage:
                        {
                            // Passes the event type, agent ID and message text on to subscribers;
                            // no local state changes.
                            RaiseAgentEventReceived(Request.AgentEvent, Request.AgentID, Request.Message);
                            break;
                        }
                    // Both group events share one path: resync the agents, then reload the agent
                    // list.
                    case AgentEventType.GroupAdded:
                    case AgentEventType.GroupRemoved:
                        {
                            SyncAgents();
                            // Unlike the other reloads, which pass string.Empty, this one passes
                            // the request's AgentID as the first argument.
                            RaiseListContentsReloaded(Request.AgentID, false, ListType.Agents);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Handled and not rethrown, so a failing event does not stop later notifications
                // from reaching this method.
                ExceptionManager.HandleException("Belvenex Management Console 2022", ex);
            }
        }
        #endregion
    }
}
