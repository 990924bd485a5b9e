// Stand-in for the ZalriVio server, which commands other machines and is not rebuilt here: a
// console program on the server's contract that listens on localhost:40705 and prints each call.
using System;
using System.ServiceModel;
using SmartX.ZalriVio.WCF;

namespace ZalriVioServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class Program : IZalriVioServer
    {
        static void Main(string[] args)
        {
            using (ServiceHost host = new ServiceHost(new Program()))
            {
                host.AddServiceEndpoint(typeof(IZalriVioServer), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:40705/ZalriVio");
                host.Open();
                Print("listening on localhost:40705");
                // Runs until killed.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        public void AnnounceAgent(string machineName, bool isService)
        {
            Print(string.Format("announce {0} isService={1}", machineName, isService));
        }

        public void NotifyAgentGoingDown(string machineName, int reasonId)
        {
            Print(string.Format("going-down {0} {1}", machineName, reasonId));
        }

        public void ReportEvents(string machineName, string logName, string[] entries)
        {
            Print(string.Format("events {0} {1} {2}", machineName, logName, entries.Length));
            foreach (string entry in entries)
                Print("  " + entry);
        }
    }
}
