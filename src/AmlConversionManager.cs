/*
 * Imports task packages from three source file types into a PackageConstruct1100, picking the
 * route by file extension. An .aml file is copied to a temp folder, upgraded, read as one task,
 * and turned into a task construct plus triggers and a workflow. An .atl listing is an XML tree of
 * folders and tasks; each TASK element is parsed with PseudoXmlElement and TaskBinder, and its
 * referenced AML file is loaded through the .aml route. An .ama archive is extracted, its listing
 * and task files are upgraded by ImportUtil.exe worker processes, and the result is read through
 * the .atl route. Every route appends to the package's Tasks, TaskProperties, Triggers, Folders
 * and WorkFlows lists, giving an item a new ID when its ID is already there.
 */
using BelveNex.Constructs.v11;
using BelveNex.Triggers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

using tmpl = BelveNex.Tasks;

using tsr = BelveNex.Tasks.Serializers;

using tstb = BelveNex.Triggers.Stock.Binders;

using temb = BelveNex.Triggers.Email.Binders;

using aec = BelveNex.Constructs.v11;

using aei = BelveNex.Importing;

using au = BelveNex.Utilities.v11;
using aua = BelveNex.Utilities.UI.Attributes;

namespace BelveNex.SMC.Managers
{
    #region Converion Manager

    /// <summary>
    /// Holds the two static entry points ImportFile and UpgradeTasksInPackage. The nested types do
    /// the work: one converter per source file type, plus a settings binder and a small tag parser
    /// that the converters share.
    /// </summary>
    public class AmlConversionManager
    {
        /// <summary>
        /// The extension constants are compared against a lower-cased file name, so they must stay
        /// lower case or no file will match.
        /// </summary>
        private const string AML_EXTENSION = ".aml";
        private const string ATL_EXTENSION = ".atl";
        private const string AMA_EXTENSION = ".ama";
        #region Exports

        /// <summary>
        /// Returns NotExist when the file is missing and leaves ConvertedPackage alone. For .aml
        /// the result comes from the AML route. For .atl and .ama, Success is reported as soon as
        /// the converter returns, whatever the package holds. Any other extension returns Failure
        /// and leaves ConvertedPackage as the caller passed it.
        /// </summary>
        public static aei.AML3ConversionResult ImportFile(string Filename, ref aec.PackageConstruct1100 ConvertedPackage)
        {
            // Failure stays the answer only when no extension branch below matches.
            aei.AML3ConversionResult theReturnValue = aei.AML3ConversionResult.Failure;
            if (!File.Exists(Filename))
                return aei.AML3ConversionResult.NotExist;

            // The name is lower-cased before the test, so "Report.AML" and "report.aml" both take
            // this branch.
            if (Filename.ToLower().EndsWith(AML_EXTENSION))
            {
                ConvertedPackage = Aml.ProcessAmlFile(Filename, out theReturnValue);
            }
            else if (Filename.ToLower().EndsWith(ATL_EXTENSION))
            {
                // ProcessAtlFile throws if the XML is malformed; otherwise Success is set without
                // looking at what the package holds.
                ConvertedPackage =  Atl.ProcessAtlFile(Filename);
                theReturnValue = aei.AML3ConversionResult.Success;
            }
            else if (Filename.ToLower().EndsWith(AMA_EXTENSION))
            {
                // The AMA route can show a password dialog, so this branch may block on user
                // input.
                ConvertedPackage = Ama.ProcessAmaFile(Filename);
                theReturnValue = aei.AML3ConversionResult.Success;
            }

            return theReturnValue;
        }

        /// <summary>
        /// Rewrites each task's AML in place with the current format. Each task's AML is written to
        /// a file, run through Aml.UpgradeAmlFormat, and read back only on Success, so a failed
        /// upgrade leaves that task's AML as it was. If no temp folder can be created, the method
        /// returns without touching any task.
        /// </summary>
        public static void UpgradeTasksInPackage(aec.PackageConstruct1100 thePackage)
        {
            // To be safe, we will loop until we find a 
            // directory that doesn't exist.  Once that happens we create it.
            string TempPath = au.InfoManager.GetUsersTempPath();
            // The first candidate name is TempPath + "0". Only if that exists does the loop switch
            // to a "[ticks]" suffix, and it keeps trying new tick values until it finds a name
            // that is not in use.
            string DateTicks = "0";
            while(Directory.Exists(TempPath + DateTicks))
                DateTicks = string.Format("[{0}]", DateTime.Now.Ticks.ToString());

            TempPath += DateTicks;

            // Attempt the creation of the temporary folder with retry logic.
            int RetryCount = 10;
            // CurrentTry counts only failed attempts. A successful create breaks out at once, so
            // the worst case is 10 failures with a 500 ms sleep after each, about five seconds.
            int CurrentTry = 0;

            // Every exception from CreateDirectory is caught and retried the same way; no kind of
            // failure is told apart from another.
            while (CurrentTry < RetryCount)
            {
                try { Directory.CreateDirectory(TempPath); }
                catch (Exception) { CurrentTry++; Thread.Sleep(500); continue; }
                break;
            }

            // CurrentTry reaches RetryCount only when all ten attempts threw. The method then
            // quietly does nothing.
            if (CurrentTry >= RetryCount)
                return;


            // Loop through all the tasks in the packages.
            // We store the AML as a string in the package; when we are done
            // using the AML file we delete it.
            foreach (aec.TaskConstruct theTask in thePackage.Tasks)
            {
                // Create a unique AML file based off the ticks.
                string TempFilename = string.Format("{0}.aml", DateTime.Now.Ticks.ToString());
                // Each file is deleted before the next task is handled, so a tick value that
                // repeats between tasks still finds no file left by an earlier one.
                string TempFilePath = Path.Combine(TempPath, TempFilename);

                // Write out the AML file.
                au.FileUtilities.WriteAllText(TempFilePath, theTask.AML);

                // Call the upgrade logic.
                aei.AML3ConversionResult Result = Aml.UpgradeAmlFormat(TempFilePath);

                // Read the upgraded AML back into the task
                if (Result == aei.AML3ConversionResult.Success)
                {
                    // The upgrade works on the file on disk, so the task takes on the new text
                    // only by reading the same path back here.
                    theTask.AML = au.FileUtilities.ReadAllText(TempFilePath);
                }

                // Done with the file, delete it.
                au.FileUtilities.Delete(TempFilePath);
            }

            // The temp folder goes too, once every task is upgraded.
            Directory.Delete(TempPath, true);
        }


        #endregion

        #region TaskBinder

        /// <summary>
        /// Maps task settings between three shapes: a loaded task's ManagedTaskProperties, a
        /// TaskConstruct with its TaskPropertiesConstruct, and a tagline read through IAmlReader.
        /// Each value is kept in GenericBinder's keyed store under the property's own name. Load
        /// fills the store and Save copies it out, so a converter calls one Load and then
        /// Save(TaskConstruct).
        /// </summary>
        protected class TaskBinder : GenericBinder
        {
            #region Managed task properties

            /// <summary>
            /// The members have explicit numbers, and Load(tmpl.Task) casts plain values into these
            /// enums by number. Renumbering a member would silently map source values to other
            /// members. Each Parameter text equals its member name.
            /// </summary>
            public enum Locked
            {
                [aua.EnumMarkupAttribute(Parameter = "DONTRUN")]
                DONTRUN = 4,
                [aua.EnumMarkupAttribute(Parameter = "LOGGEDONUSER")]
                LOGGEDONUSER = 1,
                [aua.EnumMarkupAttribute(Parameter = "RUN")]
                RUN = 3,
                [aua.EnumMarkupAttribute(Parameter = "UNLOCK")]
                UNLOCK = 2,
            }

            /// <summary>
            /// This enum has no member numbered 1, so a cast source value of 1 yields an unnamed
            /// enum value rather than an error.
            /// </summary>
            public enum LoggedOff
            {
                [aua.EnumMarkupAttribute(Parameter = "DONTRUN")]
                DONTRUN = 4,
                [aua.EnumMarkupAttribute(Parameter = "USERNOINTERACTIVE")]
                USERNOINTERACTIVE = 3,
                [aua.EnumMarkupAttribute(Parameter = "USERINTERACTIVE")]
                USERINTERACTIVE = 2,
            }

            /// <summary>
            /// SPECIFIEDUSER is read from taglines but is replaced by LOGGEDONUSER in
            /// Load(IAmlReader).
            /// </summary>
            public enum LoggedOn
            {
                [aua.EnumMarkupAttribute(Parameter = "LOGGEDONUSER")]
                LOGGEDONUSER = 1,
                [aua.EnumMarkupAttribute(Parameter = "SPECIFIEDUSER")]
                SPECIFIEDUSER = 2,
                [aua.EnumMarkupAttribute(Parameter = "BACKGROUNDUSER")]
                BACKGROUNDUSER = 3,
            }

            /// <summary>
            /// Getter and setter of each property use the same literal key. Renaming one literal
            /// without the other makes the property read a key that is never written.
            /// </summary>
            public string Id { get { return GetString("Id"); } set { SetValue("Id", value); } }
            public string Name { get { return GetString("Name"); } set { SetValue("Name", value); } }
            public string Filename { get { return GetString("Filename"); } set { SetValue("Filename", value); } }
            public string Notes { get { return GetString("Notes"); } set { SetValue("Notes", value); } }
            public string ParentId { get { return GetString("ParentId"); } set { SetValue("ParentId", value); } }
            /// <summary>
            /// Booleans, integers and enums use typed getters on the same store, so the key must
            /// hold a value of the matching type when it is read.
            /// </summary>
            public bool Enabled { get { return GetBoolean("Enabled"); } set { SetValue("Enabled", value); } }

            /// <summary>
            /// The enum-typed properties read back through GetValue&lt;T&gt; with the nested enum
            /// type; the value stored by the setter is the enum itself.
            /// </summary>
            public LoggedOff OnLogoff { get { return GetValue<LoggedOff>("OnLogoff"); } set { SetValue("OnLogoff", value); } }
            public LoggedOn OnLogged { get { return GetValue<LoggedOn>("OnLogged"); } set { SetValue("OnLogged", value); } }
            public Locked OnLocked { get { return GetValue<Locked>("OnLocked"); } set { SetValue("OnLocked", value); } }

            public bool UseLogonDefault { get { return GetBoolean("UseLogonDefault"); } set { SetValue("UseLogonDefault", value); } }

            public string LogonUsername { get { return GetString("LogonUsername"); } set { SetValue("LogonUsername", value); } }
            public string LogonPassword { get { return GetString("LogonPassword"); } set { SetValue("LogonPassword", value); } }
            public string LogonDomain { get { return GetString("LogonDomain"); } set { SetValue("LogonDomain", value); } }
            public bool RunAsElevated { get { return GetBoolean("RunAsElevated"); } set { SetValue("RunAsElevated", value); } }
            public bool LogonPropertiesSpecified { get { return GetBoolean("LogonPropertiesSpecified"); } set { SetValue("LogonPropertiesSpecified", value); } }
            public string LogonPropertiesInheritancePath { get { return GetString("LogonPropertiesInheritancePath"); } set { SetValue("LogonPropertiesInheritancePath", value); } }

            public aec.CountLimitationType ConcurrencyType { get { return GetValue<aec.CountLimitationType>("ConcurrencyType"); } set { SetValue("ConcurrencyType", value); } }
            public aec.PriorityAction PriorityAction { get { return GetValue<aec.PriorityAction>("PriorityAction"); } set { SetValue("PriorityAction", value); } }
            public int PriorityWaitTimeOut { get { return GetInteger("PriorityWaitTimeOut"); } set { SetValue("PriorityWaitTimeOut", value); } }
            public aec.TaskFailureAction TaskFailureAction { get { return GetValue<aec.TaskFailureAction>("TaskFailureAction"); } set { SetValue("TaskFailureAction", value); } }
            public int MaxTaskInstances { get { return GetInteger("MaxTaskInstances"); } set { SetValue("MaxTaskInstances", value); } }
            public bool PriorityPropertiesSpecified { get { return GetBoolean("PriorityPropertiesSpecified"); } set { SetValue("PriorityPropertiesSpecified", value); } }
            public string PriorityPropertiesInheritancePath { get { return GetString("PriorityPropertiesInheritancePath"); } set { SetValue("PriorityPropertiesInheritancePath", value); } }

