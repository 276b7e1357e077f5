namespace BelveNex.WorkflowWizard
{
    /// <summary>
    /// The workflow wizard as OperationManager sees it: a plain class, not a Window, because OperationManager holds
    /// one in a field and must load under Mono. Nothing here opens a wizard, so closing has nothing to end.
    /// </summary>
    public class WorkflowWizardWindow
    {
        public void Close()
        {
        }
    }
}
