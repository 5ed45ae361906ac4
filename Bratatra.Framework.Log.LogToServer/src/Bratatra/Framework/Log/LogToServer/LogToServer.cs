/*
 * Forwards logging to a remote service through the proxy base class, passing each member's runtime
 * method name to Invoke. A static flag shared by every instance is cleared before each remote call
 * and set again after it. A call arriving while the flag is cleared is skipped: the file name
 * comes back null and a posted entry is dropped.
 */
namespace Bratatra.Framework.Log.LogToServer
{
    using System.Reflection;

    using Bratatra.Framework.Core.Log.Interface;
    using Bratatra.Framework.WCF.Proxy.SingleService;

    internal sealed class LogToServer : BratatraProxySingleService<ILogServiceContract>, ILogServiceContract
    

{
        private static object __lock = new object();
        private static bool __isConnected = true;

        private static bool IsConnected
        {
            get
            {
                lock (__lock)
                {
                    return __isConnected;
                }
            }
            set
            {
                lock (__lock)
                {
                    __isConnected = value;
                }
            }
        }

        public string LogFileName
        {
            get
            {
                if (!IsConnected)
                    return null;

                IsConnected = false;
                // Inside a property getter the current method's name is get_LogFileName, so that
                // is the name Invoke receives.
                string result = this.Invoke<string>(MethodBase.GetCurrentMethod().Name);
                IsConnected = true;

                return result;
            }
        }

        public void PostLog(LogContent pLogContent)
        {
            if (!IsConnected)
                return;

            IsConnected = false;
            this.Invoke(MethodBase.GetCurrentMethod().Name, pLogContent);
            IsConnected = true;
        }
    }
}
