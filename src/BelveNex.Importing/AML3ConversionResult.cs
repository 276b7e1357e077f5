namespace BelveNex.Importing
{
    /// <summary>Outcome of converting one legacy file; Success and None are one value (a clean conversion).</summary>
    public enum AML3ConversionResult
    {
        None = 0,
        Success = None,
        Failure,
        NotExist,
        XmlRuleBreakDetected,
        ZipMismatch,
    }
}
