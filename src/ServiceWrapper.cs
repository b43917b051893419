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
        /// Abre el canal en net.tcp://valueA/valueB; su fábrica se cierra junto con el canal
        /// </summary>
        /// <param name="valueA">IP[:Puerto]</param>
        /// <param name="valueB">Nombre del Servicio</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            Channel = ChannelFactory<T>.CreateChannel(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
        }
    }
}
