using System.ServiceModel;

namespace SmartX.ZalriVio.WCF
{
    /// <summary>
    /// Holds the agent's channel to the ZalriVio server.
    /// </summary>
    public class paChannelManager
    {
        private ChannelFactory<IZalriVioServer> m_Factory;

        public IZalriVioServer Server { get; private set; }

        public string Address { get; private set; }

        public void Open(string host, int port)
        {
            Address = string.Format("net.tcp://{0}:{1}/ZalriVio", host, port);
            m_Factory = new ChannelFactory<IZalriVioServer>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(Address));
            Server = m_Factory.CreateChannel();
            ((ICommunicationObject)Server).Open();
        }

        public void Close()
        {
            if (m_Factory != null)
                m_Factory.Close();
            m_Factory = null;
            Server = null;
        }
    }

    /// <summary>
    /// A part of the agent that works through the channel manager handed to it.
    /// </summary>
    public abstract class paChannelDirectory
    {
        public paChannelManager ChannelManager { get; private set; }

        /// <summary>
        /// Keeps the channel manager; null detaches it.
        /// </summary>
        public void ApplyDirectory(paChannelManager channelManager)
        {
            ChannelManager = channelManager;
        }
    }
}

namespace SmartX.ZalriVio.Communication
{
    public class SecuredClientDirectory : WCF.paChannelDirectory
    {
        public static readonly SecuredClientDirectory Instance = new SecuredClientDirectory();
    }
}

namespace SmartX.ZalriVio.Hypervisors
{
    public class HypervisorFactory : WCF.paChannelDirectory
    {
        public static readonly HypervisorFactory Instance = new HypervisorFactory();
    }
}
