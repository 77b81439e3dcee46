/*
 * Checks sign-in outcomes and access control against the running site: where each role lands after
 * signing in, the return to the home page with a failure message on a wrong password, and which
 * pages send visitors and ordinary users away.
 */
using System.Threading.Tasks;
using Xunit;

namespace SayIt.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task SignIn_SendsUserToMainAndAdminToAdmin_WrongPasswordShowsFailure()
        {
            Assert.Equal("/Main", await new Browser().SignIn("alice@example.com", "secret"));
            Assert.Equal("/Admin", await new Browser().SignIn("admin@example.com", "secret"));

            var stranger = new Browser();
            Assert.Equal("/", await stranger.SignIn("alice@example.com", "wrong"));
            Assert.Contains("Wrong email or password!", await stranger.Get("/"));
        }

        [Fact]
        public async Task Pages_SendVisitorHome_AndUserAwayFromAdmin()
        {
            var visitor = new Browser();
            Assert.Equal("redirect:/", await visitor.Get("/Main/GetPublicMessages"));
            Assert.Equal("redirect:/", await visitor.Get("/Admin/GetPrivateFiles/1"));
            Assert.Contains("You are not signed in!", await visitor.Get("/"));

            var user = await Browser.SignedIn("alice");
            Assert.Equal("redirect:/", await user.Get("/Admin"));
            Assert.Equal("redirect:/Main", await user.Get("/"));
            // The apostrophe arrives HTML-encoded as &#39;, so the message is matched in that
            // form.
            Assert.Contains("You don&#39;t have administrative rights!", await user.Get("/Main"));
        }
    }
}
