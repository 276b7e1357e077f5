/*
 * Carries the two common trigger settings from a parsed tagline onto a trigger construct: Load
 * stores them in a private keyed bag and Save copies them out, so Load must run before Save.
 */
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.Triggers
{
    public enum HostSuite
    {
        EnterpriseEdition,
    }

    /// <summary>
    /// A keyed property bag that carries a legacy tagline onto a construct. For a trigger: ID
    /// (kept when given) and ACTIVE (Enabled, default true).
    /// </summary>
    public class GenericBinder
    {
        private Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public HostSuite Suite { get; set; }

        protected T GetValue<T>(string Key)
        {
            object Value;
            // A missing key or a value of another type yields default(T), so Save without Load
            // sets Enabled to false.
            return m_Values.TryGetValue(Key, out Value) && Value is T ? (T)Value : default(T);
        }

        protected string GetString(string Key)
        {
            return GetValue<string>(Key) ?? "";
        }

        protected bool GetBoolean(string Key)
        {
            return GetValue<bool>(Key);
        }

        protected int GetInteger(string Key)
        {
            return GetValue<int>(Key);
        }

        protected void SetValue(string Key, object Value)
        {
            m_Values[Key] = Value;
        }

        public virtual void Load(AmlTagline Tagline)
        {
            SetValue("ID", Tagline.GetString("ID"));
            SetValue("Enabled", Tagline.GetBooleanDefault("ACTIVE", true));
        }

        public virtual void Save(TriggerConstruct Trigger)
        {
            // An empty ID, as from a tagline without one, leaves the trigger's own ID in place.
            if (GetString("ID") != "")
                Trigger.ID = GetString("ID");
            Trigger.Enabled = GetBoolean("Enabled");
        }
    }
}
