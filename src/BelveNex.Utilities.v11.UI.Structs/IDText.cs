namespace BelveNex.Utilities.v11.UI.Structs
{
    /// <summary>Display text of an ID/text pair.</summary>
    public struct IDText
    {
        public string Text { get; set; }
    }
}
