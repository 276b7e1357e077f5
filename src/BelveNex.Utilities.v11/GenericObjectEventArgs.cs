using System;

namespace BelveNex.Utilities.v11
{
    /// <summary>Event data carrying one object of any type.</summary>
    public class GenericObjectEventArgs : EventArgs
    {
        public GenericObjectEventArgs(object Value)
        {
            this.Value = Value;
        }

        public object Value { get; private set; }
    }
}
