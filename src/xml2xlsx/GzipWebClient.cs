/*
 * Web client that asks http servers for gzip or deflate responses and unpacks them automatically.
 */
using System;
using System.Net;

namespace xml2xlsx
{
    class GzipWebClient : System.Net.WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            // Only a scheme of exactly "http" matches, so https requests keep the base request
            // unchanged.
            if (uri.Scheme.ToLower() == "http")
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                return request;
            }

            return base.GetWebRequest(uri);
        }
    }
}
