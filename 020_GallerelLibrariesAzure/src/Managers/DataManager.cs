/*
 * Performs an HTTP GET with the process's default credentials and packs the outcome into an
 * ApiResponse: status code, response headers, and the body as text. A WebException is caught
 * rather than passed on. Its HTTP response, when present, supplies the status code, headers and
 * error body. The body is collected as a memory stream on either path, then decoded using the
 * charset from the Content-Type header, falling back to UTF-8. GetResponseHeaders copies headers
 * into a dictionary, and TryGetContentType parses the Content-Type header, turning any failure
 * into null.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Text;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public static class DataManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="requestUri"></param>
    /// <returns></returns>
    public static ApiResponse GetData(string requestUri)
    {
        // The status starts as OK. It is replaced only when a WebException carries an HTTP
        // response, so a failure with no response, such as an unreachable host, keeps OK and is
        // signalled only by Exception.
        var response = new ApiResponse { StatusCode = HttpStatusCode.OK };
        Stream body = null;
        ContentType contentType = null;

        using (var webclient = new WebClientExtension())
        {
            // The request authenticates with the credentials of the account the process runs
            // under.
            webclient.UseDefaultCredentials = true;
            webclient.Encoding = Encoding.UTF8;

            try
            {
                webclient.Headers.Add("Content-Type", "application/json");

                // WebClient throws a WebException for non-success HTTP status codes, which sends
                // those cases to the catch block.
                var bodyAsByteArray = webclient.DownloadData(new Uri(requestUri));

                response.Headers = GetResponseHeaders(webclient.ResponseHeaders);

                // The charset is read here, but the body is only decoded after the client is
                // disposed.
                contentType = TryGetContentType(webclient);

                if (bodyAsByteArray != null)
                {
                    body = new MemoryStream(bodyAsByteArray);
                }
            }
            catch (WebException wex)
            {
                // The exception is stored on the response for callers to inspect, instead of being
                // thrown.
                response.Exception = wex;

                HttpWebResponse httpWebResponse = (HttpWebResponse)wex.Response;

                // This reads the client's response headers, not the error response's headers. If
                // they are missing or unreadable, the result is null and UTF-8 is used.
                contentType = TryGetContentType(webclient);

                // The error body is read only when a positive length is reported. A length of -1,
                // meaning the length is unknown, leaves the body empty.
                if (httpWebResponse != null && httpWebResponse.ContentLength > 0)
                {
                    try
                    {
                        using (var errorStream = httpWebResponse.GetResponseStream())
                        {
                            var errorBody = new MemoryStream();
                            errorStream.CopyTo(errorBody);
                            // The copied bytes outlive the disposed network stream, because they
                            // are held in memory.
                            body = errorBody;
                        }
                    }

                    // We allow empty responses/body
                    catch (Exception) { }
                }

                if (httpWebResponse != null)
                {
                    // The error response's headers and status code replace the defaults before it
                    // is disposed.
                    response.Headers = GetResponseHeaders(httpWebResponse.Headers);
                    response.StatusCode = httpWebResponse.StatusCode;
                    httpWebResponse.Dispose();
                }
            }
            finally
            {
                webclient.Dispose();
            }
        }

        // On both paths, body is a memory stream, so reading Length and setting Position are
        // supported.
        if (body != null && body.Length > 0)
        {
            Encoding encoding = Encoding.UTF8;

            try
            {
                if (contentType != null && !string.IsNullOrWhiteSpace(contentType.CharSet))
                {
                    // For example, "text/plain; charset=iso-8859-1" selects Latin-1. A name that
                    // Encoding.GetEncoding does not know throws, and UTF-8 is kept.
                    encoding = Encoding.GetEncoding(contentType.CharSet);
                }
            }
            catch
            {
                // Do nothing. Use UTF-8 as default
            }

            // Set position to Zero/0 so we can read from start of stream
            body.Position = 0;

            var reader = new StreamReader(body, encoding);
            // An empty or missing body leaves Body unset.
            response.Body = reader.ReadToEnd();
            reader.Close();
        }

        return response;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="responseHeaders"></param>
    /// <returns></returns>
    private static Dictionary<string, string> GetResponseHeaders(WebHeaderCollection responseHeaders)
    {
        Dictionary<string, string> headers = [];

        foreach (string key in responseHeaders.AllKeys)
        {
            // AllKeys lists each header name once, and the indexer joins repeated header values
            // with commas, so Add cannot meet a duplicate key.
            headers.Add(key, responseHeaders[key]);
        }

        return headers;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="webclient"></param>
    /// <returns></returns>
    private static ContentType TryGetContentType(WebClientExtension webclient)
    {
        ContentType contentType = null;

        try
        {
            var contentTypeAsString = webclient.ResponseHeaders["Content-Type"];

            if (!string.IsNullOrWhiteSpace(contentTypeAsString))
            {
                // The ContentType constructor throws on malformed values. The catch below turns
                // that into a null result.
                contentType = new ContentType(contentTypeAsString);
            }
        }
        catch
        {
            // Do nothing. Non-existing Content-Type or wrong value.
        }

        return contentType;
    }
}
