using System;
using System.Text.RegularExpressions;

namespace Weldeza.Networking.Extensions
{
    public static class UriExtensions
    {
        private static readonly Regex idSegment = new Regex(@"/\d+(?=/|$)", RegexOptions.Compiled);
        private static readonly Regex guidSegment = new Regex(@"/[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}(?=/|$)", RegexOptions.Compiled);

        /// <summary>
        /// Drops the query and puts {id} in place of numeric and GUID path segments, so the URI
        /// can be reported without user data.
        /// </summary>
        public static Uri AnonymizeUri(this Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
                return uri;

            var path = idSegment.Replace(guidSegment.Replace(uri.AbsolutePath, "/{id}"), "/{id}");
            return new Uri(uri.GetLeftPart(UriPartial.Authority) + path);
        }
    }
}
