using System;

namespace BelveNex.Messages.WCF.Metrics
{
    /// <summary>Process figures of a server, as carried by NotifyOfMetricsReportedRequestMessage.</summary>
    public class ProcessMetrics
    {
        public double CPUPercentage { get; set; }
        public long PrivateMemory { get; set; }
        public long WorkingSet { get; set; }
        public int HandleCount { get; set; }
        public int ThreadCount { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
