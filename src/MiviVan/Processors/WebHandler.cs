/*
 * Wraps WebClient and HttpWebRequest for the HTTP calls made here. Form posts send a
 * NameValueCollection as URL-encoded POST data and return the response as UTF-8 text, bytes or a
 * MemoryStream. GET helpers enable GZip decompression and read the whole body as text, and
 * PostText sends a string body. The string-returning post helpers catch WebException and return
 * its message joined with the error body from ResponseToString, while the GET, stream and byte
 * helpers let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MiviVan.Processors
{
    public class WebHandler
    {
        /// <summary>
        /// A call with only two arguments binds to this overload, because C# prefers a candidate
        /// that needs no default parameter values; it sends no Authorization header.
        /// </summary>
        internal static async Task<string> StringFromPost(string url, NameValueCollection dict)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var bytes = await client.UploadValuesTaskAsync(new Uri(url), "POST", dict);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            catch (WebException ex)
            {
                return ex.Message + " : " + ResponseToString(ex.Response);
            }
        }

        /// <summary>
        /// No timeout is set, so the request default applies; a non-success status makes
        /// GetResponseAsync throw WebException.
        /// </summary>
        public static async Task<string> StringFromGetAsync(string url, Dictionary<string, string> headers = null)
        {
            var result = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            using (var response = await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// auth is the full Authorization header value, e.g. "Basic ..." or "Bearer ..."; null or
        /// empty sends no header.
        /// </summary>
        internal static async Task<string> StringFromPost(string url, NameValueCollection dict, string auth = null)
        {
            try
            {
                using (var client = new WebClient())
                {
                    if (!string.IsNullOrEmpty(auth))
                    {
                        client.Headers.Add("Authorization", auth);
                    }
                    var bytes = await client.UploadValuesTaskAsync(new Uri(url), "POST", dict);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            catch (WebException ex)
            {
                return ex.Message + " : " + ResponseToString(ex.Response);
            }
        }

        /// <summary>
        /// Blocking form post; each header pair is added to the WebClient before the upload. Its
        /// error text joins the parts with " :", without the trailing space the async variants add.
        /// </summary>
        internal static string StringFromPostSync(string url, NameValueCollection dict, Dictionary<string, string> headers = null)
        {
            try
            {
                using (var client = new WebClient())
                {
                    if (headers != null)
                    {
                        foreach (var header in headers)
                        {
                            client.Headers.Add(header.Key, header.Value);
                        }
                    }
                    var bytes = client.UploadValues(new Uri(url), "POST", dict);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            catch (WebException ex)
            {
                return ex.Message + " :" + ResponseToString(ex.Response);
            }
        }

        /// <summary>
        /// The stream wraps the response bytes, and after Write its position is at the end, so a
        /// reader must seek to zero first.
        /// </summary>
        internal static async Task<MemoryStream> StreamFromPost(string url, NameValueCollection dict, Dictionary<string, string> headers = null)
        {
            using (var client = new WebClient())
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        client.Headers.Add(header.Key, header.Value);
                    }
                }
                var bytes = await client.UploadValuesTaskAsync(new Uri(url), "POST", dict);
                var ms = new MemoryStream(bytes, 0, bytes.Length);
                ms.Write(bytes, 0, bytes.Length);
                return ms;
            }
        }

        /// <summary>
        /// Blocking counterpart of StreamFromPost that returns the same end-positioned stream.
        /// </summary>
        internal static MemoryStream StreamFromPostSync(string url, NameValueCollection dict, Dictionary<string, string> headers = null)
        {
            using (var client = new WebClient())
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        client.Headers.Add(header.Key, header.Value);
                    }
                }
                var bytes = client.UploadValues(new Uri(url), "POST", dict);
                var ms = new MemoryStream(bytes, 0, bytes.Length);
                ms.Write(bytes, 0, bytes.Length);
                return ms;
            }
        }

        /// <summary>
        /// Returns the raw response bytes; a WebException reaches the caller.
        /// </summary>
        internal static async Task<byte[]> BytesFromPost(string url, NameValueCollection dict)
        {
            using (var client = new WebClient())
            {
                return await client.UploadValuesTaskAsync(new Uri(url), "POST", dict);
            }
        }

        /// <summary>
        /// Blocking GET; JalrelixProc.GetAuthCode catches the WebException thrown here on failed
        /// polls.
        /// </summary>
        public static string StringFromGetSync(string url, Dictionary<string, string> headers = null)
        {
            var result = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// Same as StringFromGetAsync except that Timeout is set to 900000 ms, i.e. 15 minutes.
        /// </summary>
        public static async Task<string> StringFromGet(string url, Dictionary<string, string> headers = null)
        {
            var result = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 900000;
            request.AutomaticDecompression = DecompressionMethods.GZip;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            using (var response = await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// The body is written before the try block, so a failure there throws, while errors while
        /// getting the response come back as text. contenttype defaults to JSON.
        /// </summary>
        internal static async Task<string> PostText(string url, string json, Dictionary<string, string> headers = null, string contenttype = "application/json")
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            request.ContentType = contenttype;
            request.Method = "POST";
            using (var writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(json);
            }
            var result = "";
            try
            {
                var response = await request.GetResponseAsync();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                return ex.Message + " : " + ResponseToString(ex.Response);
            }
            return result;
        }

        /// <summary>
        /// Reads the error body with Encoding.Default and turns NUL characters into CRLF; a null
        /// response gives an empty string.
        /// </summary>
        private static string ResponseToString(WebResponse response)
        {
            if (response == null)
            {
                return "";
            }
            var encoding = Encoding.Default;
            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd().Replace("\0", "\r\n");
            }
        }
    }
}
