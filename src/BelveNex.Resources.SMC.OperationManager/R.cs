/*
 * Each property returns a fixed English literal, so every read gives the same text and no culture
 * lookup takes place. Most entries are window titles paired with a message from the same area. A
 * few are composite format strings whose {n} placeholders must be filled before display, and one
 * is a file dialog filter.
 */
namespace BelveNex.Resources.SMC.OperationManager
{
    /// <summary>Texts the operation manager shows in messages, titles and dialogs.</summary>
    public static class R
    {
        /// <summary>
        /// Body text of the notice; AdminErrorRestrictedAccessWindowTitle is its caption.
        /// </summary>
        public static string AdminErrorRestrictedAccessMessage { get { return "This action requires administrator rights."; } }
        public static string AdminErrorRestrictedAccessWindowTitle { get { return "Administrator Rights Required"; } }
        public static string AgentGroupModificationErrorTitle { get { return "Agent Group Modification Error"; } }
        public static string AgentModificationErrorTitle { get { return "Agent Modification Error"; } }
        public static string CommonGeneralErrorWindowTitle { get { return "Error"; } }
        public static string CommonRestrictedAccessWindowTitle { get { return "Restricted Access"; } }
        public static string CommonSystem { get { return "System"; } }
        /// <summary>
        /// The text says Trigger although the name says Condition;
        /// ImportWindowMessageDisableCondition uses the same trigger wording.
        /// </summary>
        public static string ConditionModificationErrorTitle { get { return "Trigger Modification Error"; } }
        public static string ConstructMoveErrorTitle { get { return "Move/Copy Error"; } }
        public static string CredentialAddError { get { return "Failed to add the credential."; } }
        public static string CredentialModifyError { get { return "Failed to modify the credential."; } }
        public static string CredentialsRemovedInfoTitle { get { return "Credentials Removed"; } }
        /// <summary>
        /// Ends with a colon and a space so the task names can be appended directly.
        /// CredentialsSanitaryMessageTitle is its caption.
        /// </summary>
        public static string CredentialsSanitaryMessage { get { return "Credentials were removed from the following imported tasks: "; } }
        public static string CredentialsSanitaryMessageTitle { get { return "Import Information"; } }
        public static string DataMigrationErrorNoConnection { get { return "The server could not connect to the new data store."; } }
        /// <summary>
        /// Worded as a yes/no question, unlike DataMigrationErrorNoConnection, which states a
        /// failure.
        /// </summary>
        public static string DataMigrationErrorOverwriteData { get { return "The new data store already contains tables. Overwrite the existing data?"; } }
        public static string DataMigrationWindowTitle { get { return "Change Data Store"; } }
        public static string ErrorMessageReportingPreferencesFileReadErrorMessage { get { return "The reporting preferences could not be read."; } }
        public static string ErrorMessageReportingPreferencesFileWriteErrorMessage { get { return "The preferences could not be written."; } }
        public static string ErrorMessageUserPreferencesFileReadErrorMessage { get { return "The user preferences could not be read."; } }
        public static string ExportErrorWindowTitle { get { return "Export Error"; } }
        /// <summary>
        /// {0} takes the package name without its extension, since .ampkg is already in the text:
        /// Nightly gives "Exported Nightly.ampkg".
        /// </summary>
        public static string ExportMessageStringFormat { get { return "Exported {0}.ampkg"; } }
        /// <summary>
        /// Worded as a heading for a list of items, followed by a continue-or-not question.
        /// </summary>
        public static string ExportWindowMessageTitle { get { return "The following items cannot be exported. Continue without them?"; } }
        public static string ExportWindowTitle { get { return "Export"; } }
        public static string FolderModificationErrorTitle { get { return "Folder Modification Error"; } }
        public static string ImportErrorWindowDefaultMessage { get { return "The import result could not be matched to its request."; } }
        public static string ImportErrorWindowTitle { get { return "Import Error"; } }
        /// <summary>
        /// The escaped quotes put literal quotes around {0}, the trigger name. {1} sits between the
        /// two sentences, so passing Daily and a space gives: The trigger "Daily" is enabled.
        /// Disable it on import?
        /// </summary>
        public static string ImportWindowMessageDisableCondition { get { return "The trigger \"{0}\" is enabled.{1}Disable it on import?"; } }
        public static string ImportWindowMessageTitle { get { return "The following tasks could not be converted:"; } }
        public static string ImportWindowTitle { get { return "Import"; } }
        public static string ItemPermissionModificationErrorTitle { get { return "Permission Modification Error"; } }
        public static string ItemsExclusionErrorMessage { get { return "The excluded items could not be retrieved."; } }
        /// <summary>
        /// Short status words for a licensing panel, not full sentences.
        /// </summary>
        public static string LicensingPanelExpired { get { return "Expired"; } }
        public static string LicensingPanelNotLicensed { get { return "Not Licensed"; } }
        public static string ObjectModificationErrorTitle { get { return "Object Modification Error"; } }
        public static string ProcessModificationErrorTitle { get { return "Process Modification Error"; } }
        public static string ProcessStartErrorTitle { get { return "Process Start Error"; } }
        public static string PropertiesModificationErrorTitle { get { return "Properties Error"; } }
        public static string RenameErrorTitle { get { return "Rename Error"; } }
        /// <summary>
        /// Uses the file dialog Filter syntax: a description, a bar, then the pattern. With only
        /// one pair, only .ampkg files are listed, which matches ExportMessageStringFormat.
        /// </summary>
        public static string SaveFileDialogExportFilter { get { return "Package Files (*.ampkg)|*.ampkg"; } }
        public static string SaveFileDialogExportTitle { get { return "Export To File"; } }
        public static string SystemApiPermissionModificationErrorTitle { get { return "API Permission Modification Error"; } }
        public static string SystemPermissionModificationErrorTitle { get { return "System Permission Modification Error"; } }
        public static string TaskModificationErrorTitle { get { return "Task Modification Error"; } }
        /// <summary>
        /// The second sentence gives a possible reason, so this text fits both a missing task and
        /// one hidden by permissions.
        /// </summary>
        public static string TaskNotFound { get { return "The task could not be retrieved. You may not have permission to view it."; } }
        public static string TaskNotFoundTitle { get { return "Task Not Found"; } }
        public static string TaskStartErrorTitle { get { return "Task Start Error"; } }
        public static string UserGroupModificationErrorTitle { get { return "User Group Modification Error"; } }
        public static string UserModificationErrorTitle { get { return "User Modification Error"; } }
        public static string VaultConnectionAddError { get { return "Failed to add the vault connection."; } }
        public static string VaultConnectionModifyError { get { return "Failed to modify the vault connection."; } }
        /// <summary>
        /// {0} is the server version text. VersionMismatchOlder can be formatted first and passed
        /// in, so a version v gives: The server version (older than v) differs from this console's
        /// version. Continue anyway?
        /// </summary>
        public static string VersionMismatchMessage { get { return "The server version ({0}) differs from this console's version. Continue anyway?"; } }
        public static string VersionMismatchOlder { get { return "older than {0}"; } }
        public static string VersionMismatchTitle { get { return "Version Mismatch"; } }
        public static string WorkflowErrorRestrictedAccess { get { return "You do not have permission to modify this workflow."; } }
        public static string WorkflowModificationErrorTitle { get { return "Workflow Modification Error"; } }
        /// <summary>
        /// Unlike TaskNotFound, this text gives no permission reason.
        /// </summary>
        public static string WorkflowNotFound { get { return "The workflow could not be retrieved from the server."; } }
        public static string WorkflowNotFoundTitle { get { return "Workflow Not Found"; } }
        public static string WorkflowStartErrorTitle { get { return "Workflow Start Error"; } }
    }
}
