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
        /// Opens the channel at net.tcp://servidor/servicio: servidor is the server as host:port,
        /// servicio the service's name.
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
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
