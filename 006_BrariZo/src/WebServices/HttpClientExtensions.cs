/*
 * Each extension sends one HTTP call, disposes the response when done, and checks the status
 * through EnsureSuccess. EnsureSuccess reads the error body into the exception message before
 * throwing. Only GetRequest and the two-type-parameter PostRequest deserialize a JSON reply.
 */
using System.Net.Http.Json;

namespace BrariZo.WebServices
{
    /// <summary>
    /// JSON calls to the backend. A non-success status throws HttpRequestException with its
    /// StatusCode, unless allowFailure asks for the default value instead.
    /// </summary>
    public static class HttpClientExtensions
    {
        public static async Task<T> GetRequest<T>(this HttpClient client, string url, bool allowFailure = false)
        {
            using var response = await client.GetAsync(url);
            // allowFailure only skips the status check; a network failure inside GetAsync still
            // throws.
            if (!response.IsSuccessStatusCode && allowFailure)
            {
                return default!;
            }
            await EnsureSuccess(response);
            // A success whose body is JSON null returns null despite T. The ! only silences the
            // compiler.
            return (await response.Content.ReadFromJsonAsync<T>())!;
        }

        public static async Task PostRequest(this HttpClient client, string url)
        {
            // Null content sends the POST with no body.
            using var response = await client.PostAsync(url, null);
            await EnsureSuccess(response);
        }

        public static async Task PostRequest<TRequest>(this HttpClient client, string url, TRequest body)
        {
            using var response = await client.PostAsJsonAsync(url, body);
            await EnsureSuccess(response);
        }

        public static async Task<TResponse> PostRequest<TResponse, TRequest>(this HttpClient client, string url, TRequest body)
        {
            using var response = await client.PostAsJsonAsync(url, body);
            await EnsureSuccess(response);
            return (await response.Content.ReadFromJsonAsync<TResponse>())!;
        }

        public static async Task PutRequest<TRequest>(this HttpClient client, string url, TRequest body)
        {
            using var response = await client.PutAsJsonAsync(url, body);
            await EnsureSuccess(response);
        }

        public static async Task DeleteRequest(this HttpClient client, string url)
        {
            using var response = await client.DeleteAsync(url);
            await EnsureSuccess(response);
        }

        private static async Task EnsureSuccess(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // A 404 "Not Found" with body "missing" gives the message "404 Not Found:
                // missing". StatusCode is also set on the exception, so callers can branch on it
                // without parsing the text.
                throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {content}", null, response.StatusCode);
            }
        }
    }
}
