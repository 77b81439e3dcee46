/*
 * Test helpers that drive the running site, at SAYIT_URL or a local default, over HTTP and
 * SignalR. Browser keeps a cookie jar so a sign-in carries over to later requests, and Chat
 * borrows a signed-in Browser's cookies so the hub sees that session. The assembly attribute makes
 * all tests run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SayIt.Tests
{
    // A browser of the running site: cookies kept, redirects not followed.
    public class Browser
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SAYIT_URL") ?? "http://127.0.0.1:8080";
        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient client;

        public Browser()
        {
            // Automatic redirects are off, so Get and Post report each Location header instead of
            // following it.
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = Cookies }) { BaseAddress = new Uri(Url) };
        }

        public static async Task<Browser> SignedIn(string name)
        {
            var browser = new Browser();
            // The sign-in result is ignored; a failed sign-in shows up only later, as a redirect
            // or a refused call.
            await browser.SignIn(name + "@example.com", "secret");
            return browser;
        }

        public async Task<string> SignIn(string email, string password)
        {
            return await Post("/Home/SignIn", new Dictionary<string, string> { { "email", email }, { "password", password } });
        }

        // The page, or "redirect:" and where to for a redirect.
        public async Task<string> Get(string path)
        {
            var response = await client.GetAsync(path);
            // Only 302 counts as a redirect here; other 3xx codes fail EnsureSuccessStatusCode,
            // which accepts 200 to 299, and throw.
            if (response.StatusCode == HttpStatusCode.Redirect)
                return "redirect:" + response.Headers.Location.OriginalString;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public async Task Upload(string action, string fileName, string content, string toUserDbId = null)
        {
            var form = new MultipartFormDataContent();
            if (toUserDbId != null)
                form.Add(new StringContent(toUserDbId), "toUserDbId");
            form.Add(new StringContent(content), "file", fileName);
            (await client.PostAsync("/Main/" + action, form)).EnsureSuccessStatusCode();
        }

        public async Task<string> Post(string path, Dictionary<string, string> fields)
        {
            // Gives the response's Location, or null when it has none; the status code is not
            // checked.
            return (await client.PostAsync(path, new FormUrlEncodedContent(fields))).Headers.Location?.OriginalString;
        }

        // With the page's anti-forgery token.
        public async Task<string> PostForm(string page, string path, Dictionary<string, string> fields)
        {
            // Takes the first hidden field whose name ends in Token; if none is found the token
            // sent is an empty string.
            fields["__RequestVerificationToken"] = Regex.Match(await Get(page), "Token\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
            return await Post(path, fields);
        }
    }

    // A user's connection to ChatHub, recording each client method called on it.
    public class Chat : IDisposable
    {
        private readonly HubConnection connection = new HubConnection(Browser.Url);
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        public readonly IHubProxy Hub;

        private Chat()
        {
            Hub = connection.CreateHubProxy("chatHub");
            // Only these client methods are recorded; any other callback is never seen by Expect.
            foreach (var method in new[] { "onConnected", "addFriendRequestUpdate", "updateButton", "addFriendRequest", "responseToAcceptAction", "responseToUnfriendAction", "responseToDeleteAction", "sendPrivateMessage", "sendPrivateFile", "sendPublicMessage", "sendPublicFile" })
                Hub.Subscribe(method).Received += arguments => received.Add(method + "(" + string.Join(",", arguments) + ")");
        }

        public static async Task<Chat> Connect(int userId, string userName, string signedInAs = null)
        {
            var chat = new Chat();
            // Without signedInAs, the sign-in name is the lowercased first word of userName.
            chat.connection.CookieContainer = (await Browser.SignedIn(signedInAs ?? userName.Split(' ')[0].ToLower())).Cookies;
            // Start must finish before Invoke; waiting for onConnected then means the hub has
            // answered Connect when this returns.
            await chat.connection.Start();
            await chat.Hub.Invoke("Connect", userId.ToString(), userName);
            chat.Expect("onConnected()");
            return chat;
        }

        public void Expect(string call)
        {
            string next;
            // Each wait lasts up to 10 seconds for the next callback, and non-matching callbacks
            // are dropped, so expecting the same call twice needs it to arrive twice, and a steady
            // stream of other callbacks can stretch the total wait past 10 seconds.
            while (received.TryTake(out next, TimeSpan.FromSeconds(10)))
            {
                if (next == call)
                    return;
            }
            Assert.Fail("No " + call);
        }

        public void Dispose()
        {
            connection.Stop();
        }
    }
}
