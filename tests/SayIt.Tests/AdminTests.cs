/*
 * End-to-end admin tests against the running site, using Browser for pages and Chat for hub calls.
 * One test edits and then deletes a seeded user; the others create a private and a public message
 * or file as user 1 and remove each through the admin list pages. Guid-based texts and file names
 * keep each run's items apart from those left by earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace SayIt.Tests
{
    // Eve is user 5 (tests/seed.sql).
    public class AdminTests
    {
        // Lists a user's items, deletes the one showing the text by its button, and checks it is gone.
        private static async Task DeleteListed(Browser admin, string list, string text)
        {
            var page = await admin.Get(list);
            // Captures the action of the first form of the shape /Admin/Delete followed by a word
            // and a number that comes right after the text, allowing whitespace between.
            var form = Regex.Match(page, Regex.Escape(text) + "\\s*<form action=\"(/Admin/Delete\\w+/\\d+)\"");
            // A successful delete redirects to one of the admin Get pages; the list is then
            // reloaded to confirm the text is gone.
            Assert.StartsWith("/Admin/Get", await admin.PostForm(list, form.Groups[1].Value, new Dictionary<string, string>()));
            Assert.DoesNotContain(text, await admin.Get(list));
        }

        [Fact]
        public async Task Admin_EditsAProfile_ThenDeletesIt()
        {
            var admin = await Browser.SignedIn("admin");
            Assert.Contains("value=\"Eve\"", await admin.Get("/Admin/EditProfile/5"));
            var fields = new Dictionary<string, string>
            {
                { "Id", "5" }, { "First_Name", "Evelyn" }, { "Last_Name", "Green" }, { "Password", "eve2" },
                { "Gender", "Female" }, { "Role", "user" }, { "day", "21" }, { "month", "12" }, { "year", "1999" }
            };
            // Without the anti-forgery token the update gives no redirect, so Post returns null;
            // the same fields posted with the edit page's token redirect to /Admin.
            Assert.Null(await admin.Post("/Admin/UpdateProfile", fields));
            Assert.Equal("/Admin", await admin.PostForm("/Admin/EditProfile/5", "/Admin/UpdateProfile", fields));
            var users = await admin.Get("/Admin");
            Assert.Contains("Your profile has been updated successfully!", users);
            Assert.Matches("Evelyn Green</td>\\s*<td>eve@example.com</td>\\s*<td>12/21/1999</td>", users);
            // The new password never shows on the edit page, yet signing in with it reaches /Main,
            // so it was stored.
            Assert.DoesNotContain("eve2", await admin.Get("/Admin/EditProfile/5"));
            Assert.Equal("/Main", await new Browser().SignIn("eve@example.com", "eve2"));

            // A GET on the delete action gets a non-success status, which EnsureSuccessStatusCode
            // in Get turns into HttpRequestException; only the tokened POST deletes.
            await Assert.ThrowsAsync<HttpRequestException>(() => admin.Get("/Admin/DeleteProfile/5"));
            Assert.Equal("/Admin", await admin.PostForm("/Admin", "/Admin/DeleteProfile/5", new Dictionary<string, string>()));
            Assert.DoesNotContain("Evelyn", await admin.Get("/Admin"));
        }

        [Fact]
        public async Task Admin_ListsAndDeletesAUsersPrivateAndPublicMessages()
        {
            var text = Guid.NewGuid().ToString();
            using (var aliceChat = await Chat.Connect(1, "Alice Smith"))
            {
                // Each Invoke completes only after the hub method has run, so both messages exist
                // before the admin lists them.
                await aliceChat.Hub.Invoke("SendPrivateMessage", "2", "private " + text);
                await aliceChat.Hub.Invoke("SendPublicMessage", "public " + text);
            }
            var admin = await Browser.SignedIn("admin");
            // The private message is listed under its receiver, user 2, and the public one under
            // its sender, user 1.
            await DeleteListed(admin, "/Admin/GetPrivateMessages/2", "private " + text);
            await DeleteListed(admin, "/Admin/GetPublicMessages/1", "public " + text);
        }

        [Fact]
        public async Task Admin_ListsAndDeletesAUsersPrivateAndPublicFiles()
        {
            var alice = await Browser.SignedIn("alice");
            var name = Guid.NewGuid().ToString("N") + ".txt";
            await alice.Upload("UploadFiles", "private-" + name, "for bob", "2");
            await alice.Upload("UploadPublicFiles", "public-" + name, "for all");
            var admin = await Browser.SignedIn("admin");
            // Appending </a> anchors the match to the file's link text, so the form found is the
            // one following that link.
            await DeleteListed(admin, "/Admin/GetPrivateFiles/1", "private-" + name + "</a>");
            await DeleteListed(admin, "/Admin/GetPublicFiles/1", "public-" + name + "</a>");
        }
    }
}
