/*
 * Drives OperationManager against a StandIn server through the whole edit cycle. This covers
 * creating objects in folders, fetching them into edit buffers, accepting or rejecting edits, and
 * saving, enabling, locking, deleting, renaming, moving and copying. It also covers the user,
 * agent, trigger and global-triggering calls. Results are checked on two sides: the manager's
 * lists and events, recorded as text by Seen, and the server's BpaStore, read under its lock by
 * Stored. Outcomes that arrive later are awaited on a Seen entry or a condition through
 * StandIn.Until. Error reports land in the StandIn's Errors list and are read by Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Constructs.v11;
using BelveNex.SMC.Managers;
using BelveNex.Utilities.v11;
using BpaServer;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>Creating, fetching, editing, saving, deleting, renaming, moving and copying objects, users, agents and server settings.</summary>
    public class RepositoryTests
    {
        /// <summary>
        /// IDs of objects in the StandIn repository: three folders, two tasks, a schedule trigger,
        /// an agent and a workflow. The asserts show their names, for example SendReport is "Send
        /// Report" and EveryNight is "Every Night".
        /// </summary>
        private const string Operations = "{5EED0000-0000-4000-8000-000000000001}", Finance = "{5EED0000-0000-4000-8000-000000000002}",
            Maintenance = "{5EED0000-0000-4000-8000-000000000003}",
            CopyFiles = "{5EED0000-0000-4000-8000-000000000021}", SendReport = "{5EED0000-0000-4000-8000-000000000022}",
            EveryNight = "{5EED0000-0000-4000-8000-000000000031}", Agent01 = "{5EED0000-0000-4000-8000-000000000051}",
            DailyReport = "{5EED0000-0000-4000-8000-000000000013}";

        /// <summary>Events of the manager as text, in the order raised.</summary>
        private sealed class Seen
        {
            /// <summary>
            /// Written by the event handlers and read by the test, so both Add and Has take its
            /// lock.
            /// </summary>
            private readonly List<string> m_Items = new List<string>();

            public Seen(OperationManager Manager)
            {
                Manager.WebWaitOver += () => Add("WebWaitOver");
                Manager.DefaultStatusRequested += () => Add("DefaultStatus");
                // Records the reloaded ID and the rename flag. A create reloads with True, which
                // the tests read as the new row being ready for renaming. A deletion reloads with
                // an empty ID, which gives "List  False" with two spaces.
                Manager.ListContentsReloaded += (id, rename, type) => Add("List " + id + " " + rename);
                Manager.TreeContentsReloaded += rename => Add("Tree " + rename);
                // Only whether event args came with the signal is kept: "Signal True" or "Signal
                // False".
                Manager.SignalResponseReceived += (o, e) => Add("Signal " + (e != null));
            }

            public void Add(string Item)
            {
                lock (m_Items)
                    m_Items.Add(Item);
            }

            public bool Has(string Item)
            {
                lock (m_Items)
                    return m_Items.Contains(Item);
            }

            /// <summary>
            /// Matches an entry recorded at any time, not only the latest one.
            /// </summary>
            public void Wait(string Item)
            {
                StandIn.Until(() => Has(Item), Item);
            }
        }

        /// <summary>Reads the stand-in's repository under its lock.</summary>
        private static T Stored<T>(StandIn Server, Func<BpaStore, T> Query)
        {
            // Query runs inside the lock, so it should copy out what it needs, as the ToList in
            // the copying test does, rather than return a lazy sequence.
            BpaStore store = ((BpaService)Server.Host.SingletonInstance).Store;
            lock (store)
                return Query(store);
        }

        private static ObjectConstruct Fetch(StandIn Server, ConstructType Type, string ID)
        {
            // FetchConstruct fills CurrentConstruct, which is read once the call has returned.
            StandIn.Within(() => Server.Manager.FetchConstruct(Type, ID));
            return Server.Manager.CurrentConstruct;
        }

        private static string Error(StandIn Server)
        {
            // Waits for the first error report and joins its parts with " | ". "Task Modification
            // Error | The folder…" is therefore the report's title followed by its message.
            StandIn.Until(() => { lock (Server.Errors) return Server.Errors.Count > 0; }, "an error report");
            lock (Server.Errors)
                return string.Join(" | ", Server.Errors[0]);
        }

        #region Creating

        [Theory]
        [InlineData("Folder", BpaStore.WorkflowRootID, StringManager.OPMAN_NEWFOLDER_NAME)]
        [InlineData("Task", BpaStore.TaskRootID, StringManager.OPMAN_NEWTASK_NAME)]
        [InlineData("Process", BpaStore.ProcessRootID, StringManager.OPMAN_NEWPROCESS_NAME)]
        [InlineData("Workflow", Operations, StringManager.OPMAN_NEWWORKFLOW_NAME)]
        [InlineData("AgentGroup", BpaStore.AgentGroupsRootID, StringManager.OPMAN_NEWAGENTGROUP_NAME)]
        [InlineData("UserGroup", BpaStore.UserGroupsRootID, StringManager.OPMAN_NEWUSERGROUP_NAME)]
        public void CreatingADefaultNamedObjectShowsItReadyForRenaming(string Kind, string FolderID, string Name)
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                manager.CurrentFolderID = FolderID;
                // The method CreateNew followed by Kind, taking a string, is found by reflection.
                // Each InlineData Kind must therefore name such a method taking the folder ID.
                typeof(OperationManager).GetMethod("CreateNew" + Kind, new[] { typeof(string) }).Invoke(manager, new object[] { FolderID });
                // After WebWaitOver the list holds just the new row, under its default name.
                seen.Wait("WebWaitOver");
                AutomationObjectInfoConstruct row = manager.ListContents.Single();
                Assert.Equal(Name, row.Name);
                // The reload for the new row carries rename True.
                Assert.True(seen.Has("List " + row.ID + " True"));
                // The server files the object under the folder that was passed in.
                Assert.Equal(FolderID, Stored(server, store => store.Infos[row.ID].ParentID));
                // Only a folder also joins the tree, and only a folder causes a tree reload with
                // rename True.
                Assert.Equal(Kind == "Folder", manager.TreeContents.Contains(row));
                Assert.Equal(Kind == "Folder", seen.Has("Tree True"));
                // A new agent group also makes the manager re-request its agent groups; the wait
                // ends once the new group's ID is in that list.
                if (Kind == "AgentGroup")
                    StandIn.Until(() => manager.AgentGroups.Any(g => g.ID == row.ID), "the agent groups re-requested");
            }
        }

        [Fact]
        public void CreatingOutsideTheShownFolderOrInAMissingFolder()
        {
            using (StandIn server = new StandIn())
            {
                Seen seen = new Seen(server.Manager);
                server.Manager.CurrentFolderID = Operations;
                // Creating a task at the task root while Operations is the shown folder leaves the
                // shown list empty.
                server.Manager.CreateNewTask(BpaStore.TaskRootID);
                seen.Wait("WebWaitOver");
                Assert.Empty(server.Manager.ListContents);
                // The second create is refused: its report is titled Task Modification Error, and
                // its message starts with "The folder".
                server.Manager.CreateNewTask("{00000000-0000-0000-0000-000000000000}");
                Assert.StartsWith("Task Modification Error | The folder", Error(server));
            }
        }

        [Fact]
        public void CreatingFromAPreparedTriggerStoresItsMailCredentialsEncrypted()
        {
            using (StandIn server = new StandIn())
            {
                Seen seen = new Seen(server.Manager);
                server.Manager.CurrentFolderID = BpaStore.TriggerRootID;
                // The trigger is built in full by the caller, with mail credentials in plain text,
                // rather than created under a default name.
                EmailTriggerConstruct trigger = new EmailTriggerConstruct { ParentID = BpaStore.TriggerRootID, Name = "Inbox", Username = "mail", Password = "pw" };
                server.Manager.CreateNewTrigger(trigger);
                // The wait is keyed on trigger.ID as read after the create call.
                seen.Wait("List " + trigger.ID + " True");
                Assert.Equal("Inbox", server.Manager.ListContents.Single().Name);
                EmailTriggerConstruct stored = (EmailTriggerConstruct)Stored(server, store => store.Objects[trigger.ID]);
                // The store holds the password in a form other than the one given, while a fetch
                // hands back both fields as entered.
                Assert.NotEqual("pw", stored.Password);
                EmailTriggerConstruct fetched = (EmailTriggerConstruct)Fetch(server, ConstructType.Trigger, trigger.ID);
                Assert.Equal("mail", fetched.Username);
                Assert.Equal("pw", fetched.Password);
            }
        }

        #endregion

        #region Fetching and edit buffers

        [Theory]
        [InlineData(ConstructType.Workflow, DailyReport)]
        [InlineData(ConstructType.Task, SendReport)]
        [InlineData(ConstructType.Process, "{5EED0000-0000-4000-8000-000000000041}")]
        [InlineData(ConstructType.Trigger, EveryNight)]
        [InlineData(ConstructType.Agent, Agent01)]
        [InlineData(ConstructType.AgentGroup, "{5EED0000-0000-4000-8000-000000000061}")]
        [InlineData(ConstructType.UserGroup, "{5EED0000-0000-4000-8000-000000000071}")]
        [InlineData(ConstructType.User, null)]
        [InlineData(ConstructType.Folder, Operations)]
        public void FetchingLoadsAnEditableCopy(ConstructType Type, string ID)
        {
            using (StandIn server = new StandIn())
            {
                // A null InlineData ID is replaced by the first stored user's ID.
                ID = ID ?? Stored(server, store => store.All<UserConstruct>()[0].ID);
                AutomationObjectInfoConstruct stale = new AutomationObjectInfoConstruct { ID = ID, Name = "stale" };
                // A stale row with the same ID goes into the shown list, to see whether the fetch
                // replaces it.
                server.Manager.ListContents.Add(stale);
                // The fetch is given an info row that carries only an ID and a type.
                StandIn.Within(() => server.Manager.FetchConstruct(new AutomationObjectInfoConstruct { ID = ID, AutomationObjectType = Type }));
                ObjectConstruct fetched = server.Manager.CurrentConstruct;
                Assert.Equal(ID, fetched.ID);
                Assert.Equal(Type, fetched.Type);
                // Fetching a workflow or a task removes the stale row; for other types no such
                // rule is asserted.
                if (Type == ConstructType.Workflow || Type == ConstructType.Task)
                    Assert.DoesNotContain(stale, server.Manager.ListContents);
                // A trigger fetch also loads the trigger into CurrentTriggers as the only entry.
                if (Type == ConstructType.Trigger)
                    Assert.Equal(ID, ((TriggerConstruct)server.Manager.CurrentTriggers.Cast<object>().Single()).ID);
            }
        }

        [Fact]
        public void AFetchWithoutAnAnswerEndsWhenTheConnectionCloses()
        {
            using (StandIn server = new StandIn())
            {
                // The fetch runs on a pool thread because, for an unknown user, it does not return
                // until the connection closes.
                System.Threading.Tasks.Task fetch = System.Threading.Tasks.Task.Run(() => server.Manager.FetchConstruct(ConstructType.User, "{NO-SUCH-ID}"));
                // The server answers with an error report instead of the user.
                Assert.StartsWith("User Modification Error", Error(server));
                // Closing the current connection lets the waiting fetch return, leaving
                // CurrentConstruct null.
                server.Manager.CloseConnection(server.Manager.CurrentConnection);
                StandIn.Until(() => fetch.IsCompleted, "the fetch's return");
                Assert.Null(server.Manager.CurrentConstruct);
            }
        }

        [Fact]
        public void EditsAreDiscardedOrKeptInTheEditBuffers()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                // Reject rolls the fetched copy back to the last accepted state, and Accept makes
                // the current state the new baseline.
                TaskConstruct task = (TaskConstruct)Fetch(server, ConstructType.Task, SendReport);
                task.Name = "Edited";
                manager.RejectChangesToCurrentConstruct();
                // "Send Report" was the state at fetch, so rejecting undoes the first edit.
                Assert.Equal("Send Report", task.Name);
                task.Name = "Edited";
                manager.AcceptChangesToCurrentConstruct();
                task.Name = "Again";
                manager.RejectChangesToCurrentConstruct();
                // After Accept, "Edited" is the baseline, so rejecting "Again" returns to "Edited"
                // and not to the fetched name.
                Assert.Equal("Edited", task.Name);
                Fetch(server, ConstructType.Trigger, EveryNight);
                // Triggers have their own buffer, driven by the CurrentTriggers calls, and follow
                // the same rule.
                TriggerConstruct trigger = (TriggerConstruct)manager.CurrentTriggers[0];
                trigger.Name = "Edited";
                manager.RejectChangesToCurrentTriggers();
                Assert.Equal("Every Night", trigger.Name);
                trigger.Name = "Edited";
                manager.AcceptChangesToCurrentTriggers();
                trigger.Name = "Again";
                manager.RejectChangesToCurrentTriggers();
                Assert.Equal("Edited", trigger.Name);
            }
        }

        [Theory]
        [InlineData(ConstructType.ServerPropertiesConstruct, ActionType.None)]
        [InlineData(ConstructType.WorkflowProperties, ActionType.Create)]
        [InlineData(ConstructType.WorkflowItemProperties, ActionType.Create)]
        [InlineData(ConstructType.AgentProperties, ActionType.Create)]
        [InlineData(ConstructType.TaskProperties, ActionType.Create)]
        public void FetchingAPropertySetMarksItForSaving(ConstructType Type, ActionType Marked)
        {
            using (StandIn server = new StandIn())
            {
                Seen seen = new Seen(server.Manager);
                ObjectConstruct fetched = StandIn.Within(() =>
                {
                    // One call serves every property kind. Its arguments include the workflow,
                    // agent and task IDs, and Type picks which set is fetched.
                    server.Manager.FetchConstructProperties(Type, null, DailyReport, Agent01, CopyFiles, "{5EED0000-0000-4000-8000-000000000131}", null);
                    return server.Manager.CurrentConstruct;
                });
                Assert.Equal(Type, fetched.Type);
                // Server properties come back unmarked, and every other property set comes back
                // marked Create.
                Assert.Equal(Marked, fetched.ConstructAction);
                // Each of these fetches asks for the default status.
                Assert.True(seen.Has("DefaultStatus"));
                if (Type == ConstructType.ServerProperties || Type == ConstructType.AgentProperties)
                    seen.Wait("Signal True");
            }
        }

        [Fact]
        public void TaskLogonFieldsAreSavedEncryptedAndFetchedPlain()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                TaskPropertiesConstruct properties = (TaskPropertiesConstruct)Fetch(server, ConstructType.TaskProperties, CopyFiles);
                // Logon name and password are set, accepted and sent like any other property.
                properties.LogonUsername = "runner";
                properties.LogonPassword = "pw";
                manager.AcceptChangesToCurrentConstruct();
                manager.SendCurrentConstructsChanges();
                // The save has landed once the store holds a properties entry for the task.
                StandIn.Until(() => Stored(server, store => store.Properties.ContainsKey(CopyFiles)), "the saved properties");
                TaskPropertiesConstruct stored = (TaskPropertiesConstruct)Stored(server, store => store.Properties[CopyFiles]);
                // The user name is stored encrypted, and DecryptWithMostAdvanced turns it back.
                // The password is only required not to be stored as entered.
                Assert.Equal("runner", StringManager.DecryptWithMostAdvanced(stored.LogonUsername));
                Assert.NotEqual("pw", stored.LogonPassword);
                // A new fetch hands both fields back as entered.
                properties = (TaskPropertiesConstruct)Fetch(server, ConstructType.TaskProperties, CopyFiles);
                Assert.Equal("runner", properties.LogonUsername);
                Assert.Equal("pw", properties.LogonPassword);
            }
        }

        #endregion

        #region Saving

        [Fact]
        public void SavingSendsTheAcceptedCopy()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                TaskConstruct task = (TaskConstruct)Fetch(server, ConstructType.Task, SendReport);
                // The notes are changed without Accept. The save therefore sends the accepted
                // copy, which still has the original notes.
                task.Notes = "Not accepted";
                manager.SendCurrentConstructsChanges();
                seen.Wait("WebWaitOver");
                Assert.Equal("Mails the daily report.", Stored(server, store => store.Find<TaskConstruct>(SendReport).Notes));
                // Once accepted, the same save carries the new notes.
                manager.AcceptChangesToCurrentConstruct();
                manager.SendCurrentConstructsChanges();
                StandIn.Until(() => Stored(server, store => store.Find<TaskConstruct>(SendReport).Notes) == "Not accepted", "the accepted notes saved");
            }
        }

        [Fact]
        public void SavingAFolderInfoUpdatesTheTree()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                // Fetching as AutomationObject yields the folder's info row, which is renamed and
                // saved like any construct.
                AutomationObjectInfoConstruct info = (AutomationObjectInfoConstruct)Fetch(server, ConstructType.AutomationObject, Operations);
                info.Name = "Ops";
                manager.AcceptChangesToCurrentConstruct();
                manager.SendCurrentConstructsChanges();
                seen.Wait("WebWaitOver");
                // Saving a folder's info reloads the tree with rename False.
                Assert.True(seen.Has("Tree False"));
                Assert.Equal("Ops", Stored(server, store => store.Infos[Operations].Name));
            }
        }

        [Fact]
        public void SavingWhatTheServerNoLongerHasIsReported()
        {
            using (StandIn server = new StandIn())
            {
                Seen seen = new Seen(server.Manager);
                ProcessConstruct process = (ProcessConstruct)Fetch(server, ConstructType.Process, "{5EED0000-0000-4000-8000-000000000041}");
                // The process is deleted on the server while its copy is still the current
                // construct. The deletion reload carries an empty ID.
                server.Manager.RemoveConstructs(new List<AutomationConstruct> { process });
                seen.Wait("List  False");
                // Saving that copy is reported as a Process Modification Error about the object.
                server.Manager.SendCurrentConstructsChanges();
                Assert.StartsWith("Process Modification Error | The object", Error(server));
            }
        }

        [Fact]
        public void ServerPropertiesSaveSignalsAndTogglesTriggering()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                // Nullable, so that "not raised" (null) differs from "raised with false".
                bool? toggled = null;
                manager.TriggeringToggled += (o, e) => toggled = e.EnableTriggering;
                ((ServerPropertiesConstruct)Fetch(server, ConstructType.ServerPropertiesConstruct, "{F910794D-0969-409d-9096-BB9A5BF3D5FE}")).GlobalTriggering = false;
                manager.AcceptChangesToCurrentConstruct();
                manager.SendCurrentConstructsChanges();
                // Saving GlobalTriggering false raises TriggeringToggled with false, and the state
                // read afterwards agrees.
                StandIn.Until(() => toggled == false, "TriggeringToggled");
                Assert.False(manager.GetTriggeringState());
            }
        }

        #endregion

        #region Enabling, deleting, renaming, moving, copying

        [Fact]
        public void EnablingDisablingAndLockingChangeTheServerAndRefreshTheViews()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                // Users are refreshed first so that ActiveUser is a user the server knows. The
                // lock below is checked against that user's ID.
                manager.RefreshUsers();
                StandIn.Until(() => manager.Users.Contains(manager.ActiveUser), "the server's user");
                AutomationObjectInfoConstruct task = new AutomationObjectInfoConstruct { ID = SendReport, Name = "Send Report", AutomationObjectType = ConstructType.Task };
                manager.ListContents.Add(task);
                // Disabling clears Enabled on the passed row at once, before the list reload
                // arrives.
                manager.DisableConstruct(new List<AutomationObjectInfoConstruct> { task });
                Assert.False(task.Enabled);
                seen.Wait("List " + SendReport + " False");
                Assert.False(Stored(server, store => store.Infos[SendReport].Enabled));
                // Locking records the active user's ID as LockedBy in the store.
                manager.ChangeLockByConstruct(new List<AutomationObjectInfoConstruct> { task }, true);
                StandIn.Until(() => Stored(server, store => store.Infos[SendReport].LockedBy) == manager.ActiveUser.ID, "the lock");
                AutomationObjectInfoConstruct folder = new AutomationObjectInfoConstruct { ID = Finance, Name = "Finance", AutomationObjectType = ConstructType.Folder };
                // Enabling a folder together with a task also reloads the tree, with rename False.
                manager.EnableConstruct(new List<AutomationObjectInfoConstruct> { folder, task });
                seen.Wait("Tree False");
                Assert.True(Stored(server, store => store.Infos[SendReport].Enabled));
            }
        }

        [Fact]
        public void DeletingPrunesTheViewsOrReportsTheFailure()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                manager.CurrentFolderID = BpaStore.WorkflowRootID;
                // The new folder is made in the shown workflow root, so it becomes the single list
                // row.
                manager.CreateNewFolder(BpaStore.WorkflowRootID);
                StandIn.Until(() => manager.ListContents.Count == 1, "the new folder");
                AutomationObjectInfoConstruct folder = manager.ListContents[0];
                // One call deletes a folder row and a task given only by its ID.
                manager.RemoveConstructs(new List<AutomationConstruct> { folder, new TaskConstruct { ID = SendReport } });
                seen.Wait("List  False");
                // The folder leaves both the list and the tree, and the task leaves the store.
                Assert.Empty(manager.ListContents);
                Assert.DoesNotContain(folder, manager.TreeContents);
                Assert.True(seen.Has("Tree False"));
                Assert.False(Stored(server, store => store.Objects.ContainsKey(SendReport)));
                // Deleting the same task again is reported as an error.
                manager.RemoveConstructs(new List<AutomationConstruct> { new TaskConstruct { ID = SendReport } });
                Assert.StartsWith("Object Modification Error | The object", Error(server));
            }
        }

        [Fact]
        public void RenamingUpdatesTheRowOrRevertsIt()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                AutomationObjectInfoConstruct task = new AutomationObjectInfoConstruct { ID = SendReport, Name = "Send Report", AutomationObjectType = ConstructType.Task };
                manager.ListContents.Add(task);
                // A successful rename changes the row's name and reloads that row with rename
                // False.
                manager.RenameConstruct(task, "Mail Report");
                seen.Wait("List " + SendReport + " False");
                Assert.Equal("Mail Report", manager.ListContents.Single().Name);
                // Renaming Maintenance to the name just taken is refused with a Rename Error.
                manager.RenameConstruct(new AutomationObjectInfoConstruct { ID = Maintenance, Name = "Maintenance" }, "Mail Report");
                Assert.StartsWith("Rename Error | An object named 'Mail Report'", Error(server));
                // After the refusal the row is reloaded with rename True and the tree reloads too,
                // so the row is open for renaming again.
                seen.Wait("List " + Maintenance + " True");
                Assert.True(seen.Has("Tree True"));
            }
        }

        [Fact]
        public void MovingWaitsForTheServersAnswer()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                List<AutomationObjectInfoConstruct> workflow = new List<AutomationObjectInfoConstruct> { new AutomationObjectInfoConstruct { ID = DailyReport, AutomationObjectType = ConstructType.Workflow } };
                // MoveLocalConstructs returns true once the server has accepted the move, and the
                // stored parent has already changed by then.
                Assert.True(StandIn.Within(() => manager.MoveLocalConstructs(workflow, Finance, true)));
                Assert.Equal(Finance, Stored(server, store => store.Infos[DailyReport].ParentID));
                // CopyFiles is a task, not a folder, so this move returns false and yields a
                // Move/Copy Error.
                Assert.False(StandIn.Within(() => manager.MoveLocalConstructs(workflow, CopyFiles, true)));
                Assert.StartsWith("Move/Copy Error | The folder", Error(server));
            }
        }

        [Fact]
        public void CopyingCopiesWorkflowsAndFoldersButNotTasks()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                // A workflow and a task are copied to Finance in one call.
                manager.CopyLocalConstructs(new List<AutomationObjectInfoConstruct>
                {
                    new AutomationObjectInfoConstruct { ID = DailyReport, AutomationObjectType = ConstructType.Workflow },
                    new AutomationObjectInfoConstruct { ID = CopyFiles, AutomationObjectType = ConstructType.Task }
                }, Finance);
                // No wait comes before this assert, so the tree reload has already been raised
                // when CopyLocalConstructs returns.
                Assert.True(seen.Has("Tree False"));
                // Finance then lists the copied Daily Report beside Nightly Backup, with no copy
                // of the task.
                Assert.Equal(new[] { "Daily Report", "Nightly Backup" }, Stored(server, store => store.Contents(Finance).Select(i => i.Name).ToList()));
                // Copying a folder into SendReport, which is a task, is refused like the move into
                // CopyFiles.
                manager.CopyLocalConstructs(new List<AutomationObjectInfoConstruct> { new AutomationObjectInfoConstruct { ID = Operations, AutomationObjectType = ConstructType.Folder } }, SendReport);
                Assert.StartsWith("Move/Copy Error | The folder", Error(server));
            }
        }

        #endregion

        #region Users, agents, triggers, server settings

        [Fact]
        public void RefreshingUsersSwapsInTheServersActiveUser()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                bool ended = false;
                manager.UsersRefreshEnded += () => ended = true;
                // Before any refresh, the manager's ActiveUser is not the stored user.
                Assert.NotEqual(Stored(server, store => store.All<UserConstruct>()[0].ID), manager.ActiveUser.ID);
                manager.RefreshUsers();
                StandIn.Until(() => ended, "UsersRefreshEnded");
                // After the refresh the list holds only the StandIn's user, and ActiveUser is that
                // very instance from the list.
                Assert.Equal(StandIn.User, manager.Users.Single().Username);
                Assert.Same(manager.Users[0], manager.ActiveUser);
            }
        }

        [Fact]
        public void SyncingAgentsFillsAllThreeLists()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                bool ended = false;
                manager.AgentsRefreshEnded += () => ended = true;
                // AgentsRefreshEnded has been raised by the time SyncAgents returns, so no wait
                // follows.
                StandIn.Within(() => manager.SyncAgents());
                Assert.True(ended);
                // The one agent shows up in Agents and among the connected agents, next to a
                // single agent group.
                Assert.Equal(Agent01, manager.Agents.Single().ID);
                Assert.Single(manager.AgentGroups);
                Assert.Equal(Agent01, manager.ConnectedAgents.Single().AgentID);
            }
        }

        [Fact]
        public void UpgradingAnUnknownAgentIsReported()
        {
            using (StandIn server = new StandIn())
            {
                // The request for Agent01 raises no error; Assert.Single shows that only the
                // second request is reported.
                server.Manager.RequestAgentUpgrade(Agent01);
                server.Manager.RequestAgentUpgrade("{00000000-0000-0000-0000-000000000000}");
                Assert.StartsWith("Error | The object", Error(server));
                lock (server.Errors)
                    Assert.Single(server.Errors);
            }
        }

        [Fact]
        public void TriggerListEditsAreSentAndTheirMarksCleared()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                manager.CurrentFolderID = BpaStore.TriggerRootID;
                // With the trigger root as the shown folder, an added trigger appears in the list
                // reload.
                Fetch(server, ConstructType.Trigger, EveryNight);
                // Each trigger carries its own ConstructAction mark: Modify for the fetched
                // trigger, and Add for the new one appended to CurrentTriggers.
                TriggerConstruct edited = (TriggerConstruct)manager.CurrentTriggers[0];
                edited.Name = "Every Evening";
                edited.ConstructAction = ActionType.Modify;
                TriggerConstruct added = new ScheduleTriggerConstruct { ParentID = BpaStore.TriggerRootID, Name = "Hourly", ConstructAction = ActionType.Add };
                manager.CurrentTriggers.Add(added);
                // After Accept, both marked triggers go out in one send.
                manager.AcceptChangesToCurrentTriggers();
                manager.SendCurrentTriggersChanges();
                seen.Wait("List " + added.ID + " True");
                StandIn.Until(() => Stored(server, store => store.Infos[EveryNight].Name) == "Every Evening", "the modified trigger");
                // After a fresh fetch the trigger is marked Delete and sent. Its deletion reload
                // carries an empty ID.
                Fetch(server, ConstructType.Trigger, EveryNight);
                ((TriggerConstruct)manager.CurrentTriggers[0]).ConstructAction = ActionType.Delete;
                manager.AcceptChangesToCurrentTriggers();
                manager.SendCurrentTriggersChanges();
                seen.Wait("List  False");
                Assert.False(Stored(server, store => store.Objects.ContainsKey(EveryNight)));
                // Rejecting after the send finds the mark reset to RefreshCache, so the Delete
                // that was sent is not kept in the buffer.
                manager.RejectChangesToCurrentTriggers();
                Assert.Equal(ActionType.RefreshCache, ((TriggerConstruct)manager.CurrentTriggers[0]).ConstructAction);
            }
        }

        [Fact]
        public void GlobalTriggeringIsReadAndSwitched()
        {
            using (StandIn server = new StandIn())
            {
                OperationManager manager = server.Manager;
                Seen seen = new Seen(manager);
                // Global triggering starts out on.
                Assert.True(manager.GetTriggeringState());
                // Switching it off is answered by a signal with event args, after which the state
                // reads off.
                manager.ChangeGlobalTriggeringState(false);
                seen.Wait("Signal True");
                Assert.False(manager.GetTriggeringState());
            }
        }

        #endregion
    }
}
