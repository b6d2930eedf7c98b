/*
 * HttpClient extensions for the tests that post form fields, run the setup account check and parse
 * a response as JSON.
 */
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public static class Http
{
    public static Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string url, params (string Key, string Value)[] fields) =>
        client.PostAsync(url, new FormUrlEncodedContent(fields.Select(a => new KeyValuePair<string, string>(a.Key, a.Value))));

    /// <summary>
    /// Returns the body as it is, without checking the status code.
    /// </summary>
    public static async Task<string> CheckUserAsync(this HttpClient client, string username) =>
        await (await client.PostFormAsync("ui-api/setup/checkUser", ("clientUsername", username))).Content.ReadAsStringAsync();

    public static async Task<JToken> GetJsonAsync(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        // A failing status throws here, so a test stops at the status instead of at parsing an
        // error body.
        response.EnsureSuccessStatusCode();
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }
}
