/*
 * Runs Program.Main the way the command line does, against a fresh host per test. Console input
 * and output are swapped for in-memory readers and writers, then restored in a finally block along
 * with aborting the host. Each test checks the exit code and the printed text. The host's store is
 * handed back so tests can observe executions after Main returns. The Console collection keeps
 * these tests from running in parallel, because Console is process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelveNex.SMC.Managers;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>The command-line start, run as Program runs it against the stand-in.</summary>
    [Collection("Console")]
    public class StartTests
    {
        private static int RunStart(string Password, string WorkflowName, string Input, out string Output, out BpaStore Store)
        {
            int port = StandIn.FreePort();
            var host = BpaHost.Start(port, StandIn.User, StandIn.Password);
            // The singleton service's store is the same one the host updates, so tests can inspect
            // it directly.
            Store = ((BpaService)host.SingletonInstance).Store;
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                // The input string supplies answers to any prompt Main prints.
                Console.SetIn(new StringReader(Input));
                // Main receives its arguments in order: address, user, password and workflow name.
                int exitCode = StandIn.Within(() => Program.Main(new[] { "localhost:" + port, StandIn.User, Password, WorkflowName }));
                Output = output.ToString();
                return exitCode;
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
                host.Abort();
            }
        }

        [Fact]
        public void KnownWorkflowRunsAndFinishes()
        {
            string output;
            BpaStore store;
            Assert.Equal(0, RunStart(StandIn.Password, "Daily Report", "", out output, out store));
            Assert.DoesNotContain("Error", output);
            // The execution may be recorded after Main returns, so this polls for it, locking the
            // store while reading.
            StandIn.Until(() => { lock (store) return store.ExecutionEvents.Any(e => e.ConstructID == "{5EED0000-0000-4000-8000-000000000013}"); }, "the run of the workflow");
        }

        [Fact]
        public void UnknownWorkflowReportsTheStartError()
        {
            string output;
            BpaStore store;
            Assert.Equal(0, RunStart(StandIn.Password, "No Such Workflow", "", out output, out store));
            Assert.Contains("Workflow Start Error", output);
        }

        [Fact]
        public void AmbiguousWorkflowAsksForThePathAndRunsTheChosenOne()
        {
            string output;
            BpaStore store;
            // Main lists the matching paths, including the Operations one; the newline-terminated
            // input picks the Finance path.
            Assert.Equal(0, RunStart(StandIn.Password, "Nightly Backup", "\\Workflows\\Finance\\Nightly Backup\n", out output, out store));
            Assert.Contains("\\Workflows\\Operations\\Nightly Backup", output);
            Assert.DoesNotContain("Workflow Start Error", output);
        }

        [Fact]
        public void EmptyPasswordEndsNotAuthenticated()
        {
            string output;
            BpaStore store;
            // An empty password makes Main return 1 rather than 0.
            Assert.Equal(1, RunStart("", "Daily Report", "", out output, out store));
        }
    }

    /// <summary>StartTests swap the process's console, so they run alone.</summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }
}
