using SayIt.Models;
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
    }

}
