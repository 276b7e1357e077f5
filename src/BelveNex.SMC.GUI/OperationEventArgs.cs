/*
 * Event argument types that carry query results to event handlers. Most take their payload in the
 * constructor and expose it through private setters, so a handler cannot swap it.
 * SearchResultsEventArgs and TriggeringToggledEventArgs use public setters that are filled after
 * construction instead. Lists are stored by reference, so a handler sees, and can change, the same
 * list the raiser passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelveNex.Constructs.v11;

namespace BelveNex.SMC.GUI
{
    public class SearchResultsEventArgs : EventArgs
    {
        /// <summary>
        /// Non-generic like SearchResponseMessage.Results, so each item needs a cast.
        /// </summary>
        public IList List { get; set; }
    }

    public class ExecutionQueryEventArgs : EventArgs
    {
        public ExecutionQueryEventArgs(List<ExecutionEventConstruct> Events)
        {
            // Null is accepted and stored as it is, so a handler cannot assume a list is present.
            this.Events = Events;
        }

        public List<ExecutionEventConstruct> Events { get; private set; }
    }

    public class GeneralQueryEventArgs : EventArgs
    {
        public GeneralQueryEventArgs(List<GeneralEventConstruct> Events)
        {
            this.Events = Events;
        }

        public List<GeneralEventConstruct> Events { get; private set; }
    }

    public class WorkflowQueryEventArgs : EventArgs
    {
        public WorkflowQueryEventArgs(WorkFlowConstruct Workflow)
        {
            this.Workflow = Workflow;
        }

        public WorkFlowConstruct Workflow { get; private set; }
    }

    public class RepositoryQueryEventArgs : EventArgs
    {
        public RepositoryQueryEventArgs(List<AutomationObjectInfoConstruct> Contents)
        {
            this.Contents = Contents;
        }

        public List<AutomationObjectInfoConstruct> Contents { get; private set; }
    }

    public class SnapshotInfosEventArgs : EventArgs
    {
        public SnapshotInfosEventArgs(List<SnapshotInfoConstruct> SnapshotInfos)
        {
            this.SnapshotInfos = SnapshotInfos;
        }

        public List<SnapshotInfoConstruct> SnapshotInfos { get; private set; }
    }

    public class SnapshotEventArgs : EventArgs
    {
        public SnapshotEventArgs(SnapshotConstruct Snapshot)
        {
            this.Snapshot = Snapshot;
        }

        public SnapshotConstruct Snapshot { get; private set; }
    }

    public class DiffReportEventArgs : EventArgs
    {
        public DiffReportEventArgs(string DifferenceReport)
        {
            this.DifferenceReport = DifferenceReport;
        }

        public string DifferenceReport { get; private set; }
    }

    public class CredentialsEventArgs : EventArgs
    {
        /// <summary>
        /// RetrieveError travels beside the list, so a handler can tell a failed retrieval from a
        /// result that is merely empty instead of judging by the list's contents.
        /// </summary>
        public CredentialsEventArgs(List<CredentialConstruct> Credentials, bool RetrieveError)
        {
            this.Credentials = Credentials;
            this.RetrieveError = RetrieveError;
        }

        public List<CredentialConstruct> Credentials { get; private set; }
        public bool RetrieveError { get; private set; }
    }

    public class VaultConnectionsEventArgs : EventArgs
    {
        public VaultConnectionsEventArgs(List<VaultConnectionConstruct> VaultConnections, bool RetrieveError)
        {
            this.VaultConnections = VaultConnections;
            this.RetrieveError = RetrieveError;
        }

        public List<VaultConnectionConstruct> VaultConnections { get; private set; }
        public bool RetrieveError { get; private set; }
    }

    public class TriggeringToggledEventArgs : EventArgs
    {
        public bool EnableTriggering { get; set; }
    }
}
