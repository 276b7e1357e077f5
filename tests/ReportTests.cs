/*
 * Checks OperationManager's object reports and its paged event queries against a StandIn server.
 * Object reports return an ArrayList and are compared by slot count. Event queries are started
 * with a page size and answer through a Received event per page and a Finished event at the end.
 * Record turns those events into strings such as "executed 2" or "log end", and Of filters them by
 * prefix, so a test can assert the exact page sequence. AddEvents fills the store directly under
 * its lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Constructs.v11;
using BelveNex.SMC.GUI;
using BelveNex.SMC.Managers;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Object reports and the paged report queries.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Task and workflow IDs held in the StandIn repository.
        /// </summary>
        private const string Task = "{5EED0000-0000-4000-8000-000000000021}", Workflow = "{5EED0000-0000-4000-8000-000000000013}";

        private static BpaStore Store(StandIn StandIn)
        {
            return ((BpaService)StandIn.Host.SingletonInstance).Store;
        }

        /// <summary>Gives the store Count execution events and Count log events, and nothing else to page.</summary>
        private static void AddEvents(StandIn StandIn, int Count)
        {
            BpaStore store = Store(StandIn);
            // GeneralEvents is cleared first. Each pass of the loop then adds one log event and
            // one execution event for Task.
            lock (store)
            {
                store.GeneralEvents.Clear();
                for (int i = 0; i < Count; i++)
                {
                    // Each row index comes from NextRow, which is what lets
                    // EventPagesFollowUntilAShortPage count distinct RowIndex values.
                    store.GeneralEvents.Add(new GeneralEventConstruct { RowIndex = store.NextRow() });
                    store.ExecutionEvents.Add(new BpaRun { ConstructID = Task, AgentID = "", Event = new ExecutionEventConstruct { RowIndex = store.NextRow() } });
                }
            }
        }

        /// <summary>Records the report events of a manager by name, with the size of each page.</summary>
        private static List<string> Record(OperationManager Manager)
        {
            List<string> seen = new List<string>();
            // Both the handlers and the test touch seen, so every add here and every read in Of
            // takes its lock.
            Action<string> add = what => { lock (seen) seen.Add(what); };
            // Only the page size is kept, so "executed 2" stands for one page of two events.
            Manager.ReportsExecutionEventConstructsReceived += (s, e) => add("executed " + ((ExecutionQueryEventArgs)e).Events.Count);
            Manager.ReportsGeneralEventConstructsReceived += (s, e) => add("log " + ((GeneralQueryEventArgs)e).Events.Count);
            Manager.ReportsExecutionEventConstructsFinished += (s, e) => add("executed end");
            Manager.ReportsGeneralEventConstructsFinished += (s, e) => add("log end");
            return seen;
        }

        /// <summary>
        /// Matches by prefix. "executed" picks the pages and the end of execution queries, and ""
        /// returns every entry.
        /// </summary>
        private static List<string> Of(List<string> Seen, string Kind)
        {
            lock (Seen)
                return Seen.Where(x => x.StartsWith(Kind)).ToList();
        }

        [Fact]
        public void ObjectReportsFillTheirSlots()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager m = standIn.Manager;
                // Each pair is the expected slot count of a report and the call that fetches it,
                // for example 4 for a workflow and 10 for an agent. The user report takes the
                // first stored user's ID, since users have no fixed ID here.
                var reports = new List<Tuple<int, Func<ArrayList>>>
                {
                    Tuple.Create(4, (Func<ArrayList>)(() => m.GetWorkflowReport(Workflow))),
                    Tuple.Create(7, (Func<ArrayList>)(() => m.GetTaskReport(Task))),
                    Tuple.Create(7, (Func<ArrayList>)(() => m.GetProcessReport("{5EED0000-0000-4000-8000-000000000041}"))),
                    Tuple.Create(7, (Func<ArrayList>)(() => m.GetTriggerReport("{5EED0000-0000-4000-8000-000000000031}"))),
                    Tuple.Create(10, (Func<ArrayList>)(() => m.GetAgentReport("{5EED0000-0000-4000-8000-000000000051}"))),
                    Tuple.Create(5, (Func<ArrayList>)(() => m.GetAgentGroupReport("{5EED0000-0000-4000-8000-000000000061}"))),
                    Tuple.Create(3, (Func<ArrayList>)(() => m.GetUserReport(Store(standIn).All<UserConstruct>()[0].ID))),
                };
                foreach (var report in reports)
                {
                    ArrayList slots = StandIn.Within(report.Item2);
                    Assert.Equal(report.Item1, slots.Count);
                    // Only the first slot has to be filled; for the task report that slot is the
                    // TaskConstruct itself.
                    Assert.NotNull(slots[0]);
                }
                Assert.Equal(Task, ((TaskConstruct)StandIn.Within(reports[1].Item2)[0]).ID);
                Assert.Empty(standIn.Errors);
            }
        }

        [Fact]
        public void FailedReportIsReportedAndReturnsThePreviousOne()
        {
            using (StandIn standIn = new StandIn())
            {
                ArrayList task = StandIn.Within(() => standIn.Manager.GetTaskReport(Task));
                // A report for an unknown workflow is reported once as an error. It hands back the
                // very ArrayList the previous report returned.
                Assert.Same(task, StandIn.Within(() => standIn.Manager.GetWorkflowReport("{NO-SUCH-ID}")));
                Assert.Single(standIn.Errors);
            }
        }

        [Fact]
        public void RepositoryListingLeavesOutWhiteBoxItems()
        {
            using (StandIn standIn = new StandIn())
            {
                BpaStore store = Store(standIn);
                TaskConstruct whiteBox = new TaskConstruct();
                // The task is put directly into the store with that fixed ID passed to Put. The
                // listing below must omit it while still containing the workflow.
                lock (store)
                    store.Put(whiteBox, "{7A6D4D66-90FF-404D-807B-97C403F6198A}");
                RepositoryQueryEventArgs listing = null;
                // The listing arrives through an event, so the handler keeps its args and the test
                // waits until they are set.
                standIn.Manager.ReportsRepositoryQueryMessageReceived += (s, e) => listing = (RepositoryQueryEventArgs)e;
                standIn.Manager.ReportsGetAllRepositoryContentsRequestMessage();
                StandIn.Until(() => listing != null, "the repository listing");
                Assert.Contains(listing.Contents, c => c.ID == Workflow);
                Assert.DoesNotContain(listing.Contents, c => c.ID == whiteBox.ID);
            }
        }

        [Fact]
        public void EventPagesFollowUntilAShortPage()
        {
            using (StandIn standIn = new StandIn())
            {
                // Five events of each kind, read with a page size of 2, arrive as pages of 2, 2
                // and 1. The short page of 1 ends the query and raises Finished.
                AddEvents(standIn, 5);
                List<long> rows = new List<long>();
                standIn.Manager.ReportsExecutionEventConstructsReceived += (s, e) => { lock (rows) rows.AddRange(((ExecutionQueryEventArgs)e).Events.Select(x => x.RowIndex)); };
                List<string> seen = Record(standIn.Manager);
                standIn.Manager.ReportsGetExecutedConstructsEventsRequestMessage("", 2);
                standIn.Manager.ReportsGetLogEventsRequestMessage("", 2);
                StandIn.Until(() => Of(seen, "executed end").Count + Of(seen, "log end").Count == 2, "both finished events");
                Assert.Equal(new[] { "executed 2", "executed 2", "executed 1", "executed end" }, Of(seen, "executed"));
                Assert.Equal(new[] { "log 2", "log 2", "log 1", "log end" }, Of(seen, "log"));
                // Five distinct row indexes across three pages show that pages neither overlap nor
                // repeat rows.
                Assert.Equal(5, rows.Distinct().Count());
            }
        }

        [Fact]
        public void FailedPageIsReportedAndEndsTheQuery()
        {
            using (StandIn standIn = new StandIn())
            {
                AddEvents(standIn, 3);
                List<string> seen = Record(standIn.Manager);
                // A page size of -1 makes each query fail. Each one raises an error and its
                // Finished event with no page, which gives two entries in all and two errors.
                standIn.Manager.ReportsGetExecutedConstructsEventsRequestMessage("", -1);
                standIn.Manager.ReportsGetLogEventsRequestMessage("", -1);
                StandIn.Until(() => Of(seen, "").Count == 2, "both finished events");
                Assert.Equal(new[] { "executed end" }, Of(seen, "executed"));
                Assert.Equal(2, standIn.Errors.Count);
            }
        }

        [Fact]
        public void ScheduleForecastEndsAfterAShortPage()
        {
            using (StandIn standIn = new StandIn())
            {
                List<string> seen = Record(standIn.Manager);
                // The forecast for one workflow over the coming day yields an empty page of 0. It
                // counts as short and is followed by the end.
                standIn.Manager.ReportsGetScheduleForecastEventsRequestMessage(new List<string> { Workflow }, DateTime.Now, DateTime.Now.AddDays(1));
                StandIn.Until(() => Of(seen, "executed end").Count == 1, "the forecast's end");
                Assert.Equal(new[] { "executed 0", "executed end" }, Of(seen, "executed"));
            }
        }

        [Fact]
        public void WorkflowDefinitionsArriveAndAnUnknownOneIsReported()
        {
            using (StandIn standIn = new StandIn())
            {
                List<WorkFlowConstruct> received = new List<WorkFlowConstruct>();
                standIn.Manager.ReportsWorkflowConstructsReceived += (s, e) => { lock (received) received.Add(((WorkflowQueryEventArgs)e).Workflow); };
                // Of one unknown ID and one known, the unknown becomes a single error report and
                // only the known workflow arrives.
                standIn.Manager.ReportsWorkflowTriggersRequestMessage(new List<string> { "{NO-SUCH-ID}", Workflow });
                StandIn.Until(() => { lock (received) return received.Count > 0; }, "the workflow");
                Assert.Equal(Workflow, received.Single().ID);
                Assert.Single(standIn.Errors);
            }
        }

        [Fact]
        public void StoppedPagingDeliversNoMorePages()
        {
            using (StandIn standIn = new StandIn())
            {
                AddEvents(standIn, 6);
                // This handler is added before Record's, so it runs first on each page and stops
                // the fetch at the first log page. Six events at page size 2 would otherwise give
                // at least three pages, but only one arrives before the end.
                standIn.Manager.ReportsGeneralEventConstructsReceived += (s, e) => standIn.Manager.StopReportRecordsFetch();
                List<string> seen = Record(standIn.Manager);
                standIn.Manager.ReportsGetLogEventsRequestMessage("", 2);
                StandIn.Until(() => Of(seen, "log end").Count == 1, "the finished event");
                Assert.Equal(new[] { "log 2", "log end" }, Of(seen, "log"));
            }
        }
    }
}