            public string ErrorNotifyEmailToAddress { get { return GetString("ErrorNotifyEmailToAddress"); } set { SetValue("ErrorNotifyEmailToAddress", value); } }
            public string ErrorNotifyEmailFromAddress { get { return GetString("ErrorNotifyEmailFromAddress"); } set { SetValue("ErrorNotifyEmailFromAddress", value); } }
            public string ErrorRunTaskName { get { return GetString("ErrorRunTaskName"); } set { SetValue("ErrorRunTaskName", value); } }
            public bool ErrorNotificationPropertiesSpecified { get { return GetBoolean("ErrorNotificationPropertiesSpecified"); } set { SetValue("ErrorNotificationPropertiesSpecified", value); } }
            public string ErrorNotificationPropertiesInheritancePath { get { return GetString("ErrorNotificationPropertiesInheritancePath"); } set { SetValue("ErrorNotificationPropertiesInheritancePath", value); } }

            public bool CanStopTask { get { return GetBoolean("CanStopTask"); } set { SetValue("CanStopTask", value); } }
            public int TaskExecutionSpeed { get { return GetInteger("TaskExecutionSpeed"); } set { SetValue("TaskExecutionSpeed", value); } }
            public bool ExecutionPropertiesSpecified { get { return GetBoolean("ExecutionPropertiesSpecified"); } set { SetValue("ExecutionPropertiesSpecified", value); } }
            public string ExecutionPropertiesInheritancePath { get { return GetString("ExecutionPropertiesInheritancePath"); } set { SetValue("ExecutionPropertiesInheritancePath", value); } }

            public aec.TaskIsolationOverrideType IsolationOverride { get { return GetValue<aec.TaskIsolationOverrideType>("IsolationOverride"); } set { SetValue("IsolationOverride", value); } }
            public bool IsolationPropertiesSpecified { get { return GetBoolean("IsolationPropertiesSpecified"); } set { SetValue("IsolationPropertiesSpecified", value); } }
            public string IsolationPropertiesInheritancePath { get { return GetString("IsolationPropertiesInheritancePath"); } set { SetValue("IsolationPropertiesInheritancePath", value); } }


            /// <summary>
            /// Copies settings from a task read by the task serializer. ManagedTaskProperties must
            /// not be null; ProcessAmlFile creates it first when it is missing. Filename,
            /// CanStopTask, TaskExecutionSpeed and the Execution* pair are not copied here.
            /// </summary>
            public void Load(tmpl.Task theTask)
            {
                this.Id = theTask.ManagedTaskProperties.ID;
                this.Name = theTask.ManagedTaskProperties.Name;
                this.Notes = theTask.ManagedTaskProperties.Notes;
                this.Enabled = theTask.ManagedTaskProperties.Enabled;

                // These are numeric casts, and C# does not check them, so a source value with no
                // matching member is stored as is.
                this.OnLogoff = (LoggedOff)theTask.ManagedTaskProperties.OnLogoff;
                this.OnLogged = (LoggedOn)theTask.ManagedTaskProperties.OnLogged;
                this.OnLocked = (Locked)theTask.ManagedTaskProperties.OnLocked;

                this.UseLogonDefault = theTask.ManagedTaskProperties.UseLogonDefault;

                this.LogonUsername = theTask.ManagedTaskProperties.LogonUsername;
                this.LogonPassword = theTask.ManagedTaskProperties.LogonPassword;
                this.LogonDomain = theTask.ManagedTaskProperties.LogonDomain;
                this.RunAsElevated = theTask.ManagedTaskProperties.RunAsElevated;
                this.LogonPropertiesSpecified = theTask.ManagedTaskProperties.LogonPropertiesSpecified;
                this.LogonPropertiesInheritancePath = theTask.ManagedTaskProperties.LogonPropertiesInheritancePath;

                // The scheduling enums are cast the same way into the construct types that Save
                // writes back out.
                this.ConcurrencyType = (aec.CountLimitationType)theTask.ManagedTaskProperties.ConcurrencyType;
                this.PriorityAction = (aec.PriorityAction)theTask.ManagedTaskProperties.PriorityAction ;
                this.PriorityWaitTimeOut = theTask.ManagedTaskProperties.PriorityWaitTimeOut;
                this.TaskFailureAction = (aec.TaskFailureAction)theTask.ManagedTaskProperties.TaskFailureAction;
                this.MaxTaskInstances = theTask.ManagedTaskProperties.MaxTaskInstances;
                this.PriorityPropertiesSpecified = theTask.ManagedTaskProperties.PriorityPropertiesSpecified;
                this.PriorityPropertiesInheritancePath = theTask.ManagedTaskProperties.PriorityPropertiesInheritancePath;

                this.ErrorNotifyEmailToAddress = theTask.ManagedTaskProperties.ErrorNotifyEmailToAddress;
                this.ErrorNotifyEmailFromAddress = theTask.ManagedTaskProperties.ErrorNotifyEmailFromAddress;
                this.ErrorRunTaskName = theTask.ManagedTaskProperties.ErrorRunTaskName;
                this.ErrorNotificationPropertiesSpecified = theTask.ManagedTaskProperties.ErrorNotificationPropertiesSpecified;
                this.ErrorNotificationPropertiesInheritancePath = theTask.ManagedTaskProperties.ErrorNotificationPropertiesInheritancePath;

                this.IsolationOverride = (aec.TaskIsolationOverrideType)theTask.ManagedTaskProperties.IsolationOverride;
                this.IsolationPropertiesSpecified = theTask.ManagedTaskProperties.IsolationPropertiesSpecified;
                this.IsolationPropertiesInheritancePath = theTask.ManagedTaskProperties.IsolationPropertiesInheritancePath;
            }

            /// <summary>
            /// Reads from a construct and its TaskProperties, which must be set. ProcessAtlFolder
            /// sets TaskProperties to null once a task is stored, so this overload only works
            /// before that point. It covers the same fields that Save(TaskConstruct) writes, so
            /// Load followed by Save copies them unchanged.
            /// </summary>
            public void Load(aec.TaskConstruct theTask)
            {
                // Held in a local so each group below reads from one properties object.
                aec.TaskPropertiesConstruct taskProperties = theTask.TaskProperties;

                this.Id = theTask.ID;
                this.Name = theTask.Name;
                this.Notes = theTask.Notes;
                this.Enabled = theTask.Enabled;

                this.OnLogoff = (LoggedOff)taskProperties.OnLogoff ;
                this.OnLogged = (LoggedOn)taskProperties.OnLogged ;
                this.OnLocked = (Locked)taskProperties.OnLocked;

                this.UseLogonDefault = taskProperties.UseLogonDefault;

                this.LogonUsername = taskProperties.LogonUsername;
                this.LogonPassword = taskProperties.LogonPassword;
                this.LogonDomain = taskProperties.LogonDomain;
                this.RunAsElevated = taskProperties.RunAsElevated;
                this.LogonPropertiesSpecified = taskProperties.LogonPropertiesSpecified;
                this.LogonPropertiesInheritancePath = taskProperties.LogonPropertiesInheritancePath;

                this.ConcurrencyType = taskProperties.ConcurrencyType;
                this.PriorityAction = taskProperties.PriorityAction;
                this.PriorityWaitTimeOut = taskProperties.PriorityWaitTimeOut;
                this.TaskFailureAction = taskProperties.TaskFailureAction;
                this.MaxTaskInstances = taskProperties.MaxTaskInstances;
                this.PriorityPropertiesSpecified = taskProperties.PriorityPropertiesSpecified;
                this.PriorityPropertiesInheritancePath = taskProperties.PriorityPropertiesInheritancePath;

                this.ErrorNotifyEmailToAddress = taskProperties.ErrorNotifyEmailToAddress;
                this.ErrorNotifyEmailFromAddress = taskProperties.ErrorNotifyEmailFromAddress;
                this.ErrorRunTaskName = taskProperties.ErrorRunTaskName;
                this.ErrorNotificationPropertiesSpecified = taskProperties.ErrorNotificationPropertiesSpecified;
                this.ErrorNotificationPropertiesInheritancePath = taskProperties.ErrorNotificationPropertiesInheritancePath;

                this.IsolationOverride = taskProperties.IsolationOverride;
                this.IsolationPropertiesSpecified = taskProperties.IsolationPropertiesSpecified;
                this.IsolationPropertiesInheritancePath = taskProperties.IsolationPropertiesInheritancePath;
            }

            /// <summary>
            /// Writes the binder's values onto a construct. TaskProperties must already be set;
            /// every caller in this file assigns a new TaskPropertiesConstruct before calling.
            /// ParentID, Filename, CanStopTask, TaskExecutionSpeed and the Execution* pair are not
            /// written.
            /// </summary>
            public void Save(aec.TaskConstruct theTaskConstruct)
            {
                aec.TaskPropertiesConstruct theTaskProperties = theTaskConstruct.TaskProperties;

                // Writing ID here replaces the construct's own ID. Any check for a duplicate ID
                // has to run after this call to see the ID that will be kept.
                theTaskConstruct.ID = this.Id;
                theTaskConstruct.Name = this.Name;
                theTaskConstruct.Notes = this.Notes;
                theTaskConstruct.Enabled = this.Enabled;

                // All the remaining settings go to the properties object, not to the task
                // construct itself.
                theTaskProperties.OnLogoff = this.OnLogoff;
                theTaskProperties.OnLogged = this.OnLogged;
                theTaskProperties.OnLocked = this.OnLocked;
                theTaskProperties.UseLogonDefault = this.UseLogonDefault;
                theTaskProperties.LogonUsername = this.LogonUsername;
                theTaskProperties.LogonPassword = this.LogonPassword;
                theTaskProperties.LogonDomain = this.LogonDomain;
                theTaskProperties.RunAsElevated = this.RunAsElevated;
                theTaskProperties.LogonPropertiesSpecified = this.LogonPropertiesSpecified;
                theTaskProperties.LogonPropertiesInheritancePath = this.LogonPropertiesInheritancePath;

                theTaskProperties.ConcurrencyType = this.ConcurrencyType;
                theTaskProperties.PriorityAction = this.PriorityAction;
                theTaskProperties.PriorityWaitTimeOut = this.PriorityWaitTimeOut;
                theTaskProperties.TaskFailureAction = this.TaskFailureAction;
                theTaskProperties.MaxTaskInstances = this.MaxTaskInstances;
                theTaskProperties.PriorityPropertiesSpecified = this.PriorityPropertiesSpecified;
                theTaskProperties.PriorityPropertiesInheritancePath = this.PriorityPropertiesInheritancePath;

                theTaskProperties.ErrorNotifyEmailToAddress = this.ErrorNotifyEmailToAddress;
                theTaskProperties.ErrorNotifyEmailFromAddress = this.ErrorNotifyEmailFromAddress;
                theTaskProperties.ErrorRunTaskName = this.ErrorRunTaskName;
                theTaskProperties.ErrorNotificationPropertiesSpecified = this.ErrorNotificationPropertiesSpecified;
                theTaskProperties.ErrorNotificationPropertiesInheritancePath = this.ErrorNotificationPropertiesInheritancePath;

                theTaskProperties.IsolationOverride = this.IsolationOverride;
                theTaskProperties.IsolationPropertiesSpecified = this.IsolationPropertiesSpecified;
                theTaskProperties.IsolationPropertiesInheritancePath = this.IsolationPropertiesInheritancePath;
            }

