/*
 * Fetches a pairing response from a given host, using a one-off HttpClient that sends the nonce as
 * a request header.
 */
using BrariZo.Services;
using BrariZo.WebServices.ResponseModels;

namespace BrariZo.WebServices;

public static class WebService
{
    /// <exception cref="System.Text.Json.JsonException"/>
    /// <exception cref="System.Net.Http.HttpRequestException"/>
    public static async Task<PairingResponse> GetPairingResponse(string host, string nonce)
    {
        using var client = new HttpClient
        {
            BaseAddress = new Uri(host)
        };
        try
        {
            client.DefaultRequestHeaders.Add("X-Pairing-Token", nonce);
            return await client.GetRequest<PairingResponse>(RestAPIConstants.pairing, allowFailure: true);
        }
        catch (Exception e)
        {
            // Failures are written to a new FileLogger and then rethrown with their original
            // stack.
            var fileLogger = new FileLogger();
            fileLogger.Log(e);
            throw;
        }
    }
}
