using System;
using System.Collections.Generic;
using aec = BelveNex.Constructs.v11;

namespace BelveNex.Tasks
{
    /// <summary>Task-level properties of a task file; enum values are kept as their numbers.</summary>
    public class ManagedTaskProperties
    {
        public string ID { get; set; } = Guid.NewGuid().ToString("B").ToUpper();
        public string Name { get; set; } = "";
        public string Notes { get; set; } = "";
        public bool Enabled { get; set; } = true;

        // LoggedOff: 2 USERINTERACTIVE, 3 USERNOINTERACTIVE, 4 DONTRUN; LoggedOn: 1 LOGGEDONUSER,
        // 2 SPECIFIEDUSER, 3 BACKGROUNDUSER; Locked: 1 LOGGEDONUSER, 2 UNLOCK, 3 RUN, 4 DONTRUN.
        public int OnLogoff { get; set; } = 4;
        public int OnLogged { get; set; } = 1;
        public int OnLocked { get; set; } = 1;
        public bool UseLogonDefault { get; set; } = true;
        public string LogonUsername { get; set; } = "";
        public string LogonPassword { get; set; } = "";
        public string LogonDomain { get; set; } = "";
        public bool RunAsElevated { get; set; }
        public bool LogonPropertiesSpecified { get; set; }
        public string LogonPropertiesInheritancePath { get; set; } = "";

        public int ConcurrencyType { get; set; } = (int)aec.CountLimitationType.ConcurrentTasks;
        public int PriorityAction { get; set; } = (int)aec.PriorityAction.Wait;
        public int PriorityWaitTimeOut { get; set; }
        public int TaskFailureAction { get; set; } = (int)aec.TaskFailureAction.Continue;
        public int MaxTaskInstances { get; set; } = 1;
        public bool PriorityPropertiesSpecified { get; set; }
        public string PriorityPropertiesInheritancePath { get; set; } = "";

        public string ErrorNotifyEmailToAddress { get; set; } = "";
        public string ErrorNotifyEmailFromAddress { get; set; } = "";
        public string ErrorRunTaskName { get; set; } = "";
        public bool ErrorNotificationPropertiesSpecified { get; set; }
        public string ErrorNotificationPropertiesInheritancePath { get; set; } = "";

        public int IsolationOverride { get; set; } = (int)aec.TaskIsolationOverrideType.None;
        public bool IsolationPropertiesSpecified { get; set; }
        public string IsolationPropertiesInheritancePath { get; set; } = "";

        public string TaskFile { get; set; } = "";
        public List<string> Triggers { get; } = new List<string>();
    }
}