            /// <summary>
            /// Reads a task tagline attribute by attribute, falling back to the D* defaults when an
            /// attribute is missing. Each settings group then has its Specified flag and
            /// InheritancePath set only if some value in that group differs from its default.
            /// Groups that match their defaults are left with whatever the binder already held.
            /// </summary>
            public void Load(IAmlReader aml)
            {
                // Id, Name and Filename have no defaults. Filename is used later to find the
                // task's AML file on disk.
                this.Id = aml.GetString(PId);
                this.Name = aml.GetString(PName);
                this.Filename = aml.GetString(PFilename);
                this.Enabled = aml.GetBooleanDefault(PEnabled, DEnabled);
                this.Notes = aml.GetStringDefault(PNotes, DNotes);


                this.OnLogged = aml.GetEnumDefault<LoggedOn>(POnLogged, DOnLogged);
                this.OnLogoff = aml.GetEnumDefault<LoggedOff>(POnLogoff, DOnLogoff);
                this.OnLocked = aml.GetEnumDefault<Locked>(POnLocked, DOnLocked);

                this.UseLogonDefault = aml.GetBooleanDefault(PUseLogonDefault, DUseLogonDefault);

                this.LogonUsername = aml.GetStringDefault(PLogonUsername, DLogonUsername);
                this.LogonPassword = aml.GetStringDefault(PLogonPassword, DLogonPassword);
                this.LogonDomain = aml.GetStringDefault(PLogonDomain, DLogonDomain);
                // RunAsElevated has no default here, but it is still compared with DRunAsElevated
                // below.
                this.RunAsElevated = aml.GetBoolean(PRunAsElevated);


                // SPECIFIEDUSER is folded into LOGGEDONUSER before the comparison. For example,
                // RUNAS=SPECIFIEDUSER with every other logon value at its default leaves the logon
                // group unspecified.
                if (this.OnLogged == LoggedOn.SPECIFIEDUSER)
                    this.OnLogged = AmlConversionManager.TaskBinder.LoggedOn.LOGGEDONUSER;

                // Example: LOGOFFACTION=USERINTERACTIVE differs from the DONTRUN default, so
                // LogonPropertiesSpecified becomes true and the inheritance path takes its
                // default.
                if (this.OnLogoff != DOnLogoff ||
                    this.OnLogged != DOnLogged ||
                    this.OnLocked != DOnLocked ||
                    this.UseLogonDefault != DUseLogonDefault ||
                    this.LogonUsername != DLogonUsername ||
                    this.LogonPassword != DLogonPassword ||
                    this.LogonDomain != DLogonDomain ||
                    this.RunAsElevated != DRunAsElevated)
                {
                    this.LogonPropertiesSpecified = true;
                    this.LogonPropertiesInheritancePath = DLogonPropertiesInheritancePath;
                }


                // CanStopTask and TaskExecutionSpeed are read in this block but play no part in
                // any Specified check below.
                this.ConcurrencyType = aml.GetEnumDefault<aec.CountLimitationType>(PConcurrencyType, DConcurrencyType);
                this.PriorityAction = aml.GetEnumDefault<aec.PriorityAction>(PPriorityAction, DPriorityAction);
                this.PriorityWaitTimeOut = aml.GetIntegerDefault(PPriorityWaitTimeOut, DPriorityWaitTimeOut);
                this.TaskFailureAction = aml.GetEnumDefault<aec.TaskFailureAction>(PTaskFailureAction, DTaskFailureAction);
                this.CanStopTask = aml.GetBooleanDefault(PCanStopTask, DCanStopTask);
                this.TaskExecutionSpeed = aml.GetIntegerDefault(PTaskExecutionSpeed, DTaskExecutionSpeed);
                this.MaxTaskInstances = aml.GetIntegerDefault(PMaxTaskInstances, DMaxTaskInstances);

                // Example: NBCONCURRENTTASKS="3" gives MaxTaskInstances 3, which is not the
                // default of 1, so the priority group is marked as specified. HOLD="0" alone would
                // not mark it.
                if (this.ConcurrencyType != DConcurrencyType ||
                    this.PriorityAction != DPriorityAction ||
                    this.PriorityWaitTimeOut != DPriorityWaitTimeOut ||
                    this.TaskFailureAction != DTaskFailureAction ||
                    this.MaxTaskInstances != DMaxTaskInstances)
                {
                    this.PriorityPropertiesSpecified = true;
                    this.PriorityPropertiesInheritancePath = DPriorityPropertiesInheritancePath;
                }


                this.ErrorNotifyEmailToAddress = aml.GetStringDefault(PErrorNotifyEmailToAddress, DErrorNotifyEmailToAddress);
                this.ErrorNotifyEmailFromAddress = aml.GetStringDefault(PErrorNotifyEmailFromAddress, DErrorNotifyEmailFromAddress);
                this.ErrorRunTaskName = aml.GetStringDefault(PErrorRunTaskName, DErrorRunTaskName);

                // A non-empty recipient, sender or error task name is enough to mark the
                // error-notification group.
                if (this.ErrorNotifyEmailToAddress != DErrorNotifyEmailToAddress ||
                    this.ErrorNotifyEmailFromAddress != DErrorNotifyEmailFromAddress ||
                    this.ErrorRunTaskName != DErrorRunTaskName)
                {
                    this.ErrorNotificationPropertiesSpecified = true;
                    this.ErrorNotificationPropertiesInheritancePath = DErrorNotificationPropertiesInheritancePath;
                }

                this.IsolationOverride = aml.GetEnumDefault<aec.TaskIsolationOverrideType>(PIsolationOverride, DIsolationOverride);

                // Isolation is a one-value group, so any setting other than None marks it as
                // specified.
                if (this.IsolationOverride != DIsolationOverride)
                {
                    this.IsolationPropertiesSpecified = true;
                    this.IsolationPropertiesInheritancePath = DIsolationPropertiesInheritancePath;
                }
            }

            public void Save(IAmlWriter aml)
            {

            }

            /// <summary>
            /// Tagline attribute names read by Load(IAmlReader). They differ from the property
            /// names: Notes is read from DETAILS, Enabled from ACTIVE and PriorityWaitTimeOut from
            /// HOLD.
            /// </summary>
            private const string PId = "ID";
            private const string PName = "NAME";
            private const string PFilename = "FILENAME";
            private const string PLastRun = "LASTRUN";
            private const string PLastRunUTC = "LASTRUNUTC";
            private const string PLastRunResult = "LASTRUNRESULT";
            private const string PNotes = "DETAILS";
            private const string PEnabled = "ACTIVE";

            /// <summary>
            /// Run-as mode comes from RUNAS; logoff and locked behaviour come from LOGOFFACTION and
            /// WHENLOCKED.
            /// </summary>
            private const string POnLogged = "RUNAS";
            private const string POnLogoff = "LOGOFFACTION";
            private const string POnLocked = "WHENLOCKED";
            private const string PUseLogonDefault = "USELOGONDEFAULT";
            private const string PLogonUsername = "LOGONUSERNAME";
            private const string PLogonPassword = "LOGONPASSWORD";
            private const string PLogonDomain = "LOGONDOMAIN";
            private const string PRunAsElevated = "RUNASELEVATED";
            private const string PLogonPropertiesSpecified = "";
            private const string PLogonPropertiesInheritancePath = "";

            /// <summary>
            /// Concurrency limit type and instance count come from CONCURRENTTASKTYPE and
            /// NBCONCURRENTTASKS.
            /// </summary>
            private const string PConcurrencyType = "CONCURRENTTASKTYPE";
            private const string PPriorityAction = "PRIORITYACTION";
            private const string PPriorityWaitTimeOut = "HOLD";
            private const string PTaskFailureAction = "";
            private const string PMaxTaskInstances = "NBCONCURRENTTASKS";
            private const string PPriorityPropertiesSpecified = "";
            private const string PPriorityPropertiesInheritancePath = "";
            private const string PErrorNotifyEmailToAddress = "ONERROREMAILTO";
            private const string PErrorNotifyEmailFromAddress = "ONERROREMAILFROM";
            private const string PErrorRunTaskName = "ONERRORRUNTASKNAME";
            private const string PErrorNotificationPropertiesSpecified = "";
            private const string PErrorNotificationPropertiesInheritancePath = "";
            private const string PTaskExecutionSpeed = "";
            private const string PCanStopTask = "";
            private const string PExecutionPropertiesSpecified = "";
            private const string PExecutionPropertiesInheritancePath = "";
            private const string PIsolationOverride = "TASKISOLATION";
            private const string PIsolationPropertiesSpecified = "";
            private const string PIsolationPropertiesInheritancePath = "";

            /// <summary>
            /// The defaults do two jobs: they are the fallback when an attribute is missing, and
            /// the baseline the Specified checks compare against. Changing one changes both the
            /// value read and whether a task counts as customized.
            /// </summary>
            private const bool DEnabled = true;
            private const string DNotes = "";

            /// <summary>
            /// Logon defaults: run as the logged-on user, do not run at logoff, and run as the
            /// logged-on user when locked.
            /// </summary>
            private const LoggedOn DOnLogged = LoggedOn.LOGGEDONUSER;
            private const LoggedOff DOnLogoff = LoggedOff.DONTRUN;
            private const Locked DOnLocked = Locked.LOGGEDONUSER;
            private const bool DUseLogonDefault = true;
            private const string DLogonUsername = "";
            private const string DLogonPassword = "";
            private const string DLogonDomain = "";
            private const bool DRunAsElevated = false;
            private const bool DLogonPropertiesSpecified = false;
            private const string DLogonPropertiesInheritancePath = "";

            /// <summary>
            /// Scheduling defaults: concurrency limited by task count, wait on priority with a zero
            /// timeout, continue on failure, and one instance.
            /// </summary>
            private const aec.CountLimitationType DConcurrencyType = aec.CountLimitationType.ConcurrentTasks;
            private const aec.PriorityAction DPriorityAction = aec.PriorityAction.Wait;
            private const int DPriorityWaitTimeOut = 0;
            private const aec.TaskFailureAction DTaskFailureAction = aec.TaskFailureAction.Continue;
            private const int DMaxTaskInstances = 1;
            private const bool DPriorityPropertiesSpecified = false;
            private const string DPriorityPropertiesInheritancePath = "";
            private const string DErrorNotifyEmailToAddress = "";
            private const string DErrorNotifyEmailFromAddress = "";
            private const string DErrorRunTaskName = "";
            private const bool DErrorNotificationPropertiesSpecified = false;
            private const string DErrorNotificationPropertiesInheritancePath = "";
            private const int DTaskExecutionSpeed = 0;
            private const bool DCanStopTask = false;
            private const bool DExecutionPropertiesSpecified = false;
            private const string DExecutionPropertiesInheritancePath = "";
            /// <summary>
            /// With no isolation attribute, or with TASKISOLATION naming None, the isolation group
            /// stays unspecified.
            /// </summary>
            private const aec.TaskIsolationOverrideType DIsolationOverride = aec.TaskIsolationOverrideType.None;
            private const bool DIsolationPropertiesSpecified = false;
            private const string DIsolationPropertiesInheritancePath = "";
            #endregion
        }
        #endregion

        #region Conversion

        /// <summary>
        /// Parses element markup by string searching rather than with an XML parser. Each element
        /// records its tag name, its trimmed outer text and its inner text; its children are split
        /// out only when ChildNodes is first read. Attributes are not parsed here, and callers pass
        /// OuterXml to a tagline parser for them.
        /// </summary>
        protected class PseudoXmlElement
        {
            /// <summary>
            /// The start tag runs from the first '&lt;' to the first '&gt;'. The name runs from
            /// just after '&lt;' up to the earlier of the first space and that '&gt;'. Example:
            /// "&lt;TASK ID=\"1\"&gt;x&lt;/TASK&gt;" gives start tag "&lt;TASK ID=\"1\"&gt;", name
            /// "TASK" and inner text "x".
            /// </summary>
            public PseudoXmlElement(string PseudoXML)
            {
                m_PseudoXML = PseudoXML.Trim();

                bool HasClosingTag = false;
                bool HasChildrenNodes = true; // Default to has children
                int TagStartIndex = m_PseudoXML.IndexOf(TAGSTARTTOKEN);
                int TagEndIndex = m_PseudoXML.IndexOf(TAGENDTOKEN);
                // When the tag has no space, SpaceIndex falls back to the '>' position. When the
                // first space is past the '>', as in "<TASK>a b</TASK>", Math.Min still picks the
                // '>' and the name stays "TASK".
                int SpaceIndex = m_PseudoXML.IndexOf(" ", TagStartIndex);
                
                if (SpaceIndex == -1) 
                    SpaceIndex = TagEndIndex;

                if (SpaceIndex < TagEndIndex)
                    HasClosingTag = true;

                
                string XmlStartTag = m_PseudoXML.Substring(TagStartIndex, (TagEndIndex + 1) - TagStartIndex);
                m_Name = XmlStartTag.Substring(1, Math.Min(SpaceIndex, TagEndIndex) - 1);

                // The character just before '>' is checked; a '/' there marks a self-closing tag,
                // which gets no inner text.
                if (XmlStartTag[XmlStartTag.Length - 2] == '/')
                    HasChildrenNodes = false;
                else
                {
                    string EndTagToken = string.Format("</{0}>", m_Name);
                    // The inner text ends at the first "</name>" found in the whole string, so an
                    // inner element with the same name as this one ends it early. If the end tag
                    // is absent, IndexOf returns -1 and Substring throws.
                    int InnerXmlStartIndex = m_PseudoXML.IndexOf(XmlStartTag) + XmlStartTag.Length;
                    int InnerXmlEndIndex = m_PseudoXML.IndexOf(EndTagToken);
                    m_InnerPseudoXML = m_PseudoXML.Substring(InnerXmlStartIndex, InnerXmlEndIndex - InnerXmlStartIndex);
                }
            }
            /// <summary>
            /// Name and LocalName return the same text, including any prefix written in the tag.
            /// </summary>
            public string Name { get { return m_Name; } }
            public string LocalName { get { return m_Name; } }
            /// <summary>
            /// OuterXml is the trimmed input text as it was given, not rebuilt from the parsed
            /// parts.
            /// </summary>
            public string OuterXml { get { return m_PseudoXML; } }

