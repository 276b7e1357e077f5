/*
 * Holds the task-level settings of a task file as a mutable bag: the constructor fills in defaults
 * and callers read or overwrite the properties. Settings backed by enums in the constructs library
 * are stored as plain ints, so the constructor casts its enum defaults and readers must cast them
 * back. The settings form logon, priority, error-notification and isolation groups, each with a
 * Specified flag and an inheritance path string.
 */
using System;
using System.Collections.Generic;
using aec = BelveNex.Constructs.v11;

namespace BelveNex.Tasks
{
    /// <summary>Task-level properties of a task file; enum values are kept as their numbers.</summary>
    public class ManagedTaskProperties
    {
        public ManagedTaskProperties()
        {
            // Format "B" wraps the GUID in braces and ToUpper capitalises its hex digits, so each
            // new instance gets a distinct upper-case braced ID.
            ID = Guid.NewGuid().ToString("B").ToUpper();
            Name = "";
            Notes = "";
            Enabled = true;
            // By the codes listed below, the defaults are: don't run when logged off, and run as
            // the logged-on user when logged on or locked.
            OnLogoff = 4;
            OnLogged = 1;
            OnLocked = 1;
            UseLogonDefault = true;
            LogonUsername = "";
            LogonPassword = "";
            LogonDomain = "";
            LogonPropertiesInheritancePath = "";
            ConcurrencyType = (int)aec.CountLimitationType.ConcurrentTasks;
            PriorityAction = (int)aec.PriorityAction.Wait;
            TaskFailureAction = (int)aec.TaskFailureAction.Continue;
            MaxTaskInstances = 1;
            PriorityPropertiesInheritancePath = "";
            ErrorNotifyEmailToAddress = "";
            ErrorNotifyEmailFromAddress = "";
            ErrorRunTaskName = "";
            ErrorNotificationPropertiesInheritancePath = "";
            IsolationOverride = (int)aec.TaskIsolationOverrideType.None;
            IsolationPropertiesInheritancePath = "";
            TaskFile = "";
            // Triggers has no setter, so this list is the only one an instance ever has; callers
            // change its contents, not the reference.
            Triggers = new List<string>();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public bool Enabled { get; set; }

        // LoggedOff: 2 USERINTERACTIVE, 3 USERNOINTERACTIVE, 4 DONTRUN; LoggedOn: 1 LOGGEDONUSER,
        // 2 SPECIFIEDUSER, 3 BACKGROUNDUSER; Locked: 1 LOGGEDONUSER, 2 UNLOCK, 3 RUN, 4 DONTRUN.
        public int OnLogoff { get; set; }
        public int OnLogged { get; set; }
        public int OnLocked { get; set; }
        public bool UseLogonDefault { get; set; }
        public string LogonUsername { get; set; }
        public string LogonPassword { get; set; }
        public string LogonDomain { get; set; }
        /// <summary>
        /// The Specified flags and RunAsElevated are not set in the constructor, so they start
        /// false; PriorityWaitTimeOut starts at 0.
        /// </summary>
        public bool RunAsElevated { get; set; }
        public bool LogonPropertiesSpecified { get; set; }
        public string LogonPropertiesInheritancePath { get; set; }

        public int ConcurrencyType { get; set; }
        public int PriorityAction { get; set; }
        public int PriorityWaitTimeOut { get; set; }
        public int TaskFailureAction { get; set; }
        public int MaxTaskInstances { get; set; }
        public bool PriorityPropertiesSpecified { get; set; }
        public string PriorityPropertiesInheritancePath { get; set; }

        public string ErrorNotifyEmailToAddress { get; set; }
        public string ErrorNotifyEmailFromAddress { get; set; }
        public string ErrorRunTaskName { get; set; }
        public bool ErrorNotificationPropertiesSpecified { get; set; }
        public string ErrorNotificationPropertiesInheritancePath { get; set; }

        public int IsolationOverride { get; set; }
        public bool IsolationPropertiesSpecified { get; set; }
        public string IsolationPropertiesInheritancePath { get; set; }

        public string TaskFile { get; set; }
        public List<string> Triggers { get; }
    }
}
