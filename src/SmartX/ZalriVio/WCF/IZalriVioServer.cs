using System.ServiceModel;

namespace SmartX.ZalriVio.WCF
{
    /// <summary>
    /// The ZalriVio server's contract, as the agent calls it.
    /// </summary>
    [ServiceContract(Namespace = "urn:zalrivio")]
    public interface IZalriVioServer
    {
        [OperationContract]
        void AnnounceAgent(string machineName, bool isService);

        [OperationContract]
        void NotifyAgentGoingDown(string machineName, int reasonId);

        [OperationContract]
        void ReportEvents(string machineName, string logName, string[] entries);
    }
}
