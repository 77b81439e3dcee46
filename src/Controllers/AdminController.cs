/*
 * Serves the administrator's pages: a list of all users, editing and deleting a profile, and
 * per-user listings of private and public messages and files, each with deletion of single
 * entries. Every action first requires a session user whose Role is exactly "admin"; otherwise it
 * puts a failure message in TempData and redirects to the home page. The listing actions remember
 * the inspected user in Session["listedUserId"], and the delete actions read it back to return to
 * the same listing, so a listing must be opened before a delete is posted. Each action opens its
 * own data context and commits with SubmitChanges.
 */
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
            // Session["User"] holds the User object stored by HomeController.SignIn; its absence
            // means nobody is signed in.
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            // The role is read from the session copy of the user, not from the database, and the
            // string comparison is case-sensitive.
            if (((User)Session["User"]).Role != "admin")
            {
                TempData["FailureMessage"] = "You don't have administrative rights!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // The whole Users table, administrators included, is handed to the view through
            // ViewBag.
            ViewBag.AllUsers = databaseContext.Users.ToList();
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
            
            // First throws when no user has this id, so an unknown id ends in an exception rather
            // than a not-found page.
            var profile = databaseContext.Users.First(u => u.Id == id);
            return View(profile);
        }

        /// <summary>
        /// ValidateAntiForgeryToken rejects the post unless it carries the anti-forgery token
        /// rendered with the form.
        /// </summary>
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
            // The birth date is rebuilt from separate year, month and day form fields; a missing
            // field converts to 0, and year 0, month 13 or a day past the month's end makes the
            // DateTime constructor throw before anything is saved.
            user.Date_Of_Birth = new DateTime(Convert.ToInt32(Request["year"]), Convert.ToInt32(Request["month"]), Convert.ToInt32(Request["day"]));
            // Only the fields assigned below are copied onto the tracked row; columns not assigned
            // here keep their stored values whatever the form posts.
            var profile = databaseContext.Users.First(u => u.Id == user.Id);
            profile.First_Name = user.First_Name;
            profile.Last_Name = user.Last_Name;
            // A null password keeps the stored hash; any other value is hashed with
            // Crypto.HashPassword, the format SignIn checks with VerifyHashedPassword.
            if (user.Password != null)
                profile.Password = System.Web.Helpers.Crypto.HashPassword(user.Password);
            profile.Date_Of_Birth = user.Date_Of_Birth;
            profile.Gender = user.Gender;
            // Role is copied as posted, so this is where a user is given or loses the "admin"
            // value the checks above test.
            profile.Role = user.Role;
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
            var profile = databaseContext.Users.First(u => u.Id == id);
            // DeleteOnSubmit only marks the row; the delete reaches the database, and any error it
            // raises surfaces, at SubmitChanges.
            databaseContext.Users.DeleteOnSubmit(profile);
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

            // A null id keeps the user stored earlier, which is how the delete actions return
            // here; with no id and nothing stored, the cast to int inside the query throws.
            if (id != null)
            {
                Session["listedUserId"] = id;
            }

            var databaseContext = new DataClassesDataContext();
            // Both directions count: messages the user sent and messages sent to them.
            var messages = databaseContext.Messages.Where(m => m.Sender_Id == (int)Session["listedUserId"] || m.Receiver_Id == (int)Session["listedUserId"]).ToList();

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
                // Session["listedUserId"] is shared by all four listing actions, so opening one
                // user's public messages also changes where the private delete actions redirect.
                Session["listedUserId"] = id;
            }


            var databaseContext = new DataClassesDataContext();
            // Public messages are attributed through User_Id alone.
            var messages = databaseContext.PublicMessages.Where(m => m.User_Id == (int)Session["listedUserId"]).ToList();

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

            // The boxed int passed as route values has no properties, so no id reaches the URL;
            // GetPrivateMessages receives null and falls back to Session["listedUserId"].
            return RedirectToAction("GetPrivateMessages", Session["listedUserId"]);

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

            // Same redirect pattern as for private messages: the listing reloads from the stored
            // user id.
            return RedirectToAction("GetPublicMessages", Session["listedUserId"]);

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
                Session["listedUserId"] = id;
            }

            var databaseContext = new DataClassesDataContext();
            // As with private messages, files sent by or to the listed user are both kept.
            var files = databaseContext.Files.Where(m => m.Sender_Id == (int)Session["listedUserId"] || m.Receiver_id == (int)Session["listedUserId"]).ToList();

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
                Session["listedUserId"] = id;
            }


            var databaseContext = new DataClassesDataContext();
            var files = databaseContext.PublicFiles.Where(m => m.User_Id == (int)Session["listedUserId"]).ToList();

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
            // First throws when the id matches no file; the stored file on disk is not touched
            // here, only the row.
            var file = databaseContext.Files.First(m => m.Id == id);
            databaseContext.Files.DeleteOnSubmit(file);
            databaseContext.SubmitChanges();

            return RedirectToAction("GetPrivateFiles", Session["listedUserId"]);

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
            var file = databaseContext.PublicFiles.First(m => m.Id == id);
            databaseContext.PublicFiles.DeleteOnSubmit(file);
            databaseContext.SubmitChanges();

            // Returns to the public file listing of the user stored in Session["listedUserId"].
            return RedirectToAction("GetPublicFiles", Session["listedUserId"]);

        }



    }
}
