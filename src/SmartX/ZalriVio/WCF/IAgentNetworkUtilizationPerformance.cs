using SmartX.Perf.Reporting;

namespace SmartX.ZalriVio.WCF
{
    /// <summary>
    /// The agent's networking counters, one for each property.
    /// </summary>
    [PerformanceCategory("Smart-X ZalriVio Agent Networking")]
    public interface IAgentNetworkUtilizationPerformance
    {
        long BytesSent { get; }

        long BytesReceived { get; }

        long MessagesSent { get; }

        long MessagesReceived { get; }
    }
}
