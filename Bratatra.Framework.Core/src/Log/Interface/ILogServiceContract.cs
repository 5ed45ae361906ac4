using System.ServiceModel;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// The service contract specifying that a logging WCF service is able to receive log messages.
    /// </summary>
    [ServiceContract]
    public interface ILogServiceContract : IBratatraServiceContract
    {
        /// <summary>
        /// Gets the filename of the log file when storing in a file is active.
        /// </summary>
        string LogFileName { [OperationContract]get; }

        /// <summary>
        /// Posts a log message packaged in a LogContent object.
        /// </summary>
        /// <param name="pLogContent">A packaged log object.</param>
        [OperationContract(IsOneWay=true)]
        void PostLog(LogContent pLogContent);

        /// <summary>
        /// Disposes of the log resources.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Dispose();
    }
}
