// Stand-in for the maker's SSO service contracts, which no registry serves: the one operation
// and the response fields that LUpdateClass uses.
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Dorlevel.Framework.SsoService.SsoContracts.Response;

namespace Dorlevel.Framework.SsoService.SsoContracts.Interfaces
{
    [ServiceContract]
    public interface ISsoServiceImpl
    {
        [OperationContract]
        GetLicensesResponse GetLicences(string packages);
    }
}

namespace Dorlevel.Framework.SsoService.SsoContracts.Response
{
    [DataContract]
    public class GetLicensesResponse
    {
        [DataMember]
        public List<LicenseSummary> LicenseSummaries { get; set; }
    }

    [DataContract]
    public class LicenseSummary
    {
        [DataMember]
        public string Version { get; set; }
    }
}
