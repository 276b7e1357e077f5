/*
 * Reads and writes the XML task file by reflection over ManagedTaskProperties. Read keeps the
 * file's root on the Task, converts matching attributes into writable properties, and collects
 * each trigger element as an unformatted string. Serialize works on a copy of that root, writes
 * the properties back as attributes and rebuilds TRIGGERS from the strings. Both factories return
 * a fresh AmlTaskSerializer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BelveNex.Tasks.Serializers
{
    public interface ITaskReader : IDisposable
    {
        Task Read(Uri TaskUri, object Credentials, bool ReadOnly);
    }

    public interface ITaskWriter : IDisposable
    {
        string Serialize(Task TheTask);
    }

    /// <summary>
    /// The task file format: one AMTASK element. Its attributes are the managed task properties,
    /// named as the properties (absent ones keep their defaults); its TRIGGERS child holds one
    /// trigger element (AMSCHEDULETRIGGER, ...) per trigger; any other child is kept as it is.
    /// </summary>
    public static class TaskSerializer
    {
        public static ITaskReader DefaultReader { get { return new AmlTaskSerializer(); } }
        public static ITaskWriter DefaultWriter { get { return new AmlTaskSerializer(); } }
    }

    internal class AmlTaskSerializer : ITaskReader, ITaskWriter
    {
        private const string AMTASK_TAG = "AMTASK";
        private const string TRIGGERS_TAG = "TRIGGERS";

        public Task Read(Uri TaskUri, object Credentials, bool ReadOnly)
        {
            XElement Root = XDocument.Load(TaskUri.LocalPath).Root;
            // XML names are case-sensitive and carry namespaces, so a root named amtask, or one in
            // a namespace, is rejected.
            if (Root.Name != AMTASK_TAG)
                throw new FormatException("Not a task file: " + TaskUri.LocalPath);

            Task TheTask = new Task();
            TheTask.m_Element = Root;
            TheTask.CreateManagedTaskProperties();
            ManagedTaskProperties Properties = TheTask.ManagedTaskProperties;

            foreach (PropertyInfo Property in typeof(ManagedTaskProperties).GetProperties())
            {
                XAttribute Value = Root.Attribute(Property.Name);
                // Text is parsed with the invariant culture. An attribute that does not convert to
                // the property type makes ChangeType throw, and the whole read fails.
                if (Value != null && Property.CanWrite)
                    Property.SetValue(Properties, Convert.ChangeType(Value.Value, Property.PropertyType, CultureInfo.InvariantCulture));
            }

            foreach (XElement Trigger in Root.Elements(TRIGGERS_TAG).Elements())
                Properties.Triggers.Add(Trigger.ToString(SaveOptions.DisableFormatting));

            return TheTask;
        }

        public string Serialize(Task TheTask)
        {
            // Copying leaves the Task's own element unchanged by the writes below.
            XElement Root = TheTask.m_Element != null ? new XElement(TheTask.m_Element) : new XElement(AMTASK_TAG);
            ManagedTaskProperties Properties = TheTask.ManagedTaskProperties;
            if (Properties != null)
            {
                foreach (PropertyInfo Property in typeof(ManagedTaskProperties).GetProperties())
                {
                    // A null property value makes SetAttributeValue remove the attribute, so a
                    // later Read leaves that property at its default.
                    if (Property.CanWrite)
                        Root.SetAttributeValue(Property.Name, Property.GetValue(Properties));
                }

                // The old TRIGGERS element is dropped and a new one is put first. A trigger string
                // that is not well-formed XML makes XElement.Parse throw.
                Root.Elements(TRIGGERS_TAG).Remove();
                Root.AddFirst(new XElement(TRIGGERS_TAG, Properties.Triggers.Select(Trigger => XElement.Parse(Trigger))));
            }
            return Root.ToString();
        }

        public void Dispose()
        {
        }
    }
}
