using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a sessionful net.tcp channel to the service T at net.tcp://HOST:PORT/ followed by the
    /// contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
