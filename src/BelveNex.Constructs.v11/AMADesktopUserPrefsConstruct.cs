using System.Collections;
using System.IO;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// The console's per-user desktop preferences, kept in an XML file.
    /// </summary>
    public class AMADesktopUserPrefsConstruct : ObjectConstruct
    {
        public AMADesktopUserPrefsConstruct()
        {
            RememberedHosts = new ArrayList();
            DefaultConnections = new ArrayList();
        }

        public bool AlwaysAskToAuthenticate { get; set; }
        public ArrayList RememberedHosts { get; set; }
        public ArrayList DefaultConnections { get; set; }
        public EventSubscriptionTypes GeneralEventSubscriptionType { get; set; }
        public EventSubscriptionTypes AuditEventSubscriptionType { get; set; }
        public EventSubscriptionTypes ExecutionEventSubscriptionType { get; set; }

        /// <summary>Reads the file; throws when it is missing or unreadable.</summary>
        public void Load(string path, string name)
        {
            ConstructXml.Load(this, Path.Combine(path, name));
        }

        public void Save(string pathAndName)
        {
            ConstructXml.Save(this, pathAndName);
        }
    }

    /// <summary>
    /// The console's reporting preferences, kept in an XML file.
    /// </summary>
    public class SMCReportingPrefsConstruct : ObjectConstruct
    {
        /// <summary>Reads the file; throws when it is missing or unreadable.</summary>
        public void Load(string path, string name)
        {
            ConstructXml.Load(this, Path.Combine(path, name));
        }

        public void Save(string pathAndName)
        {
            ConstructXml.Save(this, pathAndName);
        }
    }

    /// <summary>
    /// One remembered server of the desktop preferences.
    /// </summary>
    public class MachineConnConstruct : ObjectConstruct
    {
        public string Name { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
    }
}
