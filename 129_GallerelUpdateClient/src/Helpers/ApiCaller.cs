/*
 * Sends requests to an update service at a base URL that each caller passes in. Every method trims
 * one leading slash from the relative API path, builds its own HttpClient that sends the process's
 * default credentials and asks for JSON, makes one request and returns the response without
 * checking its status. Nothing is shared between calls, because each client is created and
 * disposed inside its method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace Gallerel.UpdateClient.Helpers
{
    public static class ApiCaller
    {
        public static async System.Threading.Tasks.Task<HttpResponseMessage> PostFile(string updateCoreUrl, string targetApiPath, string filePath, string targetPath, bool isZip = false)
        {
            if (targetApiPath.First() == '/')
            {
                targetApiPath = targetApiPath.Remove(0, 1);
            }

            using (var client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true }))
            using (var content = new MultipartFormDataContent())
            {
                client.BaseAddress = new Uri(updateCoreUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The check runs before any bytes are read, so a missing file fails with a
                // FileNotFoundException that carries the path.
                if (!File.Exists(filePath))
                    throw new FileNotFoundException(filePath);

                // The whole file is loaded into memory and sent as one attachment part named after
                // the file.
                var fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                {
                    FileName = Path.GetFileName(filePath)
                };

                content.Add(fileContent);
                // These headers go on the multipart body, not on the file part, and IsZip is sent
                // as True or False.
                content.Headers.Add("IsZip", isZip.ToString());
                content.Headers.Add("TargetPath", targetPath);

                // By default the response body is buffered, so the caller can still read it after
                // this client is disposed.
                return await client.PostAsync(targetApiPath, content);
            };
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> GetObject(string updateCoreUrl, string targetApiPath, string xApiKey = "")
        {
            if (targetApiPath.First() == '/')
                targetApiPath = targetApiPath.Remove(0, 1);

            using (var client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true }))
            {
                client.BaseAddress = new Uri(updateCoreUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The X-ApiKey header is sent only when a non-empty key is given.
                if (!string.IsNullOrEmpty(xApiKey))
                {
                    client.DefaultRequestHeaders.Add("X-ApiKey", xApiKey);
                }

                return await client.GetAsync(targetApiPath);
            };
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> PostObject(string updateCoreUrl, string targetApiPath, Object T)
        {
            if (targetApiPath.First() == '/')
                targetApiPath = targetApiPath.Remove(0, 1);

            using (var client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true }))
            {
                client.BaseAddress = new Uri(updateCoreUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // T is serialized to a JSON body, and PutObject below does the same with PUT.
                return await client.PostAsJsonAsync(targetApiPath, T);
            };
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> PutObject(string updateCoreUrl, string targetApiPath, Object T)
        {
            if (targetApiPath.First() == '/')
                targetApiPath = targetApiPath.Remove(0, 1);

            using (var client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true }))
            {
                client.BaseAddress = new Uri(updateCoreUrl);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                return await client.PutAsJsonAsync(targetApiPath, T);
            };
        }
    }
}