            /// <summary>
            /// Children are parsed on first access and kept, so later reads return the same list.
            /// The list is assigned before ParseForChildren runs because that method adds into
            /// m_ChildNodes.
            /// </summary>
            public List<PseudoXmlElement> ChildNodes
            {
                get
                {
                    if (m_ChildNodes == null)
                    {
                        m_ChildNodes = new List<PseudoXmlElement>();
                        ParseForChildren();
                    }
                    return m_ChildNodes;
                }
            }

            private string m_Name = string.Empty;
            private string m_PseudoXML = string.Empty;
            private List<PseudoXmlElement> m_ChildNodes = null;
            private string m_InnerPseudoXML = string.Empty;

            /// <summary>
            /// Consumes the inner text from the front, one top-level element per pass, until
            /// nothing but whitespace is left. Each pass cuts out either a self-closing tag or a
            /// tag through its first matching end tag, makes a child from that slice, and trims
            /// what remains. Example: "&lt;A/&gt; &lt;B&gt;x&lt;/B&gt;" yields children A and B.
            /// Leftover text with no '&lt;' in it makes IndexOf with a start of -1 throw.
            /// </summary>
            private void ParseForChildren()
            {
                string WorkingXML = m_InnerPseudoXML;
                
                WorkingXML = WorkingXML.Trim();

                // Split the inner xml into its top level child elements
                while (WorkingXML != string.Empty)
                {
                    bool HasClosingTag = false;
                    bool HasChildrenNodes = true; // Default to has children
                    int TagStartIndex = WorkingXML.IndexOf(TAGSTARTTOKEN);
                    int TagEndIndex = WorkingXML.IndexOf(TAGENDTOKEN);
                    int SpaceIndex = WorkingXML.IndexOf(" ", TagStartIndex);

                    if (SpaceIndex == -1) 
                        SpaceIndex = TagEndIndex;
                    if (SpaceIndex < TagEndIndex) 
                        HasClosingTag = true;

                    
                    // Any text in front of the first '<' is skipped because slicing begins at
                    // TagStartIndex.
                    string XmlStartTag = WorkingXML.Substring(TagStartIndex, (TagEndIndex + 1) - TagStartIndex);
                    string TagLocalName = XmlStartTag.Substring(1, Math.Min(SpaceIndex, TagEndIndex) - 1);
                    PseudoXmlElement NewElement = null;

                    // Is the tag self contained?
                    if (XmlStartTag[XmlStartTag.Length - 2] == '/')
                    {
                        HasChildrenNodes = false;
                        NewElement = new PseudoXmlElement(XmlStartTag);
                        // The rest of the text resumes right after the self-closing tag.
                        WorkingXML = WorkingXML.Substring(WorkingXML.IndexOf(XmlStartTag) + XmlStartTag.Length);
                    }
                    else
                    {
                        string EndTagToken = string.Format("</{0}>", TagLocalName);
                        int InnerXmlStartIndex = WorkingXML.IndexOf(XmlStartTag) + XmlStartTag.Length;
                        // Same first-match rule as the constructor: a nested element with this
                        // element's name closes this child early.
                        int InnerXmlEndIndex = WorkingXML.IndexOf(EndTagToken);
                        string InnerPseudoXml = WorkingXML.Substring(InnerXmlStartIndex, InnerXmlEndIndex - InnerXmlStartIndex);
                        // The child's text spans its start tag through its end tag, so the child's
                        // own constructor can parse its name and inner text again.
                        string TaskPseudoXml = WorkingXML.Substring(TagStartIndex, (InnerXmlEndIndex + EndTagToken.Length) - TagStartIndex);
                        NewElement = new PseudoXmlElement(TaskPseudoXml);
                        // Everything through the end tag is dropped, and the next pass starts on
                        // the following sibling.
                        WorkingXML = WorkingXML.Substring(InnerXmlEndIndex + EndTagToken.Length);
                    }

                    WorkingXML = WorkingXML.Trim();

                    if (NewElement != null)
                        m_ChildNodes.Add(NewElement);
                }
            }

            /// <summary>
            /// Single-character markers passed to IndexOf; a '&lt;' or '&gt;' inside an attribute
            /// value would be taken as a tag boundary.
            /// </summary>
            private const string TAGSTARTTOKEN = "<";
            private const string TAGENDTOKEN = ">";
        }

        #endregion

        /// <summary>
        /// Imports an .ama archive. It extracts the archive, upgrades the listing and task files
        /// with ImportUtil.exe, and then builds the package through the .atl route with
        /// alreadyProcessed set, so task files are not upgraded a second time.
        /// </summary>
        protected static class Ama
        {
            #region Tokens

            /// <summary>
            /// Source name passed to the internal log for the progress messages written by the bulk
            /// upgrade workers.
            /// </summary>
            private const string EVENTLOGSOURCE = "AmlConversionManager";

            private const string LICENSE = "YOUR_IPWORKSZIP_RUNTIME_LICENSE";

            #endregion

            #region Exports

            /// <summary>
            /// Convenience overload that fills a new package and returns it.
            /// </summary>
            public static aec.PackageConstruct1100 ProcessAmaFile(string FilePath)
            {
                aec.PackageConstruct1100 Package = new aec.PackageConstruct1100();
                ProcessAmaFile(FilePath, Package);
                return Package;
            }

            /// <summary>
            /// Steps in order: extract into a new temp folder, upgrade the first .atl listing in
            /// place, read the listing's task binders to get file names, split them among worker
            /// tasks that each run ImportUtil.exe on a list file, and scan the output files for
            /// rows that need a password. Finally the listing is loaded into a package and its
            /// lists are copied onto thePackage. The extraction folder is removed at the end.
            /// </summary>
            public static void ProcessAmaFile(string FilePath, aec.PackageConstruct1100 thePackage)
            {
                // This placeholder is replaced by the package built from the listing near the end.
                aec.PackageConstruct1100 NewPackage = new aec.PackageConstruct1100();

                // A new GUID names the folder, so two imports running at once extract into
                // different folders.
                string ExtractedBackupFolder = Path.Combine(au.InfoManager.GetUsersTempPath(), Guid.NewGuid().ToString());


                // Create Extracted folder
                Directory.CreateDirectory(ExtractedBackupFolder);

                // Start unpacking
                bool Success = true;
                // The archive is scanned and then every entry matching "*" is extracted into
                // ExtractedBackupFolder.
                nsoftware.IPWorksZip.Zip myZip = new nsoftware.IPWorksZip.Zip(LICENSE);
                myZip.ArchiveFile = FilePath;
                myZip.ExtractToPath = ExtractedBackupFolder;
                myZip.Scan();
                myZip.Extract("*");

                // If we are to proceed forward
                if (Success)
                {
                    // Look for the exported task listing file
                    string[] TaskListingFiles = Directory.GetFiles(ExtractedBackupFolder, "*.atl");

                    // This should never happen, but check that we didn't 
                    // get files and foldered out without a task listing file
                    if (TaskListingFiles.Length > 0)
                    {
                        // If several .atl files were extracted, only the first one returned by
                        // GetFiles is used, and GetFiles does not promise any order.
                        string TaskListingsPathAndFilename = TaskListingFiles[0];

                        // Upgrade the ATL file so we can import it
                        AmlConversionManager.Atl.UpgradeAtlFormat(ExtractedBackupFolder, Path.GetFileName(TaskListingsPathAndFilename));

                        // Read in the listing of the tasks contained in the .ama backup
                        List<TaskBinder> ListOfTaskBinders = AmlConversionManager.Atl.ReadAtlFile(TaskListingsPathAndFilename);

                        // Time the bulk upgrade.
                        Stopwatch UnAmaStopWatch = new Stopwatch();
                        // The stopwatch covers only the parallel bulk upgrade.
                        UnAmaStopWatch.Start();

                        // Up to 30 tasks run on one worker. Above that, the count is the processor
                        // count minus one, but at least 1. Example: 8 processors and 100 tasks
                        // give 7 workers; a single processor gives Max(1, 0) = 1.
                        int ThreadCount = 1;
                        if (ListOfTaskBinders.Count > 30) ThreadCount = Math.Max(1, Environment.ProcessorCount - 1);

                        // Floor division can give 0. Example: 31 tasks with 63 workers gives
                        // RangeSize 0, so workers 0 to 61 get empty ranges and still run
                        // ImportUtil.exe on empty lists, while the last worker takes all 31 tasks.
                        int RangeSize = (int)Math.Floor((double)ListOfTaskBinders.Count / (double)ThreadCount);

                        string ExePath = au.InfoManager.GetExePath();
                        // The exe name is appended straight onto GetExePath's result with no
                        // Path.Combine, so that result must already end with a separator.
                        string ExePathAndFilename = ExePath + "ImportUtil.exe";

                        // Every worker task is kept here so that WaitAll can wait for all of them
                        // after the start loop ends.
                        List<System.Threading.Tasks.Task> ThreadStartTasks = new List<System.Threading.Tasks.Task>();
                        // Assigned only after all workers finish, just before the output files are
                        // split into columns.
                        string[] TextDelimeters;

                        // Each iteration of this loop starts a new thread.
                        for (int CurrentThread = 0; CurrentThread < ThreadCount; CurrentThread++)
                        {
                            // This Blocking Task acts like a sort of semaphore. To understand
                            // how it works, read on.
                            System.Threading.Tasks.Task BlockingTask = new System.Threading.Tasks.Task(() => { });
                            
                            // Wrap the above blocking task with a StartWrappingTask.  Now we can get
                            // a reference to the current task and we do not have to put the
                            // process start call in the body of the StartWrappingTask where it
                            // would be easy to miss.
                            System.Threading.Tasks.Task StartWrappingTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                // In C#, a for-loop variable is one variable shared by every
                                // closure made in the loop. The worker copies it here before the
                                // loop can increment it. BlockingTask.Start() comes only after
                                // this copy, and the loop waits on BlockingTask before moving on,
                                // so each worker sees its own index.
                                int CurrentThreadID = CurrentThread;

                                // The thread index has been captured, so the loop may go on
                                // to start the next thread.
                                BlockingTask.Start();



                                // Create the import input, and output file
                                string BulkUpgradeInput = Path.Combine(ExtractedBackupFolder, string.Format("BulkUpgradeInput{0}.txt", CurrentThreadID));
                                // Input and output file names carry the worker index. The result
                                // loop below rebuilds the output name from the same format, so
                                // both format strings must stay the same.
                                string BulkUpgradeOutput = Path.Combine(ExtractedBackupFolder, string.Format("BulkUpgradeOutput{0}.txt", CurrentThreadID));

                                // Write out the import input files as we should already have 
                                // all the task filenames from ATL file above.
                                StringBuilder InputList = new StringBuilder();

                                // Set the range of tasks for this thread
                                int RangeEnd = -1;
                                // Partitions the task list into contiguous ranges per worker.
                                // Every worker but the last takes RangeSize tasks; the last takes
                                // everything up to Count so the remainder from the floor division
                                // is not lost. Example: 100 tasks, 7 workers gives RangeSize 14;
                                // workers 0 to 5 take 0-13 through 70-83, worker 6 takes 84-99 (16
                                // tasks). RangeStart is the inclusive lower bound and RangeEnd the
                                // exclusive upper bound.
                                if (CurrentThreadID + 1 == ThreadCount)
                                    RangeEnd = ListOfTaskBinders.Count;
                                else
                                    RangeEnd = RangeSize * (CurrentThreadID + 1);
                                // Example with 40 tasks and 3 workers: RangeSize 13, so the ranges
                                // are 0-12, 13-25 and 26-39.
                                int RangeStart = RangeSize * CurrentThreadID;

                                // With RangeSize 0 and a worker other than the last, RangeStart
                                // equals RangeEnd and no line is written.
                                for (int i = RangeStart; i < (RangeEnd); i++)
                                {
                                    AmlConversionManager.TaskBinder TaskBinderToProcess = ListOfTaskBinders[i];
                                    // Each line is the extraction folder, a backslash and the
                                    // task's Filename from the listing, ending with "\n". This
                                    // assumes Filename is a path relative to the archive root.
                                    InputList.AppendFormat("{0}\\{1}\n", ExtractedBackupFolder, TaskBinderToProcess.Filename);
                                }

                                // The list file is written as UTF-8, and the output file is read
                                // back as UTF-8 below.
                                au.FileUtilities.WriteAllText(BulkUpgradeInput, InputList.ToString(), Encoding.UTF8);
                                // The log records the task count and the managed thread ID; that
                                // thread ID is not the worker index used in the file names.
                                au.StringManager.GuardedWriteToInternalLog(EVENTLOGSOURCE, string.Format("Start bulk upgrading {0} AML files on thread {1}.", (RangeEnd - RangeStart), Thread.CurrentThread.ManagedThreadId));

                                // Call the unamass for this bulk upgrade
                                StringBuilder Arguments = new StringBuilder();
                                // Both paths are quoted so a folder with spaces stays one argument
                                // each.
                                Arguments.AppendFormat("/f \"{0}\" /o \"{1}\" /nobackup", BulkUpgradeInput, BulkUpgradeOutput);
                                ProcessStartInfo startInfo = new ProcessStartInfo();
                                startInfo.FileName = ExePathAndFilename;
                                startInfo.Arguments = Arguments.ToString();
                                startInfo.UseShellExecute = false;
                                startInfo.CreateNoWindow = true;
                                Process process = new Process();
                                process.StartInfo = startInfo;
                                // WaitForExit holds this worker until ImportUtil.exe ends. Results
                                // come only from the output file, and the exit code is not read.
                                process.Start();
                                process.WaitForExit();
                                process.Dispose();

                                au.StringManager.GuardedWriteToInternalLog(EVENTLOGSOURCE, string.Format("Finished bulk upgrading AML files on thread {0}.", Thread.CurrentThread.ManagedThreadId));

                            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.PreferFairness, System.Threading.Tasks.TaskScheduler.Default);

                            // The task is recorded before the loop blocks on BlockingTask, so it
                            // is counted even if it is still running when WaitAll is reached.
                            ThreadStartTasks.Add(StartWrappingTask);
                            // Using a BlockingTask and StartWrappingTask wrapper task gives us the
                            // explicit "block before next iteration" behavior we needed.
                            BlockingTask.Wait();
                        }

                        // The start loop waited only for each worker to copy its index, so the
                        // workers run in parallel until this call joins them all.
                        System.Threading.Tasks.Task.WaitAll(ThreadStartTasks.ToArray());

                        UnAmaStopWatch.Stop();
                        // Output rows are tab-separated. RemoveEmptyEntries means two tabs in a
                        // row do not produce an empty column, which would shift the column
                        // positions.
                        TextDelimeters = new string[] { "\t" };

                        // Now we pickup each of the unamass output files and check the resuults
                        for (int i = 0; i < ThreadCount; i++)
                        {
                            // Worker i's output file is found by the same index that named it at
                            // start-up.
                            string BulkUpgradeOutput = Path.Combine(ExtractedBackupFolder, string.Format("BulkUpgradeOutput{0}.txt", i));
                            // A missing output file makes this read fail before any row is looked
                            // at.
                            string[] UnAmassOutputLines = au.FileUtilities.ReadAllLines(BulkUpgradeOutput, Encoding.UTF8);


                            // Go through the result lines of the unamass output
                            for (int z = 0; z < UnAmassOutputLines.Length; z++)
                            {
                                string ResultLine = UnAmassOutputLines[z];
                                // An empty output line splits into an empty array, and
                                // ColumnData[0] then throws.
                                string[] ColumnData = ResultLine.Split(TextDelimeters, StringSplitOptions.RemoveEmptyEntries);

                                // If we ran into a password protected file, ask for the password and upgrade it again.
                                if (ColumnData[0] == "5")
                                {
                                    // Column 1 of the row is the file passed to the second
                                    // ImportUtil.exe run.
                                    string Password = string.Empty;
                                    // This runs on the thread that called ProcessAmaFile, after
                                    // all workers have finished, and shows one modal dialog per
                                    // matching row.
                                    BelveNex.SMC.GUI.PasswordDialog FormToGetPassword = new BelveNex.SMC.GUI.PasswordDialog();

                                    FormToGetPassword.ShowDialog();

                                    // The dialog result is not checked; whatever Password holds
                                    // once the dialog closes is used.
                                    Password = FormToGetPassword.Password;

                                    // Call the unamass for this password protected file
                                    StringBuilder Arguments = new StringBuilder();
                                    // The password is quoted with QuoteArgument so that quotes,
                                    // backslashes and spaces inside it arrive at ImportUtil.exe as
                                    // one argument.
                                    Arguments.AppendFormat("\"{0}\" /p {1} /d", ColumnData[1], QuoteArgument(Password));
                                    ProcessStartInfo startInfo = new ProcessStartInfo();
                                    startInfo.FileName = ExePathAndFilename;
                                    startInfo.Arguments = Arguments.ToString();
                                    startInfo.UseShellExecute = false;
                                    startInfo.CreateNoWindow = true;
                                    Process process = new Process();
                                    process.StartInfo = startInfo;
                                    // Each password re-run finishes before the next output row is
                                    // read.
                                    process.Start();
                                    process.WaitForExit();
                                    process.Dispose();
                                }

                            }
                        }
                        // alreadyProcessed=true routes each TASK element through
                        // ProcessTASKElementFromAML, which skips a second upgrade of files the
                        // workers already upgraded.
                        NewPackage = AmlConversionManager.Atl.ProcessAtlFile(TaskListingsPathAndFilename, true);

                        // Since we can't assign the whole package object 
                        // (meaning it's a reference type), then we assign
                        // all the sub-properties.
                        thePackage.Folders = NewPackage.Folders;
                        // The package's list references are replaced, not merged, so anything
                        // thePackage held before this call is no longer reachable through it.
                        thePackage.TaskProperties = NewPackage.TaskProperties;
                        thePackage.Tasks = NewPackage.Tasks;
                        thePackage.Triggers = NewPackage.Triggers;
                        thePackage.WorkFlows = NewPackage.WorkFlows;
                    }
                    else
                    {
                        // Failure, no .atl file was found.
                    }
                    // The extraction folder is removed whether or not a listing was found.
                    Directory.Delete(ExtractedBackupFolder, true);
                }
                else
                {
                    // Failure to unpack AMA file
                }
            }

