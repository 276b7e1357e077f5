/*
 * Sends management requests to the server through m_ManagementProxy, recording each message with
 * RecordSentMessage before it goes out. Most sends are asynchronous: a m_WaitingFor... flag is
 * raised first, and the report, move and drag-export methods then pump the dispatcher in 10 ms
 * steps until that flag is cleared. Report replies are read from the single shared m_ReportResults
 * field. File export runs as a chain: Part1 sends the request, the reply is routed to Part2
 * through ExportConstructsResponseMethod, and Part2 stores the package in fields and hands off to
 * Part3 on the UI thread. Copying is the one blocking proxy call here.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Collections;
using System.Collections.Specialized;

using BelveNex.SMC.GUI;

using BelveNex.Constructs.v11;
using BelveNex.Communications.Client;
using BelveNex.Messages.WCF;
using BelveNex.Resources.SMC;

using BelveNex.Utilities.v11;
using Microsoft.Win32; // Used by file-dialogs

using R = BelveNex.Resources.SMC.OperationManager.R;

namespace BelveNex.SMC.Managers
{
	public partial class OperationManager : OperationManagerBase, IOperationManager, IBPAManagementClient
	{
		/// <summary>
		/// Forwards a credential change to the server. ActionType.None sends nothing, and no
		/// waiting flag is raised, so callers cannot tell when the reply arrives.
		/// </summary>
		public void ModifyCredentials(CredentialConstruct credentialConstruct, ActionType action)
		{
			if (action != ActionType.None)
			{
				var message = new ModifyCredentialsRequestMessage { Action = action, Credential = credentialConstruct };

				RecordSentMessage(message);
				m_ManagementProxy.ModifyCredentialsRequestAsync(message, m_SessionID);
			}
		}


		/// <summary>
		/// Same pattern as ModifyCredentials, for a vault connection: None is ignored and nothing
		/// waits on the reply.
		/// </summary>
		public void ModifyVaultConnections(VaultConnectionConstruct vaultConnectionConstruct, ActionType action)
		{
			if (action != ActionType.None)
			{
				var message = new ModifyVaultConnectionsRequestMessage { Action = action, VaultConnection = vaultConnectionConstruct };

				RecordSentMessage(message);
				m_ManagementProxy.ModifyVaultConnectionsRequestAsync(message, m_SessionID);
			}
		}

		/// <summary>
		/// Fetches one task by reusing the modify request with ActionType.Get. The construct
		/// carries only the ID. The flag is raised before the send so it is already set when a
		/// reply comes back.
		/// </summary>
		protected void GetTask(string TaskID)
		{
			//flag our wait
			m_WaitingForTask = true;

			//Create our Get Task
			TaskConstruct task = new TaskConstruct() { ID = TaskID };

			var message = new ModifyTaskRequestMessage { Action = ActionType.Get, Task = task };

			//Send GetTask Message to the Server
			RecordSentMessage(message);
			m_ManagementProxy.ModifyTaskRequestAsync(message, m_SessionID);
		}
		/// <summary>
		/// Workflow counterpart of GetTask: a Get request whose construct holds only the ID.
		/// </summary>
		protected void GetWorkflow(string WorkflowID)
		{
			//flag our wait
			m_WaitingForWorkflow = true;

			//Create our Get Workflow
			WorkFlowConstruct workFlow = new WorkFlowConstruct();

			workFlow.ID = WorkflowID;

			var message = new ModifyWorkflowRequestMessage { Action = ActionType.Get, Workflow = workFlow };

			//Send GetWorkflow Message to the Server
			RecordSentMessage(message);
			m_ManagementProxy.ModifyWorkflowRequestAsync(message, m_SessionID);
		}
		/// <summary>
		/// Trigger counterpart of GetTask. It raises m_WaitingForTriggers, the plural flag, even
		/// though only one trigger is requested.
		/// </summary>
		protected void GetTrigger(string TriggerID)
		{
			//flag our wait
			m_WaitingForTriggers = true;

			//Create our Get Trigger
			TriggerConstruct trigger = new TriggerConstruct() { ID = TriggerID };

			var message = new ModifyTriggerRequestMessage { Action = ActionType.Get, Trigger = trigger };

			//Send GetTrigger Message to the Server
			RecordSentMessage(message);
			m_ManagementProxy.ModifyTriggerRequestAsync(message, m_SessionID);
		}

		public void RefreshUsers()
		{
			// Skips the request while a user fetch is still pending, so repeated refreshes do not
			// stack duplicate requests.
			if (!m_WaitingForUsers)
			{
				// Drops any response callback left by an earlier caller before the new request is
				// sent.
				GetUsersResponseMethod = null;
				this.GetUsers();
			}
		}
		//Remote commands (service thread)
		protected void GetUsers()
		{
			//flag our wait
			m_WaitingForUsers = true;

			// Unlike RefreshUsers, this sets the flag and sends every time, even if a request is
			// already outstanding.
			var message = new GetAllUsersRequestMessage();

			//Send to the server
			RecordSentMessage(message);
			m_ManagementProxy.GetAllUsersRequestAsync(message, m_SessionID);
		}

		protected void GetUserGroups()
		{
			//flag our wait
			m_WaitingForUserGroups = true;
			
			// Same send pattern as GetUsers, for user groups. The flag is raised before the async
			// call.
			var message = new GetAllUserGroupsRequestMessage();
			//Send to the server
			RecordSentMessage(message);
			m_ManagementProxy.GetAllUserGroupsRequestAsync(message, m_SessionID);
		}

		// ==========================================
		// Agent methods
		// ==========================================
		public void RefreshAgents()
		{
			// Delegates to GetAgents. Nothing waits here; use SyncAgents to block until the
			// replies arrive.
			this.GetAgents();
		}

		private void GetAgents()
		{
			// Three independent requests go out, and each routes its reply to StoreAgents. Each
			// response method is assigned before its own send, so it is in place when that reply
			// is handled.
			this.GetAvailableAgentsResponseMethod = this.StoreAgents;
			this.GetAvailableAgents();
			this.GetAgentGroupsResponseMethod = this.StoreAgents;
			this.GetAgentGroups();
			this.GetConnectedAgentsResponseMethod = this.StoreAgents;
			this.GetConnectedAgents();
		}

		public void SyncAgents()
		{
			// Blocks until all three agent flags are false, polling every 5 ms. Unlike the report
			// methods it does not pump the dispatcher, and there is no timeout.
			this.GetAgents();
			do
			{
				Thread.Sleep(5);
			}
			while ((m_WaitingForAvailableAgents || m_WaitingForAgentGroups) || m_WaitingForConnectedAgents);
		}

		protected void GetAvailableAgents()
		{
			//Flag our wait
			m_WaitingForAvailableAgents = true;

			// Loads the full agent list. MoveLocalConstructs and CopyLocalConstructs look up agent
			// types in m_AvailableAgents.
			var message = new GetAllAgentsRequestMessage();

			//Send GetAllAgents to the server
			RecordSentMessage(message);
			m_ManagementProxy.GetAllAgentsRequestAsync(message, m_SessionID);
		}

		protected void GetAgentGroups()
		{
			//flag our wait
			m_WaitingForAgentGroups = true;

			// Same pattern as GetAvailableAgents, for agent groups.
			var message = new GetAllAgentGroupsRequestMessage();

			//Send GetAllAgentGroups to the server
			RecordSentMessage(message);
			m_ManagementProxy.GetAllAgentGroupsRequestAsync(message, m_SessionID);
		}

		protected void GetConnectedAgents()
		{
			//Flag our wait
			m_WaitingForConnectedAgents = true;

			// Same pattern, for the agents that are currently connected.
			var message = new GetAllConnectedAgentsRequestMessage();

			//Send GetAllConnectedAgents to the server
			RecordSentMessage(message);
			m_ManagementProxy.GetAllConnectedAgentsRequestAsync(message, m_SessionID);
		}

		// ==========================================
		// Report methods
		// ==========================================
		public ArrayList GetWorkflowReport(string WorkflowID)
		{
			//flag our wait
			m_WaitingForWorkflowReportRequest = true;

			// Every report method follows this pattern: raise its own flag, send, pump the
			// dispatcher until the flag is cleared, then return m_ReportResults. Because all the
			// reports share that field, two reports outstanding at once would read the same list.
			var message = new GetReportForWorkflowRequestMessage();
			message.WorkflowID = WorkflowID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForWorkflowRequestAsync(message, m_SessionID);

			// There is no timeout. If the flag is never cleared, this call never returns.
			while (m_WaitingForWorkflowReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		public ArrayList GetTaskReport(string TaskID)
		{
			//flag our wait
			m_WaitingForTaskReportRequest = true;

			// Same as GetWorkflowReport, keyed by TaskID with its own waiting flag.
			var message = new GetReportForTaskRequestMessage();
			message.TaskID = TaskID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForTaskRequestAsync(message, m_SessionID);

			while (m_WaitingForTaskReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		public ArrayList GetProcessReport(string ProcessID)
		{
			//flag our wait
			m_WaitingForProcessReportRequest = true;

			// Same pattern, for a process.
			var message = new GetReportForProcessRequestMessage();
			message.ProcessID = ProcessID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForProcessRequestAsync(message, m_SessionID);

			while (m_WaitingForProcessReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}
		
		public ArrayList GetTriggerReport(string TriggerID)
		{
			//flag our wait
			m_WaitingForTriggerReportRequest = true;

			// Same pattern, for a trigger.
			var message = new GetReportForTriggerRequestMessage();
			message.TriggerID = TriggerID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForTriggerRequestAsync(message, m_SessionID);

			while (m_WaitingForTriggerReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		public ArrayList GetAgentReport(string AgentID)
		{
			//flag our wait
			m_WaitingForAgentReportRequest = true;

			// Same pattern, for a single agent.
			var message = new GetReportForAgentRequestMessage();
			message.AgentID = AgentID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForAgentRequestAsync(message, m_SessionID);

			while (m_WaitingForAgentReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		public ArrayList GetAgentGroupReport(string AgentGroupID)
		{
			//flag our wait
			m_WaitingForAgentGroupReportRequest = true;

			// Same pattern, for an agent group.
			var message = new GetReportForAgentGroupRequestMessage();
			message.AgentGroupID = AgentGroupID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForAgentGroupRequestAsync(message, m_SessionID);

			while (m_WaitingForAgentGroupReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		public ArrayList GetUserReport(string UserID)
		{
			//flag our wait
			m_WaitingForUserReportRequest = true;

			// Same pattern, for a user.
			var message = new GetReportForUserRequestMessage();
			message.UserID = UserID;

			RecordSentMessage(message);
			m_ManagementProxy.GetReportForUserRequestAsync(message, m_SessionID);

			while (m_WaitingForUserReportRequest) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }

			return m_ReportResults;
		}

		// ==========================================
		// Renaming methods
		// ==========================================
		public void RenameConstruct(AutomationObjectInfoConstruct RenamedConstructInfo, string NewName)
		{
			//Check if the Task name is good;
			if (RenamedConstructInfo == null || RenamedConstructInfo.Name == NewName) return;
			// Returns without sending when the info is null, the name is unchanged or the new name
			// is the empty string. A whitespace-only name still passes these checks.
			if (NewName == string.Empty) return;

			// Only the ID and the new name are sent. No flag is raised, so the caller does not
			// wait for the server's answer.
			var message = new RenameConstructRequestMessage
			{
				ConstructID = RenamedConstructInfo.ID,
				NewName     = NewName
			};

			//Let the server handle any duplicate name issues
			RecordSentMessage(message);
			m_ManagementProxy.RenameConstructRequestAsync(
				message,
				m_SessionID
			);
		}

		public bool MoveLocalConstructs(Dictionary<string, AutomationObjectInfoConstruct> ConstructsToMove, string NewParentID, bool WaitForResponse)
        {
			// Copies the dictionary values into a list, ignoring the keys, then uses the list
			// overload.
			List<AutomationObjectInfoConstruct> TempList = new List<AutomationObjectInfoConstruct>();
			foreach (AutomationObjectInfoConstruct tempObject in ConstructsToMove.Values) { TempList.Add(tempObject); }
			return MoveLocalConstructs(TempList, NewParentID, WaitForResponse);
		}

		public bool MoveLocalConstructs(List<AutomationObjectInfoConstruct> ConstructsToMove, string NewParentID, bool WaitForResponse)
		{
			// IDs are bucketed by construct type and then joined in a fixed order: tasks,
			// workflows, templates, agent groups, triggers, users, user groups, credentials,
			// folders, dark agents, normal agents, vault connections. Types that have no case
			// below are dropped.
			List<string> TaskIDs = new List<string>();
			List<string> WorkflowIDs = new List<string>();
			List<string> WorkflowTemplateIDs = new List<string>();
			List<string> AgentGroupIDs = new List<string>();
			List<string> TriggerIDs = new List<string>();
			List<string> UserIDs = new List<string>();
			List<string> UserGroupIDs = new List<string>();
			List<string> CredentialIDs = new List<string>();
			List<string> FolderIDs = new List<string>();
			List<string> DarkAgentIDs = new List<string>();
			List<string> NormalAgentIDs = new List<string>();
			List<string> VaultConnectionIDs = new List<string>();

			foreach (var constructToMove in ConstructsToMove)
			{
				switch (constructToMove.AutomationObjectType)
				{
					case ConstructType.Task:
						TaskIDs.Add(constructToMove.ID);
						break;
					case ConstructType.Workflow:
						WorkflowIDs.Add(constructToMove.ID);
						break;
					case ConstructType.WorkflowTemplate:
						WorkflowTemplateIDs.Add(constructToMove.ID);
						break;
					case ConstructType.AgentGroup:
						AgentGroupIDs.Add(constructToMove.ID);
						break;
					case ConstructType.Trigger:
						TriggerIDs.Add(constructToMove.ID);
						break;
					// The User and UserGroup cases add nothing, so UserIDs and UserGroupIDs stay
					// empty and users are not sent.
					case ConstructType.User:
						break;
					case ConstructType.UserGroup:
						break;
					case ConstructType.Credential:
						CredentialIDs.Add(constructToMove.ID);
						break;
					case ConstructType.Agent:
						// An agent's type comes from m_AvailableAgents, matched case-insensitively
						// through ToLower. An agent missing from that list, or of Cluster type, is
						// left out of the request. RefreshAgents or SyncAgents has to load the
						// list first.
						foreach(AgentConstruct agentInfo in m_AvailableAgents)
                        {
							if (agentInfo.ID.ToLower() == constructToMove.ID.ToLower())
                            {
								switch (agentInfo.AgentType)
								{
									case AgentType.Dark:
										DarkAgentIDs.Add(constructToMove.ID);
										break;
									case AgentType.Normal:
										NormalAgentIDs.Add(constructToMove.ID);
										break;
									//Cluster currently cannot be added beyond its owning dark agent.
									case AgentType.Cluster:
										break;	
								}
								// Leaves the agent search after the first ID match, so a duplicate
								// entry in m_AvailableAgents cannot add the ID twice.
								break;
                            }
                        }
						break;
					case ConstructType.Folder:
						FolderIDs.Add(constructToMove.ID);
						break;
					case ConstructType.VaultConnection:
						VaultConnectionIDs.Add(constructToMove.ID);
						break;
				}
			}

			//--------------------------
			//Add all IDs into one list
			List<string> ConstructIDs = new List<string>();
			ConstructIDs.AddRange(TaskIDs);
			ConstructIDs.AddRange(WorkflowIDs);
			ConstructIDs.AddRange(WorkflowTemplateIDs);
			ConstructIDs.AddRange(AgentGroupIDs);
			ConstructIDs.AddRange(TriggerIDs);
			ConstructIDs.AddRange(UserIDs);
			ConstructIDs.AddRange(UserGroupIDs);
			ConstructIDs.AddRange(CredentialIDs);
			ConstructIDs.AddRange(FolderIDs);
			ConstructIDs.AddRange(DarkAgentIDs);
			ConstructIDs.AddRange(NormalAgentIDs);
			ConstructIDs.AddRange(VaultConnectionIDs);

			// m_MoveSuccessful is reset to false before sending, so a stale success from an
			// earlier move cannot be returned.
			m_WaitingForMove = true;
			m_MoveSuccessful = false;

			var message = new MoveConstructsRequestMessage
			{
				DestFolderID = NewParentID,
				ConstructIDs = ConstructIDs
			};

			RecordSentMessage(message);
			m_ManagementProxy.MoveConstructsRequestAsync(message, m_SessionID);
			

			// When waiting, the result is whatever m_MoveSuccessful holds once m_WaitingForMove is
			// cleared. Without waiting, true only means the request was sent.
			if (WaitForResponse)
			{
				while (m_WaitingForMove) { DispatcherHelper.DoEvents(); Thread.Sleep(10); }
				return m_MoveSuccessful;
			}
			else
			{
				return true;
			}
		}

		public void CopyLocalConstructs(Dictionary<string, AutomationObjectInfoConstruct> ConstructsToCopy, string NewParentID)
        {
			// Same dictionary-to-list conversion as the move overload; the keys are ignored.
			List<AutomationObjectInfoConstruct> TempList = new List<AutomationObjectInfoConstruct>();
			foreach (AutomationObjectInfoConstruct tempObject in ConstructsToCopy.Values) { TempList.Add(tempObject); }
			CopyLocalConstructs(TempList, NewParentID);
		}
		public void CopyLocalConstructs(List<AutomationObjectInfoConstruct> ConstructsToCopy, string NewParentID)
		{
			// Buckets IDs exactly as MoveLocalConstructs does, but the server call below blocks
			// instead of being asynchronous.
			List<string> TaskIDs			= new List<string>();
			List<string> WorkflowIDs		= new List<string>();
			List<string> WorkflowTemplateIDs= new List<string>();
			List<string> AgentGroupIDs		= new List<string>();
			List<string> TriggerIDs			= new List<string>();
			List<string> UserIDs			= new List<string>();
			List<string> UserGroupIDs		= new List<string>();
			List<string> CredentialIDs		= new List<string>();
			List<string> FolderIDs          = new List<string>();
			List<string> DarkAgentIDs       = new List<string>();
			List<string> NormalAgentIDs     = new List<string>();
			List<string> VaultConnectionIDs = new List<string>();

			foreach (AutomationObjectInfoConstruct constructToCopy in ConstructsToCopy)
			{
				switch (constructToCopy.AutomationObjectType)
				{
					case ConstructType.Task:
						TaskIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.Workflow:
						WorkflowIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.WorkflowTemplate:
						WorkflowTemplateIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.AgentGroup:
						AgentGroupIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.Trigger:
						TriggerIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.User:
						break;
					case ConstructType.UserGroup:
						break;
					case ConstructType.Credential:
						CredentialIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.Agent:
						foreach (AgentConstruct agentInfo in m_AvailableAgents)
						{
							if (agentInfo.ID.ToLower() == constructToCopy.ID.ToLower())
							{
								switch (agentInfo.AgentType)
								{
									case AgentType.Dark:
										DarkAgentIDs.Add(constructToCopy.ID);
										break;
									case AgentType.Normal:
										NormalAgentIDs.Add(constructToCopy.ID);
										break;
									//Cluster currently cannot be added beyond its owning dark agent.
									case AgentType.Cluster:
										break;
								}
								break;
							}
						}
						break;
					case ConstructType.Folder:
						FolderIDs.Add(constructToCopy.ID);
						break;
					case ConstructType.VaultConnection:
						VaultConnectionIDs.Add(constructToCopy.ID);
						break;
				}
			}

			//--------------------------
			//Add all IDs into one list
			List<string> ConstructIDs = new List<string>();
			// Unlike the move list, this combined list omits the task, credential, dark agent and
			// normal agent buckets. For example, copying one task and one folder sends only the
			// folder's ID.
			ConstructIDs.AddRange(WorkflowIDs);
			ConstructIDs.AddRange(WorkflowTemplateIDs);
			ConstructIDs.AddRange(AgentGroupIDs);
			ConstructIDs.AddRange(TriggerIDs);
			ConstructIDs.AddRange(UserIDs);
			ConstructIDs.AddRange(UserGroupIDs);
			ConstructIDs.AddRange(FolderIDs);
			ConstructIDs.AddRange(VaultConnectionIDs);

			var message = new CopyConstructsRequestMessage
			{
				DestFolderID = NewParentID,
				ConstructIDs = ConstructIDs
			};

			RecordSentMessage(message);

			// The blocking call sits before the try, so the catch covers only the validation and
			// the result handling.
			var response = m_ManagementProxy.CopyConstructsRequest(message, m_SessionID);
			try
			{			
				// Make sure we really received that, from who we were expecting
				ValidateIncomingMessage(response);
				// On success the tree is reloaded. If the server reports credentials it removed
				// from the copies, the status is reset and that text is shown under the
				// credentials-removed title.
				if (response.ResponseResult)
				{
					RaiseTreeContentsReloaded(false);

					if (!string.IsNullOrEmpty(response.RemovedCredentialsInfo))
					{
						RaiseDefaultStatusRequested();
						
						var messages = new List<string>
						{
							R.CredentialsRemovedInfoTitle,
							response.RemovedCredentialsInfo
						};

						RaiseReportErrorMessage(messages);
					}
				}
				else
				{
					// A failed copy resets the status and shows the server's error text under the
					// move-error title.
					RaiseDefaultStatusRequested();

					var messages = new List<string>
					{
						R.ConstructMoveErrorTitle,
						response.ResponseErrorText
					};

					RaiseReportErrorMessage(messages);
				}
			}
			catch (Exception e)
			{
				// Any exception from validation or from the raised events is passed to
				// ExceptionManager with the console name as its source.
				ExceptionManager.HandleException("Belvenex Management Console 2022", e);
			}
		}

		// ==========================================
		// Exporting methods
		// ==========================================
		public void ExportConstructsToFile(List<string> ConstructIDs)
		{
			// Public entry point for the three-step export to a user-chosen file.
			this.ExportConstructsToFilePart1(ConstructIDs);
		}

		protected void ExportConstructsToFilePart1(List<string> ConstructIDs)
		{
			// The response method must be set before the send so the reply is routed to Part2.
			this.ExportConstructsResponseMethod = this.ExportConstructsToFilePart2;

			var message = new ExportConstructsRequestMessage
			{
				ConstructIDs = ConstructIDs
			};

			RecordSentMessage(message);
			m_ManagementProxy.ExportConstructsRequestAsync(message, m_SessionID); 
		}

		protected void ExportConstructsToFilePart2(ExportConstructsResponseMessage Message)
		{
			// Stores the filename and XML in fields that Part3 reads and that the drag-export path
			// also writes.
			m_ExportMessageFileName = Message.Filename;
			m_ExportMessageXML = Message.PackageXml;

			// Part3 is queued as the sync method and the UI thread is asked to run it, so the save
			// dialog opens from the UI thread.
			ThreadSyncMethod = ExportConstructsToFilePart3;
			
			RaiseUIThreadSyncRequested();
		}

		/// <summary>
		/// Asks the user where to save the exported package and writes it to that file.
		/// </summary>
		protected void ExportConstructsToFilePart3(object Params)
		{
			//Create a SaveFile Dialog to chose where to save
			SaveFileDialog SaveFileDialog = new SaveFileDialog();

			// The package XML is kept on the dialog's Tag as well as in m_ExportMessageXML.
			SaveFileDialog.Tag = m_ExportMessageXML;
			
			//Set default filename to the one sent by the server

			SaveFileDialog.FileName = m_ExportMessageFileName;
			SaveFileDialog.Title = R.SaveFileDialogExportTitle;
			SaveFileDialog.Filter = R.SaveFileDialogExportFilter;
			SaveFileDialog.OverwritePrompt = true;

			//Show the dialog window
			bool? DialogResult = SaveFileDialog.ShowDialog();
			// ShowDialog returns a nullable bool, so only an explicit true writes the file. On
			// cancel the fields stay filled until the next export overwrites them.
			if (DialogResult.HasValue && DialogResult.Value)
			{
				//Write out the file
				FileUtilities.WriteAllText(SaveFileDialog.FileName, m_ExportMessageXML);

				//Clean up memory
				m_ExportMessageXML = null;
				m_ExportMessageFileName = null;			
			}
		}

		/// <summary>
		/// Replaces each character found in Path.GetInvalidFileNameChars with "_", keeping the
		/// length. On Windows "a:b?.txt" becomes "a_b_.txt". An empty input gives an empty result,
		/// and a null input throws at ToCharArray.
		/// </summary>
		public string PurifyFileName(string OriginalFileName)
        {
			string Result = string.Empty;
			char[] FileName = OriginalFileName.ToCharArray();
			char[] InvalidCharacters = Path.GetInvalidFileNameChars();

			foreach(char Character in FileName)
            {
				bool isInvalid = false;
				foreach(char InvalidCharacter in InvalidCharacters)
                {
					if(Character == InvalidCharacter)
                    {
						isInvalid = true;
						break;
                    }
                }
				if (isInvalid) { Result += "_"; }
                else { Result += Character.ToString(); }

			}
			return Result;
        }

		/// <summary>
		/// Returns null if the console starts closing during the wait, an empty collection if no
		/// package XML came back, and otherwise one temp-file path holding the package.
		/// </summary>
		public StringCollection ExportConstructsForDrop(List<string> ConstructIDs, string TypeName, string PreferredPackageName)
		{
			//flag our wait
			this.m_WaitingForExportedConstructs = true;

			//Send Export construct to the server, with ourselves as the response method
			this.ExportConstructsResponseMethod = this.ExportConstructsForDropPart1;

			// Routes the export reply to ExportConstructsForDropPart1, which clears the flag this
			// method waits on.
			var message = new ExportConstructsRequestMessage { ConstructIDs = ConstructIDs };
			RecordSentMessage(message);

			m_ManagementProxy.ExportConstructsRequestAsync(message, m_SessionID);


			//We need to sleep the application until the export is there, because the drag and drop command
			//	doesn't use the same threads that we use to call back
			do
			{
				// The dispatcher is pumped while we wait so the UI stays responsive and the proxy
				// callback can run. That callback sets m_WaitingForExportedConstructs to false.
				// The loop has no timeout; a failed reply or the closing flag ends it early.
				DispatcherHelper.DoEvents();
				Thread.Sleep(10);

				//If SMC is closing, abort the export
				if (m_IsSMCClosing)
				{
					// Consumes the closing flag by resetting it to false before abandoning the
					// export.
					m_IsSMCClosing = false;
					return null;
				}

			} while (this.m_WaitingForExportedConstructs);

			StringCollection AMPCollection = new StringCollection();

			// m_ExportMessageXML is set by the drop reply handler. If it is empty, nothing is
			// written and the empty collection is returned.
			if (string.IsNullOrEmpty(m_ExportMessageXML) == false)
			{
				//
				//using m_ExportMessageXML, create a package file in the temp folder
				//

				//Create our file
				string TempPath = InfoManager.GetUsersTempPath();

				string UtilizedFileName = String.Empty;

				//Assembles the file name
				if (string.IsNullOrEmpty(PreferredPackageName) == true)
                {
					// Without a preferred name, the resource format string is filled with
					// TypeName. Otherwise the name goes through FileUtilities.PurifyFileName, not
					// this class's PurifyFileName, and gets the .ampkg extension.
					UtilizedFileName = String.Format(R.ExportMessageStringFormat, TypeName);
                }
				else
				{
					FileUtilities TempFileUtilities = new FileUtilities();
					string PurifiedName = TempFileUtilities.PurifyFileName(PreferredPackageName);
					UtilizedFileName = String.Format("{0}.ampkg", PurifiedName);
				}

				// TempPath and the file name are joined with no separator added between them.
				string fullPath = $@"{TempPath}{UtilizedFileName}";

				// Longer paths are capped at 254 characters: "~1.ampkg" is inserted at index 246
				// and everything from index 254 onward is removed. A 300-character path becomes
				// its first 246 characters followed by "~1.ampkg", 254 characters in all.
				if (fullPath.Length > 254)
				{
					fullPath = fullPath.Insert(246, "~1.ampkg");
					fullPath = fullPath.Remove(254);
				}

				// The path is added before the file is written, so if the write throws, no
				// collection is returned.
				AMPCollection.Add(fullPath);

				//then write it
				FileUtilities.WriteAllText(fullPath, m_ExportMessageXML);
			}

			return AMPCollection;
		}

		protected void ExportConstructsForDropPart1(ExportConstructsResponseMessage Message)
		{
			// Only the package XML is kept; the server's filename is ignored because
			// ExportConstructsForDrop builds its own. Clearing the flag ends that method's wait
			// loop.
			m_ExportMessageXML = Message.PackageXml;

			//Signal that the export was received
			m_WaitingForExportedConstructs = false;
		}
	}
}
