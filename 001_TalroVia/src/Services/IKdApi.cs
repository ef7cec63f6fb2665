/*
 * String lookups by logistic code; SubExpress also takes a shipper code.
 */
using TalroVia.Service.Entity;


namespace TalroVia.Services
{
    public interface IKdApi
    {
        string SubExpress(string ShipperCode,string LogisticCode);
        string IdentifyExpress(string LogisticCode);
    }
}
