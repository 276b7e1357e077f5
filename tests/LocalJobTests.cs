/*
 * Tests OperationManager's Task Builder write-back through UpdateTaskSteps against a StandIn
 * server. Two further checks need no server: whether recorded Task Builder processes still live,
 * and the swap between the loopback address and localhost. The write-back tests place the edited
 * AML under InfoManager.GetUsersTempPath and look for it in the server's BpaStore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BelveNex.Constructs.v11;
using BelveNex.SMC.Managers;
using BelveNex.Utilities.v11;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Task Builder write-back and the local-machine queries that run without Windows.</summary>
    public class LocalJobTests
    {
        /// <summary>
        /// A task held in the StandIn repository; RepositoryTests calls the same ID CopyFiles.
        /// </summary>
        private const string Task = "{5EED0000-0000-4000-8000-000000000021}";

        /// <summary>
        /// A task edited in the Task Builder goes back as its file's AML. Through params.txt it is laid out as
        /// OpenTaskBuilderPart2 writes it for a console without a window handle; directly, by a bare file name.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UpdateTaskStepsSendsTheEditedFile(bool ViaParamsFile)
        {
            using (StandIn standIn = new StandIn())
            {
                string instance = Guid.NewGuid().ToString();
                // The per-instance folder holds params.txt and, on the params route, the edited
                // file named after the task.
                string folder = Path.Combine(InfoManager.GetUsersTempPath(), instance);
                Directory.CreateDirectory(folder);
                // On the direct route the file sits at the temp root as instance.aml, and only its
                // bare name is passed. UpdateTaskSteps therefore resolves it against
                // GetUsersTempPath.
                string file = ViaParamsFile ? Path.Combine(folder, Task + ".aml") : Path.Combine(InfoManager.GetUsersTempPath(), instance + ".aml");
                string aml = "<Task edited=\"" + instance + "\" />";
                File.WriteAllText(file, aml);
                // params.txt begins with the edited file's path, followed by switch and value
                // pairs. /remotetaskguid carries the ID of the task whose AML is replaced.
                File.WriteAllLines(Path.Combine(folder, "params.txt"), new[] { file, "/cm", "/cmtaskname", "Copy Files", "/remotehostname", "localhost",
                    "/remotetaskguid", Task, "/license", Path.Combine(folder, "LicenseKeyInfo.xml"), "/instanceguid", instance, "/credentialusers", "U1" });
                try
                {
                    if (ViaParamsFile)
                        StandIn.Within(() => standIn.Manager.UpdateTaskSteps(instance));
                    else
                        StandIn.Within(() => standIn.Manager.UpdateTaskSteps(Task, Path.GetFileName(file)));
                    BpaStore store = ((BpaService)standIn.Host.SingletonInstance).Store;
                    // Success means the stored AML equals the file text exactly. The file must
                    // also be removed afterwards.
                    StandIn.Until(() => { lock (store) return store.Find<TaskConstruct>(Task).AML == aml; }, "the task's new AML");
                    Assert.False(File.Exists(file));
                    Assert.Empty(standIn.Errors);
                }
                finally
                {
                    // Cleanup runs even when an assert fails. File.Delete does not throw for a
                    // file that is already gone.
                    File.Delete(file);
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void UpdateTaskStepsOfAnUnknownTaskOrAMissingFileReturns()
        {
            using (StandIn standIn = new StandIn())
            {
                // An unknown task gives exactly one error report. The next call names a known task
                // with a file that does not exist, and is only required to return.
                StandIn.Within(() => standIn.Manager.UpdateTaskSteps("{NO-SUCH-ID}", "missing.aml"));
                StandIn.Until(() => standIn.Errors.Count == 1, "the error report");
                StandIn.Within(() => standIn.Manager.UpdateTaskSteps(Task, Guid.NewGuid() + ".aml"));
            }
        }

        [Fact]
        public void TaskBuildersCountAsOpenWhileARecordedProcessLives()
        {
            OperationManager manager = new OperationManager(UIInterfaceType.CommandLine);
            Assert.False(manager.AreTaskBuildersStillOpen());
            // Reaches the private list of recorded process IDs by reflection, in order to fill it.
            List<int> ids = (List<int>)typeof(OperationManager).GetField("m_TaskBuilderProcessIDs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            // int.MaxValue is expected to match no running process, so a recorded ID with no live
            // process keeps the answer false.
            ids.Add(int.MaxValue);
            Assert.False(manager.AreTaskBuildersStillOpen());
            // The test's own process is alive, so one live ID among dead ones makes the answer
            // true.
            ids.Add(Process.GetCurrentProcess().Id);
            Assert.True(manager.AreTaskBuildersStillOpen());
        }

        [Theory]
        [InlineData("127.0.0.1", "localhost", "127.0.0.1")]
        [InlineData("LocalHost", "LocalHost", "127.0.0.1")]
        public void HostNamesSwapBetweenLoopbackAndLocalhost(string Host, string AsLocalhost, string AsIP)
        {
            OperationManager manager = new OperationManager(UIInterfaceType.CommandLine);
            Assert.Equal(AsLocalhost, manager.IPToLocalhost(Host));
            Assert.Equal(AsIP, manager.LocalhostToIP(Host));
        }
    }
}
