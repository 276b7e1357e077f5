/*
 * Puts into one type every counter that ExecutionServerMetrics and ManagementServerMetrics split
 * between them. It adds processor, memory, handle and thread figures and a time stamp, so a panel
 * can show either kind of server through the same fields.
 */
using System;
using BelveNex.Messages.WCF;

namespace BelveNex.SMC.GUI.Constructs
{
    /// <summary>Flat metrics of one server for the metrics panel.</summary>
    public class MetricsDataConstruct
    {
        /// <summary>
        /// MetricsSource is the only field that tells which server a row describes.
        /// </summary>
        public MetricsSource MetricsSource { get; set; }
        public double ProcessorPercentage { get; set; }
        public long PrivateMemory { get; set; }
        public long WorkingSet { get; set; }
        public int HandleCount { get; set; }
        public int ThreadCount { get; set; }
        public DateTime TimeStamp { get; set; }
        public int ConnectedAgentsCount { get; set; }
        public int LifeTimeTaskInstanceCount { get; set; }
        public int PeakTaskInstanceCount { get; set; }
        public int QueuedTaskInstanceCount { get; set; }
        public int TaskInstanceCount { get; set; }
        public int LifetimeWorkflowInstanceCount { get; set; }
        public int PeakWorkflowInstanceCount { get; set; }
        public int QueuedWorkflowInstanceCount { get; set; }
        public int WorkflowInstanceCount { get; set; }
        public bool CommBridgeConnected { get; set; }
    }
}