            /// <summary>
            /// Wraps a value in double quotes using the backslash rules of the Windows C runtime
            /// command-line parser. Backslashes before a quote are doubled and the quote is
            /// escaped, and trailing backslashes are doubled so the closing quote is not escaped.
            /// Null becomes "".
            /// </summary>
            private static string QuoteArgument(string value)
            {
                // (\\*)" matches a run of backslashes followed by a quote; $1$1\" doubles the run
                // and escapes the quote. Example: a\"b becomes a\\\"b.
                string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
                // Example: a value ending in one backslash, such as x\, becomes x\\, so the
                // closing quote added next still ends the argument.
                escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
                // Example: ab"c comes out as "ab\"c".
                return "\"" + escaped + "\"";
            }

            #endregion
        }
        /// <summary>
        /// Reads .atl listings, XML trees in which TASKFOLDER elements nest and TASK elements
        /// describe tasks. One pair of methods builds folders and task constructs into a package;
        /// the other only collects TaskBinders, which the .ama route uses to learn task file names.
        /// UpgradeAtlFormat rewrites a listing in place through ImportUtil.exe.
        /// </summary>
        protected static class Atl
        {
            #region Tokens

            /// <summary>
            /// Element names are compared after ToUpper, so "task" and "Task" match TASK_TAG too.
            /// </summary>
            private const string TASK_TAG = "TASK";
            private const string TASKFOLDER_TAG = "TASKFOLDER";
            private const string EVENTLOGSOURCE = "AmlConversionManager";

            #endregion

            #region Exports

            /// <summary>
            /// Convenience overload that fills a new package and returns it.
            /// </summary>
            public static aec.PackageConstruct1100 ProcessAtlFile(string FilePath, bool alreadyProcessed = false)
            {
                aec.PackageConstruct1100 Package = new aec.PackageConstruct1100();
                ProcessAtlFile(FilePath, Package, alreadyProcessed);
                return Package;
            }

            /// <summary>
            /// A missing file returns quietly, leaving the package untouched; malformed XML makes
            /// XmlDocument.Load throw. The directory of the listing, not the file name, is passed
            /// down for finding task files named in the listing.
            /// </summary>
            public static void ProcessAtlFile(string FilePath, aec.PackageConstruct1100 thePackage, bool alreadyProcessed = false)
            {
                if (!File.Exists(FilePath))
                    return;

                XmlDocument infodoc = new XmlDocument();
                infodoc.Load(FilePath);

                XmlElement TaskFolder = infodoc.DocumentElement;

                // Top-level folders and tasks get this fixed ID as ParentID. ProcessAmlFile uses
                // the same literal for single AML imports.
                ProcessAtlFolder(thePackage, TaskFolder, "{E893A7FD-2758-4315-9181-93F8728332E5}", au.StringManager.GetPath(FilePath), alreadyProcessed);
            }

