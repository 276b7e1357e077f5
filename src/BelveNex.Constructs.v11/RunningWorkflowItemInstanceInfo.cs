/*
 * Holds the live state of one running workflow item and tells listeners about each change. Every
 * property with a backing field routes its setter through Set, which stores the value and raises
 * PropertyChanged only when the new value differs from the old one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelveNex.Constructs.v11
{
    /// <summary>
    /// One row of the running-items grid; rows are updated in place, so changes are notified.
    /// </summary>
    public class RunningWorkflowItemInstanceInfo : INotifyPropertyChanged
    {
        private string m_WorkflowItemInstanceID;
        private string m_AgentID;
        private string m_AgentName;
        private string m_ConstructID;
        private string m_ConstructName;
        private WorkFlowItemExecutionStatus m_Status;
        private string m_WorkflowItemID;
        private DateTime m_EndedAt;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ConstructType and WorkflowInstanceID are plain auto-properties, so changing them raises
        /// no PropertyChanged.
        /// </summary>
        public ConstructType ConstructType { get; set; }
        public string WorkflowInstanceID { get; set; }

        public string WorkflowItemInstanceID
        {
            get { return m_WorkflowItemInstanceID; }
            set { Set(ref m_WorkflowItemInstanceID, value); }
        }

        public string AgentID
        {
            get { return m_AgentID; }
            set { Set(ref m_AgentID, value); }
        }

        public string AgentName
        {
            get { return m_AgentName; }
            set { Set(ref m_AgentName, value); }
        }

        public string ConstructID
        {
            get { return m_ConstructID; }
            set { Set(ref m_ConstructID, value); }
        }

        public string ConstructName
        {
            get { return m_ConstructName; }
            set { Set(ref m_ConstructName, value); }
        }

        public WorkFlowItemExecutionStatus Status
        {
            get { return m_Status; }
            set { Set(ref m_Status, value); }
        }

        public string WorkflowItemID
        {
            get { return m_WorkflowItemID; }
            set { Set(ref m_WorkflowItemID, value); }
        }

        public DateTime EndedAt
        {
            get { return m_EndedAt; }
            set { Set(ref m_EndedAt, value); }
        }

        /// <summary>
        /// CallerMemberName fills PropertyName with the calling property's name, so a setter passes
        /// only the field and the value. For example, setting Status to Running twice raises at
        /// most one event, on the first change.
        /// </summary>
        private void Set<T>(ref T Field, T Value, [CallerMemberName] string PropertyName = null)
        {
            // The default comparer compares strings by value and DateTime values by ticks. Null
            // against null counts as equal, so setting null twice raises nothing.
            if (!EqualityComparer<T>.Default.Equals(Field, Value))
            {
                Field = Value;
                // The delegate is copied first so that a subscriber leaving between the check and
                // the call cannot make it null.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(PropertyName));
                }
            }
        }
    }
}
