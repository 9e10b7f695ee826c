/*
 * HttpClient extensions that post JSON, form data or a multipart file, or get JSON or a stream,
 * and turn failures into the add-in's own exceptions. Each public call runs its work in one try,
 * whose catch hands the exception to ManageException(Exception). That method turns connection
 * failures and cancellations into InternetConnectionException and rethrows the rest. Non-success
 * responses first go through ManageException(HttpResponseMessage), which builds an AuthException
 * or InfrastracturesException from the status and the WKResponse body. Headers passed in are added
 * only where absent: on the content for posts, and on the client's defaults for gets.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using Polly;
using Polly.Caching;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public static class BaseProvider
    {
        public static async Task<T> PostFileAsync<T>(
            this HttpClient client, string uri, string fileName, CancellationToken token, long? MaxStreamLength = null, IDictionary<string, string> headers=null)
        {
            // Sends the file alone, with no MetaData part.
            return await PostFileAsync<T, object>(client, uri, fileName, null, token,MaxStreamLength,headers);
        }

        public static async Task<T> PostFileAsync<T, TMetaData>(
         this HttpClient client, string uri, string fileName, TMetaData metaData, CancellationToken token, long? MaxStreamLength=null, IDictionary<string, string> headers = null) where TMetaData : class
        {
            try
            {
                // These using blocks end before the finally below runs, so the file is already
                // closed when it is deleted.
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (var content = new MultipartFormDataContent())
                {
                    // The limit is strict, so a file exactly MaxStreamLength bytes long is
                    // rejected. The file travels as part "param" with the file name "filename".
                    if (!MaxStreamLength.HasValue || fs.Length < MaxStreamLength.Value)
                        content.Add(new StreamContent(fs), "param", "filename");
                    else throw new StoreFailedException("The file to be stored exceeds the size limits. It was not filed in kleos");


                    if (metaData != null)
                    {
                        // Here is where the two overloads of PostFileAsync converge and
                        // only one will have its TMetaData instantiated as something other
                        // than null.
                        content.Add(
                            new StringContent(
                                JsonConvert.SerializeObject(metaData),
                                Encoding.UTF8),
                            "MetaData");
                    }
                    // Headers go on the multipart content, and a name already set there, such as
                    // its Content-Type, keeps its value.
                    if (headers != null)
                    {
                        foreach (var el in headers)
                        {
                            if (!content.Headers.Contains(el.Key))
                            {
                                content.Headers.Add(el.Key, el.Value);
                            }
                        }
                    }
                    // 600 seconds is 10 minutes. It is set on the client itself, so later requests
                    // through the same client keep it; a client that has already sent a request
                    // can't change it and keeps its own.
                    try
                    {
                        client.Timeout = TimeSpan.FromSeconds(600);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    var result = await client.PostAsync(uri, content, token);
                    // Any 2xx status counts as success. The body is read as a string and
                    // deserialized into T, and a body that does not fit T is logged with the
                    // status before the error is rethrown.
                    if (result.IsSuccessStatusCode)
                    {
                        try
                        {

                            return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                        }
                        catch
                        {
                            Log.Error($"Error to deserialize response of {uri} status code {result.StatusCode} response {result.Content.ReadAsStringAsync().Result}");
                            throw;
                        }
                    }
                    else
                    {
                        // The error body is parsed here so that code 92 can be checked before the
                        // generic mapping. ManageException(HttpResponseMessage) reads and parses
                        // the body again on its own.
                        WKResponse<object> resultError = null;
                        try
                        {
                            resultError = JsonConvert.DeserializeObject<WKResponse<object>>(await result.Content.ReadAsStringAsync());
                        }
                        catch (JsonException)
                        {
                            // A body that is not JSON carries no error code: the status alone decides.
                        }
                        if (result.StatusCode == HttpStatusCode.Unauthorized && resultError?.ErrorCode == 92)
                            // Html file not supported
                            throw new UnsupportedHTMLException();
                        // A 409 is mapped before the generic case, which would otherwise give an
                        // InfrastracturesException.
                        if (result.StatusCode == HttpStatusCode.Conflict)
                            throw new ConflictException();

                        throw await ManageException(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches the exceptions thrown just above. ManageException rethrows
                // them unchanged, because they are neither connection failures nor cancellations.
                throw ManageException(ex);
            }
            finally
            {
                try
                {
                    // The file is deleted whether the post succeeds or fails, so callers must pass
                    // a path they no longer need. A failed delete is ignored.
                    System.IO.File.Delete(fileName);
                }
                catch (Exception)
                {
                }
            }

        }

        public static async Task<T> PostAsync<T>(this HttpClient client, string uri, object body, CancellationToken token, IDictionary<string, string> headers = null)
        {
            try
            {
                // The Content-Type entry of headers picks the encoding in GetContent. The content
                // then already has that header, so the loop below skips it and adds only the
                // others.
                HttpContent content = GetContent(body, headers != null && headers.ContainsKey("Content-Type") ? headers["Content-Type"] : null);
                if (headers != null)
                {
                    foreach (var el in headers)
                    {
                        if (!content.Headers.Contains(el.Key))
                        {
                            content.Headers.Add(el.Key, el.Value);
                        }
                    }
                }
                var result = await client.PostAsync(uri, content, token);
                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                    }
                    catch
                    {
                        Log.Error($"Error to deserialize response of {uri} status code {result.StatusCode} response {result.Content.ReadAsStringAsync().Result}");
                        throw;
                    }
                }
                else
                {
                    throw await ManageException(result);

                }
            }
            catch (Exception ex)
            {
                throw ManageException(ex);
            }

        }



        /// <summary>
        /// Adds to the client's default headers, so they stay for all later requests on the same
        /// client. A name already present keeps its old value.
        /// </summary>
        public static void SetHeaders(this HttpClient client, IDictionary<string, string> headers = null)
        {

            if (headers != null)
            {
                foreach (var el in headers)
                {
                    if (!client.DefaultRequestHeaders.Contains(el.Key))
                    {
                        client.DefaultRequestHeaders.Add(el.Key, el.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Never returns normally, because it always throws. A cancelled token and a timeout both
        /// raise TaskCanceledException, so both become InternetConnectionException, as does a failed
        /// connection (a WebException inside, or under Mono a SocketException).
        /// </summary>
        public static Exception ManageException(this Exception ex)
        {
            Log.Error(ex, "Error WebAPI " + ex.Message + " - " + ex.StackTrace);
            // && binds tighter than ||, so a TaskCanceledException qualifies on its own. An
            // HttpRequestException qualifies only with a WebException or SocketException inside.
            if (ex is HttpRequestException && ex.InnerException != null && (ex.InnerException is WebException || ex.InnerException is SocketException) ||
                   ex is TaskCanceledException)
            {
                throw new InternetConnectionException();
            }
            else throw ex;
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers write throw await
        /// ManageException(result). The status alone picks the type: 401 gives an Unauthorized
        /// AuthException, 403 a Forbidden one, and any other status an InfrastracturesException.
        /// Each carries the server's ErrorMessage, or null when the body is not a WKResponse.
        /// </summary>
        public static async Task<Exception> ManageException(this HttpResponseMessage response)
        {
            WKResponse<object> resultError = null;
            try
            {
              
                 resultError = JsonConvert.DeserializeObject<WKResponse<object>>(await response.Content.ReadAsStringAsync());

                Log.Error("Error response WebAPI WKRESPONSE MESSAGE" + resultError?.ErrorMessage + " - WKRESPONSE CONTENT " + resultError?.Content?.ToString());

            }
            catch
            {
                // A body that cannot be parsed is logged raw, and resultError stays null.
                var cont= await response.Content.ReadAsStringAsync(); 
                Log.Error("Error response WebAPI CONTENT " + cont);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new AuthException(resultError?.ErrorMessage) { ErrorCode = ErrorCode.Unauthorized };
                case HttpStatusCode.Forbidden:
                    return new AuthException(resultError?.ErrorMessage) { ErrorCode = ErrorCode.Forbidden };
                default:
                    return new InfrastracturesException(resultError?.ErrorMessage);

            }
        }

        public static async Task<Stream> GetAsyncStreamRequest(this HttpClient client, string uri, CancellationToken token, IDictionary<string, string> headers = null)
        {
            try
            {
                // Headers go on the client's defaults through SetHeaders, so they persist on this
                // client.
                client.SetHeaders(headers);
                var result = await client.GetAsync(uri, token);
                if (result.IsSuccessStatusCode)
                {
                    // Any success response gives its content as a stream, whatever class holds it.
                    return await result.Content.ReadAsStreamAsync();
                }

                throw await ManageException(result);
            }
            catch (Exception ex)
            {
                throw ManageException(ex);
            }
        }
        /// <summary>
        /// Caches successful responses for five minutes, because a Polly cache policy using
        /// ContextualTtl reads its time to live from this context key. A failed response or noCache
        /// adds no key, and ContextualTtl then gives zero, so nothing is cached.
        /// </summary>
        public static async Task<WKResponse<T>> GetWKAsyncRequest<T>(this HttpClient client, string uri, CancellationToken token,Context pollyContext, IDictionary<string, string> headers = null,bool noCache=false)
        {
            var result = await GetAsyncRequest<WKResponse<T>>(client, uri, token, headers);
            if(result.IsSuccess &&  !noCache)
                pollyContext.Add(ContextualTtl.TimeSpanKey, TimeSpan.FromMinutes(5));
            return result;
        }

        public static async Task<T> GetAsyncRequest<T>(this HttpClient client, string uri, CancellationToken token, IDictionary<string, string> headers = null)
        {
            try
            {
                // Follows the same rule as SetHeaders: headers join the client's defaults, and an
                // existing name keeps its value.
                if (headers != null)
                {
                    foreach (var el in headers)
                    {
                        if (!client.DefaultRequestHeaders.Contains(el.Key))
                        {
                            client.DefaultRequestHeaders.Add(el.Key, el.Value);
                        }
                    }
                }
                var result = await client.GetAsync(uri, token);
                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(await result.Content.ReadAsStringAsync());
                    }
                    catch
                    {
                        Log.Error($"Error to deserialize response of {uri} status code {result.StatusCode} response {result.Content.ReadAsStringAsync().Result}");
                        throw;
                    }
                }

                throw await ManageException(result);
            }
            catch (Exception ex)
            {
                throw ManageException(ex);
            }
        }

        /// <summary>
        /// Only "application/x-www-form-urlencoded" changes the encoding, turning body into form
        /// pairs through ProviderHelper.ToKeyValue. "application/json", any other type and no type
        /// all give a UTF-8 JSON body.
        /// </summary>
        private static HttpContent GetContent(object body, string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {


                switch (contentType)
                {
                    case "application/x-www-form-urlencoded":
                        return new FormUrlEncodedContent(ProviderHelper.ToKeyValue(body));

                    case "application/json":
                        break;
                }
                return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            else
            {
                return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
        }
    }
}
