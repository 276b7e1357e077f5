/*
 * Turns constructs, packages and preference objects into XML and back through XmlSerializer. For
 * builds one serializer per root type, passing every public concrete construct class as an extra
 * type so that members typed by a base class keep their concrete class, and it caches that
 * serializer under a lock. ToXml, FromXml, Load and Save all go through that cache. ToXml and
 * FromXml work on strings, while Load and Save work on files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// The XML form of constructs, packages, licence infos and preference files: XmlSerializer over
    /// the class with every construct type as extra type; text without XML declaration.
    /// </summary>
    internal static class ConstructXml
    {
        /// <summary>
        /// Keyed by root type. Building an XmlSerializer with extra types is costly, so each root
        /// type is built once per process and then reused.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> m_Serializers = new Dictionary<Type, XmlSerializer>();

        internal static XmlSerializer For(Type Root)
        {
            // Without the lock, two threads could both miss the same key and both add it, and Add
            // throws on a duplicate key.
            lock (m_Serializers)
            {
                XmlSerializer serializer;
                if (!m_Serializers.TryGetValue(Root, out serializer))
                {
                    // Root is left out of the extra types because it is already the main type.
                    // Every other construct class may still turn up under members typed by a base
                    // class.
                    serializer = new XmlSerializer(Root, ObjectConstruct.GetKnownTypes().Where(t => t != Root).ToArray());
                    m_Serializers.Add(Root, serializer);
                }
                return serializer;
            }
        }

        internal static string ToXml(object Value)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                // The runtime type of Value picks the serializer, so the root element is named
                // after that type.
                For(Value.GetType()).Serialize(writer, Value);
            }
            // This is read only after the using block, because disposing the writer flushes it
            // into the builder.
            return text.ToString();
        }

        internal static T FromXml<T>(string Xml)
        {
            using (StringReader reader = new StringReader(Xml))
            {
                // T must be the type that was serialized, since the root element has to match
                // typeof(T).
                return (T)For(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Fills Target with the read/write properties stored in the file; throws when the file is
        /// missing or unreadable.
        /// </summary>
        internal static void Load(object Target, string PathAndName)
        {
            object loaded;
            using (FileStream stream = File.OpenRead(PathAndName))
            {
                // Deserialize always creates a new object, so the loop below copies its values
                // onto Target.
                loaded = For(Target.GetType()).Deserialize(stream);
            }
            foreach (PropertyInfo property in Target.GetType().GetProperties())
            {
                // Properties without a setter are skipped. Lists are replaced by the loaded ones,
                // not merged.
                if (property.CanRead && property.CanWrite)
                {
                    property.SetValue(Target, property.GetValue(loaded, null), null);
                }
            }
        }

        internal static void Save(object Value, string PathAndName)
        {
            // GetFullPath comes first so that a bare file name resolves to the current folder.
            // GetDirectoryName of a bare name is empty, and CreateDirectory rejects an empty path.
            string folder = Path.GetDirectoryName(Path.GetFullPath(PathAndName));
            Directory.CreateDirectory(folder);
            // File.Create truncates any file that already exists.
            using (FileStream stream = File.Create(PathAndName))
            {
                For(Value.GetType()).Serialize(stream, Value);
            }
        }
    }
}
