/*
 * Launches the external task builder and workflow designer programs, keeps the console's
 * connection list and remembered hosts, and sends folder, license and item-creation requests to
 * the management proxy. To open a task, OpenTaskBuilderPart1 fetches the task's AML synchronously.
 * OpenTaskBuilderPart2 then writes the AML, a license XML file and params.txt into one temp folder
 * and starts AMTB.exe with only a pointer to params.txt. It records the process ID in
 * m_TaskBuilderProcessIDs, which theProcess_Exited prunes under the same lock. Remembered hosts
 * are matched by lowercased hostname after IPToLocalhost, and each change to them is saved through
 * SaveDesktopUserPrefsInternal. Most request methods call RecordSentMessage and then an Async
 * proxy method, returning without waiting for a reply.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using BelveNex.Constructs.v11;
using BelveNex.Constructs.v11.Licensing;
using BelveNex.Communications.Client;
using BelveNex.Messages.WCF;
using BelveNex.SMC.GUI;
using BelveNex.Utilities.v11;
using BelveNex.Resources.SMC;

#endregion

namespace BelveNex.SMC.Managers
{
	public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
	{
		#region Protected and File Scope Members

		#region Protected Methods

		/// <summary>
		/// Clears the cached credentials and fetches the task by ID. If the server returns no task,
		/// an existing task ends with an error report, while a new task goes on with empty AML and
		/// placeholder info. The result is then handed to OpenTaskBuilderPart2 with the current
		/// connection's name and m_ParentHandle.
		/// </summary>
		protected void OpenTaskBuilderPart1(string TaskID, string TBTaskID, string AgentPropertiesFilename, string SharedVariablesFilename, bool IsNew)
		{
			//Clear out any fetched credentials...
			m_FetchedCredentials = null;

			// The directory holding the agent properties file is the working folder for the whole
			// launch: the task AML, LicenseKeyInfo.xml and params.txt all go there, and its last
			// path segment becomes the instance GUID in Part2.
			string folderPath = Path.GetDirectoryName(AgentPropertiesFilename);

			// Only the ID is set, because the fetch request identifies the task by ID alone.
			TaskConstruct justTheTaskID = new TaskConstruct();
			justTheTaskID.ID = TaskID;

			//Get the AML for the task.
			ModifyTaskRequestMessage theRequestMessage = new ModifyTaskRequestMessage();
			theRequestMessage.Action = ActionType.Fetch;
			theRequestMessage.Task = justTheTaskID;
			// Synchronous call: the calling thread blocks until the server replies.
			ModifyTaskResponseMessage theResponseMessage = m_ManagementProxy.ModifyTaskRequest(theRequestMessage, m_SessionID);

			AutomationObjectInfoConstruct theTaskInfo = null;
			string theTaskAML = string.Empty;
			if (theResponseMessage.Task != null)
			{
				theTaskInfo = new AutomationObjectInfoConstruct(theResponseMessage.Task);
				theTaskAML = theResponseMessage.Task.AML;
			}
			else
			{
				// For an existing task, a null reply stops the open after raising the title and
				// message pair, so nothing is written to disk and no process is started.
				if (IsNew == false)
				{
					//We probably don't have permission...
					List<string> errorDetails = new List<string>();
					errorDetails.Add(BelveNex.Resources.SMC.OperationManager.R.TaskNotFoundTitle);
					errorDetails.Add(BelveNex.Resources.SMC.OperationManager.R.TaskNotFound);

					RaiseReportErrorMessage(errorDetails);

					return;
				}

				// A new task has nothing stored on the server yet, so its info is built locally
				// and the AML written to disk stays empty.
				theTaskInfo = new AutomationObjectInfoConstruct();
				theTaskInfo.ID = TaskID;
				theTaskInfo.Name = "New Task";
			}

			// The task file is named after the task ID, e.g. folder C:\Temp\x and ID T1 give
			// C:\Temp\x\T1.aml.
			string taskPath = Path.Combine(folderPath, theTaskInfo.ID + ".aml");

			OpenTaskBuilderPart2(
									theTaskAML,
									theTaskInfo.ID,
									theTaskInfo.Name,
									taskPath,
									folderPath,
									m_ParentHandle,
									m_CurrentConnection.Name,
									AgentPropertiesFilename,
									SharedVariablesFilename,
									false);
		}

		/// <summary>
		/// Writes the task file and license file, builds the task builder's arguments one token per
		/// line into params.txt, starts AMTB.exe pointing at that file, and returns the new process
		/// ID.
		/// </summary>
		public int OpenTaskBuilderPart2(string AML, string TaskID, string TaskName, string TaskFileName, string TempFolderPath, string Handle, string RemoteHostName, string AgentPropertiesFilename, string SharedVariablesFilename, bool IsNew)
		{
			// USE_CODEPAGE decides whether the AML is written with TASK_CODEPAGE or with the
			// helper's default encoding.
			if (USE_CODEPAGE)
			{
				FileUtilities.WriteAllText(TaskFileName, AML, TASK_CODEPAGE);
			}
			else
			{
				FileUtilities.WriteAllText(TaskFileName, AML);
			}

			//Now write the sharing information file.
			string licenseInfoFile = Path.Combine(TempFolderPath, "LicenseKeyInfo.xml");
			string licenseInfo = string.Empty;

			// Only the first entry of SystemLicenses is serialized. With no licenses the file is
			// still written, empty, and is still passed with /license below.
			if (SystemLicenses.Count > 0)
			{
				licenseInfo = SystemLicenses[0].SerializeToXml();
			}

			FileUtilities.WriteAllText(licenseInfoFile, licenseInfo);
			RaiseWaitStatusRequested();

			//Write the instance guid too since we expect it to be correct in the folder name.
			string instanceGuid = Path.GetFileName(TempFolderPath);

			//Generate the parameters for the TB invocation.
			StringBuilder argsBuilder = new StringBuilder();
			// Every flag and every value sits on its own line. The task file comes first and /cm
			// is always present, and each optional flag pair is left out when its value is null or
			// empty.
			argsBuilder.AppendLine(TaskFileName);
			argsBuilder.AppendLine("/cm");

			if (!string.IsNullOrEmpty(TaskName))
			{
				argsBuilder.AppendLine("/cmtaskname");
				argsBuilder.AppendLine(TaskName);
			}

			if (!string.IsNullOrEmpty(Handle))
			{
				argsBuilder.AppendLine("/amtahandle");
				argsBuilder.AppendLine(Handle);
			}

			if (!string.IsNullOrEmpty(RemoteHostName))
			{
				argsBuilder.AppendLine("/remotehostname");
				argsBuilder.AppendLine(RemoteHostName);
			}

			if (!string.IsNullOrEmpty(TaskID))
			{
				argsBuilder.AppendLine("/remotetaskguid");
				argsBuilder.AppendLine(TaskID);
			}

			if (!string.IsNullOrEmpty(AgentPropertiesFilename))
			{
				argsBuilder.AppendLine("/serverbin");
				argsBuilder.AppendLine(AgentPropertiesFilename);
			}

			if (!string.IsNullOrEmpty(SharedVariablesFilename))
			{
				argsBuilder.AppendLine("/sharedvars");
				argsBuilder.AppendLine(SharedVariablesFilename);
			}

			// licenseInfoFile is a combined path and is therefore never empty, so /license is
			// written on every launch.
			if (!string.IsNullOrEmpty(licenseInfoFile))
			{
				argsBuilder.AppendLine("/license");
				argsBuilder.AppendLine(licenseInfoFile);
			}

			if (!string.IsNullOrEmpty(instanceGuid))
			{
				argsBuilder.AppendLine("/instanceguid");
				argsBuilder.AppendLine(instanceGuid);
			}

			// Builds a comma-separated ID list that starts with the active user and appends each
			// enabled user from the report's third element; e.g. active U1 with U2 disabled and U3
			// enabled gives "U1,U3".
			StringBuilder licensedUsers = new StringBuilder();
			licensedUsers.AppendFormat("{0}", ActiveUser.ID);
			ArrayList userReport = GetUserReport(ActiveUser.ID);
			var credentialUsers = userReport[2] as List<AutomationObjectInfoConstruct>;

			for (int i = 0; i < credentialUsers.Count; i++)
			{
				if (credentialUsers[i].Enabled == true)
				{
					licensedUsers.AppendFormat(",{0}", credentialUsers[i].ID);
				}
			}

			argsBuilder.AppendLine("/credentialusers");
			argsBuilder.AppendLine(licensedUsers.ToString());

			// IsVersioningOn fetches the server properties again on each call.
			if (IsVersioningOn() == true)
			{
				argsBuilder.AppendLine("/versioned");
			}

			//Set the 'run' and 'read' parameters if necessary...
			if (ValidateItemOperation(TaskID, ItemPermissionType.Run) == false)
			{
				// Added only when ValidateItemOperation refuses Run permission for this task ID.
				argsBuilder.AppendLine("/run");
			}

			if (ValidateItemOperation(TaskID, ItemPermissionType.Read) == false)
			{
				// Added only when ValidateItemOperation refuses Read permission for this task ID.
				argsBuilder.AppendLine("/read");
			}

			// Everything gathered above goes into params.txt, so the actual command line carries
			// only /paramsfilename with the quoted file path.
			string paramsFile = Path.Combine(TempFolderPath, "params.txt");
			FileUtilities.WriteAllText(paramsFile, argsBuilder.ToString());

			// The builder is cleared and reused to hold the real command-line arguments.
			argsBuilder.Clear();
			argsBuilder.AppendFormat("/paramsfilename \"{0}\"", paramsFile);

			// Start a the Task Builder
			string theExePath = InfoManager.GetExePath();
			// Plain concatenation, so GetExePath must return a path ending in a separator;
			// OpenWorkflowDesignerPart1 joins its path with Path.Combine instead.
			string theTBExe = theExePath + "AMTB.exe";
			// Launch the TB process
			ProcessStartInfo theStartInfo = new ProcessStartInfo();
			theStartInfo.FileName = theTBExe;
			theStartInfo.Arguments = argsBuilder.ToString();
			theStartInfo.WorkingDirectory = TempFolderPath;
			theStartInfo.UseShellExecute = true;
			Process theProcess = new Process();
			// Exited is only raised when EnableRaisingEvents is true, and theProcess_Exited
			// depends on it to drop the ID from m_TaskBuilderProcessIDs.
			theProcess.EnableRaisingEvents = true;
			theProcess.Exited += new EventHandler(theProcess_Exited);
			theProcess.StartInfo = theStartInfo;
			theProcess.Start();
			// Blocks until the new process's message loop is idle before its ID is recorded and
			// the status is reset.
			theProcess.WaitForInputIdle();
			// The list is shared with the Exited handler, which runs on a worker thread.
			lock (m_TaskBuilderProcessIDs)
			{
				m_TaskBuilderProcessIDs.Add(theProcess.Id);
			}
			RaiseWaitStatusRequested();

			RaiseDefaultStatusRequested();
			m_WaitingForTB = false;
			// The returned ID is the same value that was stored in m_TaskBuilderProcessIDs.
			return theProcess.Id;
		}

		#endregion  //Protected Methods
		#region Private File Scope Methods

		/// <summary>
		/// FetchConstruct loads the server properties into CurrentConstruct, which is then cast.
		/// Every VersionBehavior other than NO_VERSIONING counts as versioning on.
		/// </summary>
		protected bool IsVersioningOn()
		{
			FetchConstruct(ConstructType.ServerPropertiesConstruct, "{F910794D-0969-409d-9096-BB9A5BF3D5FE}");
			// This relies on FetchConstruct having left a ServerPropertiesConstruct in
			// CurrentConstruct; any other type makes the cast throw InvalidCastException.
			ServerPropertiesConstruct theServerProperties = (ServerPropertiesConstruct)CurrentConstruct;
			if (theServerProperties.VersionBehavior == ServerPropertiesConstruct.VersioningBehaviorType.NO_VERSIONING)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs on a worker thread when a tracked task builder exits, and only removes that
		/// process's ID from the shared list while holding its lock.
		/// </summary>
		private void theProcess_Exited(object sender, EventArgs e)
		{
			// Get the instanceID and send response message to the server
			// to deduct the license counts.
			Process proc = sender as Process;

			if (proc != null)
			{
				lock (m_TaskBuilderProcessIDs)
				{
					if (m_TaskBuilderProcessIDs.Contains(proc.Id))
					{
						m_TaskBuilderProcessIDs.Remove(proc.Id);
					}
				}
			}
		}

		#endregion  //Private File Scope Methods

		#endregion  //Protected and File Scope Members

		#region Public Methods

		/// <summary>
		/// Refuses to open without Write permission. Otherwise it sets m_WaitingForWFD, launches
		/// the designer, and pumps UI messages in 10 ms steps while the flag stays true.
		/// OpenWorkflowDesignerPart1 sets the flag to false once its launch finishes.
		/// </summary>
		public void OpenWorkflowDesigner(string WorkflowID)
		{
			// Without Write permission a stop box is shown and the method returns before the flag
			// is set or anything is launched.
			if (!ValidateItemOperation(WorkflowID, ItemPermissionType.Write))
			{
				MessageBox.Show(BelveNex.Resources.SMC.OperationManager.R.WorkflowErrorRestrictedAccess, BelveNex.Resources.SMC.OperationManager.R.CommonRestrictedAccessWindowTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			m_WaitingForWFD = true;
			OpenWorkflowDesignerPart1(WorkflowID);

			while (m_WaitingForWFD)
			{
				DispatcherHelper.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Builds the designer's arguments from the current connection plus the workflow ID; e.g.
		/// host srv, port 9000, user admin and workflow W1 give ` srv:9000 "admin" "&lt;encoded
		/// password&gt;" "-ID:W1"`, with the password first passed through
		/// StringManager.EncryptWithMostAdvanced.
		/// </summary>
		protected void OpenWorkflowDesignerPart1(string WorkflowID)
		{
			// Start a the Workflow Designer
			RaiseAppOpenStatusRequested();

			string host = m_CurrentConnection.Host;
			string port = m_CurrentConnection.Port.ToString();
			string username = m_CurrentConnection.Username;
			string password = m_CurrentConnection.Password;

			StringBuilder commandLineArguments = new StringBuilder();
			// Host, port, username, and password, are optional, but if you specify one, you really need to specify
			// all four.
			commandLineArguments.AppendFormat(" {0}:{1} \"{2}\" \"{3}\" \"-ID:{4}\"",
												host, port, username, StringManager.EncryptWithMostAdvanced(password), WorkflowID);

			string theExePath = InfoManager.GetExePath();
			string theWFDExe = Path.Combine(theExePath, "AMWFD.exe");
			// Launch the WFD process
			ProcessStartInfo theStartInfo = new ProcessStartInfo();
			theStartInfo.FileName = theWFDExe;
			theStartInfo.Arguments = commandLineArguments.ToString();
			theStartInfo.UseShellExecute = true;
			Process theProcess = new Process();
			theProcess.StartInfo = theStartInfo;
			theProcess.Start();
			theProcess.WaitForInputIdle();
			// The designer process is not tracked: unlike the task builder, no Exited handler or
			// ID list is used, and the handle is disposed once the process is idle.
			theProcess.Dispose();
			RaiseWaitStatusRequested();

			RaiseDefaultStatusRequested();
			m_WaitingForWFD = false;
		}

		/// <summary>
		/// Serializes m_CurrentDirtyConstruct, which must be a WorkFlowConstruct, to a uniquely
		/// named temp file. It then launches the designer with that file path in place of the -ID
		/// argument.
		/// </summary>
		protected void OpenWorkflowDesignerPart2()
		{
			RaiseWaitStatusRequested();

			WorkFlowConstruct theWFC = (WorkFlowConstruct)m_CurrentDirtyConstruct;

			// get the file name based on construct name
			string filename = StringManager.ConvertConstructNameToFileName(theWFC.Name);
			// prevent possible collisions by adding unique string based on timestamp
			string timestamp = string.Format("[{0}]", DateTime.Now.Ticks.ToString());
			// Get the file to save the AML string to
			string tempPath = InfoManager.GetUsersTempPath();
			// Keeps drawing new tick stamps while the candidate exists, e.g. ticks 12345 give
			// filename[12345].xml. tempPath is concatenated directly, so it must end with a
			// separator.
			while (File.Exists(tempPath + filename + timestamp + ".xml"))
			{
				// need another timestamp now
				timestamp = string.Format("[{0}]", DateTime.Now.Ticks.ToString());
			}
			string tempFile = filename + timestamp + ".xml";

			string fullPath = tempPath + tempFile;

			// save the file with the AML
			string theAML = theWFC.SerializeToXml();
			FileUtilities.WriteAllText(fullPath, theAML);

			string host = m_CurrentConnection.Host;
			string port = m_CurrentConnection.Port.ToString();
			string username = m_CurrentConnection.Username;
			string password = m_CurrentConnection.Password;

			// Same layout as OpenWorkflowDesignerPart1, except the fifth quoted value is the saved
			// file's full path.
			StringBuilder commandLineArguments = new StringBuilder();
			// Host, port, username, and password, are optional, but if you specify one, you really need to specify
			// all four.
			commandLineArguments.AppendFormat(" {0}:{1} \"{2}\" \"{3}\" \"{4}\"",
												host, port, username, StringManager.EncryptWithMostAdvanced(password), fullPath);

			string theExePath = InfoManager.GetExePath();
			string theWFDExe = theExePath + "AMWFD.exe";
			// Launch the WFD process
			ProcessStartInfo theStartInfo = new ProcessStartInfo();
			theStartInfo.FileName = theWFDExe;
			theStartInfo.Arguments = commandLineArguments.ToString();
			theStartInfo.UseShellExecute = true;
			Process theProcess = new Process();
			theProcess.StartInfo = theStartInfo;
			theProcess.Start();
			theProcess.WaitForInputIdle();
			theProcess.Dispose();
			RaiseWaitStatusRequested();

			RaiseDefaultStatusRequested();
			m_WaitingForWFD = false;
		}

		/// <summary>
		/// Points folder responses at StoreCurrentFolderContents and finds the node's top-level
		/// ancestor to choose the construct type. It then requests the folder's contents
		/// asynchronously; agent branches also get a connected-agents refresh.
		/// </summary>
		public void TreeNodeSelected(TreeViewItem SelectedNode)
		{
			RaiseWaitStatusRequested();

			// save a reference to the appropriate delegate to make sure we handle
			// the appropriate response to the deferred/paritial message
			GetFolderInternalsResponseMethod = new GetFolderInternalsResponseDelegate(StoreCurrentFolderContents);

			AutomationObjectInfoConstruct theFolder = (AutomationObjectInfoConstruct)SelectedNode.Tag;

			// traverse node ancestory until repository root node is found
			TreeViewItem rootNode = SelectedNode;
			// Climbs until the parent is the TreeView itself or the parent's tag is
			// m_RepositoryRootInfo. rootNode therefore ends as either a top-level node or a direct
			// child of the repository root.
			while (rootNode.Parent.GetType().Name.Equals("TreeView") == false)
			{
				TreeViewItem itm = (TreeViewItem)rootNode.Parent;
				if (itm.Tag == m_RepositoryRootInfo)
				{
					break;
				}
				rootNode = itm;
			}
			// determine appropriate construct type of node based on repository root node
			ConstructType theType = ConstructType.FolderConstruct;
			// Tags are compared by reference against the cached root infos; a root that matches
			// none of them leaves the type as FolderConstruct.
			if (rootNode.Tag == m_WorkflowRootInfo)
				theType = ConstructType.WorkFlowConstruct;
			else if (rootNode.Tag == m_TriggerRootInfo)
				theType = ConstructType.TriggerConstruct;
			else if (rootNode.Tag == m_TaskRootInfo)
				theType = ConstructType.TaskConstruct;
			else if (rootNode.Tag == m_ProcessRootInfo)
				theType = ConstructType.ProcessConstruct;
			else if (rootNode.Tag == m_UsersRootInfo)
				theType = ConstructType.UserConstruct;
			else if (rootNode.Tag == m_UserGroupsRootInfo)
				theType = ConstructType.UserGroupConstruct;
			else if (rootNode.Tag == m_TaskAgentsRootInfo || rootNode.Tag == m_ProcessAgentsRootInfo)
				theType = ConstructType.MachineConstruct;
			else if (rootNode.Tag == m_AgentGroupsRootInfo)
				theType = ConstructType.AgentGroupConstruct;

			// request folder internals
			GetFolderContentsRequestMessage theRequestMessage = new GetFolderContentsRequestMessage();
			theRequestMessage.FolderID = theFolder.ID;
			theRequestMessage.ConstructType = theType;
			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.GetFolderContentsRequestAsync(theRequestMessage, m_SessionID);

			// Task agents, process agents and agent groups also ask for all connected agents, so
			// agent state shown with the folder stays current.
			if (rootNode.Tag == m_TaskAgentsRootInfo || rootNode.Tag == m_ProcessAgentsRootInfo || rootNode.Tag == m_AgentGroupsRootInfo)
			{
				// request other information to keep cached agent information up to date with any agent polling messages
				GetAllConnectedAgentsRequestMessage theConnectedAgentMessage = new GetAllConnectedAgentsRequestMessage();
				RecordSentMessage(theConnectedAgentMessage);
				m_ManagementProxy.GetAllConnectedAgentsRequestAsync(theConnectedAgentMessage, m_SessionID);
			}
		}

		/// <summary>
		/// Variant for callers that already know the folder ID and type: no tree walk and no
		/// connected-agents request.
		/// </summary>
		public void TreeNodeSelected(string folderID, ConstructType theType)
		{
			RaiseWaitStatusRequested();

			// save a reference to the appropriate delegate to make sure we handle
			// the appropriate response to the deferred/paritial message
			GetFolderInternalsResponseMethod = new GetFolderInternalsResponseDelegate(StoreCurrentFolderContents);

			// request folder internals
			GetFolderContentsRequestMessage theRequestMessage = new GetFolderContentsRequestMessage();
			theRequestMessage.FolderID = folderID;
			theRequestMessage.ConstructType = theType;
			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.GetFolderContentsRequestAsync(theRequestMessage, m_SessionID);
		}

		/// <summary>
		/// Replaces m_ListContents with the given nodes. The started and ended events are raised
		/// inside the lock, so their handlers run while the list is locked.
		/// </summary>
		public void RepositoryNodeSelected(List<AutomationObjectInfoConstruct> RootNodes)
		{
			lock (m_ListContents)
			{
				RaiseListContentsRefreshStarted();
				m_ListContents.Clear();
				foreach (AutomationObjectInfoConstruct info in RootNodes)
					m_ListContents.Add(info);
				RaiseListContentsRefreshEnded();
			}
		}

		/// <summary>
		/// Synchronous license refresh. A thrown exception is reported through
		/// RaiseLicensingCallFailed and ExceptionManager instead of propagating, and the default
		/// status is restored in both cases.
		/// </summary>
		public void UpdateLicenses()
		{
			//Get the system licenses.
			GetLicenseKeyInfoRequestMessage theRequestMessage = new GetLicenseKeyInfoRequestMessage();

			try
			{
				GetLicenseKeyInfoResponseMessage theResponseMessage = m_ManagementProxy.GetLicenseKeyInfoRequest(theRequestMessage, m_SessionID);
				HandleLicenseKeyInfoChanges(theResponseMessage.ResponseResult, theResponseMessage.LicenseKeyInfos, theResponseMessage.ResponseErrorText);
			}
			catch (Exception theException)
			{
				RaiseLicensingCallFailed("Failed to get license apply results from server.");
				ExceptionManager.HandleException("Belvenex Management Console 2022", theException);
			}

			RaiseDefaultStatusRequested();
		}

		/// <summary>
		/// Builds a new license map keyed by LicenseKey, or by HardwareID when the key is blank,
		/// keeping the first entry for a repeated key. It sets a change flag and then swaps in the
		/// new map.
		/// </summary>
		protected void HandleLicenseKeyInfoChanges(bool responseResult, ArrayList licenseKeyInfos, string errorText)
		{
			if (responseResult == true)
			{
				//Note here that we compare the count of updated licenses to the count of known licenses and
				//fire that we have updated details if they are different. This is because you can revoke a
				//license key which removes it from the list of known licenses or your license key expire
				//which means it will appear the next time.

				bool hasDetailsChanged = false;
				Dictionary<string, LicenseKeyInfo> updatedLicenses = new Dictionary<string, LicenseKeyInfo>();

				// Iterate the resulting collection
				foreach (LicenseKeyInfo theLicense in licenseKeyInfos)
				{
					string theLicenseKey = theLicense.LicenseKey;

					if (string.IsNullOrWhiteSpace(theLicenseKey))
					{
						theLicenseKey = theLicense.HardwareID;
					}

					if (!updatedLicenses.ContainsKey(theLicenseKey))
					{
						updatedLicenses.Add(theLicenseKey, theLicense);
					}

					// Each key is struck from the old map, so what remains afterwards are licenses
					// that vanished. E.g. old {A,B} and new {A,C}: C is new and B is left over, so
					// the result is true. Old {A} and new {A} gives false. A key repeated in the
					// reply is no longer in the old map the second time, so it also sets the flag.
					if (m_SystemLicenses.ContainsKey(theLicenseKey))
					{
						m_SystemLicenses.Remove(theLicenseKey);
					}
					else
					{
						hasDetailsChanged = true;
					}
				}

				hasDetailsChanged = hasDetailsChanged || (m_SystemLicenses.Count > 0);

				// The old map is only used for counting and is discarded here.
				m_SystemLicenses = updatedLicenses;

				RaiseLicenseReceived(hasDetailsChanged);

				//if we we're called from the ApplyNewLicense API call, go ahead and raise the success message here.
				if (m_LicenseApplied == true)
				{
					m_LicenseApplied = false;
					RaiseApplyLicenseKeySucceed();
				}
			}
			else
			{
				RaiseLicensingCallFailed(errorText);
			}
		}

		/// <summary>
		/// Asynchronous counterpart of UpdateLicenses; nothing is handled here.
		/// </summary>
		public void RequestLicenses()
		{
			GetLicenseKeyInfoRequestMessage theRequestMessage = new GetLicenseKeyInfoRequestMessage();

			// Send the message...
			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.GetLicenseKeyInfoRequestAsync(theRequestMessage, m_SessionID);
		}

		public void RequestLicenseModification(string newKey)
		{
			RaiseWaitStatusRequested();
			// Cleared before sending so that a value left over from earlier cannot trigger the
			// success event in HandleLicenseKeyInfoChanges.
			m_LicenseApplied = false;

			// Use the SessionID to identify this client
			ApplyLicenseKeyRequestMessage theRequestMessage = new ApplyLicenseKeyRequestMessage();
			theRequestMessage.LicenseKey = newKey;

			// Send the message...
			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ApplyLicenseKeyRequestAsync(theRequestMessage, m_SessionID);
		}

		/// <summary>
		/// Fetches license info synchronously only to show its TrialRequestNotice. The trial
		/// request is sent asynchronously, and only when the user answers Yes.
		/// </summary>
		public void RequestTrialLicense()
		{
			GetLicenseKeyInfoResponseMessage response = m_ManagementProxy.GetLicenseKeyInfoRequest(new GetLicenseKeyInfoRequestMessage(), m_SessionID);
			MessageBoxResult questionResult = MessageBox.Show(response.TrialRequestNotice, "Get FREE trial", MessageBoxButton.YesNo, MessageBoxImage.Question);

			if (questionResult == MessageBoxResult.Yes)
			{
				RaiseWaitStatusRequested();
				GetTrialLicenseKeyRequestMessage theRequestMessage = new GetTrialLicenseKeyRequestMessage();

				RecordSentMessage(theRequestMessage);
				m_ManagementProxy.GetTrialLicenseKeyRequestAsync(theRequestMessage, m_SessionID);
			}
		}

		protected void DetermineConnType()
		{
		}

		/// <summary>
		/// Creates a TCP connection for each remembered host and raises ConnectionAdded for each.
		/// It opens the one whose hostname exactly equals the first default connection's hostname;
		/// when several match, the last one wins. The return value is the count of remembered
		/// hosts.
		/// </summary>
		public int SetupInitialConnections()
		{
			string host = string.Empty;
			int port = 0;
			string username = string.Empty;
			string password = string.Empty;

			//The host name of the default connection.
			string activeHostname = string.Empty;

			//Setup the default connections...
			if (DefaultConnections.Count > 0) activeHostname = ((MachineConnConstruct)DefaultConnections[0]).Hostname;

			Connection choiceToLaunch = null;

			//Then setup the remembered connections...
			foreach (MachineConnConstruct theMachine in RememberedHosts)
			{
				host = theMachine.Hostname;
				port = theMachine.Port;
				username = theMachine.Username;
				// The stored PasswordHash is what gets passed as the connection's password.
				password = theMachine.PasswordHash;

				Connection theConnection = SetupTcpConnection(host, port, username, password);
				m_Connections.Add(theConnection.ID, theConnection);
				RaiseConnectionAdded(theConnection.ID);

				if (host == activeHostname) choiceToLaunch = theConnection;
			}

			//Now open the connection...
			if (choiceToLaunch != null)
			{
				OpenConnection(choiceToLaunch);
			}

			//Return the number of connecitons...
			return RememberedHosts.Count;
		}

		/// <summary>
		/// Looks up remembered credentials for the host part of HostAndPort and connects with them,
		/// or with empty credentials when no host matches.
		/// </summary>
		public void GetUsernamePasswordAndConnect(string HostAndPort)
		{
			string defaultUserName = string.Empty;
			string defaultPasswordHash = string.Empty;

			string treePathHostname = StringManager.GetHostname(HostAndPort);

			foreach (MachineConnConstruct theConnection in RememberedHosts)
			{
				// The host part is matched against the stored Hostname as RememberConnection
				// stores it. If nothing matches, the user name and password stay empty.
				if (IPToLocalhost(treePathHostname.ToLower()) == theConnection.Hostname.ToLower())
				{
					defaultUserName = theConnection.Username;
					defaultPasswordHash = theConnection.PasswordHash;
					break;
				}
			}

			CreateAndOpenNewConnection(HostAndPort, defaultUserName, defaultPasswordHash);
		}

		/// <summary>
		/// Drops the matching remembered host and clears the defaults if the first default is this
		/// host, then saves. It closes the connection if it is the current one. ConnectionRemoved
		/// is raised while m_Connections still holds the entry.
		/// </summary>
		public void RemoveConnection(Connection theConnection)
		{
			foreach (MachineConnConstruct theMachineConn in RememberedHosts)
			{
				if (theMachineConn.Hostname.ToLower() == IPToLocalhost(theConnection.Host.ToLower()))
				{
					// Leaving the loop right after Remove means enumeration does not continue over
					// the changed collection; only the first match is removed.
					RememberedHosts.Remove(theMachineConn);
					break;
				}
			}

			if (DefaultConnections.Count > 0)
			{
				string defaultConnection = ((MachineConnConstruct)DefaultConnections[0]).Hostname;
				if (defaultConnection.ToLower() == IPToLocalhost(theConnection.Host).ToLower())
					DefaultConnections.Clear();
			}

			SaveDesktopUserPrefsInternal();

			if (theConnection.ID == CurrentConnection.ID)
			{
				base.CloseConnection(theConnection);
			}

			RaiseConnectionRemoved(theConnection.ID);

			m_Connections.Remove(theConnection.ID);
		}

		/// <summary>
		/// Adds a remembered entry only when no entry has the same normalized host; an existing
		/// entry keeps its old credentials. Hostname stores the IPToLocalhost form and Name stores
		/// the raw host.
		/// </summary>
		protected void RememberConnection(Connection theConnection)
		{
			//Remove any prior connection of the same host...
			string connHost = IPToLocalhost(theConnection.Host.ToLower());
			bool foundMatch = false;

			foreach (MachineConnConstruct rememberedConn in RememberedHosts)
			{
				string rememberedHost = rememberedConn.Hostname.ToLower();
				if (rememberedHost == connHost)
				{
					foundMatch = true;
					break;
				}
			}

			if (foundMatch == false)
			{
				MachineConnConstruct newRememberedConn = new MachineConnConstruct();
				newRememberedConn.Hostname = IPToLocalhost(theConnection.Host);
				newRememberedConn.Name = theConnection.Host;
				newRememberedConn.Port = theConnection.Port;
				newRememberedConn.Username = theConnection.Username;
				newRememberedConn.PasswordHash = theConnection.Password;
				RememberedHosts.Add(newRememberedConn);
			}

			SaveDesktopUserPrefsInternal();
		}

		/// <summary>
		/// Removes the first remembered entry for this host; preferences are saved even when
		/// nothing matched.
		/// </summary>
		protected void ForgetConnection(Connection theConnection)
		{
			//Remove any prior connection of the same host...
			string connHost = IPToLocalhost(theConnection.Host.ToLower());

			foreach (MachineConnConstruct rememberedConn in RememberedHosts)
			{
				string rememberedHost = rememberedConn.Hostname.ToLower();
				if (rememberedHost == connHost)
				{
					RememberedHosts.Remove(rememberedConn);
					break;
				}
			}

			SaveDesktopUserPrefsInternal();
		}

		/// <summary>
		/// Copies the connection's user name and password onto the matching remembered entry. When
		/// the active user validates by AD, the stored password is blanked, so no password is saved
		/// for that host.
		/// </summary>
		public void RememberConnectionAuthenticationInfo(Connection theConnection)
		{
			//Remove any prior connection of the same host...
			string connHost = IPToLocalhost(theConnection.Host.ToLower());

			foreach (MachineConnConstruct rememberedConn in RememberedHosts)
			{
				string rememberedHost = rememberedConn.Hostname.ToLower();
				if (rememberedHost == connHost)
				{
					rememberedConn.Username = theConnection.Username;
					rememberedConn.PasswordHash = theConnection.Password;

					if (ActiveUser != null)
					{
						if (ActiveUser.ShouldValidateByAD())
						{
							rememberedConn.PasswordHash = string.Empty;
						}
					}

					break;
				}
			}

			SaveDesktopUserPrefsInternal();
		}

		/// <summary>
		/// Remembers and saves the host before announcing the new connection.
		/// </summary>
		public void ApplyConnectionAdd(Connection theConnection)
		{
			RememberConnection(theConnection);
			RaiseConnectionAdded(theConnection.ID);
		}

		/// <summary>
		/// Looks up the connection by ID. An unknown ID falls back to the only connection when
		/// exactly one exists; zero connections or more than one throw ProtocolViolationException.
		/// </summary>
		protected void CloseConnection(string ConnectionID)
		{
			Connection theConnection = null;

			if (m_Connections.ContainsKey(ConnectionID) == false)
			{
				switch (m_Connections.Values.Count)
				{
					case 0:
						throw new ProtocolViolationException("No connections could be found.");
					case 1:
						// The foreach with break is how the single value is taken from the
						// collection.
						foreach (Connection conn in m_Connections.Values)
						{
							theConnection = conn;
							break;
						}
						break;
					default:
						throw new ProtocolViolationException("The ConnectionID cannot be found in list of connections.");
				}
			}
			else
			{
				theConnection = m_Connections[ConnectionID];
			}

			base.CloseConnection(theConnection);
		}

		/// <summary>
		/// A Remove request carrying no constructs; it only produces server traffic on the session.
		/// </summary>
		public void KeepConnectionAlive()
		{
			ModifyConstructInfosRequestMessage theRequestMessage = new ModifyConstructInfosRequestMessage();
			theRequestMessage.Action = ActionType.Remove; //Just keeps the connection alive.

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyConstructInfosRequestAsync(theRequestMessage, m_SessionID);
		}

		/// <summary>
		/// Disposes the polling timer and clears the field.
		/// </summary>
		protected override void DoCleanUp()
		{
			m_MessagePollingTimer.Dispose();
			m_MessagePollingTimer = null;
		}

		/// <summary>
		/// Each CreateNew method sends an asynchronous Add request for a fresh construct under
		/// FolderID, with the default name for its kind.
		/// </summary>
		public void CreateNewFolder(string FolderID)
		{
			FolderConstruct newFolder = new FolderConstruct();
			newFolder.ParentID = FolderID;
			newFolder.Name = StringManager.OPMAN_NEWFOLDER_NAME;

			ModifyFolderRequestMessage theRequestMessage = new ModifyFolderRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.Folder = newFolder;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyFolderRequestAsync(theRequestMessage, m_SessionID);
		}

		public void CreateNewTask(string FolderID)
		{
			TaskConstruct newTask = new TaskConstruct();
			newTask.ParentID = FolderID;
			newTask.Name = StringManager.OPMAN_NEWTASK_NAME;

			ModifyTaskRequestMessage theRequestMessage = new ModifyTaskRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.Task = newTask;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyTaskRequestAsync(theRequestMessage, m_SessionID);
		}

		public void CreateNewProcess(string FolderID)
		{
			ProcessConstruct newProcess = new ProcessConstruct();
			newProcess.ParentID = FolderID;
			newProcess.Name = StringManager.OPMAN_NEWPROCESS_NAME;

			ModifyProcessRequestMessage theRequestMessage = new ModifyProcessRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.Process = newProcess;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyProcessRequestAsync(theRequestMessage, m_SessionID);
		}

		public void CreateNewWorkflow(string FolderID)
		{
			WorkFlowConstruct newWorkflow = new WorkFlowConstruct();
			newWorkflow.ParentID = FolderID;
			newWorkflow.Name = StringManager.OPMAN_NEWWORKFLOW_NAME;

			ModifyWorkflowRequestMessage theRequestMessage = new ModifyWorkflowRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.Workflow = newWorkflow;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyWorkflowRequestAsync(theRequestMessage, m_SessionID);
		}

		public void CreateNewAgentGroup(string FolderID)
		{
			AgentGroupConstruct newagentGroup = new AgentGroupConstruct();
			newagentGroup.ParentID = FolderID;
			newagentGroup.Name = StringManager.OPMAN_NEWAGENTGROUP_NAME;

			ModifyAgentGroupRequestMessage theRequestMessage = new ModifyAgentGroupRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.AgentGroup = newagentGroup;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyAgentGroupRequestAsync(theRequestMessage, m_SessionID);
		}

		public void CreateNewUserGroup(string FolderID)
		{
			UserGroupConstruct newUserGroup = new UserGroupConstruct();
			newUserGroup.ParentID = FolderID;
			newUserGroup.Name = StringManager.OPMAN_NEWUSERGROUP_NAME;

			ModifyUserGroupRequestMessage theRequestMessage = new ModifyUserGroupRequestMessage();
			theRequestMessage.Action = ActionType.Add;
			theRequestMessage.UserGroup = newUserGroup;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyUserGroupRequestAsync(theRequestMessage, m_SessionID);
		}

		/// <summary>
		/// The given constructs are sent as they are in one Remove request, without fetching them
		/// again first.
		/// </summary>
		public void RemoveConstructs(List<AutomationConstruct> InfosOfConstructsToRemove)
		{
			RaiseWaitStatusRequested();

			// no need to fetch first - already have info - set it in the object
			ModifyConstructsRequestMessage theRequestMessage = new ModifyConstructsRequestMessage();
			theRequestMessage.Action = ActionType.Remove;
			theRequestMessage.Constructs = InfosOfConstructsToRemove;

			RecordSentMessage(theRequestMessage);
			m_ManagementProxy.ModifyConstructsRequestAsync(theRequestMessage, m_SessionID);
		}

		public void RefreshFolderContents(TreeViewItem SelectedNode)
		{
			// Nodes whose info ID equals this fixed identifier are never refreshed; every other
			// node is reloaded through TreeNodeSelected.
			if (((AutomationObjectInfoConstruct)SelectedNode.Tag).ID != "{B1114A8C-6429-49ca-85AA-B09711BBCAB6}")
			{
				TreeNodeSelected(SelectedNode);
			}
		}

		public void GetFolders()
		{
			// Nothing happens without a valid license. With one, m_WaitingForFolders is set and
			// the message is recorded, but the request is only sent when a session ID exists.
			if (IsValidLicense() == true)
			{
				m_WaitingForFolders = true;

				GetAllFoldersRequestMessage theRequestMessage = new GetAllFoldersRequestMessage();

				RecordSentMessage(theRequestMessage);

				if (m_SessionID != string.Empty)
					m_ManagementProxy.GetAllFoldersRequestAsync(theRequestMessage, m_SessionID);
			}
		}

		#endregion  //Public Methods
	}
}
