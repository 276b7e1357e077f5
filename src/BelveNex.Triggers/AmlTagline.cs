/*
 * Parses one legacy tagline start tag and serves its attributes through typed getters. ParseAml
 * must run first: it sets Id and fills a case-insensitive attribute map, and every getter reads
 * only that map. Each getter falls back to a default when the attribute is missing or its text
 * doesn't match the expected form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using BelveNex.Utilities.UI.Attributes;

namespace BelveNex.Triggers
{
    /// <summary>
    /// The start tag of a legacy tagline or XML element: Id is the tag name, the attributes are
    /// read by name, ignoring case. Booleans are true/false, 1/0 or yes/no; enum values are the
    /// EnumMarkup text, the name or the number.
    /// </summary>
    public class AmlTagline : IAmlReader
    {
        /// <summary>
        /// Case-insensitive keys make GetString("active") find an attribute written ACTIVE.
        /// </summary>
        private Dictionary<string, string> m_Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Id { get; private set; }

        public void ParseAml(string Text)
        {
            // Clearing first keeps attributes of a previously parsed tagline from surviving into
            // this one.
            m_Attributes.Clear();
            using (XmlReader Reader = XmlReader.Create(new StringReader(Text), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // MoveToContent skips leading whitespace and comments to reach the first element;
                // reading stops after its attributes.
                Reader.MoveToContent();
                Id = Reader.LocalName;
                while (Reader.MoveToNextAttribute())
                    m_Attributes[Reader.LocalName] = Reader.Value;
            }
        }

        public string GetString(string Key)
        {
            return GetStringDefault(Key, "");
        }

        public string GetStringDefault(string Key, string Default)
        {
            string Value;
            return m_Attributes.TryGetValue(Key, out Value) ? Value : Default;
        }

        public bool GetBoolean(string Key)
        {
            return GetBooleanDefault(Key, false);
        }

        public bool GetBooleanDefault(string Key, bool Default)
        {
            // Example: " yes " trims and upper-cases to "YES" and gives true; a missing attribute
            // or "maybe" gives Default.
            switch (GetString(Key).Trim().ToUpperInvariant())
            {
                case "TRUE": case "1": case "YES": return true;
                case "FALSE": case "0": case "NO": return false;
                default: return Default;
            }
        }

        public int GetIntegerDefault(string Key, int Default)
        {
            int Value;
            // Parsed with the invariant culture and NumberStyles.Integer, so " -5 " gives -5 while
            // "1,000" or "5.0" gives Default.
            return int.TryParse(GetString(Key), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value) ? Value : Default;
        }

        public T GetEnumDefault<T>(string Key, T Default)
        {
            string Text = GetString(Key).Trim();
            foreach (FieldInfo Field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                EnumMarkupAttribute Markup = (EnumMarkupAttribute)Attribute.GetCustomAttribute(Field, typeof(EnumMarkupAttribute));
                object Value = Field.GetValue(null);
                // Fields are tried in declaration order, and the first one whose markup text, name
                // or number string equals the trimmed text wins; the number match is exact, so
                // "01" does not match value 1 by number.
                if ((Markup != null && string.Equals(Text, Markup.Parameter, StringComparison.OrdinalIgnoreCase)) ||
                    string.Equals(Text, Field.Name, StringComparison.OrdinalIgnoreCase) ||
                    Text == Convert.ToInt64(Value).ToString(CultureInfo.InvariantCulture))
                    return (T)Value;
            }
            return Default;
        }
    }
}
