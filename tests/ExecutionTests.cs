/*
 * Tests OperationManager's run and execution-control calls, its running-instance grid, and its
 * handlers for server pushes. Most tests start from Subscribed, which sets the hosted BpaService's
 * step time and subscribes the manager to the event streams. They then start runs and wait for
 * ExecutionEventLogged notices, for rows in WorkflowItemInstanceInfoRows, or for answers to server
 * queries. Long step times keep a run alive while it is stopped, paused or queried. The push tests
 * build messages with Info and Notice and call the manager's handlers directly on a StandIn
 * created with false, then check the grid row by row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.SMC.GUI.Constructs;
using BelveNex.SMC.Managers;
using BpaServer;
using Xunit;
using Status = BelveNex.Constructs.v11.WorkFlowItemExecutionStatus;

namespace BelveNex.SMC.Tests
{
    /// <summary>Running, execution control, the running-instance grid and the server pushes.</summary>
    public class ExecutionTests
    {
        /// <summary>
        /// The workflow runs CopyFiles before SendReport, as the resume test shows: after a stop at
        /// SendReport, the resumed run never touches CopyFiles.
        /// </summary>
        private const string DailyReport = "{5EED0000-0000-4000-8000-000000000013}";
        private const string CopyFiles = "{5EED0000-0000-4000-8000-000000000021}", SendReport = "{5EED0000-0000-4000-8000-000000000022}";
        /// <summary>
        /// The agent that the pushed agent events below refer to.
        /// </summary>
        private const string Agent01 = "{5EED0000-0000-4000-8000-000000000051}";

        #region Helpers

        /// <summary>A logged-in stand-in whose runs take StepMilliseconds a step, subscribed to the event streams.</summary>
        private static StandIn Subscribed(int StepMilliseconds = 300)
        {
            StandIn standIn = new StandIn();
            ((BpaService)standIn.Host.SingletonInstance).StepMilliseconds = StepMilliseconds;
            // Subscribes the manager before any run starts, so the notices of a run reach the
            // manager's events.
            standIn.Manager.UpdateLoggingSubscriptions();
            return standIn;
        }

        private static List<RunningWorkflowItemInstanceInfo> Notices(OperationManager Manager)
        {
            // Each add and each read through Seen takes a lock on this list, since notices keep
            // arriving while the test reads it.
            List<RunningWorkflowItemInstanceInfo> notices = new List<RunningWorkflowItemInstanceInfo>();
            // A copy: later notices update the row object that the first notice put in the grid.
            Manager.ExecutionEventLogged += i => { lock (notices) notices.Add(new RunningWorkflowItemInstanceInfo { ConstructID = i.ConstructID, ConstructType = i.ConstructType, Status = i.Status, EndedAt = i.EndedAt }); };
            return notices;
        }

        /// <summary>
        /// True when any collected notice for ConstructID satisfies Condition; it reads under the
        /// same lock the collecting handler uses.
        /// </summary>
        private static bool Seen(List<RunningWorkflowItemInstanceInfo> Notices, string ConstructID, Func<RunningWorkflowItemInstanceInfo, bool> Condition)
        {
            lock (Notices)
                return Notices.Any(n => n.ConstructID == ConstructID && Condition(n));
        }

        private static bool Ended(RunningWorkflowItemInstanceInfo Notice)
        {
            // Open runs carry DateTime.MinValue in EndedAt, as Info shows, so only times past its
            // first year count as ended: MinValue gives false and DateTime.UtcNow gives true.
            return Notice.EndedAt > DateTime.MinValue.AddYears(1);
        }

        /// <summary>Waits for the grid row of a running construct.</summary>
        private static RunningWorkflowItemInstanceInfo Row(OperationManager Manager, string ConstructID, ConstructType Type, Status? Status = null)
        {
            RunningWorkflowItemInstanceInfo row = null;
            // Polls the grid under its own lock until a row with this ID and type appears, also
            // requiring the given state when one is passed; a null Status matches any state.
            StandIn.Until(() =>
            {
                lock (Manager.WorkflowItemInstanceInfoRows)
                    row = Manager.WorkflowItemInstanceInfoRows.FirstOrDefault(r => r.ConstructID == ConstructID && r.ConstructType == Type && (Status == null || r.Status == Status));
                return row != null;
            }, "the grid row of " + ConstructID);
            return row;
        }

        /// <summary>The server's row of a running construct in the given state, or null.</summary>
        private static RunningWorkflowItemInstanceInfo Running(OperationManager Manager, string ConstructID, Status Status)
        {
            // Asks the server for workflow-instance info and takes the first row with this ID and
            // state; Within returns the query's list.
            return StandIn.Within(() => Manager.QueryCurrentlyExecutingInstances(ServerInfoTypes.WorkflowInstanceInfo)).FirstOrDefault(r => r.ConstructID == ConstructID && r.Status == Status);
        }

        private static RunningWorkflowItemInstanceInfo Info(string ItemInstanceID, Status Status, bool Ended = false)
        {
            // Always a CopyFiles task row in workflow instance W1; only the item instance ID and
            // the state vary, and Ended sets EndedAt to the current time instead of MinValue.
            return new RunningWorkflowItemInstanceInfo
            {
                ConstructType = ConstructType.Task, WorkflowInstanceID = "W1", WorkflowItemInstanceID = ItemInstanceID, ConstructID = CopyFiles,
                Status = Status, EndedAt = Ended ? DateTime.UtcNow : DateTime.MinValue
            };
        }

        private static NotifyOfExecutionEventLoggedRequestMessage Notice(RunningWorkflowItemInstanceInfo Info)
        {
            // Wraps the row in the push message the manager's handler takes.
            return new NotifyOfExecutionEventLoggedRequestMessage { Info = Info };
        }

        #endregion

        #region Running

        [Fact]
        public void RunWorkflowsByIDsRunsTheWorkflowToItsEnd()
        {
            using (StandIn standIn = Subscribed())
            {
                List<RunningWorkflowItemInstanceInfo> notices = Notices(standIn.Manager);
                List<MetricsDataConstruct> metrics = new List<MetricsDataConstruct>();
                List<GeneralEventConstruct> events = new List<GeneralEventConstruct>();
                bool finished = false;
                standIn.Manager.ReportMetricsRefreshed += m => { lock (metrics) metrics.Add(m); };
                standIn.Manager.GeneralEventLogged += e => { lock (events) events.Add(e); };
                standIn.Manager.CommandLineFinished += () => finished = true;
                // After the start, the test waits for several things: the workflow's own Succeeded
                // end notice, a Running notice for its CopyFiles task, CommandLineFinished
                // together with an empty grid, metrics showing one lifetime workflow instance, and
                // at least one general event.
                standIn.Manager.RunWorkflowsByIDs(new ArrayList { DailyReport });
                StandIn.Until(() => Seen(notices, DailyReport, n => Ended(n) && n.Status == Status.Succeeded), "the end of the workflow");
                Assert.True(Seen(notices, CopyFiles, n => n.ConstructType == ConstructType.Task && n.Status == Status.Running));
                StandIn.Until(() => finished && standIn.Manager.WorkflowItemInstanceInfoRows.Count == 0, "CommandLineFinished and an empty grid");
                StandIn.Until(() => { lock (metrics) return metrics.Any(m => m.LifetimeWorkflowInstanceCount == 1); }, "the metrics of the run");
                StandIn.Until(() => { lock (events) return events.Count > 0; }, "a general event");
                Assert.Empty(standIn.Errors);
            }
        }

        [Fact]
        public void ResumeFailedWorkflowStartsAtTheStepThatFailed()
        {
            // One-second steps leave time to stop the run while SendReport is in the grid.
            using (StandIn standIn = Subscribed(1000))
            {
                OperationManager manager = standIn.Manager;
                List<RunningWorkflowItemInstanceInfo> notices = Notices(manager);
                // Resuming before any run has failed is refused with exactly one error.
                manager.ResumeFailedWorkflow(DailyReport);
                StandIn.Until(() => standIn.Errors.Count == 1, "the refusal to resume a workflow that has not failed");
                manager.RunWorkflowsByIDs(new ArrayList { DailyReport });
                // Stopping the run at SendReport ends the workflow as Failed, with CopyFiles
                // already done.
                manager.StopObjectExecution(Row(manager, SendReport, ConstructType.Task));
                StandIn.Until(() => Seen(notices, DailyReport, n => Ended(n) && n.Status == Status.Failed), "the end of the stopped run");
                // Cleared so that only notices from the resumed run are checked.
                lock (notices)
                    notices.Clear();
                manager.ResumeFailedWorkflow(DailyReport);
                StandIn.Until(() => Seen(notices, DailyReport, n => Ended(n) && n.Status == Status.Succeeded), "the end of the resumed run");
                // The resumed run reaches SendReport's end and has no CopyFiles notice at all.
                Assert.True(Seen(notices, SendReport, Ended));
                Assert.False(Seen(notices, CopyFiles, n => true));
            }
        }

        [Fact]
        public void RunTasksRunsKnownTasksAndReportsUnknownOnes()
        {
            using (StandIn standIn = Subscribed())
            {
                List<RunningWorkflowItemInstanceInfo> notices = Notices(standIn.Manager);
                // One known task and one unknown ID: the known task runs to its end, and the
                // unknown one gives exactly one error whose title, at index 0, is the task-start
                // error title from the resources.
                standIn.Manager.RunTasks(new ArrayList { CopyFiles, "{5EED0000-0000-4000-8000-0000000000FF}" });
                StandIn.Until(() => Seen(notices, CopyFiles, n => n.ConstructType == ConstructType.Task && Ended(n)), "the end of the task");
                StandIn.Until(() => standIn.Errors.Count == 1, "the error for the unknown task");
                Assert.Equal(Resources.SMC.OperationManager.R.TaskStartErrorTitle, standIn.Errors[0][0]);
            }
        }

        #endregion

        #region Execution control

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StopObjectExecutionEndsTheRunEarly(bool Workflow)
        {
            // 60-second steps keep the run in the grid until it is stopped.
            using (StandIn standIn = Subscribed(60000))
            {
                List<RunningWorkflowItemInstanceInfo> notices = Notices(standIn.Manager);
                if (Workflow)
                    standIn.Manager.RunWorkflowsByIDs(new ArrayList { DailyReport });
                else
                    standIn.Manager.RunTasks(new ArrayList { CopyFiles });
                // Either the workflow's own row or the task's row is stopped, depending on the
                // case.
                RunningWorkflowItemInstanceInfo row = Row(standIn.Manager, Workflow ? DailyReport : CopyFiles, Workflow ? ConstructType.Workflow : ConstructType.Task);
                standIn.Manager.StopObjectExecution(row);
                // A stopped run still sends an ended notice, but not with Succeeded.
                StandIn.Until(() => Seen(notices, row.ConstructID, n => Ended(n) && n.Status != Status.Succeeded), "the end of the stopped run");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChangeObjectExecutionPausesARunningItemAndResumesAWaitingOne(bool Workflow)
        {
            using (StandIn standIn = Subscribed(60000))
            {
                OperationManager manager = standIn.Manager;
                string id = Workflow ? DailyReport : CopyFiles;
                ConstructType type = Workflow ? ConstructType.Workflow : ConstructType.Task;
                if (Workflow)
                    manager.RunWorkflowsByIDs(new ArrayList { DailyReport });
                else
                    manager.RunTasks(new ArrayList { CopyFiles });
                // ChangeObjectExecution on a Running row pauses it, and the server then reports
                // the row as Waiting; the same call on that Waiting row resumes it.
                manager.ChangeObjectExecution(Row(manager, id, type, Status.Running));
                RunningWorkflowItemInstanceInfo waiting = null;
                // waiting is assigned inside the condition so the row that was found can be passed
                // back to the manager.
                StandIn.Until(() => (waiting = Running(manager, id, Status.Waiting)) != null, "the paused run");
                StandIn.Within(() => manager.ChangeObjectExecution(waiting));
                StandIn.Until(() => Running(manager, id, Status.Running) != null, "the resumed run");
                Assert.Empty(standIn.Errors);
            }
        }

        #endregion

        #region Running-instance grid

        [Fact]
        public void QueryCurrentlyExecutingInstancesRefillsTheGrid()
        {
            using (StandIn standIn = Subscribed(60000))
            {
                OperationManager manager = standIn.Manager;
                manager.RunWorkflowsByIDs(new ArrayList { DailyReport });
                // The CopyFiles row shows the grid has been filled. After RemoveAllExecutionEvents
                // empties it, the query fills it again with the workflow row and its task row, two
                // rows in all.
                Row(manager, CopyFiles, ConstructType.Task);
                manager.RemoveAllExecutionEvents();
                manager.QueryCurrentlyExecutingInstances();
                Row(manager, DailyReport, ConstructType.Workflow);
                Assert.Equal(2, manager.WorkflowItemInstanceInfoRows.Count);
            }
        }

        [Fact]
        public void QueryCurrentlyExecutingInstancesByTypeReturnsTheRunningRows()
        {
            using (StandIn standIn = Subscribed(60000))
            {
                standIn.Manager.RunTasks(new ArrayList { CopyFiles });
                Row(standIn.Manager, CopyFiles, ConstructType.Task);
                // The InstanceCount query returns the running task's row, and the grid keeps its
                // single row rather than gaining a second one.
                List<RunningWorkflowItemInstanceInfo> rows = StandIn.Within(() => standIn.Manager.QueryCurrentlyExecutingInstances(ServerInfoTypes.InstanceCount));
                Assert.Equal(CopyFiles, rows.Single().ConstructID);
                Assert.Single(standIn.Manager.WorkflowItemInstanceInfoRows);
            }
        }

        [Fact]
        public void RefusedQueryByTypeReturnsAndReportsTheError()
        {
            using (StandIn standIn = new StandIn(true, "wrong"))
            {
                // With the connection not open, the query returns an empty list and one error is
                // reported.
                Assert.Empty(StandIn.Within(() => standIn.Manager.QueryCurrentlyExecutingInstances(ServerInfoTypes.InstanceCount)));
                StandIn.Until(() => standIn.Errors.Count == 1, "the error report");
            }
        }

        [Fact]
        public void RemoveAllExecutionEventsKeepsOnlyStuckRows()
        {
            using (StandIn standIn = new StandIn(false))
            {
                // Three rows are pushed straight to the handler; removing all execution events
                // leaves only the Stuck row, I2.
                standIn.Manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I1", Status.Running)));
                standIn.Manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I2", Status.Stuck)));
                standIn.Manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I3", Status.Waiting)));
                standIn.Manager.RemoveAllExecutionEvents();
                Assert.Equal("I2", standIn.Manager.WorkflowItemInstanceInfoRows.Single().WorkflowItemInstanceID);
            }
        }

        [Fact]
        public void QueryMessageQueuePollsOnAndOnForTheDesignerOnly()
        {
            using (StandIn standIn = new StandIn())
            {
                // For the StandIn's manager, QueryMessageQueue leaves the private check time
                // unchanged.
                DateTime before = LastChecked(standIn.Manager);
                standIn.Manager.QueryMessageQueue();
                Assert.Equal(before, LastChecked(standIn.Manager));

                // A second manager of type WFD logs in on the same port; Init comes before the
                // connection, and SystemReady marks the end of the login.
                OperationManager designer = new OperationManager(UIInterfaceType.WFD);
                designer.Init();
                bool ready = false;
                designer.SystemReady += id => ready = true;
                designer.CreateAndOpenNewConnection("localhost:" + standIn.Port, StandIn.User, StandIn.Password);
                StandIn.Until(() => ready, "the designer's login");
                try
                {
                    // After a single call the check time keeps advancing, by more than 500 ms past
                    // its first reading, so the query keeps polling on its own.
                    designer.QueryMessageQueue();
                    DateTime first = LastChecked(designer);
                    StandIn.Until(() => LastChecked(designer) > first.AddMilliseconds(500), "the next poll");
                }
                finally
                {
                    // Runs even when the wait fails, because this manager is not covered by the
                    // StandIn's using block.
                    designer.PrepForClosing();
                }
            }
        }

        private static DateTime LastChecked(OperationManager Manager)
        {
            // Reads the private m_LastCheckedMessageQueue by reflection.
            return (DateTime)typeof(OperationManager).GetField("m_LastCheckedMessageQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);
        }

        #endregion

        #region Pushes

        [Fact]
        public void ExecutionNoticesAddUpdateAndRemoveRowsOnce()
        {
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                int logged = 0, started = 0, ended = 0;
                manager.ExecutionEventLogged += i => logged++;
                manager.ExecutionEventLoggingStarted += () => started++;
                manager.ExecutionEventLoggingEnded += () => ended++;
                NotifyOfExecutionEventLoggedRequestMessage first = Notice(Info("I1", Status.Running));
                // The same notice is pushed twice, but only one row is added and
                // ExecutionEventLogged is raised once.
                manager.NotifyOfExecutionEventLoggedRequestAsync(first);
                manager.NotifyOfExecutionEventLoggedRequestAsync(first);
                Assert.Equal(Status.Running, manager.WorkflowItemInstanceInfoRows.Single().Status);
                Assert.Equal(1, logged);

                // Same row, a state that has not ended: the row stays and is updated.
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I1", Status.Waiting)));
                Assert.Equal(Status.Waiting, manager.WorkflowItemInstanceInfoRows.Single().Status);

                // A final state leaves, with or without an end time; an ended notice for an unknown row adds nothing.
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I1", Status.Failed)));
                Assert.Empty(manager.WorkflowItemInstanceInfoRows);
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I2", Status.Running)));
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I2", Status.Succeeded, true)));
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(Info("I9", Status.Succeeded, true)));
                Assert.Empty(manager.WorkflowItemInstanceInfoRows);
                // Seven notices were pushed; the repeated first one raises none of the three
                // events, so each count is 6.
                Assert.Equal(new[] { 6, 6, 6 }, new[] { logged, started, ended });
            }
        }

        [Fact]
        public void WorkflowNoticesMatchRowsByInstance()
        {
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                // The two notices share WorkflowInstanceID W1 but differ in item instance ID, and
                // the ended one still removes the row, so workflow rows are matched on the
                // workflow instance.
                RunningWorkflowItemInstanceInfo head = Info("H1", Status.Running);
                head.ConstructType = ConstructType.Workflow;
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(head));
                RunningWorkflowItemInstanceInfo end = Info("H2", Status.Succeeded, true);
                end.ConstructType = ConstructType.Workflow;
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(end));
                Assert.Empty(manager.WorkflowItemInstanceInfoRows);

                // Other construct types touch no row but are still passed on.
                RunningWorkflowItemInstanceInfo other = Info("P1", Status.Running);
                other.ConstructType = ConstructType.Process;
                bool logged = false;
                manager.ExecutionEventLogged += i => logged = true;
                manager.NotifyOfExecutionEventLoggedRequestAsync(Notice(other));
                Assert.Empty(manager.WorkflowItemInstanceInfoRows);
                Assert.True(logged);
            }
        }

        [Fact]
        public void AgentEventsResyncTheAgentListsOrArePassedOn()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                List<string> reloaded = new List<string>();
                string error = null;
                // Records only reloads of the agent list, keeping the ID each reload carries.
                manager.ListContentsReloaded += (id, rename, type) => { if (type == ListType.Agents) lock (reloaded) reloaded.Add(id); };
                manager.AgentEventReceived += (type, id, text) => error = type + " " + id + " " + text;
                // Creating a group under the agent-groups root reloads the agent list with the new
                // group's non-empty ID, which AgentGroups then contains.
                manager.CreateNewAgentGroup(BpaStore.AgentGroupsRootID);
                StandIn.Until(() => { lock (reloaded) return reloaded.Any(id => id != ""); }, "the reload after the group was added");
                Assert.Contains(manager.AgentGroups, g => g.ID == reloaded.Single());

                // BecameUnavailable removes the agent from ConnectedAgents and BecameAvailable
                // brings it back; each one reloads the agent list with an empty ID, which gives
                // the two empty entries after the group's reload.
                manager.NotifyOfAgentEventRequestAsync(new NotifyOfAgentEventRequestMessage { AgentEvent = AgentEventType.BecameUnavailable, AgentID = Agent01 });
                Assert.DoesNotContain(manager.ConnectedAgents, c => c.AgentID == Agent01);
                StandIn.Within(() => manager.NotifyOfAgentEventRequestAsync(new NotifyOfAgentEventRequestMessage { AgentEvent = AgentEventType.BecameAvailable, AgentID = Agent01 }));
                Assert.Contains(manager.ConnectedAgents, c => c.AgentID == Agent01);
                Assert.Equal(new[] { "", "" }, reloaded.Skip(1));

                // An ErrorMessage event is passed to AgentEventReceived with its type, agent ID
                // and text.
                manager.NotifyOfAgentEventRequestAsync(new NotifyOfAgentEventRequestMessage { AgentEvent = AgentEventType.ErrorMessage, AgentID = Agent01, Message = "Lost" });
                Assert.Equal("ErrorMessage " + Agent01 + " Lost", error);
            }
        }

        [Fact]
        public void VariablesChangedReachesHandleVariablesChanged()
        {
            // The probe needs no connection: the push hands its Base64 text unchanged to
            // HandleVariablesChanged.
            VariablesProbe probe = new VariablesProbe();
            probe.NotifyOfVariablesChangedRequestAsync(new NotifyOfVariablesChangedRequestMessage { VariableDataBase64Serialization = "dmFy" });
            Assert.Equal("dmFy", probe.Variables);
        }

        /// <summary>
        /// A CommandLine manager whose HandleVariablesChanged override keeps the text it receives,
        /// so the test can read it back.
        /// </summary>
        private class VariablesProbe : OperationManager
        {
            public string Variables;

            public VariablesProbe() : base(UIInterfaceType.CommandLine)
            {
            }

            protected override void HandleVariablesChanged(string Base64Serialization)
            {
                Variables = Base64Serialization;
            }
        }

        #endregion
    }
}
