/*
 * Trigger constructs: a base class and one subclass per trigger kind. Every subclass inherits Type
 * as Trigger, so the kinds are told apart only by TriggerType, which each parameterless
 * constructor sets. When XmlSerializer reads a trigger, it runs that constructor and then assigns
 * properties from the XML, so a TriggerType stored in the document replaces the constructor's
 * value.
 */
namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// A trigger; each subclass sets its own TriggerType.
    /// </summary>
    public class TriggerConstruct : AutomationConstruct
    {
        /// <summary>
        /// On a bare TriggerConstruct this stays at the enum's default value, because no
        /// constructor sets it.
        /// </summary>
        public TriggerType TriggerType { get; set; }

        /// <summary>
        /// No subclass below overrides this, so every trigger reports the same construct kind.
        /// </summary>
        public override ConstructType Type
        {
            get { return ConstructType.Trigger; }
        }
    }

    public class ProcessTriggerConstruct : TriggerConstruct
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the subclass. ConstructXml
        /// lists the class as an extra type because it is public and concrete.
        /// </summary>
        public ProcessTriggerConstruct()
        {
            TriggerType = TriggerType.Process;
        }
    }

    public class KeyTriggerConstruct : TriggerConstruct
    {
        public KeyTriggerConstruct()
        {
            TriggerType = TriggerType.Key;
        }
    }

    public class ScheduleTriggerConstruct : TriggerConstruct
    {
        public ScheduleTriggerConstruct()
        {
            TriggerType = TriggerType.Schedule;
        }
    }

    public class EventLogTriggerConstruct : TriggerConstruct
    {
        public EventLogTriggerConstruct()
        {
            TriggerType = TriggerType.EventLog;
        }
    }

    public class FileTriggerConstruct : TriggerConstruct
    {
        public FileTriggerConstruct()
        {
            TriggerType = TriggerType.File;
        }
    }

    public class IdleTriggerConstruct : TriggerConstruct
    {
        public IdleTriggerConstruct()
        {
            TriggerType = TriggerType.Idle;
        }
    }

    public class StartupTriggerConstruct : TriggerConstruct
    {
        public StartupTriggerConstruct()
        {
            TriggerType = TriggerType.Startup;
        }
    }

    public class PerformanceTriggerConstruct : TriggerConstruct
    {
        public PerformanceTriggerConstruct()
        {
            TriggerType = TriggerType.Performance;
        }
    }

    public class ServiceTriggerConstruct : TriggerConstruct
    {
        public ServiceTriggerConstruct()
        {
            TriggerType = TriggerType.Service;
        }
    }

    public class SNMPTriggerConstruct : TriggerConstruct
    {
        public SNMPTriggerConstruct()
        {
            TriggerType = TriggerType.SNMP;
        }
    }

    public class WindowTriggerConstruct : TriggerConstruct
    {
        public WindowTriggerConstruct()
        {
            TriggerType = TriggerType.Window;
        }
    }

    public class WMITriggerConstruct : TriggerConstruct
    {
        public WMITriggerConstruct()
        {
            TriggerType = TriggerType.WMI;
        }
    }

    public class DatabaseTriggerConstruct : TriggerConstruct
    {
        public DatabaseTriggerConstruct()
        {
            TriggerType = TriggerType.Database;
        }
    }

    public class SharePointTriggerConstruct : TriggerConstruct
    {
        public SharePointTriggerConstruct()
        {
            TriggerType = TriggerType.SharePoint;
        }
    }

    public class EmailTriggerConstruct : TriggerConstruct
    {
        /// <summary>
        /// Besides its kind, the email trigger is the only subclass here that adds fields of its
        /// own.
        /// </summary>
        public EmailTriggerConstruct()
        {
            TriggerType = TriggerType.Email;
        }

        /// <summary>Mail account credentials (encrypted in transport, see SecureEmailTrigger).</summary>
        public string Username { get; set; }
        /// <summary>
        /// A plain string property that serializes like every other property of the trigger.
        /// </summary>
        public string Password { get; set; }
    }
}
