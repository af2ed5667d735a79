using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the client channel of a session contract over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        #region Constructor

        /// <summary>
        /// Opens the channel at net.tcp://valueA/valueB: valueA is the server as host:port,
        /// valueB the service's name.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// The channel every call of the contract goes through.
        /// </summary>
        public T Channel { get; private set; }

        #endregion
    }
}
