using System;

using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF client channel to the application server. valueA is the host name and valueB
    /// the TCP port; the address is net.tcp://{valueA}:{valueB}/{contract name}. The contract
    /// requires sessions, which net.tcp gives, without transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            string address = "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name;
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address)).CreateChannel();
        }
    }
}
