/*
 * Backs the signed-in user's main page with partial views for searching users, friends and files,
 * for loading conversations, shared files and the public feed, and with JSON endpoints that store
 * uploads. The current user is the User object in Session["User"], compared against sender,
 * receiver and friendship columns in both directions. Opening a conversation records the other
 * party in Session["receiver_id"]. Uploads insert a database row through a fresh data context,
 * then save the bytes under Public_Files or Private_Files with a GUID-prefixed name.
 */
using SayIt.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SayIt.Controllers
{
    public class MainController : Controller
    {
        // GET: Main
        public ActionResult Index()
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            // The view receives the session copy of the user as loaded at sign-in, not a fresh
            // database row.
            return View((User)Session["User"]);
        }

        public ActionResult SearchUsers(string keyword, string userID)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // A user matches when the lowercased keyword occurs in the first name, the last name
            // or both joined by a space; for first name "Ab" and last name "Cd", keyword "b c"
            // matches only through the joined "ab cd". Only rows with Role "user" are returned, so
            // administrators never appear.
            var users = databaseContext.Users.Where(m => (m.First_Name.ToLower().Contains(keyword.ToLower()) || m.Last_Name.ToLower().Contains(keyword.ToLower()) || ((m.First_Name.ToLower() + " " + m.Last_Name.ToLower()).Contains(keyword.ToLower()))) && m.Role == "user").ToList();
            // Every friendship row that has the current user on either side, of any Status, goes
            // to the view alongside the results.
            ViewBag.FriendList = databaseContext.Friends.Where(m => m.User_Id == ((User)Session["User"]).Id || m.Friend_Id == ((User)Session["User"]).Id).ToList();
            return PartialView("_SearchedUsers", users);
        }

        public ActionResult SearchFriends(string keyword)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // A Friends row pairs User_Id and Friend_Id; when the current user is User_Id the
            // keyword is matched against User1's names, and when the current user is Friend_Id
            // against User's names, so the search looks at the other party. Only rows with Status
            // "Friends" are kept.
            var friends = databaseContext.Friends.Where(m => ((m.User_Id == ((User)Session["User"]).Id && (m.User1.First_Name.ToLower().Contains(keyword.ToLower()) || m.User1.Last_Name.ToLower().Contains(keyword.ToLower()) || ((m.User1.First_Name.ToLower() + " " + m.User1.Last_Name.ToLower()).Contains(keyword.ToLower())))) 
                                                                 || (m.Friend_Id == ((User)Session["User"]).Id && (m.User.First_Name.ToLower().Contains(keyword.ToLower()) || m.User.Last_Name.ToLower().Contains(keyword.ToLower()) || ((m.User.First_Name.ToLower() + " " + m.User.Last_Name.ToLower()).Contains(keyword.ToLower()))))) && m.Status == "Friends")
                                                                .ToList();
            return PartialView("_SearchFriends", friends);
        }

        public ActionResult SearchFiles(string keyword, string receiverID)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // Files between the two users in either direction are kept when the lowercased file
            // name contains the keyword.
            var files = databaseContext.Files.Where(m => ((m.Sender_Id == ((User)Session["User"]).Id && m.Receiver_id == Convert.ToInt32(receiverID)) || (m.Sender_Id == Convert.ToInt32(receiverID) && m.Receiver_id == ((User)Session["User"]).Id)) && ((m.File_Name.ToLower().Contains(keyword.ToLower())))).ToList();
            return PartialView("_SearchedFiles", files);
        }

        public ActionResult GetMessages(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            // The other party's id is stored before the lookup below, so it stays in the session
            // even when that lookup throws.
            Session["receiver_id"] = id;
            var databaseContext = new DataClassesDataContext();
            // Only messages between this pair, in either direction; && binds tighter than ||, so
            // the second half needs no extra parentheses.
            var messages = databaseContext.Messages.Where(m => (m.Sender_Id == ((User)Session["User"]).Id && m.Receiver_Id == id) || m.Sender_Id == id && m.Receiver_Id == ((User)Session["User"]).Id).ToList();
            // First throws when the id matches no user.
            var receiver = databaseContext.Users.First(m => m.Id == id);
            ViewBag.ReceiverName = receiver.First_Name + " " + receiver.Last_Name;
            return PartialView("_GetMessages", messages);
        }

        public ActionResult GetFiles(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            Session["receiver_id"] = id;

            var databaseContext = new DataClassesDataContext();
            var files = databaseContext.Files.Where(m => (m.Sender_Id == ((User)Session["User"]).Id && m.Receiver_id == id) || m.Sender_Id == id && m.Receiver_id == ((User)Session["User"]).Id).ToList();
            return PartialView("_GetFiles", files);
        }

        public ActionResult GetPublicMessages()
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // The whole public table is returned, not filtered by user.
            var messages = databaseContext.PublicMessages.ToList();
            return PartialView("_GetPublicMessages", messages);
        }

        public ActionResult GetPublicFiles()
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            var files = databaseContext.PublicFiles.ToList();
            return PartialView("_GetPublicFiles", files);
        }

        public ActionResult ManageFriends(int id)
        {
            if (Session["User"] == null)
            {
                TempData["FailureMessage"] = "You are not signed in!";
                return RedirectToAction("Index", "Home");
            }

            var databaseContext = new DataClassesDataContext();
            // Rows with the current user in either column and of any Status are listed.
            var friends = databaseContext.Friends.Where(m => m.User_Id == ((User)Session["User"]).Id || m.Friend_Id == ((User)Session["User"]).Id).ToList();
            return PartialView("_ManageFriends", friends);
        }

        [HttpPost]
        public JsonResult UploadProfilePicture()
        {
            // Checking no of files injected in Request object  
            for (int i = 0; i < Request.Files.Count; i++)
            {
                
                    // Get all files from Request object  
                    System.Web.HttpPostedFileBase file = Request.Files[i];
                    // Every file is written to the same path built from the current user's id, so
                    // with several files the last overwrites the rest, and the .jpg name is used
                    // whatever the upload's type.
                    string path = System.IO.Path.Combine(Server.MapPath("~/Profile_Pictures/"), "profile_" + ((User)Session["User"]).Id.ToString() + ".jpg");

                    // save file  
                    file.SaveAs(path);
                
            }

            // Json(true) is returned whether or not any file was posted.
            return Json(true);
        }
        [HttpPost]
        public JsonResult UploadPublicFiles()
        {
            // Checking no of files injected in Request object  
            for (int i = 0; i < Request.Files.Count; i++)
            {
                //Get all files from Request object  
                System.Web.HttpPostedFileBase file = Request.Files[i];
                // GetFileName keeps only the last segment of the client's file name, dropping any
                // directory part.
                string fileName = System.IO.Path.GetFileName(file.FileName);
                // The GUID prefix keeps uploads with the same name from overwriting each other;
                // this full server path is what File_Path stores.
                string path = System.IO.Path.Combine(Server.MapPath("~/Public_Files/"), Guid.NewGuid() + "_" + fileName);

                string fileType;
                // The extension is lowercased, so ".JPG" also counts as an image; any other
                // extension, or none, is typed "file".
                string extension = System.IO.Path.GetExtension(fileName).ToLower();
                if (extension == ".jpg" || extension == ".png")
                {
                    fileType = "image";
                }
                else
                {
                    fileType = "file";
                }

                // A new data context is created for each file, and its row is committed before the
                // bytes are written.
                var databaseContext = new DataClassesDataContext();
                var addFile = new PublicFile()
                {
                    User_Id = ((User)Session["User"]).Id,
                    File_Name = fileName,
                    File_Path = path,
                    File_Type = fileType,
                    Date_Time = DateTime.Now
                };
                databaseContext.PublicFiles.InsertOnSubmit(addFile);
                databaseContext.SubmitChanges();
                // save file  
                file.SaveAs(path);

            }
            return Json(true);
        }
        [HttpPost]
        public JsonResult UploadFiles()
        {
            // Checking no of files injected in Request object  
            for (int i = 0; i < Request.Files.Count; i++)
            {
                //Get all files from Request object  
                System.Web.HttpPostedFileBase file = Request.Files[i];
                string fileName = System.IO.Path.GetFileName(file.FileName);
                string path = System.IO.Path.Combine(Server.MapPath("~/Private_Files/"), Guid.NewGuid() + "_" + fileName);

                string fileType;
                string extension = System.IO.Path.GetExtension(fileName).ToLower();
                if (extension == ".jpg" || extension == ".png")
                {
                    fileType = "image";
                }
                else
                {
                    fileType = "file";
                }

                var databaseContext = new DataClassesDataContext();
                // Receiver_id comes from the toUserDbId form field; a missing field converts to 0.
                var addFile = new SayIt.Models.File()
                {
                    Sender_Id = ((User)Session["User"]).Id,
                    Receiver_id = Convert.ToInt32(Request["toUserDbId"]),
                    File_Name = fileName,
                    File_Path = path,
                    File_Type = fileType,
                    Date_Time = DateTime.Now
                };
                databaseContext.Files.InsertOnSubmit(addFile);
                databaseContext.SubmitChanges();

                // save file  
                file.SaveAs(path);

            }

            // The response is true whether or not any file was posted.
            return Json(true);
        }
    }
}
