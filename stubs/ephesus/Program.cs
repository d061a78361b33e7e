// Stand-in for the installed program (ephesus.exe) that LUpdateClass updates, which can't be had.
// Started, it records its own folder under the registry key its installer writes, then serves the
// licence (SSO) service at net.tcp://localhost:2023/DorlevelSsoService until it is stopped.
// As a licence server's stand-in it always refuses: its one licence is version 0.0.0, which
// licenses no update.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Dorlevel.Framework.SsoService.SsoContracts.Interfaces;
using Dorlevel.Framework.SsoService.SsoContracts.Response;
using Microsoft.Win32;

namespace Ephesus
{
    class SsoService : ISsoServiceImpl
    {
        public GetLicensesResponse GetLicences(string packages)
        {
            return new GetLicensesResponse { LicenseSummaries = new List<LicenseSummary> { new LicenseSummary { Version = "0.0.0" } } };
        }
    }

    static class Program
    {
        static void Main()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\WOW6432Node\\Dorlevel\\9.0\\Ticari"))
            {
                key.SetValue("ProgramDizini", AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            }
            using (ServiceHost host = new ServiceHost(typeof(SsoService)))
            {
                host.AddServiceEndpoint(typeof(ISsoServiceImpl), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:2023/DorlevelSsoService");
                // The update class never closes its channel, so every FtpController keeps a session open.
                host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = int.MaxValue });
                host.Open();
                Console.WriteLine("ephesus stand-in: SSO service at net.tcp://localhost:2023/DorlevelSsoService");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
