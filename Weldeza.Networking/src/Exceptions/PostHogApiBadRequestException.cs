using System;

namespace Weldeza.Networking.Exceptions
{
    /// <summary>
    /// The analytics endpoint rejected the batch; sending it again would not help.
    /// </summary>
    public sealed class PostHogApiBadRequestException : Exception
    {
        public string ResponseBody { get; }

        public PostHogApiBadRequestException(string responseBody)
            : base($"The analytics batch was rejected: {responseBody}")
        {
            ResponseBody = responseBody;
        }
    }
}
