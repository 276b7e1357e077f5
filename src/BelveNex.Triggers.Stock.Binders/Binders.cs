/*
 * Declares fourteen binders for the stock triggers; none adds members, so each one loads and saves
 * only what GenericBinder handles, which is the ID and ACTIVE attributes.
 */
namespace BelveNex.Triggers.Stock.Binders
{
    // The binders of the stock triggers; each carries its tagline through GenericBinder.
    public class ProcessBinder : GenericBinder { }
    public class KeyEventBinder : GenericBinder { }
    public class ScheduleBinder : GenericBinder { }
    public class EventLogBinder : GenericBinder { }
    public class FileBinder : GenericBinder { }
    public class IdleBinder : GenericBinder { }
    public class StartupBinder : GenericBinder { }
    public class PerformanceBinder : GenericBinder { }
    public class ServiceBinder : GenericBinder { }
    public class SNMPBinder : GenericBinder { }
    public class WindowBinder : GenericBinder { }
    public class WMIBinder : GenericBinder { }
    public class DatabaseBinder : GenericBinder { }
    public class SharePointBinder : GenericBinder { }
}
