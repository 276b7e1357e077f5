/*
 * Sends management requests for import, execution control, task step updates, construct flags and
 * construct creation, and stores folder contents. ImportPackage converts files in parallel on a
 * background task, asks about enabled triggers through the dispatcher, and sends one request per
 * package. HandleImportPackagesResponse takes the first pending import ID, resolves its conflicts
 * with remembered or prompted choices, and resends the packages. HandleImportPackageFinished
 * clears those remembered choices once no IDs are pending. UpdateTaskSteps and StoreTaskSteps
 * share m_TaskFilename and m_WaitingForStepsUpdate, and the caller pumps the dispatcher until the
 * callback clears them. Every proxy call here is preceded by RecordSentMessage.
 */
#region ================ IMPORTS ================

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using BelveNex.SMC.GUI;
using BelveNex.Communications.Client;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Resources.SMC;
using BelveNex.Utilities.v11;
using BelveNex.Utilities.v11.UI.Structs;
using BelveNex.Importing;
using R = BelveNex.Resources.SMC.OperationManager.R;

#endregion ============= End IMPORTS ==============

namespace BelveNex.SMC.Managers
{
    public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
    {
        #region ================ GENERAL METHODS ================
        /// <summary>
        /// Returns at once, because all work runs on a background task. A file whose first
        /// conversion fails is read again as XML. A file that still fails is reported and skipped.
        /// A ZipMismatch file is skipped without any message.
        /// </summary>
        public void ImportPackage(String[] Filenames, String FolderID, ConstructType FolderContentsType)
        {
            // The background task keeps the caller free. Each dialog is shown through
            // Application.Current.Dispatcher.Invoke, and the task waits for its result.
            Task.Factory.StartNew(() =>
            {
                // Shared by the parallel iterations and guarded by the lock below. Entries are
                // added in completion order, which can differ from the order of Filenames.
                List<ImportConstruct> importPackages = new List<ImportConstruct>();

                // The wait status covers the conversion phase. The default status is raised after
                // the loop, and again for each package before its trigger prompts.
                RaiseWaitStatusRequested();
                // Parallel.ForEach returns only after every file has been handled, so
                // importPackages is complete before the trigger loop reads it.
                Parallel.ForEach(Filenames, Filename =>
                {
                    string xml = string.Empty;
                    PackageConstruct1100 package = new PackageConstruct1100();
                    ArrayList FailedTaskNames = new ArrayList();
                    // Starts as XmlRuleBreakDetected so that, if ImportFile throws before it
                    // assigns a result, the file still takes the XML fallback below.
                    AML3ConversionResult convertTaskResult = AML3ConversionResult.XmlRuleBreakDetected;

                    try
                    {
                        // A result of None means the package was filled through the ref argument;
                        // xml then stays empty.
                        convertTaskResult = AmlConversionManager.ImportFile(Filename, ref package);
                    }
                    catch (Exception ex)
                    {
                        // The exception is dropped and treated like a detected rule break, which
                        // sends the file to the fallback conversion.
                        convertTaskResult = AML3ConversionResult.XmlRuleBreakDetected;
                    }

                    //-----------Try to remove the child old zip file names _AM5--------
                    string path = StringManager.GetPath(Filename);
                    // The name to remove is built by joining the path part, an underscore and the
                    // file name, so it lies next to the imported file.
                    string Filename2 = StringManager.GetFilename(Filename);
                    // A failed existence check or delete is ignored, so the import of this file
                    // goes on.
                    try
                    {
                        if (File.Exists(path + "_" + Filename2))
                            FileUtilities.Delete(path + "_" + Filename2);

                    }
                    catch
                    {
                    }

                    // A ZipMismatch result drops the file here: nothing is queued and no error is
                    // raised.
                    if (convertTaskResult != AML3ConversionResult.ZipMismatch)
                    {
                        if (FailedTaskNames.Count > 0)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                WarningListViewUC UC = new WarningListViewUC();
                                UC.ErrorMessageList = new List<string>();
                                foreach (IDText FailedTaskName in FailedTaskNames)
                                {
                                    UC.ErrorMessageList.Add(FailedTaskName.Text);
                                }
                                UC.ErrorMessageTitle = R.ImportWindowMessageTitle;
                                PresentationWindow Window = new PresentationWindow(UC);
                                Window.Title = R.ImportWindowTitle;
                                Window.Background = Brushes.White;
                                Window.SizeToContent = SizeToContent.WidthAndHeight;
                                Window.Owner = Application.Current.MainWindow;
                                bool? DialogResult = Window.ShowDialog();
                                if ((DialogResult.HasValue && !DialogResult.Value) || !DialogResult.HasValue)
                                {
                                }
                            }));
                        }
                        //-------- Only import trigger when AML file is in AM 5 not AM 4-----
                        if (convertTaskResult != AML3ConversionResult.None)
                        {
                            // Fallback path: the whole file is parsed by the migration
                            // ImportManager, and its tasks are upgraded. This replaces any package
                            // the first conversion produced. Example: ImportFile returns
                            // XmlRuleBreakDetected, the text converts, and the result becomes
                            // None.
                            try
                            {
                                xml = FileUtilities.ReadAllText(Filename);

                                BelveNex.BPAServer.Migration.v11.ImportManager importManager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                                package = importManager.ConvertXmlToPackage(xml);
                                AmlConversionManager.UpgradeTasksInPackage(package);
                                // Setting None lets the package pass the trigger check and be
                                // re-serialized before sending.
                                convertTaskResult = AML3ConversionResult.None;
                            }
                            catch (Exception ex)
                            {
                                convertTaskResult = AML3ConversionResult.XmlRuleBreakDetected;
                                // a file that cannot be read or converted is reported, not sent
                                RaiseReportErrorMessage(new List<string>() { R.ImportErrorWindowTitle, ex.Message });
                                // Ends only this file's iteration; the other files still convert.
                                return;
                            }
                        }

                        // List<T>.Add is not safe for concurrent callers, hence the lock across
                        // the parallel iterations.
                        lock (importPackages)
                        {
                            // The xml stays empty when the second conversion is skipped. Every
                            // queued result is None, so it is regenerated from the package before
                            // sending.
                            importPackages.Add(new ImportConstruct(package, xml, convertTaskResult, FolderID, FolderContentsType));
                        }
                    }
                });
                // All conversions are done at this point.
                RaiseDefaultStatusRequested();

