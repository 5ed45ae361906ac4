using System;
using System.IO;
using System.Net;
using System.Web;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension methods for web related operations.
    /// </summary>
    public static class WebExtension
    {
        public static bool IsWeb
        {
            get
            {
                // True only on a thread that has an ASP.NET request context; worker threads return
                // false even inside a web application.
                return HttpContext.Current != null;
            }
        }

        public static string ServerRoot
        {
            get
            {
                // Returns the physical path of the application root, or null outside a request.
                return IsWeb ? HttpContext.Current.Server.MapPath("~") : null;
            }
        }

        /// <summary>
        /// Determines if the specified url is a valid URL.
        /// </summary>
        /// <param name="pUrl">The url to validate</param>
        /// <returns>true if the url is a well formed url; otherwise, false.</returns>
        public static bool IsUrlWellFormed(string pUrl)
        {
            bool lIsWellFormed = false;
            Exception lException = null;

            // Try to create an instace with the url.
            try
            {
                // A relative or malformed string throws here and counts as not well formed.
                lIsWellFormed = new Uri(pUrl).IsWellFormedOriginalString();
            }
            catch (Exception ex)
            {
                lIsWellFormed = false;
                lException = ex;
            }

            // Every rejection is logged as an error, including a null URL, in which case the
            // exception is ArgumentNullException.
            if (!lIsWellFormed) FrameworkLogManager.This.PostLog(LogCategoryType.Web, LogSeverityType.Error, string.Format("Invalid URL: '{0}'", pUrl), lException);

            return lIsWellFormed;
        }

        /// <summary>
        /// Determines if the current computer has a connection to the specified URL.
        /// </summary>
        /// <param name="pUrl">The URL to test the connection to.</param>
        /// <returns>true if the url is reachable; otherwise, false.</returns>
        public static bool IsConnectedToWeb(string pUrl)
        {
            if (!IsUrlWellFormed(pUrl)) return false;

            // The target counts as reachable when a response arrives; the body is never read.
            bool lIsWellConnected = true;

            // First create a web request
            WebRequest lWebRequest = null;
            // Next create a web response
            WebResponse lWebResponse = null;
            // Then check the stream
            StreamReader lWebReader = null;
            Stream lWebStream = null;

            try
            {
                lWebRequest = WebRequest.Create(pUrl);
                // Non-success HTTP statuses and timeouts throw here and are reported as not
                // connected.
                lWebResponse = lWebRequest.GetResponse();
                lWebStream = lWebResponse.GetResponseStream();
                lWebReader = new StreamReader(lWebStream);
            }
            catch
            {
                lIsWellConnected = false;
            }
            finally
            {
                // close the reader
                if (lWebReader != null) lWebReader.Close();
                // Closing the reader also closes the stream under it, so the stream close that
                // follows has no further effect.
                lWebReader = null;

                // close the stream
                if (lWebStream != null) lWebStream.Close();
                lWebStream = null;

                // close the response
                if (lWebResponse != null) lWebResponse.Close();
                lWebResponse = null;
            }

            return lIsWellConnected;
        }

        /// <summary>
        /// Parse the specified URL to retrieve only the host name (without protocol, port specification, or ui, page and query specifications).
        /// </summary>
        /// <param name="pUrl">The URL to get host name from.</param>
        /// <returns>The host name or null if failed.</returns>
        public static string GetHostFromAddress(string pUrl)
        {
            try
            {
                // An http scheme is put before a string that has none, so "example.com:8080/x"
                // yields "example.com" and not a scheme.
                return new UriBuilder(pUrl.Contains("://") ? pUrl : "http://" + pUrl).Host;	// get host as a string (without protocol "http:" or "https:")
            }
            catch (Exception ex)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Web, LogSeverityType.Error, string.Format("Invalid URL: '{0}'", pUrl), ex);
                return null;
            }
        }
    }
}
