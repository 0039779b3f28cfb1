using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Weldeza.Networking.Exceptions
{
    /// <summary>
    /// The server answered with an error status. Each situation has its own subclass.
    /// </summary>
    public class ApiException : Exception
    {
        public HttpMethod Method { get; }
        public Uri Endpoint { get; }
        public HttpStatusCode StatusCode { get; }
        public string ResponseBody { get; }

        /// <summary>
        /// The server's own message, from {"error_message":{"default_message":...}}, if it sent one.
        /// </summary>
        public string LocalizedApiErrorMessage { get; }

        public ApiException(HttpMethod method, Uri endpoint, HttpStatusCode statusCode, string responseBody)
            : base($"{method} {endpoint?.GetLeftPart(UriPartial.Path)} failed with HTTP {(int)statusCode}: {errorMessage(responseBody) ?? responseBody}")
        {
            Method = method;
            Endpoint = endpoint;
            StatusCode = statusCode;
            ResponseBody = responseBody;
            LocalizedApiErrorMessage = errorMessage(responseBody);
        }

        private static string errorMessage(string body)
        {
            try
            {
                return (string)JObject.Parse(body)?["error_message"]?["default_message"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static ApiException For(HttpMethod method, Uri endpoint, HttpStatusCode status, string body)
            => (int)status switch
            {
                400 => new BadRequestException(method, endpoint, status, body),
                401 => new UnauthorizedException(method, endpoint, status, body),
                402 => new PaymentRequiredException(method, endpoint, status, body),
                403 => new ForbiddenException(method, endpoint, status, body),
                404 => new NotFoundException(method, endpoint, status, body),
                410 => new ApiDeprecatedException(method, endpoint, status, body),
                413 => new RequestEntityTooLargeException(method, endpoint, status, body),
                418 => new ClientDeprecatedException(method, endpoint, status, body),
                429 => new TooManyRequestsException(method, endpoint, status, body),
                >= 500 => new ServerErrorException(method, endpoint, status, body),
                _ => new ApiException(method, endpoint, status, body)
            };
    }

    public sealed class BadRequestException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    /// <summary>
    /// The access token is missing, revoked or expired, and no refresh helped.
    /// </summary>
    public sealed class UnauthorizedException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    public sealed class PaymentRequiredException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    public sealed class ForbiddenException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    public sealed class NotFoundException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    /// <summary>
    /// HTTP 410: this version of the API is no longer served.
    /// </summary>
    public sealed class ApiDeprecatedException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    public sealed class RequestEntityTooLargeException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    /// <summary>
    /// HTTP 418: the server no longer accepts this version of the app.
    /// </summary>
    public sealed class ClientDeprecatedException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    public sealed class TooManyRequestsException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);

    /// <summary>
    /// Any 5xx answer.
    /// </summary>
    public sealed class ServerErrorException(HttpMethod m, Uri e, HttpStatusCode s, string b) : ApiException(m, e, s, b);
}
