/*
 * Exercises OperationManager's session handling against a StandIn service on localhost, and its
 * preference files in a profile folder made for this process. The static constructor points
 * XDG_CONFIG_HOME at that folder before any test builds a manager, and Dispose deletes it after
 * each test, so every test starts without saved preferences. Most tests take the StandIn's
 * Manager, subscribe to its events with local flags, make a call, then wait with StandIn.Until for
 * the flag before asserting. Ready wraps a connect call so the test goes on only once SystemReady
 * fires, which is how login outcomes are observed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Messages.WCF;
using BelveNex.Resources.SMC.OperationManager;
using BelveNex.SMC.GUI;
using BelveNex.SMC.Managers;
using BelveNex.Utilities.v11;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Set-up, preferences, connections, login, closing, licences and browsing.</summary>
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// Mono takes ApplicationData from XDG_CONFIG_HOME: the preference files go to a folder of this run. Only the SMC
        /// managers made here read or write them, and the variable stays set so that none can reach the real profile.
        /// </summary>
        private static readonly string s_Profile = Path.Combine(Path.GetTempPath(), "smc-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        /// <summary>
        /// Runs before the first instance or static member use, so the variable is already set when
        /// any test constructs an OperationManager or asks InfoManager for a preference path.
        /// </summary>
        static SessionTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", s_Profile);
        }

        /// <summary>
        /// xUnit makes a new instance per test and disposes it afterwards, so the profile folder
        /// and every preference file in it go away after each test. The existence check keeps
        /// Directory.Delete from throwing when a test wrote nothing.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(s_Profile))
                Directory.Delete(s_Profile, true);
        }

        /// <summary>
        /// Hostname and Name get the same value, and the password goes into PasswordHash exactly as
        /// given, with no hashing here.
        /// </summary>
        private static MachineConnConstruct Host(string Name, int Port, string User, string Password)
        {
            return new MachineConnConstruct { Hostname = Name, Name = Name, Port = Port, Username = User, PasswordHash = Password };
        }

        /// <summary>
        /// Builds the parent-plus-name key that DoesObjectExist looks up, typed as a task. ID stays
        /// unset unless the caller sets it, which decides whether the root-folder case applies.
        /// </summary>
        private static AutomationObjectInfoConstruct Info(string ParentID, string Name)
        {
            return new AutomationObjectInfoConstruct { ParentID = ParentID, Name = Name, AutomationObjectType = ConstructType.Task };
        }

        /// <summary>
        /// Subscribing before Connect runs means a SystemReady raised during the connect is not
        /// missed. Unsubscribing afterwards keeps later connects in the same test from writing to
        /// this closure. The id passed to the handler is ignored: any SystemReady counts.
        /// </summary>
        private static void Ready(OperationManager Manager, Action Connect)
        {
            bool ready = false;
            OperationManager.SystemReadyDelegate handler = id => ready = true;
            Manager.SystemReady += handler;
            Connect();
            StandIn.Until(() => ready, "SystemReady");
            Manager.SystemReady -= handler;
        }

        #region Set-up and preferences

        [Fact]
        public void ReportingPreferencesAreSavedAndReadBack()
        {
            OperationManager manager = new OperationManager(UIInterfaceType.CommandLine);
            string file = InfoManager.GetDefaultSMCReportingPrefsPrefsPathAndName();
            // Guards the File.Delete below: if the path were not under s_Profile, the test would
            // delete a real profile's file.
            Assert.StartsWith(s_Profile, file);
            // Deleting first makes the first load start with no file. The ID read after the second
            // load can then only match if SaveReportingPrefs wrote it.
            File.Delete(file);
            manager.LoadReportingPreferences();
            string id = manager.SMCReportingPrefs.ID;
            manager.SaveReportingPrefs();
            manager.LoadReportingPreferences();
            Assert.Equal(id, manager.SMCReportingPrefs.ID);
        }

        [Fact]
        public void DesktopPreferencesAreWrittenOnlyByTheConsole()
        {
            string file = InfoManager.GetDefaultAMADesktopUserPrefsPathAndName();
            File.Delete(file);
            OperationManager commandLine = new OperationManager(UIInterfaceType.CommandLine);
            int saved = 0;
            commandLine.DesktopPreferencesSaved += () => saved++;
            // A CommandLine manager still raises DesktopPreferencesSaved exactly once, but no file
            // appears.
            commandLine.SaveDesktopUserPrefs();
            Assert.Equal(1, saved);
            Assert.False(File.Exists(file));

            // The parameterless constructor is the writing case. A second, fresh manager reads the
            // file back, so Assert.Single proves exactly the one added host was persisted.
            OperationManager console = new OperationManager();
            console.RememberedHosts.Add(Host("server1", 9703, "u", ""));
            console.SaveDesktopUserPrefs();
            Assert.Equal("server1", Assert.Single(new OperationManager().RememberedHosts.Cast<MachineConnConstruct>()).Hostname);
        }

        #endregion

        #region Connections, login, closing

        [Fact]
        public void LoginOpensASessionAndRemembersTheHost()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                // A StandIn built without arguments hands back a manager whose login has already
                // finished, so these values are checked without waiting.
                Assert.Equal(AuthenticationState.Succeeded, manager.AuthState);
                Assert.Equal(AuthenticationResult.Success, manager.LastAuthenticationResult);
                Assert.Equal(StandIn.User, manager.ActiveUser.Username);
                // The login itself remembered the host it connected to, stored as localhost with
                // the StandIn's port.
                MachineConnConstruct host = Assert.Single(manager.RememberedHosts.Cast<MachineConnConstruct>());
                Assert.Equal("localhost", host.Hostname);
                Assert.Equal(standIn.Port, host.Port);
                manager.KeepConnectionAlive();
                // DoesObjectExist goes through the session, so true for an existing task shows the
                // session still answers after KeepConnectionAlive.
                Assert.True(StandIn.Within(() => manager.DoesObjectExist(Info(BpaStore.TaskRootID, "Send Report"))));
                // Each entry in Errors is an error report; none may appear on a good login.
                Assert.Empty(standIn.Errors);
            }
        }

        [Fact]
        public void RefusedLoginEndsNotAuthenticated()
        {
            // With false, the manager is left unconnected, and the test drives the login itself
            // with a wrong password.
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                bool refused = false;
                manager.UserNotAuthenticated += id => refused = true;
                Ready(manager, () => manager.CreateAndOpenNewConnection("localhost:" + standIn.Port, StandIn.User, "wrong"));
                // The manager's own handler raises SystemReady before this one runs.
                StandIn.Until(() => refused, "UserNotAuthenticated");
                // A refused login records the specific result, not only the Failed state, and
                // leaves ActiveUser null.
                Assert.Equal(AuthenticationState.Failed, manager.AuthState);
                Assert.Equal(AuthenticationResult.BadUsernameOrPassword, manager.LastAuthenticationResult);
                Assert.Null(manager.ActiveUser);
            }
        }

        [Fact]
        public void RequestsWithoutASessionReportTheirFailure()
        {
            // Built with a wrong password, so every request below is made without an open session.
            using (StandIn standIn = new StandIn(true, "wrong"))
            {
                OperationManager manager = standIn.Manager;
                string failed = null;
                manager.LicensingCallFailed += text => failed = text;
                // The failure arrives through LicensingCallFailed rather than as an exception, and
                // its text must mention that the session is not open.
                manager.UpdateLicenses();
                Assert.Contains("not open", failed);
                // Without a session the answer is false even for the task that
                // LoginOpensASessionAndRemembersTheHost finds.
                Assert.False(StandIn.Within(() => manager.DoesObjectExist(Info(BpaStore.TaskRootID, "Send Report"))));
                manager.Search("Backup", new SearchOptionsViewModel());
                // At least two reports are awaited, and the second element of every report must
                // mention the closed session.
                StandIn.Until(() => standIn.Errors.Count >= 2, "two error reports");
                Assert.All(standIn.Errors, e => Assert.Contains("not open", e[1]));
            }
        }

        [Fact]
        public void SetupInitialConnectionsOpensTheDefaultHostAndPrepForClosingClosesAll()
        {
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                MachineConnConstruct local = Host("localhost", standIn.Port, StandIn.User, StandIn.Password);
                // otherhost on port 1 is only remembered, while local is remembered and a default.
                // SetupInitialConnections still returns 2 and ConnectionAdded fires twice: the
                // count follows the two remembered hosts, not the single default.
                manager.RememberedHosts.Add(Host("otherhost", 1, "u", "p"));
                manager.RememberedHosts.Add(local);
                manager.DefaultConnections.Add(local);
                int added = 0, broken = 0;
                manager.ConnectionAdded += id => added++;
                // Interlocked, because the two ConnectionBroken events may be raised on different
                // threads. A plain increment could lose one, and the wait for 2 would never end.
                manager.ConnectionBroken += id => System.Threading.Interlocked.Increment(ref broken);
                Ready(manager, () => Assert.Equal(2, manager.SetupInitialConnections()));
                Assert.Equal(2, added);
                Assert.Equal(AuthenticationState.Succeeded, manager.AuthState);
                Assert.Equal("127.0.0.1", manager.CurrentConnection.Host);
                // RemoveDefaultConnInfo only clears DefaultConnections and closes nothing.
                // PrepForClosing is what breaks both connections.
                manager.RemoveDefaultConnInfo(local);
                Assert.Empty(manager.DefaultConnections);
                manager.PrepForClosing();
                StandIn.Until(() => broken == 2, "ConnectionBroken for both connections");
            }
        }

        [Fact]
        public void RememberedCredentialsAreUsedAndTheEarlierConnectionToTheHostIsReplaced()
        {
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                bool asked = false;
                string removed = null;
                manager.UIThreadSyncRequested += () => asked = true;
                manager.ConnectionRemoved += id => removed = id;
                // With no credentials remembered for the host, the manager asks for them, seen
                // here as UIThreadSyncRequested. It has already made a CurrentConnection, which
                // the test fills in as if the form were answered.
                manager.GetUsernamePasswordAndConnect("localhost:" + standIn.Port);
                StandIn.Until(() => asked, "the login form");
                Connection first = manager.CurrentConnection;
                first.Username = StandIn.User;
                first.Password = StandIn.Password;
                manager.RememberConnectionAuthenticationInfo(first);

                Ready(manager, () => manager.GetUsernamePasswordAndConnect("127.0.0.1:" + standIn.Port));
                Assert.Equal(AuthenticationState.Succeeded, manager.AuthState);
                Assert.Equal(first.ID, removed);
                Assert.NotEqual(first.ID, Assert.Single(manager.Connections.Keys));
            }
        }

        [Fact]
        public void ApplyConnectionAddRemembersAHostOnce()
        {
            OperationManager manager = new OperationManager(UIInterfaceType.CommandLine);
            Connection connection = new Connection { Host = "127.0.0.1", Port = 9800, Username = "u", Password = "p" };
            int added = 0;
            manager.ConnectionAdded += id => added++;
            manager.ApplyConnectionAdd(connection);
            manager.ApplyConnectionAdd(connection);
            Assert.Equal(2, added);
            Assert.Equal("localhost", Assert.Single(manager.RememberedHosts.Cast<MachineConnConstruct>()).Hostname);
            manager.ClearRememberedHosts();
            Assert.Empty(manager.RememberedHosts);
        }

        [Fact]
        public void ClosingEndsTheSessionAndOpenConnectionLogsInAgain()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                Connection connection = manager.CurrentConnection;
                bool broken = false;
                manager.ConnectionBroken += id => broken = true;
                // The Connection object stays usable after closing: AuthState goes back to
                // Undefined, and OpenConnection on the same object logs in again.
                manager.CloseConnection(connection);
                StandIn.Until(() => broken, "ConnectionBroken");
                Assert.Equal(AuthenticationState.Undefined, manager.AuthState);
                Assert.False(connection.Connected);
                Ready(manager, () => manager.OpenConnection(connection));
                Assert.Equal(AuthenticationState.Succeeded, manager.AuthState);
            }
        }

        [Fact]
        public void RemovingAConnectionForgetsItsHost()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                Connection connection = manager.CurrentConnection;
                // Marks the login's remembered host as a default as well, so RemoveConnection has
                // to clear it from both lists and from Connections.
                manager.DefaultConnections.Add(manager.RememberedHosts[0]);
                string removed = null;
                manager.ConnectionRemoved += id => removed = id;
                // ConnectionRemoved is checked right after the call, with no wait, so it fires
                // before RemoveConnection returns.
                manager.RemoveConnection(connection);
                Assert.Equal(connection.ID, removed);
                Assert.Empty(manager.RememberedHosts);
                Assert.Empty(manager.DefaultConnections);
                Assert.Empty(manager.Connections);
            }
        }

        #endregion

        #region Licences

        [Fact]
        public void TheRefusedLicenceLeavesTheClientUnlicensed()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                List<bool> received = new List<bool>();
                // The handler may run on another thread, hence the lock here and in the wait
                // condition.
                manager.LicenseReceived += changed => { lock (received) received.Add(changed); };
                manager.UpdateLicenses();
                manager.RequestLicenses();
                // UpdateLicenses and RequestLicenses each lead to one LicenseReceived. Both carry
                // false: the known licences stayed empty.
                StandIn.Until(() => { lock (received) return received.Count == 2; }, "LicenseReceived twice");
                Assert.Equal(new[] { false, false }, received);
                Assert.Empty(manager.SystemLicenses);
                Assert.False(manager.IsValidLicense());
                // With no licence, every value of LicensedFeature is disabled.
                Assert.All(Enum.GetValues(typeof(LicensedFeature)).Cast<LicensedFeature>(), f => Assert.False(manager.EnableFeature(f)));
                Assert.Equal(R.LicensingPanelNotLicensed, manager.GetAboutDialogText());

                string failed = null;
                bool applied = false, reloaded = false;
                manager.LicensingCallFailed += text => failed = text;
                manager.ApplyLicenseKeySucceed += () => applied = true;
                manager.TreeContentsReloaded += renaming => reloaded = true;
                // The key is refused. The failure comes through LicensingCallFailed,
                // ApplyLicenseKeySucceed stays unraised, and the client stays unlicensed.
                manager.RequestLicenseModification("ABCD-EFGH");
                StandIn.Until(() => failed != null, "LicensingCallFailed");
                Assert.False(applied);
                Assert.False(manager.IsValidLicense());
                manager.GetFolders();
                // The DoesObjectExist round trip's result is ignored; it runs after GetFolders so
                // that a folder reply would have had its chance. The unset reloaded flag and empty
                // TreeContents then show that no folders were loaded.
                StandIn.Within(() => manager.DoesObjectExist(Info(BpaStore.TaskRootID, "x")));
                Assert.False(reloaded);
                Assert.Empty(manager.TreeContents);
            }
        }

        [Fact]
        public void APushedLicenceReplacesTheKnownOnes()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                List<bool> received = new List<bool>();
                manager.LicenseReceived += changed => received.Add(changed);
                // Expired a day ago, so it is kept but is not valid, and the About text carries
                // only the expired marker.
                LicenseKeyInfo expired = new LicenseKeyInfo { LicenseKey = "PUSHED", PrimaryManagementServer = true, ExpirationDate = DateTime.Now.AddDays(-1) };
                // Called directly as a server push. The asserts right after it show the push is
                // handled before the call returns.
                manager.NotifyOfLicenseChangedRequestAsync(new NotifyOfLicenseChangedRequestMessage { LicenseKeyInfo = expired });
                Assert.Equal("PUSHED", Assert.Single(manager.SystemLicenses).LicenseKey);
                Assert.Equal(" (" + R.LicensingPanelExpired + ")", manager.GetAboutDialogText());
                Assert.False(manager.IsValidLicense());
                // The StandIn offers no licences, so the pushed one is replaced by an empty list.
                // Both events report a change.
                manager.UpdateLicenses();
                Assert.Empty(manager.SystemLicenses);
                Assert.Equal(new[] { true, true }, received);
            }
        }

        #endregion

        #region Browsing

        [Fact]
        public void TheFolderTreeHoldsTheRootsAndEachFolderHasItsRootsType()
        {
            using (StandIn standIn = new StandIn(false))
            {
                OperationManager manager = standIn.Manager;
                BpaStore store = ((BpaService)standIn.Host.SingletonInstance).Store;
                bool? renaming = null;
                manager.TreeContentsReloaded += r => renaming = r;
                // Folders taken straight from the service's store are fed to the response handler,
                // so no request goes out. A plain reload reports renaming as false.
                manager.GetAllFoldersResponseAsync(new GetAllFoldersResponseMessage { ResponseToMessageID = "", ResponseResult = true, Folders = store.InfosOf<FolderConstruct>(store.Objects.Keys) });
                Assert.False(renaming);
                Assert.Equal(13, manager.TreeContents.Count);
                // Each root maps to the item type it holds, and both agent roots map to
                // MachineConstruct. The two further folder IDs must take the task and workflow
                // types, per the rule in the test's name. The top root and an ID outside the tree
                // give Unknown.
                Dictionary<string, ConstructType> types = new Dictionary<string, ConstructType>
                {
                    { BpaStore.WorkflowRootID, ConstructType.WorkFlowConstruct }, { BpaStore.TriggerRootID, ConstructType.TriggerConstruct },
                    { BpaStore.TaskRootID, ConstructType.TaskConstruct }, { BpaStore.ProcessRootID, ConstructType.ProcessConstruct },
                    { BpaStore.UsersRootID, ConstructType.UserConstruct }, { BpaStore.UserGroupsRootID, ConstructType.UserGroupConstruct },
                    { BpaStore.TaskAgentsRootID, ConstructType.MachineConstruct }, { BpaStore.ProcessAgentsRootID, ConstructType.MachineConstruct },
                    { BpaStore.AgentGroupsRootID, ConstructType.AgentGroupConstruct }, { BpaStore.RootID, ConstructType.Unknown },
                    { "{5EED0000-0000-4000-8000-000000000003}", ConstructType.TaskConstruct }, { "{5EED0000-0000-4000-8000-000000000001}", ConstructType.WorkFlowConstruct },
                    { "{00000000-0000-0000-0000-000000000000}", ConstructType.Unknown }
                };
                // The folder ID is the assertion message, so a failure names the folder.
                foreach (KeyValuePair<string, ConstructType> folder in types)
                    Assert.True(folder.Value == manager.GetItemTypeFromFolderID(folder.Key), folder.Key);
            }
        }

        [Fact]
        public void SelectingAFolderListsItsContentsFoldersFirst()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                bool ended = false;
                manager.ListContentsRefreshEnded += () => ended = true;
                // Mono cannot bind a method by name while one of its overloads takes a WPF type: the string overload is picked by its parameters.
                typeof(OperationManager).GetMethods().Where(m => m.Name == "TreeNodeSelected").First(m =>
                {
                    // Reading a parameter type can fail while its assembly loads. Such overloads
                    // are skipped instead of ending the search.
                    try { return m.GetParameters()[0].ParameterType == typeof(string); }
                    catch (IOException) { return false; }
                }).Invoke(manager, new object[] { BpaStore.WorkflowRootID, ConstructType.WorkFlowConstruct });
                StandIn.Until(() => ended, "ListContentsRefreshEnded");
                // The two folder names come before the item name.
                Assert.Equal(new[] { "Finance", "Operations", "Daily Report" }, manager.ListContents.Select(i => i.Name));
                // ListContents is checked right after the call without waiting, so the given list
                // is shown directly, with no server round trip.
                manager.RepositoryNodeSelected(new List<AutomationObjectInfoConstruct> { Info(BpaStore.RootID, "Root") });
                Assert.Equal("Root", Assert.Single(manager.ListContents).Name);
            }
        }

        [Fact]
        public void DoesObjectExistAsksTheServerExceptForTheRoots()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                // Names match regardless of case: "send report" finds the task named "Send
                // Report".
                Assert.True(StandIn.Within(() => manager.DoesObjectExist(Info(BpaStore.TaskRootID, "send report"))));
                Assert.False(StandIn.Within(() => manager.DoesObjectExist(Info(BpaStore.TaskRootID, "Nothing"))));
                AutomationObjectInfoConstruct root = Info(BpaStore.RootID, "Nothing");
                root.ID = BpaStore.TaskRootID;
                // Checked without Within: an info whose ID is a root folder ID is answered as
                // existing locally, without asking the server.
                Assert.True(manager.DoesObjectExist(root));
            }
        }

        [Fact]
        public void SearchReturnsTheMatchingItems()
        {
            using (StandIn standIn = new StandIn())
            {
                IList found = null;
                standIn.Manager.SearchResultsReceived += (sender, e) => found = e.List;
                standIn.Manager.Search("backup", new SearchOptionsViewModel { SearchProcesses = false });
                StandIn.Until(() => found != null, "SearchResultsReceived");
                Assert.All(found.Cast<AutomationObjectInfoConstruct>(), i => Assert.Equal("Nightly Backup", i.Name));
                // A lower-case term with SearchProcesses off still gives two results, both named
                // Nightly Backup.
                Assert.Equal(2, found.Count);
            }
        }

        [Fact]
        public void UserNamesComeFromTheLoadedUsers()
        {
            using (StandIn standIn = new StandIn())
            {
                OperationManager manager = standIn.Manager;
                UserConstruct admin = ((BpaService)standIn.Host.SingletonInstance).Store.All<UserConstruct>().Single();
                // Before users are loaded, the ID itself comes back. Once GetAllUsersResponseAsync
                // supplies the user, its Name is returned.
                Assert.Equal(admin.ID, manager.GetUsernameFromID(admin.ID));
                manager.GetAllUsersResponseAsync(new GetAllUsersResponseMessage { ResponseToMessageID = "", ResponseResult = true, Users = new List<UserConstruct> { admin } });
                Assert.Equal(admin.Name, manager.GetUsernameFromID(admin.ID));
                // An empty ID gives "???" and the fixed ID below gives R.CommonSystem. Neither
                // result depends on the loaded users.
                Assert.Equal("???", manager.GetUsernameFromID(""));
                Assert.Equal(R.CommonSystem, manager.GetUsernameFromID("{D861132E-8459-4201-A487-7349CA0AAA80}"));
            }
        }

        #endregion
    }
}
