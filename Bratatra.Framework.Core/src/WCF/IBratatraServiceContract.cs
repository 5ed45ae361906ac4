using System.ServiceModel;

namespace Bratatra.Framework.Core.WCF
{
    /// <summary>
    /// Root of every Bratatra service contract; the proxy and host generics are constrained to it.
    /// </summary>
    [ServiceContract]
    public interface IBratatraServiceContract
    {
    }
}
