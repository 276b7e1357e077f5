namespace BelveNex.Utilities.v11
{
    /// <summary>Windows generation, used to pick the UI font.</summary>
    public enum OSVersion
    {
        WinXP,
        Win7
    }
}
