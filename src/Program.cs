using System;
using System.Collections;
using System.Threading;

namespace BelveNex.SMC.Managers
{
    /// <summary>
    /// The command-line start: connects, logs in and runs one workflow by name.
    /// Arguments: &lt;host[:port]&gt; &lt;username&gt; &lt;password&gt; &lt;workflow name&gt; [&lt;workflow path&gt;]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: BelveNex.SMC <host[:port]> <username> <password> <workflow name> [<workflow path>]");
                return 2;
            }
            string workflowName = args[3];
            OperationManager theManager = new OperationManager(UIInterfaceType.CommandLine);
            theManager.Init();

            ManualResetEvent ready = new ManualResetEvent(false);
            ManualResetEvent finished = new ManualResetEvent(false);
            ManualResetEvent closed = new ManualResetEvent(false);
            theManager.ConnectionFailed += ConnectionID => ready.Set();
            theManager.SystemReady += ConnectionID => ready.Set();
            // An empty username or password asks for the login form, which the command line does not have.
            theManager.UIThreadSyncRequested += () => ready.Set();
            theManager.CommandLineFinished += () => finished.Set();
            // Raised on a worker thread after the manager's own handler has cleared its lists.
            theManager.ConnectionBroken += ConnectionID => closed.Set();
            theManager.CommandLineNeedPathSelection += paths =>
            {
                Console.WriteLine("The workflow name is not unique; enter one of these paths:");
                foreach (string path in paths)
                {
                    Console.WriteLine(path);
                }
                string chosenPath = Console.ReadLine();
                if (string.IsNullOrEmpty(chosenPath))
                {
                    finished.Set();
                    return;
                }
                theManager.RunWorkflowsByNames(new ArrayList() { workflowName }, new ArrayList() { chosenPath.Trim() });
            };

            theManager.CreateAndOpenNewConnection(args[0], args[1], args[2]);
            ready.WaitOne();
            if (theManager.AuthState != AuthenticationState.Succeeded)
            {
                Console.Error.WriteLine("Could not connect to or log in at " + args[0] + ".");
                Close(theManager, closed);
                return 1;
            }

            theManager.RunWorkflowsByNames(new ArrayList() { workflowName }, new ArrayList() { args.Length > 4 ? args[4] : string.Empty });
            finished.WaitOne();
            Close(theManager, closed);
            return 0;
        }

        /// <summary>
        /// Closes the connections and waits a moment for the disconnect handling to end, so that
        /// leaving Main does not abort it.
        /// </summary>
        private static void Close(OperationManager TheManager, ManualResetEvent Closed)
        {
            TheManager.PrepForClosing();
            Closed.WaitOne(TimeSpan.FromSeconds(5));
        }
    }
}
