namespace BelveNex.SMC.GUI
{
    /// <summary>The console UI's view of the operation manager; no caller goes through it, so it declares no members.</summary>
    public interface IOperationManager
    {
    }
}
