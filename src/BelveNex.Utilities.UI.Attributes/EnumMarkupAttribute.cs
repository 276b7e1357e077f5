using System;

namespace BelveNex.Utilities.UI.Attributes
{
    /// <summary>Gives an enum value its legacy markup text.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumMarkupAttribute : Attribute
    {
        public string Parameter { get; set; }
    }
}
