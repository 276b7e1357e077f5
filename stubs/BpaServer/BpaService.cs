// Stand-in for the management server's service: answers every request of BPAManagementServerProxy from a BpaStore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Importing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BpaServer
{
    /// <summary>
    /// The management service. Replies go back through the caller's callback channel on a thread-pool thread; pushes
    /// go to the open sessions (execution notices and general events only to those that subscribed to them).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BpaService : IBPAManagementServer
    {
        #region Plumbing

        /// <summary>Version 22.1.0.64 as the client decodes it (two digits per part).</summary>
        public const int ServerVersion = 22010064;
        private const string NoLicence = "This server has no licence key to give and accepts none.";

        private class Session
        {
            public Session()
            {
                Subscriptions = new Dictionary<EventTypes, EventSubscriptionTypes>();
            }

            public IBPAManagementClient Callback { get; set; }
            public Dictionary<EventTypes, EventSubscriptionTypes> Subscriptions { get; private set; }

            public bool Wants(EventTypes Kind)
            {
                return Subscriptions.ContainsKey(Kind);
            }
        }

        /// <summary>A running workflow or task: its head row, the row of the running step, and the controls.</summary>
        private class Run
        {
            private volatile bool m_Paused;
            private volatile bool m_Stopped;

            public RunningWorkflowItemInstanceInfo Head { get; set; }
            public RunningWorkflowItemInstanceInfo Item { get; set; }

            public bool Paused
            {
                get { return m_Paused; }
                set { m_Paused = value; }
            }

            public bool Stopped
            {
                get { return m_Stopped; }
                set { m_Stopped = value; }
            }
        }

        private static readonly Dictionary<Type, MethodInfo> s_Callbacks = typeof(IBPAManagementClient).GetMethods()
            .Where(m => m.GetParameters().Length == 1).ToDictionary(m => m.GetParameters()[0].ParameterType);
        private readonly BpaStore m_Store;
        private readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();
        private readonly List<Run> m_Runs = new List<Run>();
        /// <summary>The steps each workflow's last failed run left: the one that failed and those after it.</summary>
        private readonly Dictionary<string, List<WorkFlowItemConstruct>> m_Failed = new Dictionary<string, List<WorkFlowItemConstruct>>();
        private int m_LifetimeWorkflows;
        private int m_LifetimeTasks;
        private int m_PeakRuns;

        public BpaService(BpaStore Store)
        {
            m_Store = Store;
            StepMilliseconds = 300;
            Store.EventLogged += e => Push(s => s.Wants(EventTypes.ServerEvent) || s.Wants(EventTypes.AuditEvent), new NotifyOfGeneralEventLoggedRequestMessage { GeneralEvent = e });
            Store.AgentChanged += (kind, id) => Push(s => true, new NotifyOfAgentEventRequestMessage { AgentEvent = kind, AgentID = id, Message = "" });
        }

        public BpaStore Store
        {
            get { return m_Store; }
        }

        /// <summary>How long each step of a run takes.</summary>
        public int StepMilliseconds { get; set; }

        /// <summary>Builds the reply to a request: filled under the store lock; an exception makes it a failure with its text.</summary>
        private T Answer<T>(MessageBase Request, string SessionID, Action<T> Fill) where T : ResponseMessageBase, new()
        {
            T reply = new T { ResponseToMessageID = Request.MessageID, ConnectionID = SessionID ?? Request.ConnectionID, ResponseResult = true, ResponseErrorText = "" };
            try
            {
                lock (m_Store)
                {
                    if (SessionID != null && !m_Sessions.ContainsKey(SessionID))
                        throw new InvalidOperationException("The session " + SessionID + " is not open.");
                    Fill(reply);
                }
            }
            catch (Exception ex)
            {
                reply.ResponseResult = false;
                reply.ResponseErrorText = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
            }
            return reply;
        }

        private void Reply<T>(MessageBase Request, string SessionID, Action<T> Fill) where T : ResponseMessageBase, new()
        {
            Send(OperationContext.Current.GetCallbackChannel<IBPAManagementClient>(), Answer(Request, SessionID, Fill));
        }

        private void Send(IBPAManagementClient Callback, MessageBase Message)
        {
            ThreadPool.QueueUserWorkItem(o => Deliver(Callback, Message));
        }

        /// <summary>Calls the callback operation that takes this message; a client whose channel is gone loses its sessions.</summary>
        private void Deliver(IBPAManagementClient Callback, MessageBase Message)
        {
            try
            {
                s_Callbacks[Message.GetType()].Invoke(Callback, new object[] { Message });
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("BpaServer: {0} not delivered: {1}", Message.GetType().Name, (ex.InnerException ?? ex).Message);
                if (((ICommunicationObject)Callback).State == CommunicationState.Opened)
                    return;
                lock (m_Store)
                {
                    foreach (string gone in m_Sessions.Where(s => s.Value.Callback == Callback).Select(s => s.Key).ToList())
                        m_Sessions.Remove(gone);
                }
            }
        }

        /// <summary>Sends a server push to the chosen sessions; InOrder delivers on the calling thread.</summary>
        private void Push(Func<Session, bool> To, MessageBase Message, bool InOrder = false)
        {
            List<Session> sessions;
            lock (m_Store)
                sessions = m_Sessions.Values.Where(To).ToList();
            foreach (Session session in sessions)
            {
                if (InOrder)
                    Deliver(session.Callback, Message);
                else
                    Send(session.Callback, Message);
            }
        }

        private static void Refuse<T>(T Reply)
        {
            throw new InvalidOperationException(NoLicence);
        }

        private static void Licences(GetLicenseKeyInfoResponseMessage Reply)
        {
            Reply.LicenseKeyInfos = new ArrayList();
            Reply.TrialRequestNotice = NoLicence;
        }

        #endregion

        #region Sessions and licences

        public void OpenSessionRequestAsync(OpenSessionRequestMessage Request)
        {
            IBPAManagementClient callback = OperationContext.Current.GetCallbackChannel<IBPAManagementClient>();
            Send(callback, Answer<OpenSessionResponseMessage>(Request, null, r =>
            {
                string password;
                r.Version = ServerVersion;
                if (!m_Store.Passwords.TryGetValue(Request.Username ?? "", out password))
                    r.AuthenticationResultCode = AuthenticationResult.UserNotExist;
                else if (Request.Password != password && BpaStore.Plain(Request.Password) != password)
                    r.AuthenticationResultCode = AuthenticationResult.BadUsernameOrPassword;
                else
                {
                    m_Sessions[Request.ConnectionID] = new Session { Callback = callback };
                    r.UsedAccessLicenses = m_Sessions.Count;
                    m_Store.Log("User '{0}' opened session {1}.", Request.Username, Request.ConnectionID);
                }
                r.ResponseResult = r.AuthenticationResultCode == AuthenticationResult.Success;
                r.ResponseErrorText = r.ResponseResult ? "" : "Login refused: " + r.AuthenticationResultCode;
            }));
        }

        public void CloseSessionRequest(CloseSessionRequestMessage Request)
        {
            lock (m_Store)
            {
                if (m_Sessions.Remove(Request.SessionID ?? ""))
                    m_Store.Log("Session {0} closed.", Request.SessionID);
            }
        }

        public GetLicenseKeyInfoResponseMessage GetLicenseKeyInfoRequest(GetLicenseKeyInfoRequestMessage Request, string SessionID)
        {
            return Answer<GetLicenseKeyInfoResponseMessage>(Request, SessionID, Licences);
        }

        public void GetLicenseKeyInfoRequestAsync(GetLicenseKeyInfoRequestMessage Request, string SessionID)
        {
            Reply<GetLicenseKeyInfoResponseMessage>(Request, SessionID, Licences);
        }

        public void ApplyLicenseKeyRequestAsync(ApplyLicenseKeyRequestMessage Request, string SessionID)
        {
            Reply<ApplyLicenseKeyResponseMessage>(Request, SessionID, Refuse);
        }

        public void GetTrialLicenseKeyRequestAsync(GetTrialLicenseKeyRequestMessage Request, string SessionID)
        {
            Reply<GetTrialLicenseKeyResponseMessage>(Request, SessionID, Refuse);
        }

        public void QueryMessageQueueRequestAsync(QueryMessageQueueRequestMessage Request, string SessionID)
        {
            Reply<QueryMessageQueueResponseMessage>(Request, SessionID, r => { });
        }

        public void ModifyEventSubscriptionRequestAsync(ModifyEventSubscriptionRequestMessage Request, string SessionID)
        {
            Reply<ModifyEventSubscriptionResponseMessage>(Request, SessionID, r => m_Sessions[SessionID].Subscriptions[Request.EventType] = Request.SubscriptionType);
        }

        #endregion

        #region Repository browse and edit

        public void GetAllFoldersRequestAsync(GetAllFoldersRequestMessage Request, string SessionID)
        {
            Reply<GetAllFoldersResponseMessage>(Request, SessionID, r => r.Folders = m_Store.InfosOf<FolderConstruct>(m_Store.Objects.Keys));
        }

        public void GetFolderContentsRequestAsync(GetFolderContentsRequestMessage Request, string SessionID)
        {
            Reply<GetFolderContentsResponseMessage>(Request, SessionID, r => r.Contents = m_Store.Contents(Request.FolderID));
        }

        public void GetAllRepositoryContentsRequestAsync(GetAllRepositoryContentsRequestMessage Request, string SessionID)
        {
            Reply<GetAllRepositoryContentsResponseMessage>(Request, SessionID, r => r.Contents = m_Store.Infos.Values.ToList());
        }

        public void QueryDoesObjectExistRequestAsync(QueryDoesObjectExistRequestMessage Request, string SessionID)
        {
            Reply<QueryDoesObjectExistResponseMessage>(Request, SessionID, r => r.Result = m_Store.Contents(Request.FolderID).Any(i => BpaStore.Same(i.Name, Request.Name)));
        }

        public void SearchRequestAsync(SearchRequestMessage Request, string SessionID)
        {
            Reply<SearchResponseMessage>(Request, SessionID, r => r.Results = m_Store.Search(Request));
        }

        public void ModifyFolderRequestAsync(ModifyFolderRequestMessage Request, string SessionID)
        {
            Reply<ModifyFolderResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<FolderConstruct> edit = m_Store.Edit(Request.Action, Request.Folder);
                r.Folder = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyTaskRequestAsync(ModifyTaskRequestMessage Request, string SessionID)
        {
            Reply<ModifyTaskResponseMessage>(Request, SessionID, r => EditTask(Request, r));
        }

        public ModifyTaskResponseMessage ModifyTaskRequest(ModifyTaskRequestMessage Request, string SessionID)
        {
            return Answer<ModifyTaskResponseMessage>(Request, SessionID, r => EditTask(Request, r));
        }

        public void ModifyWorkflowRequestAsync(ModifyWorkflowRequestMessage Request, string SessionID)
        {
            Reply<ModifyWorkflowResponseMessage>(Request, SessionID, r => EditWorkflow(Request, r));
        }

        public ModifyWorkflowResponseMessage ModifyWorkflowRequest(ModifyWorkflowRequestMessage Request, string SessionID)
        {
            return Answer<ModifyWorkflowResponseMessage>(Request, SessionID, r => EditWorkflow(Request, r));
        }

        public void ModifyTriggerRequestAsync(ModifyTriggerRequestMessage Request, string SessionID)
        {
            Reply<ModifyTriggerResponseMessage>(Request, SessionID, r =>
            {
                r.Trigger = Request.Trigger;
                BpaEdit<TriggerConstruct> edit = m_Store.Edit(Request.Action, Request.Trigger);
                r.Trigger = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyProcessRequestAsync(ModifyProcessRequestMessage Request, string SessionID)
        {
            Reply<ModifyProcessResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<ProcessConstruct> edit = m_Store.Edit(Request.Action, Request.Process);
                r.Process = edit.Construct;
                r.Action = edit.Action;
            });
        }

        private void EditTask(ModifyTaskRequestMessage Request, ModifyTaskResponseMessage Reply)
        {
            Reply.Task = Request.Task;
            BpaEdit<TaskConstruct> edit = m_Store.Edit(Request.Action, Request.Task);
            Reply.Task = edit.Construct;
            Reply.Action = edit.Action;
        }

        private void EditWorkflow(ModifyWorkflowRequestMessage Request, ModifyWorkflowResponseMessage Reply)
        {
            Reply.Workflow = Request.Workflow;
            BpaEdit<WorkFlowConstruct> edit = m_Store.Edit(Request.Action, Request.Workflow);
            Reply.Workflow = edit.Construct;
            Reply.Action = edit.Action;
        }

        /// <summary>Select fetches one entry (reply Modify), Update/Modify changes entries (reply MassModify), Remove only keeps the session alive (reply Delete).</summary>
        public void ModifyConstructInfosRequestAsync(ModifyConstructInfosRequestMessage Request, string SessionID)
        {
            Reply<ModifyConstructInfosResponseMessage>(Request, SessionID, r => m_Store.EditInfos(Request, r));
        }

        /// <summary>Always a removal, answered Delete with every construct removed.</summary>
        public void ModifyConstructsRequestAsync(ModifyConstructsRequestMessage Request, string SessionID)
        {
            Reply<ModifyConstructsResponseMessage>(Request, SessionID, r =>
            {
                r.Action = ActionType.Delete;
                r.Constructs = m_Store.Delete((Request.Constructs ?? new List<AutomationConstruct>()).Select(c => c.ID)).OfType<AutomationConstruct>().ToList();
            });
        }

        public void RenameConstructRequestAsync(RenameConstructRequestMessage Request, string SessionID)
        {
            Reply<RenameConstructResponseMessage>(Request, SessionID, r =>
            {
                r.ConstructInfo = m_Store.Info(Request.ConstructID);
                r.ConstructInfo = m_Store.Rename(Request.ConstructID, Request.NewName);
            });
        }

        public void MoveConstructsRequestAsync(MoveConstructsRequestMessage Request, string SessionID)
        {
            Reply<MoveConstructsResponseMessage>(Request, SessionID, r => m_Store.Move(Request.ConstructIDs, Request.DestFolderID));
        }

        public CopyConstructsResponseMessage CopyConstructsRequest(CopyConstructsRequestMessage Request, string SessionID)
        {
            return Answer<CopyConstructsResponseMessage>(Request, SessionID, r => m_Store.Copy(Request.ConstructIDs, Request.DestFolderID));
        }

        public void ModifyServerPropertiesRequestAsync(ModifyServerPropertiesRequestMessage Request, string SessionID)
        {
            Reply<ModifyServerPropertiesResponseMessage>(Request, SessionID, r => ServerProperties(Request, r));
        }

        public ModifyServerPropertiesResponseMessage ModifyServerPropertiesRequest(ModifyServerPropertiesRequestMessage Request, string SessionID)
        {
            return Answer<ModifyServerPropertiesResponseMessage>(Request, SessionID, r => ServerProperties(Request, r));
        }

        /// <summary>Modify stores the properties (a change of GlobalTriggering is pushed to every session); anything else fetches.</summary>
        private void ServerProperties(ModifyServerPropertiesRequestMessage Request, ModifyServerPropertiesResponseMessage Reply)
        {
            Reply.Action = ActionType.GetSelect;
            if (Request.ServerProperties != null && BpaStore.Is(Request.Action, ActionType.Modify, ActionType.Update, ActionType.Add, ActionType.Create))
            {
                if (Request.ServerProperties.GlobalTriggering != m_Store.ServerProperties.GlobalTriggering)
                    Push(s => true, new NotifyOfTriggeringToggleRequestMessage { TriggeringEnabled = Request.ServerProperties.GlobalTriggering });
                m_Store.ServerProperties = Request.ServerProperties;
                m_Store.ExecutionServerProperties = Request.ExecutionServerProperties ?? m_Store.ExecutionServerProperties;
                m_Store.ManagementServerProperties = Request.ManagementServerProperties ?? m_Store.ManagementServerProperties;
                m_Store.Log("Server properties modified.");
                Reply.Action = ActionType.Modify;
            }
            Reply.ServerProperties = m_Store.ServerProperties;
            Reply.ExecutionServerProperties = m_Store.ExecutionServerProperties;
            Reply.ManagementServerProperties = m_Store.ManagementServerProperties;
        }

        public void ModifyWorkflowPropertiesRequestAsync(ModifyWorkflowPropertiesRequestMessage Request, string SessionID)
        {
            Reply<ModifyWorkflowPropertiesResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<WorkflowPropertiesConstruct> edit = m_Store.EditProperties(Request.Action, Request.WorkflowProperties, Request.ServerID, Request.WorkflowID);
                r.WorkflowProperties = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyWorkflowItemPropertiesRequestAsync(ModifyWorkflowItemPropertiesRequestMessage Request, string SessionID)
        {
            Reply<ModifyWorkflowItemPropertiesResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<WorkflowItemPropertiesConstruct> edit = m_Store.EditProperties(Request.Action, Request.WorkflowItemProperties, Request.ServerID, Request.WorkflowID, Request.WorkflowItemID);
                r.WorkflowItemProperties = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyAgentPropertiesRequestAsync(ModifyAgentPropertiesRequestMessage Request, string SessionID)
        {
            Reply<ModifyAgentPropertiesResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<AgentPropertiesConstruct> edit = m_Store.EditProperties(Request.Action, Request.AgentProperties, Request.ServerID, Request.WorkflowID, Request.AgentID);
                r.AgentProperties = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyTaskPropertiesRequestAsync(ModifyTaskPropertiesRequestMessage Request, string SessionID)
        {
            Reply<ModifyTaskPropertiesResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<TaskPropertiesConstruct> edit = m_Store.EditProperties(Request.Action, Request.TaskProperties, Request.ServerID, Request.WorkflowID, Request.AgentID, Request.TaskID);
                r.TaskProperties = edit.Construct;
                r.Action = edit.Action;
            });
        }

        #endregion

        #region Users and agents

        public void GetAllUsersRequestAsync(GetAllUsersRequestMessage Request, string SessionID)
        {
            Reply<GetAllUsersResponseMessage>(Request, SessionID, r => r.Users = m_Store.All<UserConstruct>());
        }

        public void GetAllUserGroupsRequestAsync(GetAllUserGroupsRequestMessage Request, string SessionID)
        {
            Reply<GetAllUserGroupsResponseMessage>(Request, SessionID, r => r.UserGroups = m_Store.All<UserGroupConstruct>());
        }

        public void GetAllAgentsRequestAsync(GetAllAgentsRequestMessage Request, string SessionID)
        {
            Reply<GetAllAgentsResponseMessage>(Request, SessionID, r => r.Agents = m_Store.All<AgentConstruct>());
        }

        public void GetAllAgentGroupsRequestAsync(GetAllAgentGroupsRequestMessage Request, string SessionID)
        {
            Reply<GetAllAgentGroupsResponseMessage>(Request, SessionID, r => r.AgentGroups = m_Store.All<AgentGroupConstruct>());
        }

        /// <summary>The stand-in's agents count as connected.</summary>
        public void GetAllConnectedAgentsRequestAsync(GetAllConnectedAgentsRequestMessage Request, string SessionID)
        {
            Reply<GetAllConnectedAgentsResponseMessage>(Request, SessionID, r => r.ConnectionInformationList = m_Store.All<AgentConstruct>().Select(a => new ConnectionInformation { AgentID = a.ID }).ToList());
        }

        public void ModifyUserRequestAsync(ModifyUserRequestMessage Request, string SessionID)
        {
            Reply<ModifyUserResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<UserConstruct> edit = m_Store.Edit(Request.Action, Request.User);
                r.User = edit.Construct;
                r.Action = edit.Action;
                if (!string.IsNullOrEmpty(r.User.CipherPassword) && r.Action != ActionType.GetSelect)
                    m_Store.Passwords[r.User.Username] = BpaStore.Plain(r.User.CipherPassword);
            });
        }

        public void ModifyUserGroupRequestAsync(ModifyUserGroupRequestMessage Request, string SessionID)
        {
            Reply<ModifyUserGroupResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<UserGroupConstruct> edit = m_Store.Edit(Request.Action, Request.UserGroup);
                r.UserGroup = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyAgentRequestAsync(ModifyAgentRequestMessage Request, string SessionID)
        {
            Reply<ModifyAgentResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<AgentConstruct> edit = m_Store.Edit(Request.Action, Request.Agent);
                r.Agent = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void ModifyAgentGroupRequestAsync(ModifyAgentGroupRequestMessage Request, string SessionID)
        {
            Reply<ModifyAgentGroupResponseMessage>(Request, SessionID, r =>
            {
                BpaEdit<AgentGroupConstruct> edit = m_Store.Edit(Request.Action, Request.AgentGroup);
                r.AgentGroup = edit.Construct;
                r.Action = edit.Action;
            });
        }

        public void UpgradeAgentRequestAsync(UpgradeAgentRequestMessage Request, string SessionID)
        {
            Reply<UpgradeAgentResponseMessage>(Request, SessionID, r => m_Store.Log("Agent '{0}' upgraded.", m_Store.Info(m_Store.Find<AgentConstruct>(Request.AgentID).ID).Name));
        }

        #endregion

        #region Running control

        public void RunWorkflowRequestAsync(RunWorkflowRequestMessage Request, string SessionID)
        {
            Reply<RunWorkflowResponseMessage>(Request, SessionID, r =>
            {
                r.PathsOfNonuniqueWorkflows = new List<string>();
                WorkFlowConstruct workflow = Request.UseLocalWorkflow && Request.LocalWorkflow != null ? Request.LocalWorkflow
                    : m_Store.Resolve<WorkFlowConstruct>(Request.WorkFlowID, Request.WorkFlowName, Request.WorkFlowPath, r.PathsOfNonuniqueWorkflows, "workflow");
                List<WorkFlowItemConstruct> steps = workflow.Items ?? new List<WorkFlowItemConstruct>();
                if (Request.ResumeFromFailure && !m_Failed.TryGetValue(workflow.ID, out steps))
                    throw new InvalidOperationException("The workflow '" + workflow.Name + "' has no failed run to resume.");
                Start(workflow, ConstructType.Workflow, steps);
            });
        }

        public void RunTasksRequestAsync(RunTasksRequestMessage Request, string SessionID)
        {
            Reply<RunTasksResponseMessage>(Request, SessionID, r =>
            {
                r.PathsOfNonuniqueTasks = new List<string>();
                foreach (TaskConstruct task in (Request.TaskIDs ?? new List<string>()).Select(id => m_Store.Objects.ContainsKey(id) ? m_Store.Find<TaskConstruct>(id)
                    : m_Store.Resolve<TaskConstruct>(null, id, null, r.PathsOfNonuniqueTasks, "task")).ToList())
                {
                    Start(task, ConstructType.Task, new List<WorkFlowItemConstruct>());
                }
            });
        }

        public void StopWorkflowsRequestAsync(StopWorkflowsRequestMessage Request, string SessionID)
        {
            Reply<StopWorkflowsResponseMessage>(Request, SessionID, r => Control(Request.WorkflowInstanceIDs, null, true, null));
        }

        public void StopWorkflowItemsRequestAsync(StopWorkflowItemsRequestMessage Request, string SessionID)
        {
            Reply<StopWorkflowItemsResponseMessage>(Request, SessionID, r => Control(Request.WorkflowInstanceIDs, Request.WorkflowItemInstanceIDs, true, null));
        }

        public void PauseWorkflowRequestAsync(PauseWorkflowRequestMessage Request, string SessionID)
        {
            Reply<PauseWorkflowResponseMessage>(Request, SessionID, r => Control(new[] { Request.InstanceID }, null, false, true));
        }

        public void PauseWorkflowItemsRequestAsync(PauseWorkflowItemsRequestMessage Request, string SessionID)
        {
            Reply<PauseWorkflowItemsResponseMessage>(Request, SessionID, r => Control(Request.WorkflowInstanceIDs, Request.WorkflowItemInstanceIDs, false, true));
        }

        public ResumeWorkflowResponseMessage ResumeWorkflowRequest(ResumeWorkflowRequestMessage Request, string SessionID)
        {
            return Answer<ResumeWorkflowResponseMessage>(Request, SessionID, r => Control(new[] { Request.InstanceID }, null, false, false));
        }

        public void ResumeWorkflowItemsRequestAsync(ResumeWorkflowItemsRequestMessage Request, string SessionID)
        {
            Reply<ResumeWorkflowItemsResponseMessage>(Request, SessionID, r => Control(Request.WorkflowInstanceIDs, Request.WorkflowItemInstanceIDs, false, false));
        }

        public void GetAllRunningWorkflowsRequestAsync(GetAllRunningWorkflowsRequestMessage Request, string SessionID)
        {
            Reply<GetAllRunningWorkflowsResponseMessage>(Request, SessionID, r => r.RunningWorkflows = m_Runs.SelectMany(x => new[] { x.Head, x.Item }).Where(x => x != null).ToList());
        }

        private RunningWorkflowItemInstanceInfo Row(ConstructType Type, string InstanceID, string ConstructID, string Name, string AgentID, string ItemID)
        {
            AgentID = AgentID ?? m_Store.All<AgentConstruct>().Select(a => a.ID).FirstOrDefault();
            return new RunningWorkflowItemInstanceInfo
            {
                ConstructType = Type, WorkflowInstanceID = InstanceID, WorkflowItemInstanceID = BpaStore.NewID(), WorkflowItemID = ItemID, ConstructID = ConstructID,
                ConstructName = Name, AgentID = AgentID, AgentName = m_Store.Info(AgentID)?.Name, Status = WorkFlowItemExecutionStatus.Running, EndedAt = InfoManager.GetMinDateTime()
            };
        }

        /// <summary>Records a running instance (no agent is started) and lets a thread step through it.</summary>
        private void Start(ObjectConstruct What, ConstructType Type, List<WorkFlowItemConstruct> Steps)
        {
            AutomationObjectInfoConstruct info = m_Store.Info(What.ID);
            Run run = new Run { Head = Row(Type, BpaStore.NewID(), What.ID, info?.Name ?? BpaStore.Str(What, "Name"), null, null) };
            m_Runs.Add(run);
            m_PeakRuns = Math.Max(m_PeakRuns, m_Runs.Count);
            if (Type == ConstructType.Task)
                m_LifetimeTasks++;
            else
                m_LifetimeWorkflows++;
            m_Store.Log("{0} '{1}' started.", Type, run.Head.ConstructName);
            ThreadPool.QueueUserWorkItem(o => Execute(run, Steps));
        }

        /// <summary>
        /// Sends the execution notices of a run in order: head running, each step running and ended, head ended. A
        /// stopped run fails and keeps its failed and unrun steps for a resume.
        /// </summary>
        private void Execute(Run Run, List<WorkFlowItemConstruct> Steps)
        {
            int succeeded = 0;
            Notice(Run.Head);
            Metrics();
            foreach (WorkFlowItemConstruct step in Steps)
            {
                if (Run.Stopped)
                    break;
                lock (m_Store)
                    Run.Item = Row(ConstructType.Task, Run.Head.WorkflowInstanceID, step.ConstructID, m_Store.Info(step.ConstructID)?.Name ?? step.Name, step.AgentID, step.ID);
                Notice(Run.Item);
                Wait(Run);
                End(Run.Item, Run.Stopped);
                succeeded += Run.Stopped ? 0 : 1;
            }
            if (Steps.Count == 0)
                Wait(Run);
            End(Run.Head, Run.Stopped);
            lock (m_Store)
            {
                m_Runs.Remove(Run);
                if (Run.Stopped)
                    m_Failed[Run.Head.ConstructID] = Steps.Skip(succeeded).ToList();
            }
            Metrics();
        }

        private void Wait(Run Run)
        {
            for (int waited = 0; (waited < StepMilliseconds || Run.Paused) && !Run.Stopped; waited += 20)
                Thread.Sleep(20);
        }

        private void End(RunningWorkflowItemInstanceInfo Row, bool Stopped)
        {
            Row.Status = Stopped ? WorkFlowItemExecutionStatus.Failed : WorkFlowItemExecutionStatus.Succeeded;
            Row.EndedAt = DateTime.UtcNow;
            lock (m_Store)
            {
                ExecutionEventConstruct logged = new ExecutionEventConstruct { RowIndex = m_Store.NextRow(), EndDateTime = Row.EndedAt };
                foreach (string name in new[] { "ConstructID", "ConstructName", "ConstructType", "Status", "AgentID", "AgentName", "WorkflowInstanceID", "WorkflowItemInstanceID" })
                    BpaStore.Set(logged, name, BpaStore.Get(Row, name));
                m_Store.ExecutionEvents.Add(new BpaRun { ConstructID = Row.ConstructID, AgentID = Row.AgentID, Event = logged });
            }
            Notice(Row);
        }

        private void Notice(RunningWorkflowItemInstanceInfo Row)
        {
            Push(s => s.Wants(EventTypes.ExecutionEvent), new NotifyOfExecutionEventLoggedRequestMessage { Info = Row }, true);
        }

        private void Metrics()
        {
            ExecutionServerMetrics metrics = new ExecutionServerMetrics { TimeStamp = DateTime.UtcNow };
            lock (m_Store)
            {
                metrics.ConnectedAgentsCount = m_Store.All<AgentConstruct>().Count;
                metrics.WorkflowInstanceCount = m_Runs.Count(r => r.Head.ConstructType != ConstructType.Task);
                metrics.TaskInstanceCount = m_Runs.Count(r => r.Head.ConstructType == ConstructType.Task || r.Item != null);
                metrics.LifetimeWorkflowInstanceCount = m_LifetimeWorkflows;
                metrics.LifetimeTaskInstanceCount = m_LifetimeTasks;
                metrics.PeakWorkflowInstanceCount = metrics.PeakTaskInstanceCount = m_PeakRuns;
            }
            try
            {
                Process process = Process.GetCurrentProcess();
                metrics.WorkingSet = process.WorkingSet64;
                metrics.PrivateMemory = process.PrivateMemorySize64;
                metrics.ThreadCount = process.Threads.Count;
                metrics.HandleCount = process.HandleCount;
            }
            catch (Exception)
            {
            }
            Push(s => true, new NotifyOfMetricsReportedRequestMessage { MetricsSource = MetricsSource.ExecutionServer, Metrics = metrics });
        }

        /// <summary>Stops, pauses (Pause true) or resumes (Pause false) the runs named by instance or item instance IDs.</summary>
        private void Control(IEnumerable<string> InstanceIDs, IEnumerable<string> ItemInstanceIDs, bool Stop, bool? Pause)
        {
            List<string> ids = (ItemInstanceIDs ?? new string[0]).Concat(InstanceIDs ?? new string[0]).Where(i => i != null).ToList();
            List<Run> runs = m_Runs.Where(r => ids.Contains(r.Head.WorkflowInstanceID) || ids.Contains(r.Head.WorkflowItemInstanceID) || r.Item != null && ids.Contains(r.Item.WorkflowItemInstanceID)).ToList();
            if (runs.Count == 0)
                throw new InvalidOperationException("No instance " + string.Join(", ", ids) + " is running.");
            foreach (Run run in runs)
            {
                run.Stopped |= Stop;
                run.Paused = Pause ?? run.Paused;
                foreach (RunningWorkflowItemInstanceInfo row in new[] { run.Head, run.Item }.Where(x => x != null && Pause.HasValue))
                    row.Status = Pause.Value ? WorkFlowItemExecutionStatus.Waiting : WorkFlowItemExecutionStatus.Running;
                m_Store.Log("{0} '{1}' {2}.", run.Head.ConstructType, run.Head.ConstructName, Stop ? "stopped" : Pause.Value ? "paused" : "resumed");
            }
        }

        #endregion

        #region Import and export

        public void ExportConstructsRequestAsync(ExportConstructsRequestMessage Request, string SessionID)
        {
            Reply<ExportConstructsResponseMessage>(Request, SessionID, r => m_Store.Export(Request.ConstructIDs, r));
        }

        public void ImportPackagesRequestAsync(ImportPackagesRequestMessage Request, string SessionID)
        {
            Reply<ImportPackagesResponseMessage>(Request, SessionID, r =>
            {
                r.ImportConflicts = new List<ImportConflict>();
                r.ImportConflicts = m_Store.Import(Request.FolderID, Request.PackagesXml, Request.ImportConflicts);
                r.Packages = Request.PackagesXml;
            });
        }

        #endregion

        #region Reports

        public void GetReportForTaskRequestAsync(GetReportForTaskRequestMessage Request, string SessionID)
        {
            Reply<GetReportForTaskResponseMessage>(Request, SessionID, r => UsageReport<TaskConstruct>(r, Request.TaskID, "Task", "FoldersInTaskPath"));
        }

        public void GetReportForProcessRequestAsync(GetReportForProcessRequestMessage Request, string SessionID)
        {
            Reply<GetReportForProcessResponseMessage>(Request, SessionID, r => UsageReport<ProcessConstruct>(r, Request.ProcessID, "Process", "FoldersInTaskPath"));
        }

        public void GetReportForTriggerRequestAsync(GetReportForTriggerRequestMessage Request, string SessionID)
        {
            Reply<GetReportForTriggerResponseMessage>(Request, SessionID, r => UsageReport<TriggerConstruct>(r, Request.TriggerID, "Trigger", "FoldersInTriggerPath"));
        }

        /// <summary>
        /// The report of a task, process or trigger, whose replies have the same members but no common type: the construct
        /// and its folders go to the members named, then its last run and agent and the workflows, agents and agent groups using it.
        /// </summary>
        private void UsageReport<T>(ResponseMessageBase Reply, string ID, string ConstructMember, string FoldersMember) where T : ObjectConstruct
        {
            BpaStore.Set(Reply, ConstructMember, m_Store.Find<T>(ID));
            Usage(ID, (f, e, a, w, ag, g) =>
            {
                BpaStore.Set(Reply, FoldersMember, f);
                BpaStore.Set(Reply, "LatestEvent", e);
                BpaStore.Set(Reply, "LatestAgentInfo", a);
                BpaStore.Set(Reply, "WorkflowInfos", w);
                BpaStore.Set(Reply, "AgentInfos", ag);
                BpaStore.Set(Reply, "AgentGroupInfos", g);
            });
        }

        public void GetReportForWorkflowRequestAsync(GetReportForWorkflowRequestMessage Request, string SessionID)
        {
            Reply<GetReportForWorkflowResponseMessage>(Request, SessionID, r =>
            {
                r.Workflow = m_Store.Find<WorkFlowConstruct>(Request.WorkflowID);
                Usage(Request.WorkflowID, (f, e, a, w, ag, g) =>
                {
                    r.FoldersInWorkflowPath = f;
                    r.LatestEvent = e;
                    r.WorkflowInfos = w;
                });
            });
        }

        public void GetReportForAgentRequestAsync(GetReportForAgentRequestMessage Request, string SessionID)
        {
            Reply<GetReportForAgentResponseMessage>(Request, SessionID, r =>
            {
                r.Agent = m_Store.Find<AgentConstruct>(Request.AgentID);
                BpaRun last = m_Store.LatestRun(Request.AgentID);
                r.LatestTaskEvent = last?.Event;
                r.LatestTaskInfo = m_Store.Info(last?.ConstructID);
                r.AgentGroupInfos = new List<AutomationObjectInfoConstruct>();
                OnAgent(Request.AgentID, (f, w, t, tr) =>
                {
                    r.FoldersInAgentPath = f;
                    r.WorkflowInfos = w;
                    r.TaskInfos = t;
                    r.TriggerInfos = tr;
                });
            });
        }

        public void GetReportForAgentGroupRequestAsync(GetReportForAgentGroupRequestMessage Request, string SessionID)
        {
            Reply<GetReportForAgentGroupResponseMessage>(Request, SessionID, r =>
            {
                r.AgentGroup = m_Store.Find<AgentGroupConstruct>(Request.AgentGroupID);
                OnAgent(Request.AgentGroupID, (f, w, t, tr) =>
                {
                    r.FoldersInAgentGroupPath = f;
                    r.WorkflowInfos = w;
                    r.TaskInfos = t;
                    r.TriggerInfos = tr;
                });
            });
        }

        /// <summary>The stand-in keeps no group membership, so a user's group list is empty.</summary>
        public void GetReportForUserRequestAsync(GetReportForUserRequestMessage Request, string SessionID)
        {
            Reply<GetReportForUserResponseMessage>(Request, SessionID, r =>
            {
                r.User = m_Store.Find<UserConstruct>(Request.UserID);
                r.FoldersInUserPath = m_Store.Ancestors(Request.UserID);
                r.UserGroupInfos = new List<AutomationObjectInfoConstruct>();
            });
        }

        /// <summary>Where a construct is used: its folders, last run and agent, and the workflows, agents and agent groups using it.</summary>
        private void Usage(string ID, Action<List<AutomationObjectInfoConstruct>, ExecutionEventConstruct, AutomationObjectInfoConstruct, List<AutomationObjectInfoConstruct>, List<AutomationObjectInfoConstruct>, List<AutomationObjectInfoConstruct>> Fill)
        {
            List<BpaUse> uses = m_Store.Uses().Where(u => u.ConstructID == ID).ToList();
            BpaRun last = m_Store.ExecutionEvents.LastOrDefault(e => e.ConstructID == ID);
            Fill(m_Store.Ancestors(ID), last?.Event, m_Store.Info(last?.AgentID), m_Store.InfosOf<WorkFlowConstruct>(uses.Select(u => u.Workflow.ID)),
                m_Store.InfosOf<AgentConstruct>(uses.Select(u => u.AgentID)), m_Store.InfosOf<AgentGroupConstruct>(uses.Select(u => u.AgentID)));
        }

        /// <summary>What runs on an agent or agent group: its folders and the workflows, tasks and triggers placed on it.</summary>
        private void OnAgent(string ID, Action<List<AutomationObjectInfoConstruct>, List<AutomationObjectInfoConstruct>, List<AutomationObjectInfoConstruct>, List<AutomationObjectInfoConstruct>> Fill)
        {
            List<BpaUse> uses = m_Store.Uses().Where(u => u.AgentID == ID).ToList();
            Fill(m_Store.Ancestors(ID), m_Store.InfosOf<WorkFlowConstruct>(uses.Select(u => u.Workflow.ID)), m_Store.InfosOf<TaskConstruct>(uses.Select(u => u.ConstructID)),
                m_Store.InfosOf<TriggerConstruct>(uses.Select(u => u.ConstructID)));
        }

        public void GetExecutedConstructsEventsRequestAsync(GetExecutedConstructsEventsRequestMessage Request, string SessionID)
        {
            Reply<GetExecutedConstructsEventsResponseMessage>(Request, SessionID, r => r.ExecutionEvents = m_Store.Page(m_Store.ExecutionEvents.Select(e => e.Event), Request.MinimumIndex, Request.PageSize));
        }

        public void GetLogEventsRequestAsync(GetLogEventsRequestMessage Request, string SessionID)
        {
            Reply<GetLogEventsResponseMessage>(Request, SessionID, r => r.GeneralEvents = m_Store.Page(m_Store.GeneralEvents, Request.MinimumIndex, Request.PageSize));
        }

        /// <summary>The stand-in schedules nothing, so the forecast is empty.</summary>
        public void QueryScheduleForecastRequestAsync(QueryScheduleForecastRequestMessage Request, string SessionID)
        {
            Reply<QueryScheduleForecastResponseMessage>(Request, SessionID, r => r.ExecutionEvents = new List<ExecutionEventConstruct>());
        }

        #endregion

        #region Permissions and exclusions

        public void ModifyItemPermissionsRequestAsync(ModifyItemPermissionsRequestMessage Request, string SessionID)
        {
            Reply<ModifyItemPermissionsResponseMessage>(Request, SessionID, r =>
            {
                List<string> ids = (Request.ItemPermissions ?? new List<ItemPermissionsConstruct>()).Select(p => p.ConstructID).ToList();
                r.Action = BpaStore.Is(Request.Action, ActionType.Query, ActionType.Get, ActionType.Select, ActionType.ActionGet) ? ActionType.GetSelect : Request.Action;
                r.ItemPermissions = m_Store.Keep(m_Store.ItemPermissions, Request.ItemPermissions, Request.Action == ActionType.Get ? ActionType.Query : Request.Action).Where(p => ids.Contains(p.ConstructID)).ToList();
            });
        }

        public void ModifySystemPermissionsRequestAsync(ModifySystemPermissionsRequestMessage Request, string SessionID)
        {
            Reply<ModifySystemPermissionsResponseMessage>(Request, SessionID, r =>
            {
                r.Action = BpaStore.Is(Request.Action, ActionType.Query, ActionType.Get, ActionType.Select, ActionType.ActionGet) ? ActionType.GetSelect : Request.Action;
                r.SystemPermissions = m_Store.Keep(m_Store.SystemPermissions, Request.SystemPermissions, Request.Action);
            });
        }

        public void ModifyApiPermissionsRequestAsync(ModifyApiPermissionsRequestMessage Request, string SessionID)
        {
            Reply<ModifyApiPermissionsResponseMessage>(Request, SessionID, r =>
            {
                r.Action = BpaStore.Is(Request.Action, ActionType.Query, ActionType.Get, ActionType.Select, ActionType.ActionGet) ? ActionType.Modify : Request.Action;
                r.ApiPermissions = m_Store.Keep(m_Store.ApiPermissions, Request.ApiPermissions, Request.Action);
            });
        }

        public void ModifyItemExclusionsRequestAsync(ModifyItemExclusionsRequestMessage Request, string SessionID)
        {
            Reply<ModifyItemExclusionsResponseMessage>(Request, SessionID, r => Exclusions(Request, r));
        }

        public ModifyItemExclusionsResponseMessage ModifyItemExclusionsRequest(ModifyItemExclusionsRequestMessage Request, string SessionID)
        {
            return Answer<ModifyItemExclusionsResponseMessage>(Request, SessionID, r => Exclusions(Request, r));
        }

        /// <summary>Exclusions of one construct when the request names one (and the entries carry a ConstructID), else all.</summary>
        private void Exclusions(ModifyItemExclusionsRequestMessage Request, ModifyItemExclusionsResponseMessage Reply)
        {
            Reply.ItemExclusions = m_Store.Keep(m_Store.Exclusions, Request.ItemExclusions, Request.Action)
                .Where(x => string.IsNullOrEmpty(Request.ConstructID) || (BpaStore.Str(x, "ConstructID") ?? Request.ConstructID) == Request.ConstructID).ToList();
        }

        /// <summary>The stand-in grants every operation on an existing item, and every system operation to an existing user.</summary>
        public void ValidateItemPermissionRequestAsync(ValidateItemPermissionRequestMessage Request, string SessionID)
        {
            Reply<ValidateItemPermissionResponseMessage>(Request, SessionID, r => r.Result = string.IsNullOrEmpty(Request.ItemID) || m_Store.Objects.ContainsKey(Request.ItemID) || m_Store.Roots.ContainsKey(Request.ItemID));
        }

        public void ValidateSystemPermissionRequestAsync(ValidateSystemPermissionRequestMessage Request, string SessionID)
        {
            Reply<ValidateSystemPermissionResponseMessage>(Request, SessionID, r => r.Result = m_Store.All<UserConstruct>().Any(u => u.ID == Request.UserID));
        }

        #endregion

        #region Revisions and recycle bin

        public void GetSnapshotInfosRequestAsync(GetSnapshotInfosRequestMessage Request, string SessionID)
        {
            Reply<GetSnapshotInfosResponseMessage>(Request, SessionID, r => r.SnapshotInfos = m_Store.Revisions.Where(s => s.ConstructID == Request.ConstructID).Reverse().Select(BpaStore.Describe<SnapshotInfoConstruct>).ToList());
        }

        public void GetSnapshotRequestAsync(GetSnapshotRequestMessage Request, string SessionID)
        {
            Reply<GetSnapshotResponseMessage>(Request, SessionID, r => r.Snapshot = BpaStore.Describe<SnapshotConstruct>(m_Store.Snapshot(Request.SnapshotID)));
        }

        public void GetDifferenceReportRequestAsync(GetDifferenceReportRequestMessage Request, string SessionID)
        {
            Reply<GetDifferenceReportResponseMessage>(Request, SessionID, r => r.DifferenceReport = m_Store.Difference(Request.Snapshot1ID, Request.Snapshot2ID));
        }

        public void UpdateRevisionRequestAsync(UpdateRevisionRequestMessage Request, string SessionID)
        {
            Reply<UpdateRevisionResponseMessage>(Request, SessionID, r => m_Store.Snapshot(Request.SnapshotID).Comments = Request.Comments);
        }

        public void DeleteSnapshotRequestAsync(DeleteSnapshotRequestMessage Request, string SessionID)
        {
            Reply<DeleteSnapshotResponseMessage>(Request, SessionID, r => m_Store.Revisions.RemoveAll(s => (Request.SnapshotIDs ?? new List<string>()).Contains(s.ID)));
        }

        public void TrimRevisionRequestAsync(TrimRevisionRequestMessage Request, string SessionID)
        {
            Reply<TrimRevisionResponseMessage>(Request, SessionID, r => m_Store.TrimRevisions(Request.VersioningBehaviorToTrim, Request.VersionTrimValue));
        }

        public void GetRecycleBinContentsRequestAsync(GetRecycleBinContentsRequestMessage Request, string SessionID)
        {
            Reply<GetRecycleBinContentsResponseMessage>(Request, SessionID, r => r.Contents = m_Store.RecycleBin.Where(s => BpaStore.Kind(s.Type) == BpaStore.Kind(Request.ConstructType)).Select(BpaStore.Describe<SnapshotInfoConstruct>).ToList());
        }

        public void DeleteSnapshotsRequestAsync(DeleteSnapshotsRequestMessage Request, string SessionID)
        {
            Reply<DeleteSnapshotsResponseMessage>(Request, SessionID, r =>
                r.NotDeletedItems = (Request.SnapshotIDs ?? new List<string>()).Where(id => m_Store.RecycleBin.RemoveAll(s => s.ID == id) == 0).ToDictionary(id => id, id => "The item " + id + " is not in the recycle bin."));
        }

        /// <summary>Puts a revision or recycle-bin entry back; the reply carries its saved objects' XML and no conflicts.</summary>
        public void RestoreSnapshotRequestAsync(RestoreSnapshotRequestMessage Request, string SessionID)
        {
            Reply<RestoreSnapshotResponseMessage>(Request, SessionID, r =>
            {
                r.ImportConflicts = new List<ImportConflict>();
                r.Packages = m_Store.Restore(Request.SnapshotID);
            });
        }

        #endregion

        #region Credentials and vault

        /// <summary>Answered with the request's Action, which the handler switches on.</summary>
        public void ModifyCredentialsRequestAsync(ModifyCredentialsRequestMessage Request, string SessionID)
        {
            Reply<ModifyCredentialsResponseMessage>(Request, SessionID, r =>
            {
                r.Action = Request.Action;
                r.Credentials = m_Store.Keep(m_Store.Credentials, new[] { Request.Credential }, Request.Action);
            });
        }

        public void ModifyVaultConnectionsRequestAsync(ModifyVaultConnectionsRequestMessage Request, string SessionID)
        {
            Reply<ModifyVaultConnectionsResponseMessage>(Request, SessionID, r =>
            {
                r.Action = Request.Action;
                r.VaultConnections = m_Store.Keep(m_Store.Vaults, new[] { Request.VaultConnection }, Request.Action);
            });
        }

        #endregion

        #region Data store

        private bool CanConnect(string ConnectionString)
        {
            return !string.IsNullOrWhiteSpace(BpaStore.Plain(ConnectionString));
        }

        private static string StoreKey(DataStoreType Type, string ConnectionString)
        {
            return Type + "|" + BpaStore.Plain(ConnectionString);
        }

        private static void Echo(MessageBase Request, ResponseMessageBase Reply)
        {
            foreach (string name in new[] { "CurrentConnectionString", "CurrentDataStoreType", "PreviousConnectionString", "PreviousDataStoreType" })
                BpaStore.Set(Reply, name, BpaStore.Get(Request, name));
        }

        public void TestConnectionToDataStoreRequestAsync(TestConnectionToDataStoreRequestMessage Request, string SessionID)
        {
            Reply<TestConnectionToDataStoreResponseMessage>(Request, SessionID, r => r.Result = CanConnect(Request.ConnectionString));
        }

        public void QueryDoTablesExistRequestAsync(QueryDoTablesExistRequestMessage Request, string SessionID)
        {
            Reply<QueryDoTablesExistResponseMessage>(Request, SessionID, r =>
            {
                Echo(Request, r);
                if (StoreKey(Request.CurrentDataStoreType, Request.CurrentConnectionString) == StoreKey(Request.PreviousDataStoreType, Request.PreviousConnectionString))
                    throw new InvalidOperationException("The new data store is the previous one.");
                r.CouldConnectToDatastore = CanConnect(Request.CurrentConnectionString);
                r.Result = m_Store.DataStoresWithTables.Contains(StoreKey(Request.CurrentDataStoreType, Request.CurrentConnectionString));
            });
        }

        public void CreateDatabaseTablesRequestAsync(CreateDatabaseTablesRequestMessage Request, string SessionID)
        {
            Reply<CreateDatabaseTablesResponseMessage>(Request, SessionID, r =>
            {
                Echo(Request, r);
                if (!CanConnect(Request.CurrentConnectionString))
                    throw new InvalidOperationException("The data store cannot be reached.");
                m_Store.DataStoresWithTables.Add(StoreKey(Request.CurrentDataStoreType, Request.CurrentConnectionString));
                m_Store.Log("Tables created in the {0} data store.", Request.CurrentDataStoreType);
            });
        }

        public void MigrateFromPreviousToCurrentDataStoreRequestAsync(MigrateFromPreviousToCurrentDataStoreRequestMessage Request, string SessionID)
        {
            Reply<MigrateFromPreviousToCurrentDataStoreResponseMessage>(Request, SessionID, r =>
            {
                string key = StoreKey(Request.CurrentDataStoreType, Request.CurrentConnectionString);
                if (!m_Store.DataStoresWithTables.Contains(key))
                    throw new InvalidOperationException("The tables of the new data store do not exist.");
                m_Store.DataStore = key;
                m_Store.Log("Data migrated to the {0} data store.", Request.CurrentDataStoreType);
            });
        }

        /// <summary>Clears the general log (the only table the client names).</summary>
        public void TrimLoggingTableRequestAsync(TrimLoggingTableRequestMessage Request, string SessionID)
        {
            Reply<TrimLoggingTableResponseMessage>(Request, SessionID, r =>
            {
                m_Store.GeneralEvents.Clear();
                m_Store.Log("Table {0} trimmed.", Request.TableToTrim);
            });
        }

        #endregion
    }
}
