/*
 * Defines a single method that supplies an HttpClient.
 */
using System.Net.Http;

namespace MitaNex.Mobile.Interfaces
{
    public interface IHttpClientService
    {
        HttpClient CreateHttpClient();
    }
}
