using SayIt.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SayIt.Controllers
{
    public class AdminController : Controller
    {
        
        // GET: Admin
        public ActionResult Index()
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            ViewBag.AllUsers = databaseContext.Users.ToList<User>();
            return View();
        }

        public ActionResult EditProfile(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }


            var databaseContext = new DataClassesDataContext();
            
            var sessionUser = databaseContext.Users.First(u => u.Id == id);
            return View(sessionUser);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateProfile(User user)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            user.Date_Of_Birth = new System.DateTime(Convert.ToInt32(Request["year"]), Convert.ToInt32(Request["month"]), Convert.ToInt32(Request["day"]));
            var sessionUser = databaseContext.Users.First(u => u.Id == user.Id);
            sessionUser.First_Name = user.First_Name;
            sessionUser.Last_Name = user.Last_Name;
            if (user.Password != null)
                sessionUser.Password = System.Web.Helpers.Crypto.HashPassword(user.Password);
            sessionUser.Date_Of_Birth = user.Date_Of_Birth;
            sessionUser.Gender = user.Gender;
            sessionUser.Role = user.Role;
            databaseContext.SubmitChanges();

            TempData["Message"] = "Your profile has been updated successfully!";

            return RedirectToAction("Index", "Admin");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteProfile(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var sessionUser = databaseContext.Users.First(u => u.Id == id);
            databaseContext.Users.DeleteOnSubmit(sessionUser);
            databaseContext.SubmitChanges();
            
            return RedirectToAction("Index", "Admin");
        }





        public ActionResult GetPrivateMessages(int? id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            if (id != null)
            {
                Session["userMessages"] = id;
            }

            var databaseContext = new DataClassesDataContext();
            var messages = databaseContext.Messages.Where(m => m.Sender_Id == (int)Session["userMessages"] || m.Receiver_Id == (int)Session["userMessages"]).Select(m => m).ToList();

            return View("PrivateMessages", messages);
        }

        public ActionResult GetPublicMessages(int? id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            if (id != null)
            {
                Session["userMessages"] = id;
            }


            var databaseContext = new DataClassesDataContext();
            var messages = databaseContext.PublicMessages.Where(m => m.User_Id == (int)Session["userMessages"]).Select(m => m).ToList();

            return View("PublicMessages", messages);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeletePrivateMessage(int id)
        {

            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var message = databaseContext.Messages.First(m => m.Id == id);
            databaseContext.Messages.DeleteOnSubmit(message);
            databaseContext.SubmitChanges();

            return RedirectToAction("GetPrivateMessages", (int)Session["userMessages"]);

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeletePublicMessage(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var message = databaseContext.PublicMessages.First(m => m.Id == id);
            databaseContext.PublicMessages.DeleteOnSubmit(message);
            databaseContext.SubmitChanges();

            return RedirectToAction("GetPublicMessages", (int)Session["userMessages"]);

        }




        public ActionResult GetPrivateFiles(int? id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            if (id != null)
            {
                Session["userMessages"] = id;
            }

            var databaseContext = new DataClassesDataContext();
            var files = databaseContext.Files.Where(m => m.Sender_Id == (int)Session["userMessages"] || m.Receiver_id == (int)Session["userMessages"]).Select(m => m).ToList();

            return View("PrivateFiles", files);
        }

        public ActionResult GetPublicFiles(int? id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            if (id != null)
            {
                Session["userMessages"] = id;
            }


            var databaseContext = new DataClassesDataContext();
            var files = databaseContext.PublicFiles.Where(m => m.User_Id == (int)Session["userMessages"]).Select(m => m).ToList();

            return View("PublicFiles", files);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeletePrivateFile(int id)
        {

            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var message = databaseContext.Files.First(m => m.Id == id);
            databaseContext.Files.DeleteOnSubmit(message);
            databaseContext.SubmitChanges();

            return RedirectToAction("GetPrivateFiles", (int)Session["userMessages"]);

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeletePublicFile(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var message = databaseContext.PublicFiles.First(m => m.Id == id);
            databaseContext.PublicFiles.DeleteOnSubmit(message);
            databaseContext.SubmitChanges();

            return RedirectToAction("GetPublicFiles", (int)Session["userMessages"]);

        }



    }
}
