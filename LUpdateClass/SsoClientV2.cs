/*
 * Client for a local licence service over WCF, built on a connect base class that runs calls and
 * reports connection state through the message overrides. CreateChannel builds a net.tcp channel
 * with its size limits lifted, and GetLicenses runs a single call through the base class's Call
 * helper.
 */
using Dorlevel.Framework.Service.Client;
using Dorlevel.Framework.SsoService.SsoContracts.Interfaces;
using Dorlevel.Framework.SsoService.SsoContracts.Response;
using System;
using System.ServiceModel;
using System.Xml;
namespace LUpdateClass
{
    class SsoClientV2 : NWcfClientConnectBase<ISsoServiceImpl, SsoClientV2>
    {
        #region Messages
        /// <summary>
        /// Returns an empty key; FtpController passes the service address to Connect itself.
        /// </summary>
        protected override string GetClientConnAddrKey()
        {
            return String.Empty;
        }

        protected override string Msg_EndPointNotFoundException()
        {
            return "Sso servis parametresi bulunamadı";
        }

        protected override string Msg_ServiceClosing()
        {
            return "SSO servis bağlantısı kapatılıyor...";
        }

        protected override string Msg_ServiceClosed()
        {
            return "SSO servis bağlantısı kapatıldı.";
        }

        protected override string Msg_ServiceFaulted()
        {
            return "SSO servis bağlantısında hata..";
        }
        #endregion Messages

        /// <summary>
        /// The error callback rethrows any failure as a CommunicationException with the original as
        /// its inner exception, so the caller of GetOnayliVersiyon sees it.
        /// </summary>
        public GetLicensesResponse GetLicenses(string packages)
        {
            GetLicensesResponse response = null;
            Call(delegate (ISsoServiceImpl proxy)
            {
                response = proxy.GetLicences(packages);
            }, delegate (Exception error)
            {
                throw new CommunicationException("Connection Error", error);
            });
            return response;
        }

        protected override ISsoServiceImpl CreateChannel(string addr, TimeSpan? operationTimeout)
        {
            // The receive timeout is unlimited and buffer and message sizes are raised to
            // Int32.MaxValue so large responses are accepted.
            var netTcp = new NetTcpBinding(WcfSecurityMode())
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue,
                PortSharingEnabled = true
            };

            var quotas = new XmlDictionaryReaderQuotas()
            {
                MaxStringContentLength = Int32.MaxValue,
                MaxArrayLength = Int32.MaxValue,
                MaxBytesPerRead = Int32.MaxValue,
                MaxDepth = Int32.MaxValue,
                MaxNameTableCharCount = Int32.MaxValue
            };

            // ReaderQuotas is assigned through reflection to lift the string, array, depth and
            // name-table limits.
            netTcp.GetType().GetProperty("ReaderQuotas").SetValue(netTcp, quotas, null);

            var channelFactory = new ChannelFactory<ISsoServiceImpl>(netTcp, new EndpointAddress(addr));
            var _serviceImpl = channelFactory.CreateChannel();
            ((ICommunicationObject)_serviceImpl).Closed += delegate { channelFactory.Abort(); };

            // The operation timeout is set only when one is supplied; otherwise the binding
            // default applies.
            if (operationTimeout.HasValue)
                ((IContextChannel)_serviceImpl).OperationTimeout = operationTimeout.Value;

            return _serviceImpl;
        }
    }
}
