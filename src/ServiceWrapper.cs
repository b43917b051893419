using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF con sesión hacia el servidor de aplicaciones.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal abierto hacia el servicio
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Abre el canal en net.tcp://valueA/valueB
        /// </summary>
        /// <param name="valueA">IP[:Puerto]</param>
        /// <param name="valueB">Nombre del Servicio</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
