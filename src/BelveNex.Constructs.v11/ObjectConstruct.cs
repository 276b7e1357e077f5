using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// Root of every construct: identity, pending change and kind. A new construct carries a fresh
    /// ID, a brace-wrapped upper-case GUID.
    /// </summary>
    [KnownType("GetKnownTypes")]
    public abstract class ObjectConstruct
    {
        private static Type[] m_KnownTypes;

        protected ObjectConstruct()
        {
            NewID();
            ConstructAction = ActionType.None;
        }

        public string ID { get; set; }
        public ActionType ConstructAction { get; set; }

        public virtual ConstructType Type
        {
            get { return ConstructType.Unknown; }
        }

        public void NewID()
        {
            ID = Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>Every public concrete construct class of this assembly.</summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            if (m_KnownTypes == null)
            {
                m_KnownTypes = ClassesOf(typeof(ObjectConstruct));
            }
            return m_KnownTypes;
        }

        /// <summary>The public concrete non-generic classes of this assembly assignable to Base.</summary>
        internal static Type[] ClassesOf(Type Base)
        {
            Type[] types;
            try
            {
                types = Base.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            return types
                .Where(t => t != null && t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters && Base.IsAssignableFrom(t))
                .ToArray();
        }
    }

    /// <summary>
    /// A named construct that lives in a folder.
    /// </summary>
    public abstract class AutomationConstruct : ObjectConstruct
    {
        public string Name { get; set; }
        public string ParentID { get; set; }
        public bool Enabled { get; set; }
    }
}