            /// <summary>
            /// Walks the elements depth first, adding a folder before any of its contents, so a
            /// folder is always in thePackage.Folders before its children refer to it. The foreach
            /// casts each child node to XmlElement, so a comment or text node directly inside a
            /// folder throws InvalidCastException. Other element names are ignored.
            /// </summary>
            public static void ProcessAtlFolder(aec.PackageConstruct1100 thePackage, XmlElement ParentElement, string ParentID, string FilePath, bool alreadyProcessed = false)
            {
                foreach (XmlElement Element in ParentElement.ChildNodes)
                {
                    switch (Element.LocalName.ToUpper())
                    {
                        case TASK_TAG:
                            aec.TaskConstruct newtask = new aec.TaskConstruct();
                            // TaskProperties is created first because binder.Save inside
                            // ProcessTASKElement writes into it.
                            newtask.TaskProperties = new aec.TaskPropertiesConstruct();
                            // The flag picks only whether the referenced task file is upgraded
                            // before it is loaded: ATL upgrades it, AML does not.
                            if(alreadyProcessed)
                                AmlConversionManager.Aml.ProcessTASKElementFromAML(newtask, new PseudoXmlElement(Element.OuterXml), thePackage, FilePath);
                            else
                                AmlConversionManager.Aml.ProcessTASKElementFromATL(newtask, new PseudoXmlElement(Element.OuterXml), thePackage, FilePath);
                            
                            
                            // The task and its properties go into separate package lists. They
                            // stay linked only through the ParentID set two lines below.
                            thePackage.Tasks.Add(newtask);
                            thePackage.TaskProperties.Add(newtask.TaskProperties);

                            // ParentID is set after processing because the binder's Save does not
                            // write it.
                            newtask.ParentID = ParentID;
                            // This runs after ProcessTASKElement may have given the task a new ID,
                            // so the properties point at the ID that is kept.
                            newtask.TaskProperties.ParentID = newtask.ID;
                            // The properties object stays reachable only through
                            // thePackage.TaskProperties; Load(TaskConstruct) on this task would
                            // now fail.
                            newtask.TaskProperties = null;
                            break;

                        case TASKFOLDER_TAG:
                            aec.FolderConstruct newfolder = new aec.FolderConstruct();

                            // ID and NAME are read straight from the element's attributes; there
                            // is no tagline parsing for folders.
                            newfolder.ID = Element.GetAttribute("ID");
                            newfolder.Name = Element.GetAttribute("NAME");
                            newfolder.ParentID = ParentID;

                            #region Check duplicate ID's

                            // The flag marks an ID that is already taken in thePackage.Folders,
                            // not a new ID.
                            bool newFolderID = false;
                            foreach (aec.FolderConstruct item in thePackage.Folders)
                            {
                                if (item.ID == newfolder.ID)
                                {
                                    newFolderID = true;
                                    break;
                                }
                            }

                            // The new ID is assigned before the folder is added and before the
                            // recursion, so its children receive the new ID as their ParentID.
                            if (newFolderID)
                                newfolder.NewID();

                            #endregion

                            thePackage.Folders.Add(newfolder);

                            // The recursion passes the same package and flag down, so nested tasks
                            // follow the same route as top-level ones.
                            ProcessAtlFolder(thePackage, Element, newfolder.ID, FilePath, alreadyProcessed);
                            break;

                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// Convenience overload that returns the collected binders in a new list.
            /// </summary>
            public static List<TaskBinder> ReadAtlFile(string FilePath)
            {
                List<TaskBinder> Binders = new List<TaskBinder>();
                ReadAtlFile(FilePath, Binders);
                return Binders;
            }

            public static void ReadAtlFile(string FilePath, List<TaskBinder> theTaskBinders)
            {
                // A missing listing returns quietly, leaving the list empty.
                if (!File.Exists(FilePath))
                    return;

                XmlDocument infodoc = new XmlDocument();
                infodoc.Load(FilePath);

                XmlElement TaskFolder = infodoc.DocumentElement;

                ReadAtlFolder(theTaskBinders, TaskFolder, au.StringManager.GetPath(FilePath));
            }

            /// <summary>
            /// Collects one TaskBinder per TASK element in document order, descending into every
            /// TASKFOLDER. The .ama route splits this order into worker ranges. Unlike
            /// ProcessAtlFolder, this walk builds no folders and changes no IDs.
            /// </summary>
            public static void ReadAtlFolder(List<TaskBinder> TaskBinders, XmlElement ParentElement, string FilePath)
            {
                foreach (XmlElement Element in ParentElement.ChildNodes)
                {
                    switch (Element.LocalName.ToUpper())
                    {
                        case TASK_TAG:
                            AmlTagline aml = new AmlTagline();
                            // The whole TASK element's markup is handed to the tagline parser,
                            // which is then read as an IAmlReader.
                            aml.ParseAml(Element.OuterXml);

                            TaskBinder binder = new TaskBinder();
                            // Only Load(IAmlReader) runs here; the binder is never saved to a
                            // construct on this path.
                            binder.Load(aml);

                            TaskBinders.Add(binder);
                            break;

                        case TASKFOLDER_TAG:
                            ReadAtlFolder(TaskBinders, Element, FilePath);
                            break;
                    }
                }
            }

            /// <summary>
            /// Runs ImportUtil.exe with the same file as input and as /o output, so the listing is
            /// rewritten in place, and returns the process exit code. Inside this method Path names
            /// the string parameter, so System.IO.Path would need to be written out in full here.
            /// </summary>
            public static int UpgradeAtlFormat(string Path, string Filename)
            {
                string ExePath = au.InfoManager.GetExePath();
                string ExePathAndFilename = ExePath + "ImportUtil.exe";

                // Example: a folder path ending in "...\abc" becomes "...\abc\", and adding
                // "list.atl" then gives a complete path.
                if (!Path.EndsWith("\\"))
                    Path += "\\";

                StringBuilder Arguments = new StringBuilder();
                // {0}{1} is used twice, so the input and output paths are the same string.
                Arguments.AppendFormat("\"{0}{1}\" /o \"{0}{1}\"", Path, Filename);

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = ExePathAndFilename;
                startInfo.Arguments = Arguments.ToString();
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                Process p = new Process();
                p.StartInfo = startInfo;

                p.Start();
                p.WaitForExit();
                // ExitCode is read before Dispose, because after Dispose the process information
                // can no longer be read.
                int ReturnValue = p.ExitCode;
                p.Dispose();

                return ReturnValue;
            }

            #endregion
        }
        /// <summary>
        /// Handles single AML task files and the conversion shared with the listing route. A task
        /// becomes a TaskConstruct via TaskBinder, and its triggers become trigger constructs.
        /// Those triggers are wired into one workflow that links each trigger to a single task
        /// item.
        /// </summary>
        protected static class Aml
        {
            #region Tokens

            /// <summary>
            /// Trigger tag constants are compared against upper-cased tagline IDs or element names,
            /// so the lists in the two switch statements below must match these spellings.
            /// </summary>
            private const string AMMANAGEDTASKFILE_TAG = "AMMANAGEDTASKFILE";
            private const string TASK_TAG = "TASK";
            private const string AMTASK_TAG = "AMTASK";
            private const string AMPROCESSTRIGGER_TAG = "AMPROCESSTRIGGER";
            private const string AMKEYTRIGGER_TAG = "AMKEYTRIGGER";
            private const string AMSCHEDULETRIGGER_TAG = "AMSCHEDULETRIGGER";
            private const string AMEVENTLOGTRIGGER_TAG = "AMEVENTLOGTRIGGER";
            private const string AMFILETRIGGER_TAG = "AMFILETRIGGER";
            private const string AMIDLETRIGGER_TAG = "AMIDLETRIGGER";
            private const string AMLOGONTRIGGER_TAG = "AMLOGONTRIGGER";
            private const string AMSTARTUPTRIGGER_TAG = "AMSTARTUPTRIGGER";
            private const string AMPERFORMANCETRIGGER_TAG = "AMPERFORMANCETRIGGER";
            private const string AMSERVICETRIGGER_TAG = "AMSERVICETRIGGER";
            private const string AMSNMPTRIGGER_TAG = "AMSNMPTRIGGER";
            private const string AMSNMPTRAPTRIGGER_TAG = "AMSNMPTRAPTRIGGER";
            private const string AMWINDOWTRIGGER_TAG = "AMWINDOWTRIGGER";
            private const string AMWMITRIGGER_TAG = "AMWMITRIGGER";
            private const string AMDATABASETRIGGER_TAG = "AMDATABASETRIGGER";
            private const string AMSHAREPOINTTRIGGER_TAG = "AMSHAREPOINTTRIGGER";
            private const string AMEMAILTRIGGER_TAG = "AMEMAILTRIGGER";
            private const string EVENTLOGSOURCE = "AmlConversionManager";


            #endregion

            #region Exports

            /// <summary>
            /// Overload for callers that do not need the conversion result.
            /// </summary>
            public static aec.PackageConstruct1100 ProcessAmlFile(string FilePath)
            {
                aei.AML3ConversionResult theReturnValue;
                return ProcessAmlFile(FilePath, out theReturnValue);
            }

            /// <summary>
            /// Fills a new package; the result comes back through the out parameter.
            /// </summary>
            public static aec.PackageConstruct1100 ProcessAmlFile(string FilePath, out aei.AML3ConversionResult Result)
            {
                aec.PackageConstruct1100 Package = new aec.PackageConstruct1100();
                ProcessAmlFile(FilePath, Package, out Result);
                return Package;
            }

            /// <summary>
            /// Copies the file into a new temp folder, upgrades the copy so the source file is
            /// never changed, and reads it with the task serializer. It then fills in missing
            /// managed properties and appends one task construct to thePackage. Result is NotExist
            /// for a missing file, stays Failure when the folder or copy cannot be made, and
            /// otherwise is the upgrade result. Only Success adds a task.
            /// </summary>
            public static void ProcessAmlFile(string FilePath, aec.PackageConstruct1100 thePackage, out aei.AML3ConversionResult Result)
            {
                Result = aei.AML3ConversionResult.Failure;

                // Verify our AML file exists
                if (!File.Exists(FilePath))
                {
                    Result = aei.AML3ConversionResult.NotExist;
                    return;
                }
                else
                {
                    // Looping until we find a temp sub folder that doesn't exist
                    string TempPath = au.InfoManager.GetUsersTempPath();
                    // Same folder-naming scheme as UpgradeTasksInPackage: "0" first, then
                    // "[ticks]" until the name is free.
                    string DateTicks = "0";
                    while (Directory.Exists(TempPath + DateTicks))
                        DateTicks = string.Format("[{0}]", DateTime.Now.Ticks.ToString());

                    // Change the temp path to UserID\TEMP\TIMETICKS
                    TempPath += DateTicks;

                    // Attempt the creation of the temporary folder
                    int RetryCount = 10;
                    // Up to ten attempts, 500 ms apart; every exception is treated alike.
                    int CurrentTry = 0;
                    while (CurrentTry < RetryCount)
                    {
                        try { Directory.CreateDirectory(TempPath); }
                        catch (Exception) { CurrentTry++; Thread.Sleep(500); continue; }
                        break;
                    }

                    // Returning here leaves Result at Failure.
                    if (CurrentTry >= RetryCount)
                        return;

                    // Copy the file into the temporary directory
                    CurrentTry = 0;
                    // The copy keeps the original file name. File.Copy without overwrite would
                    // throw if the target existed, but the folder was just created.
                    string TempFilePath = Path.Combine(TempPath, Path.GetFileName(FilePath));
                    while (CurrentTry < RetryCount)
                    {
                        try { File.Copy(FilePath, TempFilePath); }
                        catch (Exception) { CurrentTry++; Thread.Sleep(500); continue; }
                        break;
                    }

                    // Returning here also leaves Result at Failure.
                    if (CurrentTry >= RetryCount)
                        return;

                    // Switch the path to the new file path
                    // so we can upgrade it and process it.
                    FilePath = TempFilePath;

                    // Upgrade the AML format to latest format
                    Result = UpgradeAmlFormat(Path.Combine(TempPath, Path.GetFileName(FilePath)));

                    // Verify that it processed okay
                    if (Result == BelveNex.Importing.AML3ConversionResult.Success)
                    {
                        // Load in the task file
                        System.Uri ItemUri = new Uri(FilePath);
                        // Stays null only if Read does not return a task.
                        tmpl.Task theTask = null;

                        using (tsr.ITaskReader Reader = tsr.TaskSerializer.DefaultReader)
                        {
                            theTask = Reader.Read(ItemUri, null, false);
                        }

                        // Verify the managed task properties are present
                        if (!theTask.HasManagedTaskProperties)
                            theTask.CreateManagedTaskProperties();

                        // Verify that the managed task properties have a task file link
                        if (string.IsNullOrEmpty(theTask.ManagedTaskProperties.TaskFile))
                            theTask.ManagedTaskProperties.TaskFile = FilePath;

                        // Verify that there is a name
                        if (string.IsNullOrEmpty(theTask.ManagedTaskProperties.Name))
                            theTask.ManagedTaskProperties.Name = System.IO.Path.GetFileNameWithoutExtension(FilePath);


                        // Convert the task from the managed task properties to aec structures
                        var TaskConstruct = new aec.TaskConstruct();

                        // The parent is set both before and after ProcessBelvenexTask. The binder
                        // there copies properties onto the construct, and the second assignment
                        // makes sure this fixed root parent is the one that remains.
                        TaskConstruct.ParentID = "{E893A7FD-2758-4315-9181-93F8728332E5}";

                        // The duplicate-ID check runs before ProcessBelvenexTask copies the task's
                        // own ID onto the construct. So it compares against the construct's
                        // initial ID, not the ID from the file.
                        bool newID = false;
                        foreach (aec.TaskConstruct item in thePackage.Tasks)
                        {
                            if (item.ID == TaskConstruct.ID)
                            {
                                newID = true;
                                break;
                            }
                        }

                        if (newID)
                            TaskConstruct.NewID();

                        // The task is added before ProcessBelvenexTask fills it, so a trigger or
                        // workflow created there sees the task already in the package.
                        thePackage.Tasks.Add(TaskConstruct);

                        // The properties object is both stored in the package list and left on the
                        // task, so binder.Save writes into the same object the package holds.
                        // Unlike the listing route, it is not detached and its ParentID is not set
                        // here.
                        TaskConstruct.TaskProperties = new aec.TaskPropertiesConstruct();
                        thePackage.TaskProperties.Add(TaskConstruct.TaskProperties);

                        // FilePath now points at the temp copy, so the folder passed on is the
                        // temp folder. With "AML" as the source type, the referenced-file branch
                        // in ProcessBelvenexTask is skipped.
                        ProcessBelvenexTask("AML", TaskConstruct, theTask, thePackage, au.StringManager.GetPath(FilePath));

                        TaskConstruct.ParentID = "{E893A7FD-2758-4315-9181-93F8728332E5}";
                    }

                    // The per-import temp folder goes with the upgraded copy, also when the
                    // upgrade failed.
                    Directory.Delete(TempPath, true);
                }
            }

            /// <summary>
            /// The ATL route upgrades the task file a listing refers to before loading it.
            /// </summary>
            public static void ProcessTASKElementFromATL(aec.TaskConstruct theTask, PseudoXmlElement theTaskElement, aec.PackageConstruct1100 thePackage, string FilePath)
            {
                ProcessTASKElement("ATL", theTask, theTaskElement, thePackage, FilePath);
            }

            /// <summary>
            /// The AML route loads the referenced task file without upgrading it first.
            /// </summary>
            public static void ProcessTASKElementFromAML(aec.TaskConstruct theTask, PseudoXmlElement theTaskElement, aec.PackageConstruct1100 thePackage, string FilePath)
            {
                ProcessTASKElement("AML", theTask, theTaskElement, thePackage, FilePath);
            }

            /// <summary>
            /// Copies the task's managed properties onto the construct and, for ATL, takes the AML
            /// of the task file the binder names. It then turns each trigger string in
            /// ManagedTaskProperties.Triggers into a trigger construct wired into one workflow. At
            /// the end the construct's AML is set by serializing theTask, which replaces any AML
            /// copied in the ATL branch.
            /// </summary>
            public static void ProcessBelvenexTask(string SourceFileType, aec.TaskConstruct theTaskConstruct, BelveNex.Tasks.Task theTask, aec.PackageConstruct1100 thePackage, string FilePath)
            {
                TaskBinder binder = new TaskBinder();
                binder.Load(theTask);
                // Save needs theTaskConstruct.TaskProperties set; ProcessAmlFile assigns it before
                // calling.
                binder.Save(theTaskConstruct);

                if (SourceFileType.ToUpper() == "ATL")
                {
                    // Load(tmpl.Task) does not set Filename, so this is whatever the binder's
                    // store holds under that key.
                    string TaskFilename = binder.Filename;
                    // If the stored path is not found, the file name alone is tried in FilePath.
                    // The two are joined by plain concatenation, so FilePath must end with a
                    // separator. Example: ".../old/a.aml" is missing, so "<FilePath>a.aml" is
                    // tried.
                    if (!File.Exists(TaskFilename))
                        if (File.Exists(FilePath + au.StringManager.GetFilename(binder.Filename)))
                            TaskFilename = FilePath + au.StringManager.GetFilename(binder.Filename);

                    if(File.Exists(TaskFilename))
                    {
                        // The referenced file is upgraded where it lies, and ProcessAmlFile then
                        // upgrades its own temp copy again.
                        UpgradeAmlFormat(TaskFilename);

                        // The file is loaded into a throwaway package. Triggers and workflows made
                        // there are dropped with it.
                        PackageConstruct1100 TaskPackageConstruct = ProcessAmlFile(TaskFilename);
                        // AML is taken only when exactly one task came back; a failed load leaves
                        // zero tasks, and the construct's AML is then left as it was.
                        if (TaskPackageConstruct.Tasks.Count == 1)
                        {
                            TaskConstruct SubTask = TaskPackageConstruct.Tasks[0];
                            theTaskConstruct.AML = SubTask.AML;
                            // The sub-task's reference is cleared and the list emptied, so this
                            // construct is the only holder of the AML kept here.
                            SubTask.AML = null;
                            TaskPackageConstruct.Tasks.Clear();
                            TaskPackageConstruct = null;
                        }
                    }
                }

                // convert the triggers collection
                WorkFlowConstruct NewWorkFlow = null;
                // Holds the ID of the workflow's task item; every link made below points to it.
                string NextWorkflowID = string.Empty;
                int TriggerCounter = 0;

                // Each string is the markup of one trigger; a task with no triggers gets no
                // workflow.
                foreach (string item in theTask.ManagedTaskProperties.Triggers)
                {
                    // Create the work flow.
                    TriggerCounter++;

                    // The workflow is made on the first trigger only, so all of a task's triggers
                    // share one workflow named after the task.
                    if (NewWorkFlow == null)
                    {
                        NewWorkFlow = new WorkFlowConstruct();
                        NewWorkFlow.Name = theTaskConstruct.Name;
                        NewWorkFlow.ParentID = "{589D12C2-1282-4466-B7E3-FE547509AF31}";
                        thePackage.WorkFlows.Add(NewWorkFlow);
                    }

                    #region TaskConstruct

                    // The task item is added once, while the new workflow has no items, so the
                    // first trigger creates it.
                    if (NewWorkFlow.Items.Count == 0)
                    {
                        WorkFlowItemConstruct TaskFlow = new WorkFlowItemConstruct();
                        TaskFlow.AgentID = "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}";
                        TaskFlow.ConstructID = theTaskConstruct.ID;
                        TaskFlow.ConstructType = ConstructType.TaskConstruct;
                        TaskFlow.Name = theTaskConstruct.Name;
                        TaskFlow.WorkflowID = NewWorkFlow.ID;
                        // Example with Height 40 and Width 100: X = 80 + 500 = 580 and Y = 80 +
                        // 100 = 180, to the right of the trigger column.
                        TaskFlow.X = (TaskFlow.Height * 2f) + (TaskFlow.Width * 5f);
                        TaskFlow.Y = (TaskFlow.Height * 2f) + (TaskFlow.Height * 2.5f);

                        NewWorkFlow.Items.Add(TaskFlow);

                        NextWorkflowID = TaskFlow.ID;
                    }

                    #endregion

                    #region TriggerConstruct

                    TriggerConstruct theTrigger = null;
                    GenericBinder theTriggerBinder = null;
                    // This parse is used only to read the Id that chooses the trigger type.
                    AmlTagline SubTriggerAML = new AmlTagline();
                    SubTriggerAML.ParseAml(item);
                    
                    // LOGON and STARTUP both map to a startup trigger, and SNMP and SNMPTRAP both
                    // map to an SNMP trigger. An Id not listed leaves theTrigger null, and the
                    // Name assignment below then throws NullReferenceException.
                    switch (SubTriggerAML.Id.ToUpper())
                    {
                        case AMPROCESSTRIGGER_TAG:
                            theTrigger = new ProcessTriggerConstruct();
                            theTriggerBinder = new tstb.ProcessBinder();
                            break;
                        
                        case AMKEYTRIGGER_TAG:
                            theTrigger = new KeyTriggerConstruct();
                            theTriggerBinder = new tstb.KeyEventBinder();
                            break;
                        
                        case AMSCHEDULETRIGGER_TAG:
                            theTrigger = new ScheduleTriggerConstruct();
                            theTriggerBinder = new tstb.ScheduleBinder();
                            break;
                        
                        case AMEVENTLOGTRIGGER_TAG:
                            theTrigger = new EventLogTriggerConstruct();
                            theTriggerBinder = new tstb.EventLogBinder();
                            break;
                        
                        case AMFILETRIGGER_TAG:
                            theTrigger = new FileTriggerConstruct();
                            theTriggerBinder = new tstb.FileBinder();
                            break;
                        
                        case AMIDLETRIGGER_TAG:
                            theTrigger = new IdleTriggerConstruct();
                            theTriggerBinder = new tstb.IdleBinder();
                            break;
                        
                        case AMLOGONTRIGGER_TAG:
                        case AMSTARTUPTRIGGER_TAG:
                            theTrigger = new StartupTriggerConstruct();
                            theTriggerBinder = new tstb.StartupBinder();
                            break;
                        
                        case AMPERFORMANCETRIGGER_TAG:
                            theTrigger = new PerformanceTriggerConstruct();
                            theTriggerBinder = new tstb.PerformanceBinder();
                            break;
                        
                        case AMSERVICETRIGGER_TAG:
                            theTrigger = new ServiceTriggerConstruct();
                            theTriggerBinder = new tstb.ServiceBinder();
                            break;
                        
                        case AMSNMPTRIGGER_TAG:
                        case AMSNMPTRAPTRIGGER_TAG:
                            theTrigger = new SNMPTriggerConstruct();
                            theTriggerBinder = new tstb.SNMPBinder();
                            break;
                        
                        case AMWINDOWTRIGGER_TAG:
                            theTrigger = new WindowTriggerConstruct();
                            theTriggerBinder = new tstb.WindowBinder();
                            break;
                        
                        case AMWMITRIGGER_TAG:
                            theTrigger = new WMITriggerConstruct();
                            theTriggerBinder = new tstb.WMIBinder();
                            break;

                        case AMDATABASETRIGGER_TAG:
                            theTrigger = new DatabaseTriggerConstruct();
                            theTriggerBinder = new tstb.DatabaseBinder();
                            break;

                        case AMSHAREPOINTTRIGGER_TAG:
                            theTrigger = new SharePointTriggerConstruct();
                            theTriggerBinder = new tstb.SharePointBinder();
                            break;

                        case AMEMAILTRIGGER_TAG:
                            theTrigger = new EmailTriggerConstruct();
                            theTriggerBinder = new temb.EmailBinder();
                            break;
                    }

                    // Naming the first trigger the name of the task with no number, then
                    // for each additional trigger assign the task name with a numeral 
                    // appended for uniqueness
                    if (TriggerCounter == 1)
                        theTrigger.Name = theTaskConstruct.Name;
                    else
                        theTrigger.Name = string.Format("{0} ({1})", theTaskConstruct.Name, (TriggerCounter - 1));
                    // Every trigger gets this fixed ParentID, whatever task it came from.
                    theTrigger.ParentID = "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}";

                    SubTriggerAML = new AmlTagline();
                    // The binder reads from a second tagline parsed from the same string.
                    SubTriggerAML.ParseAml(item);
                    // Suite is set before Load and Save so both calls run under the same edition
                    // setting.
                    theTriggerBinder.Suite = HostSuite.EnterpriseEdition;
                    theTriggerBinder.Load(SubTriggerAML);
                    // Save can overwrite the trigger's ID with the one from the markup, so the
                    // duplicate check below has to come after it.
                    theTriggerBinder.Save(theTrigger);

                    // A taken ID is replaced before the workflow trigger copies it into
                    // ConstructID, so every reference uses the ID that is kept.
                    bool newID = false;
                    foreach (aec.TriggerConstruct existingTrigger in thePackage.Triggers)
                    {
                        if (existingTrigger.ID == theTrigger.ID)
                        {
                            newID = true;
                            break;
                        }
                    }

                    if (newID)
                        theTrigger.NewID();


                    // The trigger joins the package before its workflow node is made, so later
                    // triggers in this loop are checked against it too.
                    thePackage.Triggers.Add(theTrigger);

                    #endregion

                    // Create a work flow trigger for each work flow
                    WorkFlowTriggerConstruct theWorkFlowTrigger = new WorkFlowTriggerConstruct();
                    // Same agent ID as the task item, so trigger and task nodes in one workflow
                    // carry the same AgentID.
                    theWorkFlowTrigger.AgentID = "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}";
                    theWorkFlowTrigger.ConstructID = theTrigger.ID;
                    theWorkFlowTrigger.ConstructType = ConstructType.TriggerConstruct;
                    theWorkFlowTrigger.TriggerType = theTrigger.TriggerType;
                    theWorkFlowTrigger.Name = theTrigger.Name;
                    theWorkFlowTrigger.WorkflowID = NewWorkFlow.ID;
                    
                    theWorkFlowTrigger.X = theWorkFlowTrigger.Height * 2f;
                    // Triggers stack in one column spaced 3 × Height apart. With Height 40, the
                    // first is at Y 120 and the second at Y 240.
                    theWorkFlowTrigger.Y = TriggerCounter * (theWorkFlowTrigger.Height * 3f);

                    NewWorkFlow.Triggers.Add(theWorkFlowTrigger);

                    // The link starts at the trigger's right edge, half its height down. With
                    // Height 40 and Width 100, the first trigger's source is (180, 140).
                    float SourceX = (theWorkFlowTrigger.Height * 2f) + theWorkFlowTrigger.Width;
                    float SourceY = (TriggerCounter * (theWorkFlowTrigger.Height * 3f)) + (theWorkFlowTrigger.Height / 2f);

                    // The destination repeats the task item's X and Y formulas plus half a height,
                    // using the trigger's size. With Height 40 and Width 100 it is (580, 200).
                    float DestinationX = (theWorkFlowTrigger.Height * 2f) + (theWorkFlowTrigger.Width * 5f);
                    float DestinationY = (theWorkFlowTrigger.Height * 2f) + (theWorkFlowTrigger.Height * 2.5f) + (theWorkFlowTrigger.Height / 2f);

                    WorkFlowLinkConstruct LinkConstruct = new WorkFlowLinkConstruct();
                    LinkConstruct.SourceID = theWorkFlowTrigger.ID;
                    LinkConstruct.SourcePoint = new System.Drawing.PointF(SourceX, SourceY);
                    // Every link in this workflow targets the one task item recorded when the
                    // workflow was created.
                    LinkConstruct.DestinationID = NextWorkflowID;
                    LinkConstruct.DestinationPoint = new System.Drawing.PointF(DestinationX, DestinationY);
                    LinkConstruct.LinkType = LinkType.NormalLink;
                    LinkConstruct.WorkflowID = NewWorkFlow.ID;
                    
                    NewWorkFlow.Links.Add(LinkConstruct);
                }
                using (tsr.ITaskWriter Writer = tsr.TaskSerializer.DefaultWriter)
                {
                    // The serialized text comes from theTask as read, including the managed
                    // properties added in ProcessAmlFile.
                    theTaskConstruct.AML = Writer.Serialize(theTask);
                }
            }

            /// <summary>
            /// Parses a TASK element's attributes into a TaskBinder and saves them onto theTask,
            /// gives it a new ID if that ID is already in the package, and takes the AML of the
            /// task file it names. Each trigger element found two levels down becomes a trigger
            /// construct in one workflow, laid out as in ProcessBelvenexTask. The caller adds
            /// theTask to the package afterwards.
            /// </summary>
            public static void ProcessTASKElement(string SourceFileType, aec.TaskConstruct theTask, PseudoXmlElement theTaskElement, aec.PackageConstruct1100 thePackage, string FilePath)
            {
                // Read the task element from AM3 into the task binder.
                AmlTagline aml = new AmlTagline();
                // The element's full outer text, children included, goes to the tagline parser.
                aml.ParseAml(theTaskElement.OuterXml);

                TaskBinder binder = new TaskBinder();
                binder.Load(aml);
                // theTask.TaskProperties must be set before this; ProcessAtlFolder creates it just
                // before calling.
                binder.Save(theTask);

                #region Check duplicate ID's

                // A task whose ID is already in the package gets a new ID before its workflow item
                // is made, so every task ID in the package stays unique and the item points to
                // this task.
                bool newTaskID = false;
                foreach (aec.TaskConstruct item in thePackage.Tasks)
                {
                    if (item.ID == theTask.ID)
                    {
                        newTaskID = true;
                        break;
                    }
                }

                if (newTaskID)
                    theTask.NewID();

                #endregion

                // Same lookup as in ProcessBelvenexTask: the stored path first, then the bare file
                // name inside FilePath.
                string TaskFilename = binder.Filename;
                if (!File.Exists(TaskFilename))
                    if (File.Exists(FilePath + au.StringManager.GetFilename(binder.Filename)))
                        TaskFilename = FilePath + au.StringManager.GetFilename(binder.Filename);


                if (File.Exists(TaskFilename))
                {
                    // Only the ATL route upgrades the file in place; on the .ama route the workers
                    // have already upgraded it.
                    if (SourceFileType.ToUpper() == "ATL")
                    {
                        UpgradeAmlFormat(TaskFilename);
                    }

                    // ProcessAmlFile works on a temp copy and fills a throwaway package.
                    PackageConstruct1100 TaskPackageConstruct = ProcessAmlFile(TaskFilename);
                    // With any count but one, theTask keeps no AML from the file.
                    if (TaskPackageConstruct.Tasks.Count == 1)
                    {
                        TaskConstruct SubTask = TaskPackageConstruct.Tasks[0];
                        theTask.AML = SubTask.AML;
                        SubTask.AML = null;
                        TaskPackageConstruct.Tasks.Clear();
                        TaskPackageConstruct = null;

                    }
                }

                // convert the triggers collection
                WorkFlowConstruct NewWorkFlow = null;
                // Target ID for every link in this task's workflow.
                string NextWorkflowID = string.Empty;
                int TriggerCounter = 0;

                // Each child of the TASK element is treated as a container, and each of its
                // children as one trigger. For example, a TASK holding one container with two
                // trigger elements yields two triggers.
                foreach (PseudoXmlElement ChildNode in theTaskElement.ChildNodes)
                {
                    foreach (PseudoXmlElement TriggersChildNode in ChildNode.ChildNodes)
                    {
                        // Create the work flow.
                        TriggerCounter++;

                        // One workflow per task, created on the first trigger and named after the
                        // task.
                        if (NewWorkFlow == null)
                        {
                            NewWorkFlow = new WorkFlowConstruct();
                            NewWorkFlow.Name = theTask.Name;
                            NewWorkFlow.ParentID = "{589D12C2-1282-4466-B7E3-FE547509AF31}";
                            thePackage.WorkFlows.Add(NewWorkFlow);
                        }

                        #region TaskConstruct

                        // The task item is added once, with the same position formula as in
                        // ProcessBelvenexTask.
                        if (NewWorkFlow.Items.Count == 0)
                        {
                            WorkFlowItemConstruct TaskFlow = new WorkFlowItemConstruct();
                            TaskFlow.AgentID = "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}";
                            TaskFlow.ConstructID = theTask.ID;
                            TaskFlow.ConstructType = ConstructType.TaskConstruct;
                            TaskFlow.Name = theTask.Name;
                            TaskFlow.WorkflowID = NewWorkFlow.ID;
                            TaskFlow.X = (TaskFlow.Height * 2f) + (TaskFlow.Width * 5f);
                            TaskFlow.Y = (TaskFlow.Height * 2f) + (TaskFlow.Height * 2.5f);

                            NewWorkFlow.Items.Add(TaskFlow);

                            NextWorkflowID = TaskFlow.ID;
                        }

                        #endregion

                        #region TriggerConstruct

                        TriggerConstruct theTrigger = null;
                        GenericBinder theTriggerBinder = null;

                        // An unlisted tag leaves theTrigger null, and the Name assignment below
                        // then throws.
                        switch (TriggersChildNode.LocalName.ToUpper())
                        {
                            case AMPROCESSTRIGGER_TAG:
                                theTrigger = new ProcessTriggerConstruct();
                                theTriggerBinder = new tstb.ProcessBinder();
                                break;

                            case AMKEYTRIGGER_TAG:
                                theTrigger = new KeyTriggerConstruct();
                                theTriggerBinder = new tstb.KeyEventBinder();
                                break;

                            case AMSCHEDULETRIGGER_TAG:
                                theTrigger = new ScheduleTriggerConstruct();
                                theTriggerBinder = new tstb.ScheduleBinder();
                                break;

                            case AMEVENTLOGTRIGGER_TAG:
                                theTrigger = new EventLogTriggerConstruct();
                                theTriggerBinder = new tstb.EventLogBinder();
                                break;

                            case AMFILETRIGGER_TAG:
                                theTrigger = new FileTriggerConstruct();
                                theTriggerBinder = new tstb.FileBinder();
                                break;

                            case AMIDLETRIGGER_TAG:
                                theTrigger = new IdleTriggerConstruct();
                                theTriggerBinder = new tstb.IdleBinder();
                                break;

                            case AMLOGONTRIGGER_TAG:
                            case AMSTARTUPTRIGGER_TAG:
                                theTrigger = new StartupTriggerConstruct();
                                theTriggerBinder = new tstb.StartupBinder();
                                break;

                            case AMPERFORMANCETRIGGER_TAG:
                                theTrigger = new PerformanceTriggerConstruct();
                                theTriggerBinder = new tstb.PerformanceBinder();
                                break;

                            case AMSERVICETRIGGER_TAG:
                                theTrigger = new ServiceTriggerConstruct();
                                theTriggerBinder = new tstb.ServiceBinder();
                                break;

                            case AMSNMPTRIGGER_TAG:
                            case AMSNMPTRAPTRIGGER_TAG:
                                theTrigger = new SNMPTriggerConstruct();
                                theTriggerBinder = new tstb.SNMPBinder();
                                break;

                            case AMWINDOWTRIGGER_TAG:
                                theTrigger = new WindowTriggerConstruct();
                                theTriggerBinder = new tstb.WindowBinder();
                                break;

                            case AMWMITRIGGER_TAG:
                                theTrigger = new WMITriggerConstruct();
                                theTriggerBinder = new tstb.WMIBinder();
                                break;

                            case AMDATABASETRIGGER_TAG:
                                theTrigger = new DatabaseTriggerConstruct();
                                theTriggerBinder = new tstb.DatabaseBinder();
                                break;

                            case AMSHAREPOINTTRIGGER_TAG:
                                theTrigger = new SharePointTriggerConstruct();
                                theTriggerBinder = new tstb.SharePointBinder();
                                break;

                            case AMEMAILTRIGGER_TAG:
                                theTrigger = new EmailTriggerConstruct();
                                theTriggerBinder = new temb.EmailBinder();
                                break;
                        }

                        // Naming the first trigger the name of the task with no number, then
                        // for each additional trigger assign the task name with a numeral 
                        // appended for uniqueness
                        if (TriggerCounter == 1)
                            theTrigger.Name = theTask.Name;
                        else
                            theTrigger.Name = string.Format("{0} ({1})", theTask.Name, (TriggerCounter - 1));
                        // Every trigger gets the same fixed ParentID.
                        theTrigger.ParentID = "{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}";

                        aml = new AmlTagline();
                        // The binder reads a tagline parsed from the trigger element's own markup;
                        // the task's aml variable is reused for it.
                        aml.ParseAml(TriggersChildNode.OuterXml);
                        theTriggerBinder.Suite = HostSuite.EnterpriseEdition;
                        theTriggerBinder.Load(aml);
                        // Save may bring the trigger's ID in from the markup, so the duplicate
                        // check must follow it.
                        theTriggerBinder.Save(theTrigger);


                        // Taken IDs are replaced before the workflow trigger copies the ID.
                        bool newID = false;
                        foreach (aec.TriggerConstruct item in thePackage.Triggers)
                        {
                            if (item.ID == theTrigger.ID)
                            {
                                newID = true;
                                break;
                            }
                        }

                        if (newID)
                            theTrigger.NewID();


                        thePackage.Triggers.Add(theTrigger);

                        #endregion

                        // Create a work flow trigger for each work flow
                        WorkFlowTriggerConstruct theWorkFlowTrigger = new WorkFlowTriggerConstruct();
                        // Trigger nodes stack in a column, and each link runs from a trigger's
                        // right edge to the task item, as in ProcessBelvenexTask.
                        theWorkFlowTrigger.AgentID = "{CC3AD52F-C1DC-4d24-B6BE-32467159C86C}";
                        theWorkFlowTrigger.ConstructID = theTrigger.ID;
                        theWorkFlowTrigger.ConstructType = ConstructType.TriggerConstruct;
                        theWorkFlowTrigger.TriggerType = theTrigger.TriggerType;
                        theWorkFlowTrigger.Name = theTrigger.Name;
                        theWorkFlowTrigger.WorkflowID = NewWorkFlow.ID;

                        theWorkFlowTrigger.X = theWorkFlowTrigger.Height * 2f;
                        theWorkFlowTrigger.Y = TriggerCounter * (theWorkFlowTrigger.Height * 3f);

                        NewWorkFlow.Triggers.Add(theWorkFlowTrigger);

                        float SourceX = (theWorkFlowTrigger.Height * 2f) + theWorkFlowTrigger.Width;
                        float SourceY = (TriggerCounter * (theWorkFlowTrigger.Height * 3f)) + (theWorkFlowTrigger.Height / 2f);

                        float DestinationX = (theWorkFlowTrigger.Height * 2f) + (theWorkFlowTrigger.Width * 5f);
                        float DestinationY = (theWorkFlowTrigger.Height * 2f) + (theWorkFlowTrigger.Height * 2.5f) + (theWorkFlowTrigger.Height / 2f);

                        WorkFlowLinkConstruct LinkConstruct = new WorkFlowLinkConstruct();
                        LinkConstruct.SourceID = theWorkFlowTrigger.ID;
                        LinkConstruct.SourcePoint = new System.Drawing.PointF(SourceX, SourceY);
                        // The link's destination is the task item recorded when the workflow was
                        // created.
                        LinkConstruct.DestinationID = NextWorkflowID;
                        LinkConstruct.DestinationPoint = new System.Drawing.PointF(DestinationX, DestinationY);
                        LinkConstruct.LinkType = LinkType.NormalLink;
                        LinkConstruct.WorkflowID = NewWorkFlow.ID;

                        NewWorkFlow.Links.Add(LinkConstruct);

                    }
                }
            }

            /// <summary>
            /// Every AML upgrade in this file goes through here: UpgradeTasksInPackage,
            /// ProcessAmlFile, ProcessBelvenexTask and ProcessTASKElement all call it, and each
            /// expects a result of Success before reading the file back.
            /// </summary>
            public static aei.AML3ConversionResult UpgradeAmlFormat(string incomingFilePath)
            {
                return BelveNex.Importing.TaskImporter.UpgradeAmlFormat(incomingFilePath);
            }

            #endregion
        }

        #endregion

    }
}
