/*
 * Task constructs and their managed properties. A task carries its script text, its notes and a
 * nested properties construct. The properties construct groups the logon, priority,
 * error-notification and isolation settings, each group with its own flag and inheritance path. It
 * keeps the three session run modes as boxed numbers.
 */
using System;

namespace BelveNex.Constructs.v11
{
    public class TaskConstruct : AutomationConstruct
    {
        /// <summary>The task script text.</summary>
        public string AML { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// This is a nested construct, so it serializes inside the task's element.
        /// </summary>
        public TaskPropertiesConstruct TaskProperties { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.Task; }
        }
    }

    /// <summary>
    /// Managed properties of a task. OnLogoff, OnLogged and OnLocked hold the number of the
    /// importer's run-mode enums (stored as int, so they serialize and unbox to those enums).
    /// </summary>
    public class TaskPropertiesConstruct : AutomationConstruct
    {
        /// <summary>
        /// The defaults are boxed ints, the same form ToNumber gives to enum values, so a read
        /// unboxes alike whether the value was set or not.
        /// </summary>
        private object m_OnLogoff = 4;
        private object m_OnLogged = 1;
        private object m_OnLocked = 1;

        public object OnLogoff
        {
            get { return m_OnLogoff; }
            // Every setter goes through ToNumber, so an enum member is stored as its number.
            set { m_OnLogoff = ToNumber(value); }
        }

        public object OnLogged
        {
            get { return m_OnLogged; }
            set { m_OnLogged = ToNumber(value); }
        }

        public object OnLocked
        {
            get { return m_OnLocked; }
            set { m_OnLocked = ToNumber(value); }
        }

        public bool UseLogonDefault { get; set; }
        public string LogonUsername { get; set; }
        public string LogonPassword { get; set; }
        public string LogonDomain { get; set; }
        public bool RunAsElevated { get; set; }
        public bool LogonPropertiesSpecified { get; set; }
        public string LogonPropertiesInheritancePath { get; set; }

        public CountLimitationType ConcurrencyType { get; set; }
        public PriorityAction PriorityAction { get; set; }
        public int PriorityWaitTimeOut { get; set; }
        public TaskFailureAction TaskFailureAction { get; set; }
        public int MaxTaskInstances { get; set; }
        public bool PriorityPropertiesSpecified { get; set; }
        public string PriorityPropertiesInheritancePath { get; set; }

        public string ErrorNotifyEmailToAddress { get; set; }
        public string ErrorNotifyEmailFromAddress { get; set; }
        public string ErrorRunTaskName { get; set; }
        public bool ErrorNotificationPropertiesSpecified { get; set; }
        public string ErrorNotificationPropertiesInheritancePath { get; set; }

        public TaskIsolationOverrideType IsolationOverride { get; set; }
        public bool IsolationPropertiesSpecified { get; set; }
        public string IsolationPropertiesInheritancePath { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.TaskProperties; }
        }

        /// <summary>
        /// An enum value becomes an int through Convert.ToInt32: a member numbered 2 is stored as a
        /// boxed 2. Anything else, null or a string included, is kept unchanged. An enum value
        /// outside the int range throws OverflowException.
        /// </summary>
        private static object ToNumber(object Value)
        {
            return Value is Enum ? Convert.ToInt32(Value) : Value;
        }
    }
}
