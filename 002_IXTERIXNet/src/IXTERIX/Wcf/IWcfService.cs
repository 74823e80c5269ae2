/*
 * WCF service contract with one operation, which takes a message string to report.
 */
using System.ServiceModel;

namespace IXTERIX.Wcf
{
    [ServiceContract]
    public interface IWcfService
    {
        [OperationContract]
        void Report(string message);
    }
}
