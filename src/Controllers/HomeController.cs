using SayIt.Models;
using System.Linq;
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
            var user = databaseContext.Users.FirstOrDefault(m => m.Email == email && m.Password == password);
            if (user == null)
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
