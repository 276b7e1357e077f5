using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BelveNex.SMC.Managers;
using BpaServer;

namespace BelveNex.SMC.Tests
{
    /// <summary>
    /// The server stand-in hosted in-process on a free loopback port, and a command-line
    /// OperationManager logged in to it the way Program does it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "admin";
        public const string Password = "secret";
        /// <summary>
        /// Time limit in seconds shared by the login wait, Until and Within.
        /// </summary>
        public const int Seconds = 30;

        public ServiceHost Host { get; private set; }
        public int Port { get; private set; }
        public OperationManager Manager { get; private set; }
        public List<List<string>> Errors { get; private set; }

        public StandIn(bool LogIn = true, string ThePassword = Password)
        {
            Port = FreePort();
            // The host always accepts the Password constant, so passing a different ThePassword
            // makes the login fail.
            Host = BpaHost.Start(Port, User, Password);
            Errors = new List<List<string>>();
            Manager = new OperationManager(UIInterfaceType.CommandLine);
            Manager.Init();
            // Subscribed before logging in, so errors raised during login are captured; tests
            // should lock Errors when reading it too.
            Manager.ReportErrorMessage += messageInfo => { lock (Errors) { Errors.Add(messageInfo); } };
            if (LogIn)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Manager.SystemReady += ConnectionID => ready.Set();
                // A failed connection also releases the wait, so a rejected login returns normally
                // instead of timing out; callers check Errors.
                Manager.ConnectionFailed += ConnectionID => ready.Set();
                Manager.CreateAndOpenNewConnection("localhost:" + Port, User, ThePassword);
                if (!ready.WaitOne(TimeSpan.FromSeconds(Seconds)))
                    throw new TimeoutException("No SystemReady after the login.");
            }
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose a free port, which is read back and released for the host
            // to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits until the condition holds; a hang fails the test, not the run.</summary>
        public static void Until(Func<bool> Condition, string What)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(Seconds);
            while (!Condition())
            {
                // The deadline is fixed once before the loop, and the condition is polled every 20
                // ms.
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for " + What + ".");
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs a blocking call of the manager with a time limit and returns its result.</summary>
        public static T Within<T>(Func<T> Call)
        {
            Task<T> task = Task.Run(Call);
            if (!task.Wait(TimeSpan.FromSeconds(Seconds)))
                throw new TimeoutException("The call did not return.");
            // Result rethrows any exception from Call, wrapped in an AggregateException.
            return task.Result;
        }

        public static void Within(Action Call)
        {
            // Wraps the action as a function so it shares the generic time limit.
            Within(() => { Call(); return true; });
        }

        public void Dispose()
        {
            // Failures in PrepForClosing are ignored, so Host.Abort still runs.
            try
            {
                Manager.PrepForClosing();
            }
            catch (Exception)
            {
            }
            Host.Abort();
        }
    }
}
