// Stand-in for the maker's WCF client base class, which no registry serves. It holds only what
// SsoClientV2 uses: it makes the channel for a net.tcp address and runs calls on it.
using System;
using System.ServiceModel;

namespace Dorlevel.Framework.Service.Client
{
    public abstract class NWcfClientConnectBase<TService, TClient> where TService : class
    {
        TService channel;

        protected abstract string GetClientConnAddrKey();
        protected abstract string Msg_EndPointNotFoundException();
        protected abstract string Msg_ServiceClosing();
        protected abstract string Msg_ServiceClosed();
        protected abstract string Msg_ServiceFaulted();
        protected abstract TService CreateChannel(string addr, TimeSpan? operationTimeout);

        // Mono's net.tcp has no Windows security.
        protected SecurityMode WcfSecurityMode()
        {
            return SecurityMode.None;
        }

        public void Connect(string address)
        {
            channel = CreateChannel("net.tcp:" + address, null);
        }

        protected void Call(Action<TService> action, Action<Exception> onError)
        {
            try
            {
                action(channel);
            }
            catch (EndpointNotFoundException ex)
            {
                onError(new EndpointNotFoundException(Msg_EndPointNotFoundException(), ex));
            }
            catch (Exception ex)
            {
                onError(ex);
            }
        }
    }
}
