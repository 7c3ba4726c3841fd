using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes a channel of the contract T at net.tcp://host:port/ followed by the contract's name,
    /// so that one wrapper serves any contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            // SecurityMode.None keeps the transport session that a SessionMode.Required contract needs.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
