/*
 * Handles the landing page and sign-in: a visitor who already has a session user is sent on to the
 * main page, and a posted email and password are checked against the stored hash before the User
 * row is placed in Session["User"], which every other action reads. An unknown email and a wrong
 * password get the same message, and a missing password is checked as empty text.
 */
using SayIt.Models;
using System.Linq;
using System.Web.Helpers;
using System.Web.Mvc;

namespace SayIt.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            if (Session["User"] != null)
                return RedirectToAction("Index", "Main");

            return View();
        }

        [HttpPost]
        public ActionResult SignIn(string email, string password)
        {
            var databaseContext = new DataClassesDataContext();
            var user = databaseContext.Users.FirstOrDefault(m => m.Email == email);
            if (user == null || !Crypto.VerifyHashedPassword(user.Password, password ?? ""))
            {
                TempData["FailureMessage"] = "Wrong email or password!";
                return RedirectToAction("Index", "Home");
            }

            Session["User"] = user;
            if (user.Role == "admin")
                return RedirectToAction("Index", "Admin");

            return RedirectToAction("Index", "Main");
        }
    }

}
