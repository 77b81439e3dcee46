/*
 * Scenario tests of the signed-in user pages and the chat hub against the running site, combining
 * Browser page requests with Chat connections that record client callbacks. A hub action is
 * invoked on one user's Chat, Expect then waits for the named callback on each side, and pages
 * fetched afterwards check that the change was stored. Fresh Guids in messages and file names keep
 * each run's items apart.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace SayIt.Tests
{
    // Alice is user 1, Bob 2, Carol 3, Dave 4 (tests/seed.sql).
    public class MainTests
    {
        [Fact]
        public async Task ProfilePicture_IsServedAfterUpload()
        {
            var alice = await Browser.SignedIn("alice");
            var picture = "picture " + Guid.NewGuid();
            await alice.Upload("UploadProfilePicture", "me.jpg", picture);
            // The upload by user 1 must be served back with the same text at the path built from
            // that user's id.
            Assert.Equal(picture, await alice.Get("/Profile_Pictures/profile_1.jpg"));
        }

        [Fact]
        public async Task SearchUsers_FindsByFullName_LeavesAdminsOut()
        {
            var bob = await Browser.SignedIn("bob");
            Assert.Contains("Alice Smith", await bob.Get("/Main/SearchUsers?userID=2&keyword=alice%20smith"));
            // The capitalised keyword shows matching ignores case; Ada's absence is how this test
            // checks that admins are omitted.
            var smiths = await bob.Get("/Main/SearchUsers?userID=2&keyword=SMITH");
            Assert.Contains("Alice Smith", smiths);
            Assert.DoesNotContain("Ada", smiths);
        }

        [Fact]
        public async Task FriendRequest_MadeAcceptedAndUndone_TheOtherSideSeesIt()
        {
            var bob = await Browser.SignedIn("bob");
            using (var aliceChat = await Chat.Connect(1, "Alice Smith"))
            using (var bobChat = await Chat.Connect(2, "Bob Jones"))
            {
                // Connecting as user 2 while signed in as user 3 must fail, so the hub rejects an
                // id that the session does not back.
                await Assert.ThrowsAnyAsync<Exception>(() => Chat.Connect(2, "Bob Jones", "carol"));
                await aliceChat.Hub.Invoke("AddFriendRequest", "2");
                // Each Chat has its own queue, so the Expect calls on different connections may
                // come in any order.
                bobChat.Expect("addFriendRequestUpdate(1)");
                aliceChat.Expect("updateButton(2)");
                Assert.Contains("Alice Smith (Pending)", await bob.Get("/Main/ManageFriends/2"));
                var carol = await Browser.SignedIn("carol");
                // User 3 sees nothing of user 1's request to user 2, even on the page for id 2,
                // and may still send user 1 a request.
                Assert.DoesNotContain("Alice", await carol.Get("/Main/ManageFriends/2"));
                Assert.Contains("addFriendRequest('1')", await carol.Get("/Main/SearchUsers?userID=2&keyword=alice"));

                await bobChat.Hub.Invoke("acceptFriendRequest", "1");
                aliceChat.Expect("addFriendRequest(1)");
                bobChat.Expect("responseToAcceptAction(1)");
                // After acceptance the friend list shows a Seen time beginning with a digit.
                Assert.Matches("Alice Smith</button> Seen: \\d", await bob.Get("/Main/SearchFriends?keyword=ali"));

                await aliceChat.Hub.Invoke("Unfriend", "2");
                bobChat.Expect("addFriendRequest(2)");
                aliceChat.Expect("responseToUnfriendAction(2)");
                // An empty keyword lists every friend, so user 1 is gone from the list entirely.
                Assert.DoesNotContain("Alice", await bob.Get("/Main/SearchFriends?keyword="));
            }
        }

        [Fact]
        public async Task FriendRequest_CancelledBySender_AndDeletedByReceiver()
        {
            var dave = await Browser.SignedIn("dave");
            using (var carolChat = await Chat.Connect(3, "Carol White"))
            using (var daveChat = await Chat.Connect(4, "Dave Brown"))
            {
                await carolChat.Hub.Invoke("AddFriendRequest", "4");
                await carolChat.Hub.Invoke("CancelFriendRequest", "4");
                carolChat.Expect("updateButton(4)");
                Assert.DoesNotContain("Pending", await dave.Get("/Main/ManageFriends/4"));

                await carolChat.Hub.Invoke("AddFriendRequest", "4");
                await daveChat.Hub.Invoke("DeleteRequest", "3");
                daveChat.Expect("responseToDeleteAction(3)");
                // Once the receiver deletes the request, the receiver is offered to send one to
                // the sender again.
                Assert.Contains("addFriendRequest('3')", await dave.Get("/Main/SearchUsers?userID=4&keyword=carol"));
            }
        }

        [Fact]
        public async Task PrivateMessage_ReceivedLive_ThenListed()
        {
            var bob = await Browser.SignedIn("bob");
            var message = "hello " + Guid.NewGuid();
            using (var aliceChat = await Chat.Connect(1, "Alice Smith"))
            using (var bobChat = await Chat.Connect(2, "Bob Jones"))
            {
                await aliceChat.Hub.Invoke("SendPrivateMessage", "2", message);
                bobChat.Expect("sendPrivateMessage(2,1," + message + ")");
                // Both ends receive sendPrivateMessage, with different first arguments, as Chat
                // records them.
                aliceChat.Expect("sendPrivateMessage(1,1," + message + ")");
            }
            // Listed after both connections are stopped, so the message was saved and not only
            // relayed.
            Assert.Matches("Alice Smith \\(.*\\): " + message, await bob.Get("/Main/GetMessages/1"));
        }

        [Fact]
        public async Task PrivateFile_Announced_ListedAndFound()
        {
            var alice = await Browser.SignedIn("alice");
            var bob = await Browser.SignedIn("bob");
            var name = "report-" + Guid.NewGuid().ToString("N") + ".txt";
            await alice.Upload("UploadFiles", name, "the report", "2");
            using (var aliceChat = await Chat.Connect(1, "Alice Smith"))
            using (var bobChat = await Chat.Connect(2, "Bob Jones"))
            {
                // The file itself went up over HTTP; the hub call announces it by name and type.
                await aliceChat.Hub.Invoke("SendPrivateFile", "2", name, "file");
                bobChat.Expect("sendPrivateFile(2,1," + name + ",file)");
            }
            Assert.Contains(name, await bob.Get("/Main/SearchFiles?receiverID=1&keyword=REPORT-"));
            Assert.DoesNotContain(name, await bob.Get("/Main/SearchFiles?receiverID=1&keyword=nothing"));
            // Both users upload under the same name, yet each link must return its own contents,
            // in page order with the first upload first, so stored paths keep same-named files
            // apart.
            await bob.Upload("UploadFiles", name, "the reply", "1");
            var links = Regex.Matches(await bob.Get("/Main/GetFiles/1"), "<a href=\"(/Private_Files/[^\"]+)\">" + Regex.Escape(name));
            Assert.Equal(new[] { "the report", "the reply" }, await Task.WhenAll(links.Select(link => bob.Get(link.Groups[1].Value))));
        }

        [Fact]
        public async Task PublicRoom_MessageAndFile_BroadcastAndListed()
        {
            var bob = await Browser.SignedIn("bob");
            var message = "hi all " + Guid.NewGuid();
            var name = "map-" + Guid.NewGuid().ToString("N") + ".png";
            await bob.Upload("UploadPublicFiles", name, "not really a picture");
            using (var aliceChat = await Chat.Connect(1, "Alice Smith"))
            using (var bobChat = await Chat.Connect(2, "Bob Jones"))
            {
                await bobChat.Hub.Invoke("SendPublicMessage", message);
                aliceChat.Expect("sendPublicMessage(2," + message + ")");
                await bobChat.Hub.Invoke("SendPublicFile", name, "image");
                aliceChat.Expect("sendPublicFile(2," + name + ",image)");
            }
            Assert.Matches("Bob Jones \\(.*\\): " + message, await bob.Get("/Main/GetPublicMessages"));
            var page = "sum-" + Guid.NewGuid().ToString("N") + ".aspx";
            // A .aspx upload with a server expression must come back as its literal text, so
            // uploaded pages are served as files and not run.
            await bob.Upload("UploadPublicFiles", page, "<%= 6 * 7 %>");
            var files = await bob.Get("/Main/GetPublicFiles");
            // Stored public file names carry a prefix ending in an underscore, and the png is
            // shown with an img tag.
            Assert.Matches("<img src=\"/Public_Files/[^\"]+_" + name, files);
            Assert.Equal("<%= 6 * 7 %>", await bob.Get(Regex.Match(files, "/Public_Files/[^\"]+_" + page).Value));
        }
    }
}
