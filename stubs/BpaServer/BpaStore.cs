// Stand-in for the management server's repository database: constructs, revisions, recycle bin and logs, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BelveNex.Constructs.v11;
using BelveNex.Importing;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BpaServer
{
    /// <summary>One saved state of a construct and its contents: a revision or a recycle-bin entry.</summary>
    public class BpaSnapshot
    {
        public BpaSnapshot()
        {
            ID = BpaStore.NewID();
            Time = DateTime.UtcNow;
        }

        public string ID { get; private set; }
        public string ConstructID { get; set; }
        public string ParentID { get; set; }
        public string Name { get; set; }
        public string Xml { get; set; }
        public string Comments { get; set; }
        public ConstructType Type { get; set; }
        public DateTime Time { get; private set; }
    }

    /// <summary>A use of a construct in a workflow: as one of its steps, or as one of its triggers.</summary>
    public class BpaUse
    {
        public WorkFlowConstruct Workflow { get; set; }
        public string ConstructID { get; set; }
        public string AgentID { get; set; }
        public bool IsTrigger { get; set; }
    }

    /// <summary>An executed construct: its ID, the agent it ran on and the event logged for it.</summary>
    public class BpaRun
    {
        public string ConstructID { get; set; }
        public string AgentID { get; set; }
        public ExecutionEventConstruct Event { get; set; }
    }

    /// <summary>The construct an edit stored, removed or fetched, and the action the reply carries.</summary>
    public class BpaEdit<T>
    {
        public T Construct { get; set; }
        public ActionType Action { get; set; }
    }

    /// <summary>The repository of the stand-in: the fixed roots, the seed, the users and everything clients change.</summary>
    public class BpaStore
    {
        #region Fields

        public const string RootID = "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}";
        public const string WorkflowRootID = "{589D12C2-1282-4466-B7E3-FE547509AF31}";
        public const string TaskRootID = "{E893A7FD-2758-4315-9181-93F8728332E5}";
        public const string ProcessRootID = "{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}";
        public const string TriggerRootID = "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}";
        public const string UsersRootID = "{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}";
        public const string UserGroupsRootID = "{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}";
        public const string TaskAgentsRootID = "{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}";
        public const string ProcessAgentsRootID = "{84334DCF-3643-4988-83CA-79019097AA7D}";
        public const string AgentGroupsRootID = "{65B26C46-C286-45d8-88AE-2E16774F0DAB}";

        public event Action<GeneralEventConstruct> EventLogged;
        public event Action<AgentEventType, string> AgentChanged;
        private long m_Row;

        #endregion

        #region Constructor and properties

        public BpaStore()
        {
            Roots = new Dictionary<string, string>
            {
                { RootID, StringManager.REPOSITORY_ROOTNODE_CAPTION }, { WorkflowRootID, StringManager.WORKFLOW_ROOTNODE_CAPTION },
                { TaskRootID, StringManager.TASK_ROOTNODE_CAPTION }, { ProcessRootID, StringManager.PROCESS_ROOTNODE_CAPTION },
                { TriggerRootID, StringManager.TRIGGER_ROOTNODE_CAPTION }, { UsersRootID, StringManager.USERS_ROOTNODE_CAPTION },
                { UserGroupsRootID, StringManager.USERSGROUPS_ROOTNODE_CAPTION }, { TaskAgentsRootID, StringManager.AGENTS_ROOTNODE_CAPTION },
                { ProcessAgentsRootID, StringManager.PROCESSAGENT_ROOTNODE_CAPTION }, { AgentGroupsRootID, StringManager.AGENTGROUPS_ROOTNODE_CAPTION }
            };
            Objects = new Dictionary<string, ObjectConstruct>();
            Infos = new Dictionary<string, AutomationObjectInfoConstruct>();
            Properties = new Dictionary<string, ObjectConstruct>();
            Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Credentials = new List<CredentialConstruct>();
            Vaults = new List<VaultConnectionConstruct>();
            ItemPermissions = new List<ItemPermissionsConstruct>();
            SystemPermissions = new List<SystemPermissionsConstruct>();
            ApiPermissions = new List<ApiPermissionsConstruct>();
            Exclusions = new List<ExclusionPeriod>();
            Revisions = new List<BpaSnapshot>();
            RecycleBin = new List<BpaSnapshot>();
            GeneralEvents = new List<GeneralEventConstruct>();
            ExecutionEvents = new List<BpaRun>();
            DataStoresWithTables = new HashSet<string>();
            ServerProperties = new ServerPropertiesConstruct { GlobalTriggering = true };
            DataStore = "InMemory";
        }

        public Dictionary<string, string> Roots { get; private set; }
        public Dictionary<string, ObjectConstruct> Objects { get; private set; }
        public Dictionary<string, AutomationObjectInfoConstruct> Infos { get; private set; }
        public Dictionary<string, ObjectConstruct> Properties { get; private set; }
        public Dictionary<string, string> Passwords { get; private set; }
        public List<CredentialConstruct> Credentials { get; private set; }
        public List<VaultConnectionConstruct> Vaults { get; private set; }
        public List<ItemPermissionsConstruct> ItemPermissions { get; private set; }
        public List<SystemPermissionsConstruct> SystemPermissions { get; private set; }
        public List<ApiPermissionsConstruct> ApiPermissions { get; private set; }
        public List<ExclusionPeriod> Exclusions { get; private set; }
        public List<BpaSnapshot> Revisions { get; private set; }
        public List<BpaSnapshot> RecycleBin { get; private set; }
        public List<GeneralEventConstruct> GeneralEvents { get; private set; }
        /// <summary>Executed constructs, in the order their runs ended.</summary>
        public List<BpaRun> ExecutionEvents { get; private set; }
        public HashSet<string> DataStoresWithTables { get; private set; }
        public ServerPropertiesConstruct ServerProperties { get; set; }
        public ObjectConstruct ExecutionServerProperties { get; set; }
        public ObjectConstruct ManagementServerProperties { get; set; }
        public string DataStore { get; set; }

        #endregion

        #region Loading

        /// <summary>Builds the store from the seed file and the users given as name/password pairs.</summary>
        public static BpaStore Load(string SeedPath, params string[] Users)
        {
            BpaStore store = new BpaStore();
            store.DataStoresWithTables.Add(store.DataStore);
            foreach (XElement element in XDocument.Load(SeedPath).Root.Elements())
            {
                object built = Build(element);
                if (built is CredentialConstruct)
                    store.Credentials.Add((CredentialConstruct)built);
                else if (built is VaultConnectionConstruct)
                    store.Vaults.Add((VaultConnectionConstruct)built);
                else
                    store.Put((ObjectConstruct)built);
            }
            for (int i = 0; i + 1 < Users.Length; i += 2)
            {
                UserConstruct user = new UserConstruct { ID = NewID(), Name = Users[i], Username = Users[i] };
                store.Put(user, UsersRootID);
                store.Passwords[Users[i]] = Users[i + 1];
            }
            return store;
        }

        /// <summary>Seed element = construct class, attribute or text child = property, child with elements = list.</summary>
        private static object Build(XElement Element)
        {
            object built = Activator.CreateInstance(typeof(ObjectConstruct).Assembly.GetType("BelveNex.Constructs.v11." + Element.Name.LocalName, true));
            foreach (XAttribute attribute in Element.Attributes())
                Set(built, attribute.Name.LocalName, attribute.Value);
            foreach (XElement child in Element.Elements())
            {
                PropertyInfo property = Prop(built, child.Name.LocalName);
                if (!child.HasElements)
                {
                    Set(built, child.Name.LocalName, child.Value);
                    continue;
                }
                IList list = (IList)property.GetValue(built) ?? (IList)Activator.CreateInstance(property.PropertyType);
                foreach (XElement item in child.Elements())
                    list.Add(Build(item));
                property.SetValue(built, list);
            }
            return built;
        }

        #endregion

        #region Helpers

        public static string NewID()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public static bool Is(ActionType Action, params ActionType[] Any)
        {
            return Array.IndexOf(Any, Action) >= 0;
        }

        public static bool Same(string A, string B)
        {
            return string.Equals(A, B, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The password or connection string as sent: encrypted with EncryptWithMostAdvanced, or plain.</summary>
        public static string Plain(string Text)
        {
            try
            {
                return StringManager.DecryptWithMostAdvanced(Text);
            }
            catch (Exception)
            {
                return Text;
            }
        }

        private static PropertyInfo Prop(object Target, string Name)
        {
            return Target == null ? null : Target.GetType().GetProperties().FirstOrDefault(p => p.Name == Name);
        }

        public static object Get(object Target, string Name)
        {
            PropertyInfo property = Prop(Target, Name);
            return property == null ? null : property.GetValue(Target);
        }

        public static string Str(object Target, string Name)
        {
            return Get(Target, Name) as string;
        }

        /// <summary>Sets a property if the class has a writable one of that name; strings are converted to its type.</summary>
        public static void Set(object Target, string Name, object Value)
        {
            PropertyInfo property = Prop(Target, Name);
            if (property == null || !property.CanWrite)
                return;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (Value is string && type != typeof(string) && type != typeof(object))
                Value = type.IsEnum ? Enum.Parse(type, (string)Value, true) : Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
            if (Value == null || type.IsInstanceOfType(Value))
                property.SetValue(Target, Value);
        }

        public static string Xml(object Target)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
                new DataContractSerializer(Target.GetType()).WriteObject(writer, Target);
            return text.ToString();
        }

        public static T FromXml<T>(string Text, Type Kind)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(Text)))
                return (T)new DataContractSerializer(Kind).ReadObject(reader);
        }

        public static T Clone<T>(T Target)
        {
            return FromXml<T>(Xml(Target), Target.GetType());
        }

        /// <summary>Identity of a list entry: its ID, or its whole content when it has none.</summary>
        private static string Key(object Target)
        {
            return Str(Target, "ID") ?? Xml(Target);
        }

        private static InvalidOperationException Fail(string Format, params object[] Args)
        {
            return new InvalidOperationException(string.Format(Format, Args));
        }

        /// <summary>Kind of a ConstructType whichever naming scheme it uses (Task, TaskConstruct, WorkFlow, Workflow).</summary>
        public static string Kind(ConstructType Type)
        {
            return Type.ToString().Replace("Construct", "").ToLowerInvariant();
        }

        #endregion

        #region Queries

        public ObjectConstruct Find(string ID)
        {
            ObjectConstruct found;
            if (ID == null || !Objects.TryGetValue(ID, out found))
                throw Fail("The object {0} does not exist.", ID);
            return found;
        }

        public T Find<T>(string ID) where T : ObjectConstruct
        {
            T found = Find(ID) as T;
            if (found == null)
                throw Fail("The object {0} is not a {1}.", ID, typeof(T).Name.Replace("Construct", "").ToLowerInvariant());
            return found;
        }

        public List<T> All<T>()
        {
            return Objects.Values.OfType<T>().ToList();
        }

        public AutomationObjectInfoConstruct Info(string ID)
        {
            AutomationObjectInfoConstruct info;
            return ID != null && Infos.TryGetValue(ID, out info) ? info : null;
        }

        public List<AutomationObjectInfoConstruct> InfosOf<T>(IEnumerable<string> IDs)
        {
            return IDs.Distinct().Where(i => i != null && Objects.ContainsKey(i) && Objects[i] is T).Select(i => Infos[i]).ToList();
        }

        public List<AutomationObjectInfoConstruct> Contents(string FolderID)
        {
            return Infos.Values.Where(i => i.ParentID == FolderID).OrderBy(i => i.Name).ToList();
        }

        /// <summary>The server folders above an object, top first.</summary>
        public List<AutomationObjectInfoConstruct> Ancestors(string ID)
        {
            List<AutomationObjectInfoConstruct> path = new List<AutomationObjectInfoConstruct>();
            for (AutomationObjectInfoConstruct info = Info(Info(ID)?.ParentID); info != null; info = Info(info.ParentID))
                path.Insert(0, info);
            return path;
        }

        /// <summary>Path of an object from its root, e.g. \Workflows\Operations\Nightly Backup.</summary>
        public string PathOf(string ID)
        {
            string path = "";
            string name;
            AutomationObjectInfoConstruct info;
            for (string id = ID; id != null && id != RootID; id = info.ParentID)
            {
                if ((info = Info(id)) == null)
                    return Roots.TryGetValue(id, out name) ? "\\" + name + path : path;
                path = "\\" + info.Name + path;
            }
            return path;
        }

        private static string Norm(string Path)
        {
            return (Path ?? "").Replace('/', '\\').Trim('\\').ToLowerInvariant();
        }

        /// <summary>Finds one object by ID, or by name and optional path; an ambiguous name fills Paths and fails.</summary>
        public T Resolve<T>(string ID, string Name, string Path, List<string> Paths, string Noun) where T : ObjectConstruct
        {
            if (!string.IsNullOrEmpty(ID))
                return Find<T>(ID);
            List<T> hits = Objects.Values.OfType<T>().Where(o => Same(Infos[o.ID].Name, Name)).ToList();
            if (!string.IsNullOrEmpty(Path))
                hits = hits.Where(o => Norm(PathOf(o.ID)) == Norm(Path) || Norm(PathOf(Infos[o.ID].ParentID)) == Norm(Path)).ToList();
            if (hits.Count == 1)
                return hits[0];
            if (hits.Count == 0)
                throw Fail("No {0} named '{1}'{2} was found.", Noun, Name, string.IsNullOrEmpty(Path) ? "" : " at " + Path);
            Paths.AddRange(hits.Select(o => PathOf(o.ID)).OrderBy(p => p));
            throw Fail("More than one {0} is named '{1}': {2}.", Noun, Name, string.Join(", ", Paths));
        }

        /// <summary>An object and everything below it, parents first.</summary>
        public List<ObjectConstruct> Subtree(string ID)
        {
            List<ObjectConstruct> tree = new List<ObjectConstruct> { Find(ID) };
            for (int i = 0; i < tree.Count; i++)
                tree.AddRange(Infos.Values.Where(x => x.ParentID == tree[i].ID).Select(x => Objects[x.ID]).ToList());
            return tree;
        }

        /// <summary>Uses of constructs in workflows, as steps and as triggers.</summary>
        public IEnumerable<BpaUse> Uses()
        {
            foreach (WorkFlowConstruct workflow in All<WorkFlowConstruct>())
            {
                foreach (WorkFlowItemConstruct item in workflow.Items ?? new List<WorkFlowItemConstruct>())
                    yield return new BpaUse { Workflow = workflow, ConstructID = item.ConstructID, AgentID = item.AgentID, IsTrigger = false };
                foreach (WorkFlowTriggerConstruct trigger in workflow.Triggers ?? new List<WorkFlowTriggerConstruct>())
                    yield return new BpaUse { Workflow = workflow, ConstructID = trigger.ConstructID, AgentID = trigger.AgentID, IsTrigger = true };
            }
        }

        /// <summary>The last run of a construct, or the last run on an agent.</summary>
        public BpaRun LatestRun(string ID)
        {
            return ExecutionEvents.LastOrDefault(e => e.ConstructID == ID || e.AgentID == ID);
        }

        /// <summary>Rows after MinimumIndex, at most PageSize of them (all for 0); a negative size is refused.</summary>
        public List<T> Page<T>(IEnumerable<T> Rows, long MinimumIndex, long PageSize)
        {
            if (PageSize < 0)
                throw Fail("The page size {0} is not valid.", PageSize);
            IEnumerable<T> rows = Rows.Where(r => Convert.ToInt64(Get(r, "RowIndex")) > MinimumIndex);
            return (PageSize > 0 ? rows.Take((int)PageSize) : rows).ToList();
        }

        public ArrayList Search(SearchRequestMessage Query)
        {
            ArrayList hits = new ArrayList();
            string text = (Query.Query ?? "").ToLowerInvariant();
            int how = Query.SearchType == 0 ? 1 : Query.SearchType;
            foreach (ObjectConstruct found in Objects.Values)
            {
                AutomationObjectInfoConstruct info = Infos[found.ID];
                bool wanted = found is WorkFlowConstruct ? Query.SearchWorkflows : found is TaskConstruct ? Query.SearchTasks
                    : found is TriggerConstruct ? Query.SearchConditions : found is ProcessConstruct ? Query.SearchProcesses
                    : found is AgentConstruct ? (info.ParentID == ProcessAgentsRootID ? Query.SearchProcessAgents : Query.SearchTaskAgents)
                    : found is AgentGroupConstruct ? Query.SearchAgentGroups : found is UserConstruct ? Query.SearchUsers
                    : found is UserGroupConstruct && Query.SearchUserGroups;
                if (wanted && ((how & 1) != 0 && (info.Name ?? "").ToLowerInvariant().Contains(text) || (how & 2) != 0 && Xml(found).ToLowerInvariant().Contains(text)
                    || (how & 4) != 0 && Properties.ContainsKey(found.ID) && Xml(Properties[found.ID]).ToLowerInvariant().Contains(text)))
                {
                    hits.Add(info);
                }
            }
            return hits;
        }

        #endregion

        #region Changes

        public void Log(string Format, params object[] Args)
        {
            GeneralEventConstruct logged = new GeneralEventConstruct { RowIndex = NextRow() };
            Set(logged, "Message", string.Format(Format, Args));
            GeneralEvents.Add(logged);
            if (EventLogged != null)
                EventLogged(logged);
        }

        public long NextRow()
        {
            return ++m_Row;
        }

        private static string DefaultParent(ObjectConstruct Construct)
        {
            return Construct is UserConstruct ? UsersRootID : Construct is UserGroupConstruct ? UserGroupsRootID : Construct is AgentConstruct ? TaskAgentsRootID
                : Construct is AgentGroupConstruct ? AgentGroupsRootID : Construct is TaskConstruct ? TaskRootID : Construct is WorkFlowConstruct ? WorkflowRootID
                : Construct is TriggerConstruct ? TriggerRootID : Construct is ProcessConstruct ? ProcessRootID : RootID;
        }

        private bool IsFolder(string ID)
        {
            return ID != null && (Roots.ContainsKey(ID) || Objects.ContainsKey(ID) && Objects[ID] is FolderConstruct);
        }

        public void CheckFolder(string ID)
        {
            if (!IsFolder(ID))
                throw Fail("The folder {0} does not exist.", ID);
        }

        public string UniqueName(string ParentID, string Name, string ExceptID = null)
        {
            string name = Name;
            for (int i = 2; name != null && Infos.Values.Any(x => x.ParentID == ParentID && x.ID != ExceptID && Same(x.Name, name)); i++)
                name = Name + " (" + i + ")";
            return name;
        }

        /// <summary>Stores a construct and its list entry without keeping a revision.</summary>
        public void Put(ObjectConstruct Construct, string ParentID = null)
        {
            AutomationObjectInfoConstruct old = Info(Construct.ID);
            AutomationObjectInfoConstruct info = (AutomationObjectInfoConstruct)Activator.CreateInstance(typeof(AutomationObjectInfoConstruct), Construct);
            info.ParentID = ParentID ?? Str(Construct, "ParentID") ?? (old == null ? DefaultParent(Construct) : old.ParentID);
            info.Name = info.Name ?? Str(Construct, "Name") ?? (old == null ? null : old.Name);
            object enabled = Get(Construct, "Enabled");
            info.Enabled = enabled is bool ? (bool)enabled : old == null || old.Enabled;
            if (old != null)
                info.LockedBy = old.LockedBy;
            Objects[Construct.ID] = Construct;
            Infos[Construct.ID] = info;
            if (old == null && (Construct is AgentConstruct || Construct is AgentGroupConstruct) && AgentChanged != null)
                AgentChanged(Construct is AgentConstruct ? AgentEventType.Added : AgentEventType.GroupAdded, Construct.ID);
        }

        private BpaSnapshot Snap(List<ObjectConstruct> Tree)
        {
            ObjectConstruct top = Tree[0];
            return new BpaSnapshot { ConstructID = top.ID, ParentID = Infos[top.ID].ParentID, Name = Infos[top.ID].Name, Type = top.Type, Xml = Xml(Tree) };
        }

        /// <summary>Stores a construct, keeping the previous state of an existing one as a revision.</summary>
        public void Save(ObjectConstruct Construct, string What, string ParentID = null)
        {
            if (Objects.ContainsKey(Construct.ID))
                Revisions.Add(Snap(new List<ObjectConstruct> { Objects[Construct.ID] }));
            Put(Construct, ParentID);
            Log("{0} '{1}' {2}.", Construct.Type, Infos[Construct.ID].Name, What);
        }

        /// <summary>Add/Create, Modify/Update and Remove/Delete change the store; any other action fetches.</summary>
        public BpaEdit<T> Edit<T>(ActionType Action, T Construct) where T : ObjectConstruct
        {
            if (Construct == null)
                throw Fail("The request carries no {0}.", typeof(T).Name);
            if (Is(Action, ActionType.Add, ActionType.Create))
            {
                if (string.IsNullOrEmpty(Construct.ID) || Objects.ContainsKey(Construct.ID))
                    Construct.ID = NewID();
                string parent = Str(Construct, "ParentID") ?? DefaultParent(Construct);
                CheckFolder(parent);
                Set(Construct, "Name", UniqueName(parent, Str(Construct, "Name")));
                Save(Construct, "created", parent);
                return new BpaEdit<T> { Construct = Construct, Action = ActionType.Create };
            }
            if (Is(Action, ActionType.Modify, ActionType.Update))
            {
                Find<T>(Construct.ID);
                Save(Construct, "modified");
                return new BpaEdit<T> { Construct = Construct, Action = ActionType.Modify };
            }
            if (Is(Action, ActionType.Remove, ActionType.Delete))
            {
                Delete(new[] { Construct.ID });
                return new BpaEdit<T> { Construct = Construct, Action = ActionType.Delete };
            }
            return new BpaEdit<T> { Construct = Find<T>(Construct.ID), Action = ActionType.GetSelect };
        }

        /// <summary>Property constructs are keyed by the most specific ID of the request; a fetch of unset ones gives defaults.</summary>
        public BpaEdit<T> EditProperties<T>(ActionType Action, T Construct, params string[] IDs) where T : ObjectConstruct, new()
        {
            string key = IDs.LastOrDefault(i => !string.IsNullOrEmpty(i)) ?? (Construct == null ? "" : Construct.ID);
            if (Construct != null && Is(Action, ActionType.Add, ActionType.Create, ActionType.Modify, ActionType.Update))
            {
                Properties[Construct.ID ?? key] = Construct;
                Log("Properties of {0} modified.", Info(Construct.ID ?? key)?.Name ?? Construct.ID ?? key);
                return new BpaEdit<T> { Construct = Construct, Action = ActionType.Modify };
            }
            ObjectConstruct stored;
            T found = (Properties.TryGetValue(key, out stored) ? stored as T : null) ?? Construct ?? new T();
            found.ID = key;
            return new BpaEdit<T> { Construct = found, Action = ActionType.GetSelect };
        }

        /// <summary>Deletes objects with everything below them into the recycle bin.</summary>
        public List<ObjectConstruct> Delete(IEnumerable<string> IDs)
        {
            List<ObjectConstruct> removed = new List<ObjectConstruct>();
            List<string> ids = IDs.ToList();
            ids.ForEach(i => Find(i));
            foreach (string id in ids)
            {
                if (!Objects.ContainsKey(id))
                    continue;
                List<ObjectConstruct> tree = Subtree(id);
                RecycleBin.Add(Snap(tree));
                Log("{0} '{1}' deleted.", tree[0].Type, Infos[id].Name);
                foreach (ObjectConstruct gone in tree)
                {
                    Objects.Remove(gone.ID);
                    Infos.Remove(gone.ID);
                    Properties.Remove(gone.ID);
                    ItemPermissions.RemoveAll(p => p.ConstructID == gone.ID);
                    if ((gone is AgentConstruct || gone is AgentGroupConstruct) && AgentChanged != null)
                        AgentChanged(gone is AgentConstruct ? AgentEventType.BecameUnavailable : AgentEventType.GroupRemoved, gone.ID);
                    removed.Add(gone);
                }
            }
            return removed;
        }

        public AutomationObjectInfoConstruct Rename(string ID, string Name)
        {
            ObjectConstruct renamed = Clone(Find(ID));
            if (string.IsNullOrWhiteSpace(Name))
                throw Fail("The new name must not be empty.");
            if (UniqueName(Infos[ID].ParentID, Name, ID) != Name)
                throw Fail("An object named '{0}' already exists in this folder.", Name);
            Set(renamed, "Name", Name);
            Save(renamed, "renamed to '" + Name + "'");
            Infos[ID].Name = Name;
            return Infos[ID];
        }

        public void Move(List<string> IDs, string FolderID)
        {
            CheckFolder(FolderID);
            foreach (string id in IDs ?? new List<string>())
            {
                if (Subtree(id).Any(o => o.ID == FolderID))
                    throw Fail("'{0}' cannot be moved into itself.", Infos[id].Name);
            }
            foreach (string id in IDs ?? new List<string>())
            {
                ObjectConstruct moved = Clone(Objects[id]);
                Set(moved, "ParentID", FolderID);
                Save(moved, "moved to " + PathOf(FolderID), FolderID);
            }
        }

        public void Copy(List<string> IDs, string FolderID)
        {
            CheckFolder(FolderID);
            foreach (string id in IDs ?? new List<string>())
            {
                List<ObjectConstruct> tree = Subtree(id);
                Dictionary<string, string> newIDs = tree.ToDictionary(o => o.ID, o => NewID());
                foreach (ObjectConstruct original in tree)
                {
                    ObjectConstruct copy = Clone(original);
                    string parent = original.ID == id ? FolderID : newIDs[Infos[original.ID].ParentID];
                    copy.ID = newIDs[original.ID];
                    Set(copy, "ParentID", parent);
                    Set(copy, "Name", UniqueName(parent, Infos[original.ID].Name));
                    Save(copy, "copied", parent);
                    if (Properties.ContainsKey(original.ID))
                    {
                        Properties[copy.ID] = Clone(Properties[original.ID]);
                        Properties[copy.ID].ID = copy.ID;
                    }
                }
            }
        }

        /// <summary>Adds or replaces (Add, Modify and their aliases) or removes entries; answers with the entries asked for.</summary>
        public List<T> Keep<T>(List<T> Store, IEnumerable<T> Items, ActionType Action)
        {
            List<T> items = (Items ?? new T[0]).Where(i => i != null).ToList();
            bool remove = Is(Action, ActionType.Delete, ActionType.Remove, ActionType.ActionRetire);
            if (remove || Is(Action, ActionType.Add, ActionType.Create, ActionType.Modify, ActionType.Update, ActionType.ActionModify, ActionType.ActionPurge))
            {
                foreach (T item in items)
                {
                    int index = Store.FindIndex(s => Key(s) == Key(item));
                    if (remove && index >= 0)
                        Store.RemoveAt(index);
                    else if (!remove && index >= 0)
                        Store[index] = item;
                    else if (!remove)
                        Store.Add(item);
                }
                Log("{0} list changed.", typeof(T).Name.Replace("Construct", ""));
            }
            else if (Action == ActionType.Get && items.Count > 0)
                return Store.Where(s => items.Any(i => Key(i) == Key(s))).ToList();
            return new List<T>(Store);
        }

        /// <summary>Enables, disables, locks or renames through list entries (MassModify), or fetches one (Modify).</summary>
        public void EditInfos(ModifyConstructInfosRequestMessage Request, ModifyConstructInfosResponseMessage Response)
        {
            Response.ConstructInfos = new List<AutomationObjectInfoConstruct>();
            Response.Action = Is(Request.Action, ActionType.Remove, ActionType.Delete) ? ActionType.Delete
                : Is(Request.Action, ActionType.Modify, ActionType.Update, ActionType.MassModify) ? ActionType.MassModify : ActionType.Modify;
            foreach (AutomationObjectInfoConstruct sent in Response.Action == ActionType.Delete ? new List<AutomationObjectInfoConstruct>() : Request.ConstructInfos ?? new List<AutomationObjectInfoConstruct>())
            {
                AutomationObjectInfoConstruct info = Info(Find(sent.ID).ID);
                if (Response.Action == ActionType.MassModify)
                {
                    if (sent.Enabled != info.Enabled || sent.Name != null && sent.Name != info.Name)
                    {
                        ObjectConstruct changed = Clone(Objects[sent.ID]);
                        Set(changed, "Enabled", sent.Enabled);
                        Set(changed, "Name", sent.Name ?? info.Name);
                        Save(changed, sent.Enabled ? "enabled" : "disabled");
                        info = Infos[sent.ID];
                    }
                    info.Enabled = sent.Enabled;
                    info.Name = sent.Name ?? info.Name;
                    info.LockedBy = sent.LockedBy;
                }
                Response.ConstructInfos.Add(info);
            }
        }

        #endregion

        #region Revisions and recycle bin

        public BpaSnapshot Snapshot(string ID)
        {
            BpaSnapshot found = Revisions.Concat(RecycleBin).FirstOrDefault(s => s.ID == ID);
            if (found == null && Objects.ContainsKey(ID ?? ""))
                found = Snap(new List<ObjectConstruct> { Objects[ID] });
            if (found == null)
                throw Fail("The revision {0} does not exist.", ID);
            return found;
        }

        /// <summary>A snapshot as SnapshotInfoConstruct or SnapshotConstruct (whose Snapshot holds the saved objects' XML).</summary>
        public static T Describe<T>(BpaSnapshot Snapshot) where T : new()
        {
            T described = new T();
            foreach (PropertyInfo property in typeof(BpaSnapshot).GetProperties())
                Set(described, property.Name == "Xml" ? "Snapshot" : property.Name, property.GetValue(Snapshot));
            return described;
        }

        /// <summary>Puts a revision or recycle-bin entry back; a restored entry leaves the bin.</summary>
        public List<string> Restore(string SnapshotID)
        {
            BpaSnapshot snapshot = Snapshot(SnapshotID);
            List<ObjectConstruct> tree = FromXml<List<ObjectConstruct>>(snapshot.Xml, typeof(List<ObjectConstruct>));
            string parent = IsFolder(snapshot.ParentID) ? snapshot.ParentID : DefaultParent(tree[0]);
            foreach (ObjectConstruct restored in tree)
                Save(restored, "restored", restored == tree[0] ? parent : null);
            RecycleBin.Remove(snapshot);
            return new List<string> { snapshot.Xml };
        }

        public string Difference(string FirstID, string SecondID)
        {
            string[] first = Snapshot(FirstID).Xml.Split('\n');
            string[] second = Snapshot(SecondID).Xml.Split('\n');
            StringBuilder report = new StringBuilder();
            foreach (string line in first.Except(second))
                report.AppendLine("- " + line.Trim());
            foreach (string line in second.Except(first))
                report.AppendLine("+ " + line.Trim());
            return report.Length == 0 ? "The revisions are the same." : report.ToString();
        }

        public void TrimRevisions(VersioningBehavior Behavior, int Value)
        {
            foreach (IGrouping<string, BpaSnapshot> group in Revisions.GroupBy(s => s.ConstructID).ToList())
            {
                foreach (BpaSnapshot old in group.Reverse().Skip(Math.Max(Value, 0)))
                    Revisions.Remove(old);
            }
            Log("Revisions trimmed ({0} {1}).", Behavior, Value);
        }

        #endregion

        #region Packages

        /// <summary>Adds a construct (and its properties and permissions) to a package; false for kinds a package cannot hold.</summary>
        private bool Pack(PackageConstruct1100 Package, ObjectConstruct Construct)
        {
            ObjectConstruct properties;
            Properties.TryGetValue(Construct.ID, out properties);
            if (Construct is FolderConstruct)
                Package.Folders.Add((FolderConstruct)Construct);
            else if (Construct is TaskConstruct)
            {
                Package.Tasks.Add((TaskConstruct)Construct);
                if (properties is TaskPropertiesConstruct)
                    Package.TaskProperties.Add((TaskPropertiesConstruct)properties);
            }
            else if (Construct is TriggerConstruct)
            {
                Package.Triggers.Add((TriggerConstruct)Construct);
                if (properties != null)
                    Package.TriggerProperties.Add(properties);
            }
            else if (Construct is ProcessConstruct)
                Package.Processes.Add((ProcessConstruct)Construct);
            else if (Construct is WorkFlowConstruct)
            {
                Package.WorkFlows.Add((WorkFlowConstruct)Construct);
                if (properties is WorkflowPropertiesConstruct)
                    Package.WorkFlowProperties.Add((WorkflowPropertiesConstruct)properties);
            }
            else
                return false;
            Package.ItemPermissions.AddRange(ItemPermissions.Where(p => p.ConstructID == Construct.ID));
            return true;
        }

        public void Export(List<string> IDs, ExportConstructsResponseMessage Response)
        {
            PackageConstruct1100 package = new PackageConstruct1100();
            Response.NamesOfConstructsNotExported = new List<string>();
            foreach (string id in IDs ?? new List<string>())
            {
                if (!Objects.ContainsKey(id))
                    Response.NamesOfConstructsNotExported.Add(id);
                else
                {
                    foreach (ObjectConstruct packed in Subtree(id).Where(o => !Pack(package, o)))
                        Response.NamesOfConstructsNotExported.Add(Infos[packed.ID].Name);
                }
            }
            Response.PackageXml = package.SerializeToXml();
            Response.Filename = (IDs != null && IDs.Count == 1 && Objects.ContainsKey(IDs[0]) ? Infos[IDs[0]].Name : "Export") + ".ampkg";
        }

        /// <summary>
        /// Imports packages into a folder. Objects whose ID or whose name in their folder already exists are reported as
        /// conflicts and nothing is imported; when the client sends the conflicts back resolved (the resolutions are
        /// None and Cancel), the other objects are imported and the conflicting ones are left out.
        /// </summary>
        public List<ImportConflict> Import(string FolderID, List<string> PackagesXml, List<ImportConflict> Resolved)
        {
            CheckFolder(FolderID);
            List<PackageConstruct1100> packages = (PackagesXml ?? new List<string>()).Select(x => new BelveNex.BPAServer.Migration.v11.ImportManager().ConvertXmlToPackage(x)).ToList();
            List<ObjectConstruct> items = packages.SelectMany(p => new IEnumerable[] { p.Folders, p.Tasks, p.Triggers, p.Processes, p.WorkFlows }).Where(l => l != null).SelectMany(l => l.Cast<ObjectConstruct>()).ToList();
            HashSet<string> packed = new HashSet<string>(items.Select(i => i.ID));
            HashSet<string> imported = new HashSet<string>();
            List<ImportConflict> conflicts = new List<ImportConflict>();
            foreach (ObjectConstruct item in items)
            {
                string parent = Str(item, "ParentID");
                Set(item, "ParentID", packed.Contains(parent ?? "") ? parent : FolderID);
                bool idTaken = Objects.ContainsKey(item.ID);
                bool nameTaken = UniqueName(Str(item, "ParentID"), Str(item, "Name")) != Str(item, "Name");
                if (idTaken || nameTaken)
                    conflicts.Add(new ImportConflict { ConflictType = idTaken && nameTaken ? ImportConflictType.IDAndName : idTaken ? ImportConflictType.ID : ImportConflictType.Name });
                else
                    imported.Add(item.ID);
            }
            if (conflicts.Count > 0 && (Resolved == null || Resolved.Count < conflicts.Count))
                return conflicts;
            foreach (ObjectConstruct item in items.Where(i => imported.Contains(i.ID)))
            {
                if (IsFolder(Str(item, "ParentID")))
                    Save(item, "imported");
                else
                    imported.Remove(item.ID);
            }
            foreach (TaskConstruct task in items.OfType<TaskConstruct>().Where(t => imported.Contains(t.ID) && t.TaskProperties != null))
                Properties[task.ID] = task.TaskProperties;
            foreach (PackageConstruct1100 package in packages)
            {
                foreach (ObjectConstruct properties in new IEnumerable[] { package.TaskProperties, package.TriggerProperties, package.WorkFlowProperties, package.WorkflowItemProperties }.Where(l => l != null).SelectMany(l => l.Cast<ObjectConstruct>()))
                {
                    if (imported.Contains(Str(properties, "ParentID") ?? properties.ID))
                        Properties[Str(properties, "ParentID") ?? properties.ID] = properties;
                }
                Keep(ItemPermissions, (package.ItemPermissions ?? new List<ItemPermissionsConstruct>()).Where(p => imported.Contains(p.ConstructID ?? "")), ActionType.Add);
                Keep(Exclusions, package.Exclusions, ActionType.Add);
            }
            return new List<ImportConflict>();
        }

        #endregion
    }
}
