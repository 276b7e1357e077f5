/*
 * Exercises OperationManager's administration calls against the BpaService hosted by a StandIn.
 * Each test opens a StandIn in a using block, calls the manager, and then checks the result in one
 * of two ways: it waits for a manager event with StandIn.Until, or it wraps a call that returns a
 * result in StandIn.Within. Some tests first change the server's BpaStore directly, always under a
 * lock on the store, so that a revision or a recycle-bin entry exists to work on. Errors the
 * manager reports are read from standIn.Errors, where index 1 of an entry holds the message text.
 * One test sets a private field by reflection so it can call a response handler directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelveNex.Constructs.v11;
using BelveNex.SMC.GUI;
using BelveNex.SMC.Managers;
using BelveNex.Utilities.v11;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Permissions, exclusion periods, revisions and the recycle bin, credentials and vault connections, the data store.</summary>
    public class AdministrationTests
    {
        /// <summary>
        /// Identifier of an item the server store holds from the start. Objects[Task] is indexed
        /// without a check, the store saves it as a revision, and the recycle-bin test deletes it.
        /// </summary>
        private const string Task = "{5EED0000-0000-4000-8000-000000000021}";

        /// <summary>
        /// Reaches the server's BpaStore through the host's singleton instance, so a test can seed
        /// or inspect server data without going through the manager; the cast expects that instance
        /// to be a BpaService.
        /// </summary>
        private static BpaStore Store(StandIn StandIn)
        {
            return ((BpaService)StandIn.Host.SingletonInstance).Store;
        }

        [Fact]
        public void ItemPermissionsAreSavedAndReadBack()
        {
            using (StandIn standIn = new StandIn())
            {
                var m = standIn.Manager;
                // Counting refreshes lets the test wait for the server's answer to the save
                // instead of reading back too early.
                int refreshed = 0;
                m.PermissionsRefreshed += () => refreshed++;
                // A single Add entry for the Task ID; the read-back below expects exactly this one
                // entry through Single().
                m.SetPermissionsForItem(new List<ItemPermissionsConstruct> { new ItemPermissionsConstruct { ConstructID = Task, ConstructAction = ActionType.Add } });
                StandIn.Until(() => refreshed == 1, "the refresh after saving");
                List<ItemPermissionsConstruct> permissions = null;
                BindingList<UserConstruct> users = null;
                List<UserGroupConstruct> groups = null;
                // The query fills the three ref lists, which all start as null.
                StandIn.Within(() => m.GetPermissionsForItem(Task, ref permissions, ref users, ref groups));
                Assert.Equal(Task, permissions.Single().ConstructID);
                // The lists returned alongside the permissions are expected to include the login
                // user and a group named Operators.
                Assert.Contains(users, u => u.Username == StandIn.User);
                Assert.Contains(groups, g => g.Name == "Operators");
            }
        }

        [Fact]
        public void SystemAndApiPermissionsAreSavedAndReadBack()
        {
            using (StandIn standIn = new StandIn())
            {
                var m = standIn.Manager;
                int refreshed = 0, systemRefreshed = 0;
                // Interlocked, because these handlers may run while Until reads the counts from
                // the test's thread.
                m.PermissionsRefreshed += () => Interlocked.Increment(ref refreshed);
                m.SystemPermissionsRefreshed += () => Interlocked.Increment(ref systemRefreshed);
                var system = new SystemPermissionsConstruct { ConstructAction = ActionType.ActionModify };
                var api = new ApiPermissionsConstruct { ConstructAction = ActionType.ActionModify };
                // The second system construct carries ActionUnknown; the read-back's Single()
                // expects only one stored entry, the one with the ActionModify construct's ID.
                m.SetSystemPermissions(new List<SystemPermissionsConstruct> { system, new SystemPermissionsConstruct { ConstructAction = ActionType.ActionUnknown } });
                m.SetSystemApiPermissions(new List<ApiPermissionsConstruct> { api });
                // Across the two saves, the test waits until PermissionsRefreshed has fired twice
                // and SystemPermissionsRefreshed once.
                StandIn.Until(() => refreshed == 2 && systemRefreshed == 1, "the refreshes after saving");
                List<SystemPermissionsConstruct> systemRead = null;
                List<ApiPermissionsConstruct> apiRead = null;
                BindingList<UserConstruct> users = null;
                List<UserGroupConstruct> groups = null;
                StandIn.Within(() => m.GetSystemPermissions(ref systemRead, ref users, ref groups));
                // The entries are matched by ID, not by reference.
                Assert.Equal(system.ID, systemRead.Single().ID);
                // users is reset so that the NotNull check below shows that the API query filled
                // it, not the earlier system query.
                users = null;
                StandIn.Within(() => m.GetSystemApiPermissions(ref apiRead, ref users, ref groups));
                Assert.Equal(api.ID, apiRead.Single().ID);
                Assert.NotNull(users);
            }
        }

        [Fact]
        public void RefusedPermissionQueriesReturnAndReportTheError()
        {
            // The "wrong" argument keeps the connection from opening, as the "not open" messages
            // checked below show.
            using (StandIn standIn = new StandIn(true, "wrong"))
            {
                var m = standIn.Manager;
                List<ItemPermissionsConstruct> permissions = null;
                List<SystemPermissionsConstruct> systemRead = null;
                List<ApiPermissionsConstruct> apiRead = null;
                BindingList<UserConstruct> users = null;
                List<UserGroupConstruct> groups = null;
                StandIn.Within(() => m.GetPermissionsForItem(Task, ref permissions, ref users, ref groups));
                StandIn.Within(() => m.GetSystemPermissions(ref systemRead, ref users, ref groups));
                StandIn.Within(() => m.GetSystemApiPermissions(ref apiRead, ref users, ref groups));
                // Each refused query returns normally and reports one error, so the test waits for
                // exactly three reports.
                StandIn.Until(() => standIn.Errors.Count == 3, "three error reports");
                Assert.All(standIn.Errors, e => Assert.Contains("not open", e[1]));
            }
        }

        [Fact]
        public void ValidationAnswersTheServersVerdict()
        {
            using (StandIn standIn = new StandIn())
            {
                var m = standIn.Manager;
                // Run on the known task is allowed; Write on an ID the server does not know, with
                // Task as the third argument, is refused.
                Assert.True(StandIn.Within(() => m.ValidateItemOperation(Task, ItemPermissionType.Run)));
                Assert.False(StandIn.Within(() => m.ValidateItemOperation("{NO-SUCH-ID}", ItemPermissionType.Write, Task)));
                // Until the users are fetched the active user is the login's own construct, which the server does not hold.
                Assert.False(StandIn.Within(() => m.ValidateSystemOperation(SystemPermissionType.Default)));
                // The end event of RefreshUsers marks the point where the server's user list, and
                // with it the active user, has been loaded; after that the same system check
                // passes.
                bool ended = false;
                m.UsersRefreshEnded += () => ended = true;
                m.RefreshUsers();
                StandIn.Until(() => ended, "the server's active user");
                Assert.True(StandIn.Within(() => m.ValidateSystemOperation(SystemPermissionType.Default)));
            }
        }

        [Fact]
        public void ExclusionPeriodsAreChangedAndRead()
        {
            using (StandIn standIn = new StandIn())
            {
                var m = standIn.Manager;
                int refreshed = 0;
                m.ExclusionsRefreshed += () => refreshed++;
                // A new ExclusionPeriod; its ID is compared once the server hands it back.
                var period = new ExclusionPeriod();
                m.ModifyItemExclusions(new List<ExclusionPeriod> { period }, ActionType.Add);
                StandIn.Until(() => refreshed == 1, "the refresh after the change");
                // Reading with null filters and the Workflow type returns only the added period,
                // and the read raises ExclusionsRefreshed a second time, so the count is 2
                // afterwards.
                Assert.Equal(period.ID, StandIn.Within(() => m.GetItemExclusions(null, null, ConstructType.Workflow)).Single().ID);
                Assert.Equal(2, refreshed);
            }
        }

        [Fact]
        public void RevisionsAreListedFetchedCommentedComparedAndDeleted()
        {
            using (StandIn standIn = new StandIn())
            {
                BpaStore store = Store(standIn);
                // Saving the object with the note "modified" gives the store a revision to list;
                // the store is locked here as in every other access from these tests.
                lock (store)
                    store.Save(store.Objects[Task], "modified");
                var m = standIn.Manager;
                List<EventArgs> seen = new List<EventArgs>();
                // A single handler for all five events records them in arrival order, so next(n)
                // can take the reply to the n-th request.
                EventHandler add = (s, e) => { lock (seen) seen.Add(e); };
                m.SnapshotsInfoReceived += add;
                m.SnapshotReceived += add;
                m.SnapshotUpdateReceived += add;
                m.DiffReportReceived += add;
                m.DeleteRestoreActionFinished += add;
                // next waits until at least n events have arrived and returns the n-th; because
                // only one request is outstanding at a time, that event is the reply to the n-th
                // call.
                Func<int, EventArgs> next = n => { StandIn.Until(() => { lock (seen) return seen.Count >= n; }, "event " + n); return seen[n - 1]; };
                m.RequestSnapshotInfos(Task);
                // The revision list for Task holds one entry, the revision saved above.
                string id = ((SnapshotInfosEventArgs)next(1)).SnapshotInfos.Single().ID;
                m.RequestSnapshot(id);
                // The snapshot's text is expected to contain "Copy Files".
                Assert.Contains("Copy Files", ((SnapshotEventArgs)next(2)).Snapshot.Snapshot);
                m.UpdateRevision(id, "checked", Task);
                Assert.NotNull(next(3));
                // Compares the revision with the current Task item.
                m.GetDifferenceReport(new List<string> { id, Task });
                Assert.NotNull(((DiffReportEventArgs)next(4)).DifferenceReport);
                m.DeleteSnapshot(new List<string> { id }, Task);
                // The delete reply carries true in Value, after which the store holds no revisions
                // and no errors have been reported.
                Assert.True((bool)((GenericObjectEventArgs)next(5)).Value);
                Assert.Empty(store.Revisions);
                Assert.Empty(standIn.Errors);
            }
        }

        /// <summary>The restore reply's handler names WPF types (its information box), which Mono cannot compile: the server's restore is checked.</summary>
        [Fact]
        public void RecycleBinIsListedRestoredAndEmptied()
        {
            using (StandIn standIn = new StandIn())
            {
                BpaStore store = Store(standIn);
                // Two items are deleted, so the bin listing below is expected to have two entries.
                lock (store)
                    store.Delete(new[] { Task, "{5EED0000-0000-4000-8000-000000000022}" });
                var m = standIn.Manager;
                List<SnapshotInfoConstruct> bin = null;
                List<bool> finished = new List<bool>();
                m.SnapshotsInfoReceived += (s, e) => bin = ((SnapshotInfosEventArgs)e).SnapshotInfos;
                m.DeleteRestoreActionFinished += (s, e) => { lock (finished) finished.Add((bool)((GenericObjectEventArgs)e).Value); };
                m.RequestRecycleBinContent(ConstructType.Task);
                StandIn.Until(() => bin != null, "the recycle bin");
                Assert.Equal(2, bin.Count);
                // The restore is checked in the store itself, by waiting until the first entry's
                // construct ID is back in Objects.
                m.RestoreSnapshot(bin[0]);
                StandIn.Until(() => { lock (store) return store.Objects.ContainsKey(bin[0].ConstructID); }, "the restored item");
                // One real bin entry together with an unknown ID. The finished value is still
                // true, exactly one error names the unknown ID, and the bin ends up empty.
                m.DeleteSnapshots(new List<string> { bin[1].ID, "{NO-SUCH-ID}" });
                StandIn.Until(() => { lock (finished) return finished.Count > 0; }, "the deletion");
                Assert.True(finished.Last());
                Assert.Contains("{NO-SUCH-ID}", standIn.Errors.Single()[1]);
                Assert.Empty(store.RecycleBin);
            }
        }

        [Fact]
        public void TrimsAnswerTrueAndTrim()
        {
            using (StandIn standIn = new StandIn())
            {
                BpaStore store = Store(standIn);
                lock (store)
                    store.Save(store.Objects[Task], "modified");
                // Both trims return true; trimming revisions leaves none, and trimming the logging
                // table leaves a single general event in the store.
                Assert.True(StandIn.Within(() => standIn.Manager.TrimRevision(VersioningBehavior.Default, 0)));
                Assert.Empty(store.Revisions);
                Assert.True(StandIn.Within(() => standIn.Manager.TrimLoggingTable(TableToTrim.Default)));
                Assert.Single(store.GeneralEvents);
            }
        }

        [Fact]
        public void CredentialsAndVaultConnectionsAreChangedAndRead()
        {
            using (StandIn standIn = new StandIn())
            {
                var m = standIn.Manager;
                List<CredentialsEventArgs> credentials = new List<CredentialsEventArgs>();
                List<VaultConnectionsEventArgs> vaults = new List<VaultConnectionsEventArgs>();
                m.CredentialsReceived += (s, e) => { lock (credentials) credentials.Add((CredentialsEventArgs)e); };
                m.VaultConnectionsReceived += (s, e) => { lock (vaults) vaults.Add((VaultConnectionsEventArgs)e); };
                var credential = new CredentialConstruct();
                var vault = new VaultConnectionConstruct();
                // The None and the Add call together are expected to produce one credentials
                // reply, and that reply carries an empty list.
                m.ModifyCredentials(credential, ActionType.None);
                m.ModifyCredentials(credential, ActionType.Add);
                m.ModifyVaultConnections(vault, ActionType.Add);
                StandIn.Until(() => credentials.Count == 1 && vaults.Count == 1, "the added replies");
                Assert.Empty(credentials[0].Credentials);
                // GetAll takes null as its construct; after the None and Add calls on the same
                // construct, it returns two credentials.
                m.ModifyCredentials(null, ActionType.GetAll);
                m.ModifyVaultConnections(vault, ActionType.Get);
                StandIn.Until(() => credentials.Count == 2 && vaults.Count == 2, "the read replies");
                Assert.Equal(2, credentials[1].Credentials.Count);
                // Get on the added vault connection returns just that connection, and neither read
                // reply flags a retrieval error.
                Assert.Equal(vault.ID, vaults[1].VaultConnections.Single().ID);
                Assert.False(credentials[1].RetrieveError || vaults[1].RetrieveError);
            }
        }

        [Fact]
        public void DataStoreConnectionIsTestedFromTheServer()
        {
            using (StandIn standIn = new StandIn())
            {
                // The check runs on the server: a non-blank connection string tests as good and a
                // single space tests as bad.
                Assert.True(StandIn.Within(() => standIn.Manager.TestConnectionFromServer(DataStoreType.Default, "Server=db;Database=bpa")));
                Assert.False(StandIn.Within(() => standIn.Manager.TestConnectionFromServer(DataStoreType.Default, " ")));
            }
        }

        /// <summary>Every good first reply goes on to ChangeDataStorePart2, which names MessageBox and which Mono cannot compile: a failed first step runs here.</summary>
        [Fact]
        public void DataStoreChangeReturnsFalseAfterAFailedStep()
        {
            using (StandIn standIn = new StandIn())
            {
                // The same connection string and type are given for both the old store and the new
                // one; the change returns false, and the single error it reports mentions
                // "previous one".
                Assert.False(StandIn.Within(() => standIn.Manager.ChangeDataStore("Server=db", DataStoreType.Default, "Server=db", DataStoreType.Default)));
                Assert.Contains("previous one", standIn.Errors.Single()[1]);
            }
        }

        [Fact]
        public void TrimRevisionWaitEndsWhenItsHandlerThrows()
        {
            using (StandIn standIn = new StandIn())
            {
                // m_WaitingForClearEvents is private, so it is reached by reflection and set to
                // true as if a trim were pending.
                FieldInfo waiting = typeof(OperationManager).GetField("m_WaitingForClearEvents", BindingFlags.NonPublic | BindingFlags.Instance);
                waiting.SetValue(standIn.Manager, true);
                // A null response makes the handler throw, and the assert shows that the wait flag
                // is cleared anyway.
                standIn.Manager.TrimRevisionResponseAsync(null);
                Assert.False((bool)waiting.GetValue(standIn.Manager));
            }
        }
    }
}
