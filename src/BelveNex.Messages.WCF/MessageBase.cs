/*
 * Defines the envelope shared by all messages. Each new message gets a fresh GUID string as
 * MessageID and a local-time Timestamp. ResponseMessageBase adds the reply fields. GetKnownTypes
 * hands the serializer every type that can travel inside a message.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Built on the first GetKnownTypes call and returned unchanged on every later call.
        /// </summary>
        private static List<Type> m_KnownTypes;

        public MessageBase()
        {
            MessageID = Guid.NewGuid().ToString();
            Timestamp = DateTime.Now;
        }

        public string MessageID { get; set; }
        public string ConnectionID { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The KnownType attribute names this method, so the data contract serializer asks it which
        /// derived types it may meet, such as ProcessMetrics or construct subtypes held in
        /// ObjectConstruct properties.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            if (m_KnownTypes == null)
            {
                List<Type> known = new List<Type>(ObjectConstruct.ClassesOf(typeof(MessageBase)));
                known.AddRange(ObjectConstruct.GetKnownTypes());
                known.AddRange(ObjectConstruct.ClassesOf(typeof(ProcessMetrics)));
                known.Add(typeof(LicenseKeyInfo));
                m_KnownTypes = known;
            }
            return m_KnownTypes;
        }
    }

    public class ResponseMessageBase : MessageBase
    {
        public ResponseMessageBase()
        {
            // A new reply starts with an empty string here rather than null. AuthenticationResult
            // starts at Success, which is its zero member.
            ResponseErrorText = "";
        }

        public string ResponseToMessageID { get; set; }
        public bool ResponseResult { get; set; }
        public string ResponseErrorText { get; set; }
        public AuthenticationResult AuthenticationResult { get; set; }
        public int ResponseResultType { get; set; }
    }
}
