/*
 * Extends the HTTP exception with optional API error details (code, file, JSON) stored in Data,
 * and derives a short StatusString that classifies the failure for reporting.
 */
using System;
using System.Web;
using System.Net;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class AjaxApiException : HttpException {

        public readonly string StatusString;

        public AjaxApiException(LogLevel level, int id, string message, string url, string code, string file, string json, System.Exception inner) : base(level, id, message, url, inner) {
            if(code != null) {
                this.Data.Add("code", code);
            }
            if(file != null) {
                this.Data.Add("file", file);
            }
            if(json != null) {
                this.Data.Add("json", json);
            }


            // The base constructor has already set HttpStatusCode and WebExceptionStatus, so the
            // priority runs API code, HTTP status, web status, file I/O, then unknown. For
            // example, no code plus a WebException carrying protocol error 404 gives
            // 'HttpError(404)'.
            if (code != null) {
                StatusString = string.Format("ApiError({0})", code);
            } else if (HttpStatusCode != null) {
                StatusString = string.Format("HttpError({0})", Convert.ToInt32(HttpStatusCode.Value));
            } else if (WebExceptionStatus != null) {
                StatusString = string.Format("WebError({0})", WebExceptionStatus.Value.ToString());
            } else if (inner is System.IO.IOException) {
                StatusString = "FileIoError";
            } else {
                StatusString = "UnknownError";
            }
        }
    }
}
