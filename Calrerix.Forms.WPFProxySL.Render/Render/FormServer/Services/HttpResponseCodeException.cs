/*
 * Exception raised for an HTTP response: it stores the status code and an optional detail text,
 * builds its message from the numeric code and the status phrase, and puts the details above the
 * standard exception text in ToString. A private switch maps known status codes to readable
 * phrases, with a fallback for all others.
 */
using System;
using System.Net;

namespace Calrerix.Forms.Render.FormServer.Services
{
    public class HttpResponseCodeException : Exception
    {
        /// <summary>
        /// Status code as received; any integer code can be cast in, not just the named enum
        /// members.
        /// </summary>
        public HttpStatusCode HttpCode { get; }
        /// <summary>
        /// Free-form detail text that may be null or empty; ToString only prints it when it is
        /// non-empty.
        /// </summary>
        public string Details { get; }

        /// <summary>
        /// The message is fixed here from isSuccess, the code and the phrase; errDetail is kept
        /// apart in Details and is not part of Message.
        /// </summary>
        public HttpResponseCodeException(bool isSuccess, HttpStatusCode code, string statusPhrase, string errDetail, Exception innerEx = null) : base(BuildMessage(isSuccess, code, statusPhrase), innerEx)
        {
            HttpCode = code;
            Details = errDetail;
        }

        public override string ToString()
        {
            // Example: Details "Missing field" gives "Missing field", a newline, a dashed
            // separator line, a newline, then the usual type, message and stack trace.
            if (!string.IsNullOrEmpty(Details))
            {
                return Details + Environment.NewLine + "----------------------------------" + Environment.NewLine + base.ToString();
            }
            else
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Chooses the wording by the isSuccess flag alone, not by the code's value, and prints the
        /// code as its integer so codes without an enum name still read clearly.
        /// </summary>
        private static string BuildMessage(bool isSuccess, HttpStatusCode code, string statusPhrase)
        {
            if (isSuccess)
            {
                // Example: isSuccess true with 204 and "No Content" gives "HTTP status code
                // indicates success (204 No Content)".
                return string.Format("HTTP status code indicates success ({0} {1})", (int)code, statusPhrase);
            }
            else
            {
                // Example: isSuccess false with 404 and "Not Found" gives "HTTP status code
                // doesn't indicate success (404 Not Found)".
                return string.Format("HTTP status code doesn't indicate success ({0} {1})", (int)code, statusPhrase);
            }            
        }

        /// <summary>
        /// Maps a status code to its reason phrase for the 1xx to 5xx codes listed below; any other
        /// value falls to the default text.
        /// </summary>
        private static string HttpCodeText(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Continue:
                    return "Continue";
                case HttpStatusCode.SwitchingProtocols:
                    return "Switching Protocols";
                case HttpStatusCode.OK:
                    return "OK";
                case HttpStatusCode.Created:
                    return "Created";
                case HttpStatusCode.Accepted:
                    return "Accepted";
                case HttpStatusCode.NonAuthoritativeInformation:
                    return "Non Authoritative Information";
                case HttpStatusCode.NoContent:
                    return "No Content";
                case HttpStatusCode.ResetContent:
                    return "Reset Content";
                case HttpStatusCode.PartialContent:
                    return "Partial Content";
                case HttpStatusCode.MultipleChoices:
                    return "Multiple Choices";
                case HttpStatusCode.MovedPermanently:
                    return "Moved Permanently";
                case HttpStatusCode.Found:
                    return "Found";
                case HttpStatusCode.SeeOther:
                    return "See Other";
                case HttpStatusCode.NotModified:
                    return "Not Modified";
                case HttpStatusCode.UseProxy:
                    return "Use Proxy";
                case HttpStatusCode.TemporaryRedirect:
                    return "Temporary Redirect";
                // Codes written as numeric casts are matched by value, so the switch covers them
                // whether or not the enum defines a name.
                case (HttpStatusCode)308:
                    return "Permanent Redirect";
                case HttpStatusCode.BadRequest:
                    return "Bad Request";
                case HttpStatusCode.Unauthorized:
                    return "Unauthorized";
                case HttpStatusCode.PaymentRequired:
                    return "Payment Required";
                case HttpStatusCode.Forbidden:
                    return "Forbidden";
                case HttpStatusCode.NotFound:
                    return "Not Found";
                case HttpStatusCode.MethodNotAllowed:
                    return "Method Not Allowed";
                case HttpStatusCode.NotAcceptable:
                    return "Not Acceptable";
                case HttpStatusCode.ProxyAuthenticationRequired:
                    return "Proxy Authentication Required";
                case HttpStatusCode.RequestTimeout:
                    return "Request Timeout";
                case HttpStatusCode.Conflict:
                    return "Conflict";
                case HttpStatusCode.Gone:
                    return "Gone";
                case HttpStatusCode.LengthRequired:
                    return "Length Required";
                case HttpStatusCode.PreconditionFailed:
                    return "Precondition Failed";
                case HttpStatusCode.RequestEntityTooLarge:
                    // Some phrases use the current standard names rather than the enum member
                    // names, as here and in the URI-length and range cases.
                    return "Payload Too Large";
                case HttpStatusCode.RequestUriTooLong:
                    return "Uri Too Long";
                case HttpStatusCode.UnsupportedMediaType:
                    return "Unsupported Media Type";
                case HttpStatusCode.RequestedRangeNotSatisfiable:
                    return "Range Not Satisfiable";
                case HttpStatusCode.ExpectationFailed:
                    return "Expectation Failed";
                case HttpStatusCode.UpgradeRequired:
                    return "Upgrade Required";
                case (HttpStatusCode)428:
                    return "Precondition Required";
                case (HttpStatusCode)429:
                    return "Too Many Requests";
                case (HttpStatusCode)431:
                    return "Request Header Fields Too Large";
                case (HttpStatusCode)451:
                    return "Unavailable For Legal Reasons";
                case HttpStatusCode.InternalServerError:
                    return "Internal Server Error";
                case HttpStatusCode.NotImplemented:
                    return "Not Implemented";
                case HttpStatusCode.BadGateway:
                    return "Bad Gateway";
                case HttpStatusCode.ServiceUnavailable:
                    return "Service Unavailable";
                case HttpStatusCode.GatewayTimeout:
                    return "Gateway Timeout";
                case HttpStatusCode.HttpVersionNotSupported:
                    return "Http Version Not Supported";
                case (HttpStatusCode)506:
                    return "Variant Also Negotiates";
                case (HttpStatusCode)510:
                    return "Not Extended";
                case (HttpStatusCode)511:
                    return "Network Authentication Required";
                // Reached for any code not listed above, including unlisted values inside the 1xx
                // to 5xx ranges.
                default:
                    return "Uknown Status Code";
            }
        }
    }
}
