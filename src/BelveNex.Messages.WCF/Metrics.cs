/*
 * Adds server-specific figures on top of ProcessMetrics. An execution server reports agent,
 * task-instance and workflow-instance counts, and a management server reports whether
 * CommBridgeConnected is set.
 */
using BelveNex.Messages.WCF.Metrics;

namespace BelveNex.Messages.WCF
{
    public class ExecutionServerMetrics : ProcessMetrics
    {
        public int ConnectedAgentsCount { get; set; }
        /// <summary>
        /// Lifetime, Peak, Queued and current counts are four separate settable ints, and nothing
        /// here keeps them consistent with each other.
        /// </summary>
        public int LifetimeTaskInstanceCount { get; set; }
        public int PeakTaskInstanceCount { get; set; }
        public int QueuedTaskInstanceCount { get; set; }
        public int TaskInstanceCount { get; set; }
        public int LifetimeWorkflowInstanceCount { get; set; }
        public int PeakWorkflowInstanceCount { get; set; }
        public int QueuedWorkflowInstanceCount { get; set; }
        public int WorkflowInstanceCount { get; set; }
    }

    public class ManagementServerMetrics : ProcessMetrics
    {
        public bool CommBridgeConnected { get; set; }
    }
}