                // Packages are handled one by one on this background task. A package's trigger
                // prompts finish before its send task starts, but the send tasks of different
                // packages can overlap.
                foreach (var import in importPackages)
                {
                    RaiseDefaultStatusRequested();

                    // Every queued entry is None, so in effect this checks only whether the
                    // package has triggers.
                    if (import.ConvertTaskResult == AML3ConversionResult.None && import.Package.Triggers.Count > 0)
                    {
                        foreach (TriggerConstruct trigger in import.Package.Triggers)
                        {
                            // Prompts only for enabled triggers, and only until the user chooses
                            // "apply to all". Example: three enabled triggers, and the first
                            // answer is Yes with apply to all. No further prompts appear, and all
                            // three triggers are disabled.
                            if (!m_ApplyImportPreferenceToAllTriggers && trigger.Enabled)
                            {
                                // Invoke is synchronous, so m_ImportTriggerDisabled already holds
                                // this answer when the check after the dialog runs.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // The message text is formatted with the trigger's name and a
                                    // line break.
                                    ConflictConfirmationUC UC = new ConflictConfirmationUC(String.Format(R.ImportWindowMessageDisableCondition, trigger.Name, Environment.NewLine));
                                    PresentationWindow Window = new PresentationWindow(UC);
                                    Window.Title = R.ImportWindowTitle;
                                    Window.Background = Brushes.White;
                                    Window.SizeToContent = SizeToContent.WidthAndHeight;
                                    Window.Owner = Application.Current.MainWindow;
                                    bool? DialogResult = Window.ShowDialog();
                                    // Cancelling keeps this trigger enabled and leaves "apply to
                                    // all" unchanged. A closed dialog with no result still falls
                                    // through and stores the control's answers.
                                    if (DialogResult.HasValue && !DialogResult.Value)
                                    {
                                        // an earlier answer does not stand for this trigger
                                        m_ImportTriggerDisabled = false;
                                        // Returns from the dispatcher action only; the loop still
                                        // applies m_ImportTriggerDisabled, now false, and moves to
                                        // the next trigger.
                                        return;
                                    }

                                    {
                                        // IsYes becomes the remembered answer for later triggers
                                        // that are not prompted.
                                        m_ImportTriggerDisabled = UC.IsYes;
                                        m_ApplyImportPreferenceToAllTriggers = UC.ApplyToAll;
                                    }
                                }));
                            }

