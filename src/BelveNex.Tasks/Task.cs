using System.Xml.Linq;

namespace BelveNex.Tasks
{
    /// <summary>A task as read from a task file (format: see TaskSerializer).</summary>
    public class Task
    {
        internal XElement m_Element;

        public ManagedTaskProperties ManagedTaskProperties { get; private set; }
        public bool HasManagedTaskProperties { get { return ManagedTaskProperties != null; } }

        public void CreateManagedTaskProperties()
        {
            ManagedTaskProperties = new ManagedTaskProperties();
        }
    }
}
