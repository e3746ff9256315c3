namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a sessionful channel of contract T to the application server at host and TCP port;
    /// the endpoint is named after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name));
            this.Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