                            // Without a prompt, the choice remembered from an earlier prompt,
                            // also of an earlier import run, still applies here.
                            if (m_ImportTriggerDisabled)
                            {
                                // The change is made on the package object before it is
                                // serialized, so the server receives the trigger disabled.
                                trigger.Enabled = false;
                            }
                        }
                    }

                    // Each package gets its own send task, and each task captures that iteration's
                    // import.
                    Task.Factory.StartNew(() =>
                    {
                        RaiseWaitStatusRequested();
                        // Re-serializing the package brings the trigger changes into the XML that
                        // is sent.
                        if (import.ConvertTaskResult == AML3ConversionResult.None)
                        {
                            import.XML = import.Package.SerializeToXml();
                        }

                        // One package per request, with no ImportConflicts set. The resend built
                        // in HandleImportPackagesResponse carries the resolved conflicts.
                        ImportPackagesRequestMessage Request = new ImportPackagesRequestMessage();
                        Request.FolderID = FolderID;
                        Request.FolderContentsType = FolderContentsType;
                        Request.PackagesXml.Add(import.XML);
                        RecordSentMessage(Request);
                        m_ManagementProxy.ImportPackagesRequestAsync(Request, m_SessionID);
                    });
                }
            });
        }


        /// <summary>
        /// Acts only when no import IDs are pending and folders are not being awaited. It resets
        /// the remembered conflict resolutions, the cancelled flag and "apply to all" for triggers,
        /// so the next import starts fresh. m_ImportTriggerDisabled is left as it is. It then
        /// refreshes folders and folder contents.
        /// </summary>
        public void HandleImportPackageFinished(Object Params)
        {

            if (m_ImportMessageIDList.Count == 0 && !m_WaitingForFolders)
            {

                ImportingIDAndNameConflictResolution = ConflictResolutionType.None;
                ImportingIDConflictResolution = ConflictResolutionType.None;
                ImportingNameConflictResolution = ConflictResolutionType.None;
                m_ImportingCancelled = false;
                m_ApplyImportPreferenceToAllTriggers = false;

                GetFolders();
                RaiseFolderContentsQueryRequested();
                RaiseDefaultStatusRequested();
            }

        }

        /// <summary>
        /// Handles one pending import per call: the first ID in m_ImportMessageIDList. The request
        /// and response stored under that ID are read, conflicts are resolved, the packages are
        /// resent with the resolutions, and the ID is removed.
        /// </summary>
        public void HandleImportPackagesResponse(Object Params)
        {
            // With no pending IDs the call does nothing.
            if (m_ImportMessageIDList.Count > 0)
            {
                string id = m_ImportMessageIDList[0];
                // Both casts assume that m_ImportRequests and m_ImportResponses hold entries of
                // these message types under the ID.
                ImportPackagesRequestMessage request = (ImportPackagesRequestMessage)m_ImportRequests[id];
                ImportPackagesResponseMessage response = (ImportPackagesResponseMessage)m_ImportResponses[id];

                #region resolve import conflicts
                // Once cancelled, later responses get no prompts and no resend, but each ID is
                // still removed at the end. Only HandleImportPackageFinished clears the flag.
                if (!m_ImportingCancelled)
                {
                    foreach (ImportConflict conflict in response.ImportConflicts)
                    {
                        //must skip over nulls -- could be nulls in list
                        if (conflict == null || conflict.ConflictType == ImportConflictType.None)
                            continue;

                        //apply remembered resolution if not None
                        if (conflict.ConflictType == ImportConflictType.IDAndName)
                        {
                            // A remembered resolution replaces whatever resolution the response
                            // carried for this conflict type.
                            conflict.ResolutionType = ImportingIDAndNameConflictResolution;
                        }
                        else if (conflict.ConflictType == ImportConflictType.ID)
                        {
                            conflict.ResolutionType = ImportingIDConflictResolution;
                        }
                        else if (conflict.ConflictType == ImportConflictType.Name)
                        {
                            conflict.ResolutionType = ImportingNameConflictResolution;
                        }
                        else
                        {
                            // Any other conflict type gets None, which always leads to a prompt.
                            conflict.ResolutionType = ConflictResolutionType.None;
                        }

                        // None means no remembered choice exists. Example: the first ID conflict
                        // shows a dialog; if the user picks a resolution with ApplyToRemaining,
                        // later ID conflicts in this and later responses are resolved without a
                        // prompt.
                        if (conflict.ResolutionType == ConflictResolutionType.None)
                        {
                            RaiseDefaultStatusRequested();

                            ConflictUC UC = new ConflictUC();
                            UC.ImportConflict = conflict;
                            PresentationWindow Window = new PresentationWindow(UC);
                            Window.Owner = Application.Current.MainWindow;
                            // Blocks until the dialog closes.
                            Window.ShowDialog();

                            // Any close other than a true result cancels the import. This
                            // response's entries are dropped, no resend happens, and later
                            // responses skip prompting and sending.
                            if (!Window.DialogResult.HasValue || !Window.DialogResult.Value)
                            {
                                m_ImportRequests.Remove(id);
                                m_ImportResponses.Remove(id);
                                lock (m_ImportMessageIDList)
                                {
                                    m_ImportMessageIDList.Remove(id);
                                }
                                m_ImportingCancelled = true;
                                // Skips the remaining conflicts and the resend for this package.
                                return;
                            }

                            // The choice is written into the conflict object inside
                            // response.ImportConflicts, and that list is sent back below.
                            conflict.ResolutionType = UC.ResolutionType;

                            // A remembered value lasts across responses until
                            // HandleImportPackageFinished sets it back to None.
                            if (UC.ApplyToRemaining)
                            {
                                //assume that resolution here will never be None -- Skip decision isn't allowed
                                if (conflict.ConflictType == ImportConflictType.IDAndName)
                                {
                                    ImportingIDAndNameConflictResolution = conflict.ResolutionType;
                                }
                                else if (conflict.ConflictType == ImportConflictType.ID)
                                {
                                    ImportingIDConflictResolution = conflict.ResolutionType;
                                }
                                else if (conflict.ConflictType == ImportConflictType.Name)
                                {
                                    ImportingNameConflictResolution = conflict.ResolutionType;
                                }
                            }

                        }
                    }
                }
                #endregion

                #region rebuild each package and send it with the resolved conflicts
                // Each package XML from the original request is parsed and copied into a new
                // package, then serialized again. Only the collections assigned below carry over;
                // any other content of the starting package is left out.
                List<String> xmlList = new List<String>();
                if (!m_ImportingCancelled)
                {
                    foreach (string startingXml in request.PackagesXml)
                    {
                        BelveNex.BPAServer.Migration.v11.ImportManager importManager = new BelveNex.BPAServer.Migration.v11.ImportManager();
                        // Uses the same migration ImportManager conversion as the fallback path in
                        // ImportPackage.
                        PackageConstruct1100 startingPackage = importManager.ConvertXmlToPackage(startingXml);

                        PackageConstruct1100 package = new PackageConstruct1100();
                        package.Folders = startingPackage.Folders;
                        package.Tasks = startingPackage.Tasks;
                        package.TaskProperties = startingPackage.TaskProperties;
                        package.Triggers = startingPackage.Triggers;
                        package.TriggerProperties = startingPackage.TriggerProperties;
                        package.Processes = startingPackage.Processes;
                        package.ItemPermissions = startingPackage.ItemPermissions;
                        package.Exclusions = startingPackage.Exclusions;
                        package.WorkFlows = startingPackage.WorkFlows;
                        package.WorkFlowProperties = startingPackage.WorkFlowProperties;
                        package.WorkflowItemProperties = startingPackage.WorkflowItemProperties;

                        string xml = package.SerializeToXml();
                        xmlList.Add(xml);
                    }

                    // The wait status covers the resend.
                    RaiseWaitStatusRequested();
                    // One request per package XML. Each request carries the whole conflict list of
                    // the response, with the resolutions set above.
                    foreach (string xml in xmlList)
                    {
                        ImportPackagesRequestMessage Request = new ImportPackagesRequestMessage();
                        Request.FolderID = request.FolderID;
                        Request.FolderContentsType = request.FolderContentsType;
                        Request.ImportConflicts = response.ImportConflicts;
                        Request.PackagesXml.Add(xml);
                        RecordSentMessage(Request);
                        m_ManagementProxy.ImportPackagesRequestAsync(Request, m_SessionID);
                    }
                }
                #endregion


                // Reached both after a resend and when the import was cancelled earlier, so the
                // next call handles the next pending ID.
                m_ImportRequests.Remove(id);
                m_ImportResponses.Remove(id);
                lock (m_ImportMessageIDList)
                {
                    m_ImportMessageIDList.Remove(id);
                }
            }
        }


        /// <summary>
        /// Sends one run request per ID, with an empty path. Every entry must be a string, or the
        /// foreach cast throws InvalidCastException.
        /// </summary>
        public void RunWorkflowsByIDs(ArrayList WorkflowIDs)
        {
            foreach (String workflowID in WorkflowIDs)
            {
                RunWorkflowRequestMessage Request = new RunWorkflowRequestMessage();
                Request.WorkFlowID = workflowID;
                Request.WorkFlowPath = String.Empty;
                RecordSentMessage(Request);
                m_ManagementProxy.RunWorkflowRequestAsync(Request, m_SessionID);
            }
        }


        /// <summary>
        /// Names and paths are paired by index. Example: names {A, B} with paths {P1, P2} send (A,
        /// P1) and then (B, P2). WorkflowPaths needs at least as many entries as WorkflowNames, or
        /// indexing throws.
        /// </summary>
        public void RunWorkflowsByNames(ArrayList WorkflowNames, ArrayList WorkflowPaths)
        {
            for (int i = 0; i < WorkflowNames.Count; i++)
            {
                RunWorkflowRequestMessage Request = new RunWorkflowRequestMessage();
                Request.WorkFlowName = WorkflowNames[i].ToString();
                Request.WorkFlowPath = WorkflowPaths[i].ToString();
                RecordSentMessage(Request);
                m_ManagementProxy.RunWorkflowRequestAsync(Request, m_SessionID);
            }
        }

        /// <summary>
        /// Resume a failed workflow
        /// </summary>
        /// <param name="WorkflowID">The workflow to resume</param>
        public void ResumeFailedWorkflow(String WorkflowID)
        {
            // The workflow is identified only by its ID; name and path stay unset.
            RunWorkflowRequestMessage request = new RunWorkflowRequestMessage();
            request.WorkFlowID = WorkflowID;
            request.LocalWorkflow = null; //don't want to send a local workflow anyway
            request.UseLocalWorkflow = false;
            request.Breakpoints = new Dictionary<String, List<WorkflowBreakpoint>>(); //stock workflows get their breakpoints here, but we don't want them
            request.StartingItemIDs = new List<String>(); //we already know where this starts
            request.ResumeFromFailure = true;
            RecordSentMessage(request);
            m_ManagementProxy.RunWorkflowRequestAsync(request, m_SessionID);
        }


        /// <summary>
        /// Sends a separate request for each task ID, rather than one request listing them all.
        /// Entries must be strings.
        /// </summary>
        public void RunTasks(ArrayList TaskIDs)
        {
            foreach (String taskID in TaskIDs)
            {
                RunTasksRequestMessage Request = new RunTasksRequestMessage();
                Request.TaskIDs.Add(taskID);
                RecordSentMessage(Request);
                m_ManagementProxy.RunTasksRequestAsync(Request, m_SessionID);
            }
        }


        /// <summary>
        /// A null argument is ignored. A workflow stops its whole instance. An item, task or step
        /// stops that item instance inside its workflow instance. Any other construct type sends
        /// nothing.
        /// </summary>
        public void StopObjectExecution(RunningWorkflowItemInstanceInfo runningWorkflowItemInstanceInfo)
        {
            if (runningWorkflowItemInstanceInfo == null)
                return;

            // Only the construct type chooses the request; execution status is not checked here.
            switch (runningWorkflowItemInstanceInfo.ConstructType)
            {
                case ConstructType.WorkFlow:
                    {
                        StopWorkflowsRequestMessage Request = new StopWorkflowsRequestMessage();
                        Request.WorkflowInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowInstanceID);
                        RecordSentMessage(Request);
                        m_ManagementProxy.StopWorkflowsRequestAsync(Request, m_SessionID);
                        break;
                    }
                case ConstructType.WorkFlowItem:
                case ConstructType.Task:
                case ConstructType.Step:
                    {
                        StopWorkflowItemsRequestMessage Request = new StopWorkflowItemsRequestMessage();
                        Request.WorkflowInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowInstanceID);
                        Request.WorkflowItemInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowItemInstanceID);
                        RecordSentMessage(Request);
                        m_ManagementProxy.StopWorkflowItemsRequestAsync(Request, m_SessionID);
                        break;
                    }
            }
        }


        /// <summary>
        /// Toggles execution by status: Running pauses and Waiting resumes; any other status sends
        /// nothing. Example: a Task in Running sends PauseWorkflowItems with both the workflow and
        /// the item instance IDs.
        /// </summary>
        public void ChangeObjectExecution(RunningWorkflowItemInstanceInfo runningWorkflowItemInstanceInfo)
        {
            if (runningWorkflowItemInstanceInfo == null)
                return;

            switch (runningWorkflowItemInstanceInfo.Status)
            {
                case WorkFlowItemExecutionStatus.Running:
                    switch (runningWorkflowItemInstanceInfo.ConstructType)
                    {
                        case ConstructType.WorkFlowItem:
                        case ConstructType.Task:
                        case ConstructType.Step:
                            {
                                PauseWorkflowItemsRequestMessage Request = new PauseWorkflowItemsRequestMessage();
                                Request.WorkflowInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowInstanceID);
                                Request.WorkflowItemInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowItemInstanceID);
                                RecordSentMessage(Request);
                                m_ManagementProxy.PauseWorkflowItemsRequestAsync(Request, m_SessionID);
                                break;
                            }
                        // A whole workflow is paused by its instance ID alone.
                        case ConstructType.WorkFlow:
                            {
                                PauseWorkflowRequestMessage Request = new PauseWorkflowRequestMessage();
                                Request.InstanceID = runningWorkflowItemInstanceInfo.WorkflowInstanceID;
                                RecordSentMessage(Request);
                                m_ManagementProxy.PauseWorkflowRequestAsync(Request, m_SessionID);
                                break;
                            }
                    }
                    break;
                // Waiting is the state that is resumed, for items through both IDs and for a
                // workflow through its instance ID.
                case WorkFlowItemExecutionStatus.Waiting:
                    switch (runningWorkflowItemInstanceInfo.ConstructType)
                    {
                        case ConstructType.WorkFlowItem:
                        case ConstructType.Task:
                        case ConstructType.Step:
                            {
                                ResumeWorkflowItemsRequestMessage Request = new ResumeWorkflowItemsRequestMessage();
                                Request.WorkflowInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowInstanceID);
                                Request.WorkflowItemInstanceIDs.Add(runningWorkflowItemInstanceInfo.WorkflowItemInstanceID);
                                RecordSentMessage(Request);
                                m_ManagementProxy.ResumeWorkflowItemsRequestAsync(Request, m_SessionID);
                                break;
                            }
                        case ConstructType.WorkFlow:
                            {
                                ResumeWorkflowRequestMessage Request = new ResumeWorkflowRequestMessage();
                                Request.InstanceID = runningWorkflowItemInstanceInfo.WorkflowInstanceID;
                                RecordSentMessage(Request);
                                m_ManagementProxy.ResumeWorkflowRequest(Request, m_SessionID);
                                break;
                            }
                    }
                    break;
            }
        }


        /// <summary>
        /// The parameters are read from params.txt in a folder named after InstanceID under the
        /// user's temp path. Those values then go through the same steps as the other overload.
        /// </summary>
        public void UpdateTaskSteps(string InstanceID)
        {
            string tempPath = Path.Combine(InfoManager.GetUsersTempPath(), InstanceID);
            string[] lines = FileUtilities.ReadAllLines(Path.Combine(tempPath, "params.txt"));
            // Line 0 holds the task file name; the task ID is the line after its switch, because
            // OpenTaskBuilderPart2 leaves out the switches of empty values.
            string taskFilename = lines[0];
            // Example: lines {"x.aml", "/remotetaskguid", "7"} give IndexOf 1, so the ID is
            // lines[2], "7". Without the switch, IndexOf returns -1 and lines[0] is used.
            string taskID = lines[Array.IndexOf(lines, "/remotetaskguid") + 1];

            // A non-empty m_TaskFilename means another update is in progress. StoreTaskSteps
            // clears it. DoEvents keeps the dispatcher processing between 10 ms sleeps while this
            // thread waits.
            while (m_TaskFilename != String.Empty)
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(10);
            }
            // The flag, file name and callback are set before the request is sent, so
            // StoreTaskSteps finds them when the GetAML response arrives.
            m_WaitingForStepsUpdate = true;
            m_TaskFilename = taskFilename;

            GetTaskResponseMethod = StoreTaskSteps;
            TaskConstruct Task = new TaskConstruct();
            // Only the ID is set; the response's Task object is the one later updated and sent
            // back.
            Task.ID = taskID;

            ModifyTaskRequestMessage Request = new ModifyTaskRequestMessage();
            Request.Action = ActionType.GetAML;
            Request.Task = Task;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyTaskRequestAsync(Request, m_SessionID);
            // Returns only after StoreTaskSteps clears the flag, either after sending the update
            // or when the file read fails.
            while (m_WaitingForStepsUpdate)
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Same sequence as the InstanceID overload, with the ID and file name supplied by the
        /// caller.
        /// </summary>
        public void UpdateTaskSteps(String TaskID, String TaskFilename)
        {
            while (m_TaskFilename != String.Empty)
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(10);
            }
            m_WaitingForStepsUpdate = true;
            m_TaskFilename = TaskFilename;

            GetTaskResponseMethod = StoreTaskSteps;
            TaskConstruct Task = new TaskConstruct();
            Task.ID = TaskID;

            ModifyTaskRequestMessage Request = new ModifyTaskRequestMessage();
            Request.Action = ActionType.GetAML;
            Request.Task = Task;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyTaskRequestAsync(Request, m_SessionID);
            while (m_WaitingForStepsUpdate)
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Reads the edited AML from the file named in m_TaskFilename, puts it into the task from
        /// the GetAML response, and sends an Update request. It then deletes the file and releases
        /// the waiting caller.
        /// </summary>
        protected void StoreTaskSteps(ModifyTaskResponseMessage Response)
        {
            TaskConstruct Task = Response.Task;
            string basePath = InfoManager.GetUsersTempPath();
            string filename = Path.GetFileName(m_TaskFilename);
            // A name with a directory part keeps its own folder; a bare name is looked up in the
            // temp path. Example: "C:\t\x.aml" resolves to "C:\t\x.aml", while "x.aml" resolves to
            // the temp path plus "x.aml".
            if (filename != m_TaskFilename) basePath = Path.GetDirectoryName(m_TaskFilename);

            string path = Path.Combine(basePath, filename);
            // Cleared before the read, so the next UpdateTaskSteps can pass its first wait even if
            // this read fails.
            m_TaskFilename = String.Empty;
            string aml = String.Empty;

            //Bug 9998 
            //read the file in with the original upgraded file's encoding.
            try
            {
                if (USE_CODEPAGE)
                    aml = FileUtilities.ReadAllText(path, TASK_CODEPAGE);
                else
                    aml = FileUtilities.ReadAllText(path);
            }
            catch (Exception)
            {
                // a missing or unreadable file frees the callback and ends the caller's wait
                GetTaskResponseMethod = null;
                // The throw still propagates to whoever invoked this callback.
                m_WaitingForStepsUpdate = false;
                throw;
            }
            Task.AML = aml;
            // Cleared on success as on failure, before the Update request is sent.
            GetTaskResponseMethod = null;

            ModifyTaskRequestMessage Request = new ModifyTaskRequestMessage();
            Request.Action = ActionType.Update;
            Request.Task = Task;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyTaskRequestAsync(Request, m_SessionID);

            // The file is deleted only after the Update is sent. The flag is cleared last, so the
            // waiting caller resumes once the file is gone.
            if (File.Exists(path)) FileUtilities.Delete(path);
            m_WaitingForStepsUpdate = false;
        }


        /// <summary>
        /// The caller's objects are changed in place, then all of them are sent in one Update
        /// request. They stay Enabled even if the server rejects the update.
        /// </summary>
        public void EnableConstruct(List<AutomationObjectInfoConstruct> ConstructInfos)
        {
            foreach (AutomationObjectInfoConstruct info in ConstructInfos)
                info.Enabled = true;

            ModifyConstructInfosRequestMessage Request = new ModifyConstructInfosRequestMessage();
            Request.Action = ActionType.Update;
            Request.ConstructInfos = ConstructInfos;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyConstructInfosRequestAsync(Request, m_SessionID);
        }


        /// <summary>
        /// Mirrors EnableConstruct, with Enabled set to false in place before the single Update
        /// request.
        /// </summary>
        public void DisableConstruct(List<AutomationObjectInfoConstruct> ConstructInfos)
        {
            foreach (AutomationObjectInfoConstruct info in ConstructInfos)
                info.Enabled = false;

            ModifyConstructInfosRequestMessage Request = new ModifyConstructInfosRequestMessage();
            Request.Action = ActionType.Update;
            Request.ConstructInfos = ConstructInfos;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyConstructInfosRequestAsync(Request, m_SessionID);
        }


        /// <summary>
        /// Locking stamps every construct with the active user's ID; unlocking stamps an empty
        /// string. Example: IsLockAction false sets LockedBy to "" on each construct before one
        /// Update request.
        /// </summary>
        public void ChangeLockByConstruct(List<AutomationObjectInfoConstruct> ConstructInfos, Boolean IsLockAction)
        {
            String lockBy = String.Empty;

            if (IsLockAction)
            {
                lockBy = ActiveUser.ID;
            }

            foreach (AutomationObjectInfoConstruct info in ConstructInfos)
            {
                info.LockedBy = lockBy;
            }

            ModifyConstructInfosRequestMessage Request = new ModifyConstructInfosRequestMessage();
            Request.Action = ActionType.Update;
            Request.ConstructInfos = ConstructInfos;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyConstructInfosRequestAsync(Request, m_SessionID);
        }


        /// <summary>
        /// Creation requests here send the construct as given, with Action Create and no changes.
        /// </summary>
        public void CreateNewTask(TaskConstruct Task)
        {
            ModifyTaskRequestMessage Request = new ModifyTaskRequestMessage();
            Request.Action = ActionType.Create;
            Request.Task = Task;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyTaskRequestAsync(Request, m_SessionID);
        }


        public void CreateNewTrigger(TriggerConstruct Trigger)
        {
            ModifyTriggerRequestMessage Request = new ModifyTriggerRequestMessage();
            Request.Action = ActionType.Create;
            Request.Trigger = Trigger;

            // The request already holds this trigger object, so SecureEmailTrigger runs on that
            // same object before it is sent.
            if (Trigger is EmailTriggerConstruct)
            {
                SecureEmailTrigger(Trigger as EmailTriggerConstruct, false);
            }

            RecordSentMessage(Request);
            m_ManagementProxy.ModifyTriggerRequestAsync(Request, m_SessionID);
        }


        public void CreateNewWorkflow(WorkFlowConstruct Workflow)
        {
            ModifyWorkflowRequestMessage Request = new ModifyWorkflowRequestMessage();
            Request.Action = ActionType.Create;
            Request.Workflow = Workflow;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyWorkflowRequestAsync(Request, m_SessionID);
        }


        public void CreateNewProcess(ProcessConstruct Process)
        {
            ModifyProcessRequestMessage Request = new ModifyProcessRequestMessage();
            Request.Action = ActionType.Create;
            Request.Process = Process;
            RecordSentMessage(Request);
            m_ManagementProxy.ModifyProcessRequestAsync(Request, m_SessionID);
        }


        /// <summary>
        /// Rebuilds m_ListContents from the response under its lock. The refresh started and ended
        /// events are both raised inside the lock, even for empty contents.
        /// </summary>
        private void StoreCurrentFolderContents(GetFolderContentsResponseMessage Response)
        {
            lock (m_ListContents)
            {
                RaiseListContentsRefreshStarted();
                m_ListContents.Clear();

                // Sorts the response's own list in place; the local list receives the items in
                // that order.
                Response.Contents.Sort(new AutomationObjectInfoConstructSorter());

                foreach (AutomationObjectInfoConstruct info in Response.Contents)
                    m_ListContents.Add(info);
                RaiseListContentsRefreshEnded();
            }
        }
        #endregion ============= End GENERAL METHODS ==============

    }
}
