/*
 * Reports an HTTP request failure, putting the URL in Data. When the inner exception is a
 * WebException, its status also goes into Data and into the readonly fields, which otherwise stay
 * null.
 */
using System;
using System.Web;
using System.Net;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class HttpException : BaseException {

        public readonly  WebExceptionStatus? WebExceptionStatus = null;

        public readonly  HttpStatusCode?     HttpStatusCode     = null;

        public HttpException(LogLevel level, int id, string message, string url, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("url", url);

            if (inner is WebException) {
                WebException webEx = (WebException) inner;

                this.Data.Add("web", webEx.Status);
                this.WebExceptionStatus = webEx.Status;

                // Only a protocol error carries a server response. Its status code is read from
                // the HttpWebResponse, so a 404 sets HttpStatusCode to NotFound; for any other
                // WebException status it stays null.
                if (webEx.Status == System.Net.WebExceptionStatus.ProtocolError) {
                    HttpWebResponse response = (HttpWebResponse) webEx.Response;

                    this.Data.Add("http", response.StatusCode);
                    this.HttpStatusCode = response.StatusCode;
                }
            }
        }
    }
}
