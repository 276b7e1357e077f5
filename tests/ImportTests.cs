/*
 * Drives AmlConversionManager.ImportFile over task files (.aml), task listings (.atl), a package,
 * a backup and broken input, all written into a temporary folder owned by each test instance. Each
 * test then checks the PackageConstruct1100 that the call fills: tasks, task properties, folders,
 * triggers, and workflows that join tasks to their triggers. The constructor creates the folder
 * and Dispose deletes it with its contents, so each test starts empty. One test serializes an
 * imported package and imports it twice into the BpaStore inside a StandIn, expecting a conflict
 * the second time. UpgradeTasksInPackage is checked by importing again the AML it leaves behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BelveNex.BPAServer.Migration.v11;
using BelveNex.Constructs.v11;
using BelveNex.Importing;
using BelveNex.SMC.Managers;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Legacy-file conversion through AmlConversionManager's two public calls, and the import of a converted file.</summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// Folder the serialized package is imported into in the StandIn repository;
        /// RepositoryTests uses the same ID under the name Maintenance.
        /// </summary>
        private const string Maintenance = "{5EED0000-0000-4000-8000-000000000003}";
        /// <summary>
        /// A one-task file reused by several tests. It has the task's ID, Name and Notes, and the
        /// OnLogged and MaxTaskInstances attributes that become task properties. It also has one
        /// inactive schedule trigger with its own ID, and one AMSHOWMESSAGE step that must survive
        /// in the task's AML.
        /// </summary>
        private const string Hello = "<AMTASK ID=\"{C0000000-0000-0000-0000-000000000001}\" Name=\"Hello\" Notes=\"demo\" OnLogged=\"3\" MaxTaskInstances=\"2\">" +
            "<TRIGGERS><AMSCHEDULETRIGGER ID=\"{D0000000-0000-0000-0000-000000000001}\" ACTIVE=\"false\" /></TRIGGERS><AMSHOWMESSAGE TEXT=\"Hi\" /></AMTASK>";

        /// <summary>
        /// The folder name carries a fresh GUID, so test instances running side by side do not
        /// share files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ImportTests-" + Guid.NewGuid().ToString("N"));

        public ImportTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Returns the full path, which is what ImportFile is given.
        /// </summary>
        private string Write(string Name, string Text)
        {
            string path = Path.Combine(m_Folder, Name);
            File.WriteAllText(path, Text);
            return path;
        }

        /// <summary>
        /// Every import starts from an empty package passed by ref. The out variable receives
        /// whatever object the call leaves in the ref.
        /// </summary>
        private static AML3ConversionResult Import(string Filename, out PackageConstruct1100 Package)
        {
            Package = new PackageConstruct1100();
            return AmlConversionManager.ImportFile(Filename, ref Package);
        }

        [Fact]
        public void TaskFileGivesTaskPropertiesTriggerAndWorkflow()
        {
            PackageConstruct1100 package;
            Assert.Equal(AML3ConversionResult.Success, Import(Write("hello.aml", Hello), out package));

            TaskConstruct task = package.Tasks.Single();
            // A task read from a single file lands at the task root, with ID, Name and Notes taken
            // from the AMTASK attributes.
            Assert.Equal(new[] { "{C0000000-0000-0000-0000-000000000001}", "Hello", "demo", BpaStore.TaskRootID }, new[] { task.ID, task.Name, task.Notes, task.ParentID });
            // In a task file, the one properties object is both attached to the task and listed in
            // the package. A listing leaves TaskConstruct.TaskProperties null instead.
            Assert.Same(task.TaskProperties, package.TaskProperties.Single());
            Assert.Equal(new object[] { 3, 2 }, new object[] { task.TaskProperties.OnLogged, task.TaskProperties.MaxTaskInstances });
            Assert.Contains("AMSHOWMESSAGE", task.AML);

            TriggerConstruct trigger = package.Triggers.Single();
            Assert.IsType<ScheduleTriggerConstruct>(trigger);
            // The trigger takes the task's name and sits at the trigger root. ACTIVE="false"
            // becomes Enabled false.
            Assert.Equal(new object[] { "{D0000000-0000-0000-0000-000000000001}", "Hello", BpaStore.TriggerRootID, false }, new object[] { trigger.ID, trigger.Name, trigger.ParentID, trigger.Enabled });

            WorkFlowConstruct flow = package.WorkFlows.Single();
            // The workflow carries the task's name. It holds one item pointing at the task and one
            // trigger entry pointing at the trigger.
            Assert.Equal(new[] { "Hello", BpaStore.WorkflowRootID, task.ID, trigger.ID }, new[] { flow.Name, flow.ParentID, flow.Items.Single().ConstructID, flow.Triggers.Single().ConstructID });
            WorkFlowLinkConstruct link = flow.Links.Single();
            // The link runs from the workflow's trigger entry to its item, using the entries' own
            // IDs rather than the construct IDs.
            Assert.Equal(new[] { flow.Triggers[0].ID, flow.Items[0].ID }, new[] { link.SourceID, link.DestinationID });
        }

        [Fact]
        public void ListingGivesFoldersTasksPropertiesAndTriggers()
        {
            // The listing refers to hello.aml by an absolute path elsewhere. greet.AML is still
            // asserted to hold the step, so the file is found by its name in the listing's folder.
            Write("hello.aml", Hello);
            // Greet sits in a folder with two triggers, one of them without an ID and inactive.
            // Plain sits at the top level and names a file that is never written.
            string listing = Write("listing.atl", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TASKLISTING>\n" +
                "  <TASKFOLDER ID=\"{A0000000-0000-0000-0000-000000000001}\" NAME=\"Imported\">\n" +
                "    <TASK ID=\"{B0000000-0000-0000-0000-000000000001}\" NAME=\"Greet\" FILENAME=\"C:\\Old\\Tasks\\hello.aml\" DETAILS=\"d\" RUNAS=\"BACKGROUNDUSER\" ACTIVE=\"false\" NBCONCURRENTTASKS=\"3\">\n" +
                "      <TRIGGERS>\n        <AMSCHEDULETRIGGER ID=\"{D0000000-0000-0000-0000-000000000002}\" />\n        <AMFILETRIGGER ACTIVE=\"false\" />\n      </TRIGGERS>\n    </TASK>\n" +
                "  </TASKFOLDER>\n  <TASK ID=\"{B0000000-0000-0000-0000-000000000002}\" NAME=\"Plain\" FILENAME=\"missing.aml\" />\n</TASKLISTING>\n");
            PackageConstruct1100 package;
            Assert.Equal(AML3ConversionResult.Success, Import(listing, out package));

            FolderConstruct folder = package.Folders.Single();
            Assert.Equal(new[] { "{A0000000-0000-0000-0000-000000000001}", "Imported", BpaStore.TaskRootID }, new[] { folder.ID, folder.Name, folder.ParentID });
            // Tasks keep the listing's order, whether or not they are nested in a folder.
            Assert.Equal(new[] { "Greet", "Plain" }, package.Tasks.Select(t => t.Name));
            TaskConstruct greet = package.Tasks[0], plain = package.Tasks[1];
            // A task inside a TASKFOLDER takes that folder's ID as its parent. DETAILS becomes
            // Notes and ACTIVE becomes Enabled.
            Assert.Equal(new object[] { "{B0000000-0000-0000-0000-000000000001}", folder.ID, "d", false }, new object[] { greet.ID, greet.ParentID, greet.Notes, greet.Enabled });
            Assert.Equal(new[] { "{B0000000-0000-0000-0000-000000000002}", BpaStore.TaskRootID }, new[] { plain.ID, plain.ParentID });
            Assert.Contains("AMSHOWMESSAGE", greet.AML);
            // A FILENAME that resolves to nothing still yields the task, only without AML.
            Assert.Null(plain.AML);

            Assert.All(package.Tasks, t => Assert.Null(t.TaskProperties));
            // Each listed task gets a properties object, linked to it by ParentID. This holds even
            // for Plain, which has no run attributes.
            Assert.Equal(new[] { greet.ID, plain.ID }, package.TaskProperties.Select(p => p.ParentID));
            TaskPropertiesConstruct properties = package.TaskProperties[0];
            // Per these asserts, RUNAS="BACKGROUNDUSER" comes out as OnLogged 3 and
            // NBCONCURRENTTASKS="3" as MaxTaskInstances 3, with both Specified flags true. Plain,
            // without RUNAS, leaves LogonPropertiesSpecified false.
            Assert.Equal(new object[] { 3, 3, true, true }, new object[] { properties.OnLogged, properties.MaxTaskInstances, properties.LogonPropertiesSpecified, properties.PriorityPropertiesSpecified });
            Assert.False(package.TaskProperties[1].LogonPropertiesSpecified);

            // Triggers of one task share its name, with " (n)" added from the second one on:
            // Greet, then Greet (1).
            Assert.Equal(new[] { "Greet", "Greet (1)" }, package.Triggers.Select(t => t.Name));
            Assert.Equal(new[] { TriggerType.Schedule, TriggerType.File }, package.Triggers.Select(t => t.TriggerType).ToArray());
            Assert.Equal(new[] { true, false }, package.Triggers.Select(t => t.Enabled));
            // A given trigger ID is kept. The second trigger, which has none, still gets one,
            // since the workflow's trigger entries point at both trigger IDs.
            Assert.Equal("{D0000000-0000-0000-0000-000000000002}", package.Triggers[0].ID);
            WorkFlowConstruct flow = package.WorkFlows.Single();
            Assert.Equal(greet.ID, flow.Items.Single().ConstructID);
            Assert.Equal(package.Triggers.Select(t => t.ID), flow.Triggers.Select(t => t.ConstructID));
            Assert.Equal(flow.Triggers.Select(t => t.ID), flow.Links.Select(l => l.SourceID));
            // Each link starts at one trigger entry and ends at the single task item, so two
            // triggers give two links.
            Assert.All(flow.Links, l => Assert.Equal(flow.Items[0].ID, l.DestinationID));
        }

        /// <summary>The package goes to the stand-in as ImportPackage sends it (which names WPF, so it is read, not run).</summary>
        [Fact]
        public void ImportedTaskFileLandsInTheChosenFolderWithItsPropertiesAndConflictsByIDAndNameAgain()
        {
            PackageConstruct1100 package;
            // Only the task's OnLogged attribute is set here, to be looked for after the server
            // import.
            Import(Write("plain.aml", "<AMTASK ID=\"{C0000000-0000-0000-0000-000000000002}\" Name=\"Plain\" OnLogged=\"3\"><AMSHOWMESSAGE TEXT=\"Hi\" /></AMTASK>"), out package);
            // The package is serialized once, and the same XML list is imported twice.
            List<string> xml = new List<string> { package.SerializeToXml() };
            using (StandIn standIn = new StandIn())
            {
                BpaStore store = ((BpaService)standIn.Host.SingletonInstance).Store;
                // The store is accessed under its lock, as in every direct store access in these
                // tests. The first import into Maintenance reports no conflicts.
                lock (store)
                    Assert.Empty(store.Import(Maintenance, xml, null));
                // The imported task is found by folder and name.
                Assert.True(StandIn.Within(() => standIn.Manager.DoesObjectExist(new AutomationObjectInfoConstruct { ParentID = Maintenance, Name = "Plain" })));
                // Properties are fetched by the task's ID. OnLogged 3 then shows that the value
                // survived serialization and the server import.
                StandIn.Within(() => standIn.Manager.FetchConstruct(ConstructType.TaskProperties, package.Tasks[0].ID));
                Assert.Equal(3, ((TaskPropertiesConstruct)standIn.Manager.CurrentConstruct).OnLogged);
                // Importing the same XML again clashes on both the task's ID and its name, giving
                // one conflict of type IDAndName.
                lock (store)
                    Assert.Equal(ImportConflictType.IDAndName, store.Import(Maintenance, xml, null).Single().ConflictType);
            }
        }

        [Theory]
        [InlineData("absent.aml", null, AML3ConversionResult.NotExist)]
        [InlineData("package.ampkg", "<PackageConstruct1100 />", AML3ConversionResult.Failure)]
        [InlineData("broken.aml", "not xml at all", AML3ConversionResult.Failure)]
        public void FilesThatGiveNoTaskAnswerTheirResult(string Name, string Text, AML3ConversionResult Expected)
        {
            // A null Text leaves the file unwritten, which is the NotExist case.
            string path = Text == null ? Path.Combine(m_Folder, Name) : Write(Name, Text);
            // given keeps the original reference, to compare after the ref call.
            PackageConstruct1100 package = new PackageConstruct1100(), given = package;
            Assert.Equal(Expected, AmlConversionManager.ImportFile(path, ref package));
            // None of these inputs yields a task, whatever the result.
            Assert.Empty(package.Tasks);
            // For a missing file and for a .ampkg, the ref variable still holds the very same
            // object. A broken .aml is only required to fail and give no tasks.
            if (Expected == AML3ConversionResult.NotExist || Name.EndsWith(".ampkg"))
                Assert.Same(given, package);
        }

        [Fact]
        public void UpgradeTasksInPackageLeavesTheAmlReadable()
        {
            PackageConstruct1100 package;
            Import(Write("hello.aml", Hello), out package);
            // A task whose AML is not XML is added beside the imported one.
            TaskConstruct unreadable = new TaskConstruct { AML = "not a task" };
            package.Tasks.Add(unreadable);

            // Upgrading walks the whole package. The unreadable task must come through unchanged,
            // without an exception.
            AmlConversionManager.UpgradeTasksInPackage(package);

            Assert.Equal("not a task", unreadable.AML);
            PackageConstruct1100 again;
            // The upgraded AML of the first task is imported again. It still parses, keeping the
            // task's ID and name and the trigger's ID.
            Assert.Equal(AML3ConversionResult.Success, Import(Write("again.aml", package.Tasks[0].AML), out again));
            Assert.Equal(new[] { "{C0000000-0000-0000-0000-000000000001}", "Hello" }, new[] { again.Tasks[0].ID, again.Tasks[0].Name });
            Assert.Equal("{D0000000-0000-0000-0000-000000000001}", again.Triggers.Single().ID);
        }

        [Fact]
        public void BackupStopsAtTheRefusedLicence()
        {
            PackageConstruct1100 package = new PackageConstruct1100(), given = package;
            // Content under an upper-case .AMA extension is handled as a backup. The import throws
            // LicenseException and leaves the ref variable as given.
            Assert.Throws<LicenseException>(() => AmlConversionManager.ImportFile(Write("backup.AMA", "PK"), ref package));
            Assert.Same(given, package);
        }

        [Theory]
        [InlineData("amemailtrigger", TriggerType.Email)]
        [InlineData("AMSHAREPOINTTRIGGER", TriggerType.SharePoint)]
        public void TriggerTagsMapToTheirKindInBothFormats(string Tag, TriggerType Expected)
        {
            PackageConstruct1100 fromTask, fromListing;
            // In the task file the tag sits in an AMTASK TRIGGERS block. The lower-case
            // amemailtrigger case shows that tag matching ignores case.
            Import(Write("t.aml", "<AMTASK Name=\"T\"><TRIGGERS><" + Tag + "></" + Tag + "></TRIGGERS></AMTASK>"), out fromTask);
            // The listing has an arbitrary root element and wraps the trigger in an arbitrary X
            // element. IDs such as {1} are accepted even though they are not GUIDs.
            Import(Write("t.atl", "<L><TASK ID=\"{1}\" NAME=\"T\"><X><" + Tag + " ID=\"{2}\"></" + Tag + "></X></TASK></L>"), out fromListing);
            Assert.Equal(Expected, fromTask.Triggers.Single().TriggerType);
            Assert.Equal(Expected, fromListing.Triggers.Single().TriggerType);
        }

        [Fact]
        public void ListingRulesForNamesDefaultsAndDuplicates()
        {
            PackageConstruct1100 package;
            // Packs several rules into one listing. It has an entity in NAME, ACTIVE="0", RUNAS
            // and WHENLOCKED values and an unknown TASKISOLATION. It has two triggers with the
            // same ID and triggers under two different child elements. A second task and a second
            // folder reuse IDs, there is a nested folder, and a TASK sits under an unknown
            // element.
            Import(Write("rules.atl", "<L><TASK ID=\"{1}\" NAME=\"T &amp; U\" ACTIVE=\"0\" RUNAS=\"SPECIFIEDUSER\" WHENLOCKED=\"unlock\" TASKISOLATION=\"Other\">" +
                "<X><AMIDLETRIGGER ID=\"{9}\" /><AMIDLETRIGGER ID=\"{9}\" /></X><Y><AMKEYTRIGGER /></Y></TASK>" +
                "<TASKFOLDER ID=\"{F}\" NAME=\"A\"><TASK ID=\"{1}\" NAME=\"Again\"><X><AMIDLETRIGGER /></X></TASK></TASKFOLDER>" +
                "<TASKFOLDER ID=\"{F}\" NAME=\"B\"><TASKFOLDER ID=\"{G}\" NAME=\"C\" /></TASKFOLDER><OTHER><TASK ID=\"{3}\" /></OTHER></L>"), out package);

            TaskConstruct first = package.Tasks[0], again = package.Tasks[1];
            // &amp; is decoded, and ACTIVE="0" reads as disabled.
            Assert.Equal(new object[] { "T & U", false }, new object[] { first.Name, first.Enabled });
            TaskPropertiesConstruct properties = package.TaskProperties[0];
            // SPECIFIEDUSER gives OnLogged 1 and WHENLOCKED="unlock" gives OnLocked 2. The unknown
            // isolation value falls back to None, with IsolationPropertiesSpecified false.
            Assert.Equal(new object[] { 1, 2, TaskIsolationOverrideType.None, true, false }, new object[] { properties.OnLogged, properties.OnLocked, properties.IsolationOverride, properties.LogonPropertiesSpecified, properties.IsolationPropertiesSpecified });
            // Suffixes count across all of T & U's triggers, whichever child element holds them:
            // (1) and (2) go to the second and third. Again's trigger starts fresh without a
            // suffix.
            Assert.Equal(new[] { "T & U", "T & U (1)", "T & U (2)", "Again" }, package.Triggers.Select(t => t.Name));
            // Four triggers, two of which came in as {9}, give four distinct IDs. The first keeps
            // {9} and the duplicate gets a new one.
            Assert.Equal(4, package.Triggers.Select(t => t.ID).Distinct().Count());
            Assert.Equal("{9}", package.Triggers[0].ID);

            // The TASK under OTHER is not imported, so only two tasks remain.
            Assert.Equal(2, package.Tasks.Count);
            // The second task, which reused {1}, gets a new ID, and its workflow's item follows
            // the new ID.
            Assert.NotEqual("{1}", again.ID);
            Assert.Equal(again.ID, package.WorkFlows[1].Items.Single().ConstructID);
            // Folders keep document order, including the nested C.
            Assert.Equal(new[] { "A", "B", "C" }, package.Folders.Select(f => f.Name));
            Assert.Equal(package.Folders[0].ID, again.ParentID);
            // Folder B reused {F}, so it is renumbered, and its child C points at the new ID.
            Assert.NotEqual("{F}", package.Folders[1].ID);
            Assert.Equal(package.Folders[1].ID, package.Folders[2].ParentID);
        }
    }
}
