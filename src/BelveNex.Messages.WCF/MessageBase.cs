using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Messages.WCF.Metrics;

namespace BelveNex.Messages.WCF
{
    /// <summary>Base of every request, response and server push; names all types that travel in messages.</summary>
    [KnownType("GetKnownTypes")]
    public class MessageBase
    {
        private static List<Type> m_KnownTypes;

        public MessageBase()
        {
            MessageID = Guid.NewGuid().ToString();
            Timestamp = DateTime.Now;
        }

        public string MessageID { get; set; }
        public string ConnectionID { get; set; }
        public DateTime Timestamp { get; set; }

        public static IEnumerable<Type> GetKnownTypes()
        {
            if (m_KnownTypes == null)
            {
                Type[] types;
                try
                {
                    types = typeof(MessageBase).Assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                var known = new List<Type>();
                foreach (Type type in types)
                {
                    // Only public types of the message and construct namespaces are looked at:
                    // under Mono, inspecting a type that touches WPF throws.
                    if (type == null || !type.IsPublic || type.Namespace == null
                        || !(type.Namespace.StartsWith("BelveNex.Messages.WCF") || type.Namespace.StartsWith("BelveNex.Constructs.v11")))
                        continue;
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null
                        && (typeof(MessageBase).IsAssignableFrom(type) || typeof(ObjectConstruct).IsAssignableFrom(type)
                        || typeof(ProcessMetrics).IsAssignableFrom(type) || type == typeof(LicenseKeyInfo)))
                        known.Add(type);
                }
                m_KnownTypes = known;
            }
            return m_KnownTypes;
        }
    }

    public class ResponseMessageBase : MessageBase
    {
        public ResponseMessageBase()
        {
            ResponseErrorText = "";
        }

        public string ResponseToMessageID { get; set; }
        public bool ResponseResult { get; set; }
        public string ResponseErrorText { get; set; }
        public AuthenticationResult AuthenticationResult { get; set; }
        public int ResponseResultType { get; set; }
    }
}
