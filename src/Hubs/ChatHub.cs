/*
 * Relays chat messages, file notices and friend-request changes between browser clients over
 * SignalR and records messages and friendships through a LINQ to SQL data context. Connect must
 * run first for each connection: it checks the session user against the given id and adds an entry
 * to the static connectedUsers list. Every other method searches that list to turn the caller's
 * connection id into a database user id and to find the other user's connection. Each friend
 * action loads or changes a Friend row by its two user ids and a Status of "Pending" or "Friends",
 * submits it, then pushes an update to the other user if online and to the caller. OnDisconnected
 * drops the entry and stamps the user's Seen time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using SayIt.Models;

namespace SayIt.Hubs
{
    public class ChatHub : Hub
    {
        //A context per call (not thread-safe); static lists
        DataClassesDataContext context = new DataClassesDataContext();
        /// <summary>
        /// Static, so it is shared by every hub instance and connection; it holds one entry per
        /// connection, so a user with several open tabs appears more than once.
        /// </summary>
        public static ConnectedUserList connectedUsers = new ConnectedUserList();
        public static List<MessageDetail> currentMessages = new List<MessageDetail>();

        public void Connect(string userDbId, string userName)
        {
            var sessionUser = (User)HttpContext.Current.Session["User"];
            // Returns silently when there is no session user or the ids differ, so the connection
            // is never listed.
            if (sessionUser == null || sessionUser.Id.ToString() != userDbId)
                return;

            var userConnectionId = Context.ConnectionId;
            // Only the first Connect for a connection id adds an entry, stamps Seen and raises
            // onConnected; a repeat call does nothing.
            if (connectedUsers.Count(x => x.ConnectionId == userConnectionId) == 0)
            {
                connectedUsers.Add(new UserDetail {ConnectionId = userConnectionId, UserId = userDbId, UserName = userName });
                var user = context.Users.FirstOrDefault(m => m.Id == Convert.ToInt32(userDbId));
                user.Seen = DateTime.Now;
                context.SubmitChanges();
                Clients.Caller.onConnected();
            }
        }

        public void AddFriendRequest(string toUserDBId)
        {
            // LastOrDefault picks the most recently added connection when the target user has
            // several; null means the target is not connected.
            var to_user = connectedUsers.LastOrDefault(x => x.UserId == toUserDBId);
            var from_user = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            // The caller is stored as User_Id and the target as Friend_Id; for example, user 5
            // requesting user 9 gives User_Id 5, Friend_Id 9, Status "Pending".
            Friend fr = new Friend { User_Id = Convert.ToInt32(from_user.UserId), Friend_Id = Convert.ToInt32(toUserDBId), Status = "Pending" };
            context.Friends.InsertOnSubmit(fr);
            context.SubmitChanges();

            if (to_user != null) {
                Clients.Client(to_user.ConnectionId).addFriendRequestUpdate(from_user.UserId);
            }

            // Change Button Text
            Clients.Caller.updateButton(toUserDBId);
        }

        public void CancelFriendRequest(string toUserDBId)
        {
            var to_user = connectedUsers.LastOrDefault(x => x.UserId == toUserDBId);
            var from_user = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            // Matches only a request this caller sent, in the same direction AddFriendRequest
            // writes; First throws if no such pending row exists.
            var fr = context.Friends.First(m => m.User_Id == Convert.ToInt32(from_user.UserId) && m.Friend_Id == Convert.ToInt32(toUserDBId) && m.Status == "Pending");
            context.Friends.DeleteOnSubmit(fr);
            context.SubmitChanges();

            if (to_user != null)
            {
                // Passes the recipient's own id, as the accept, unfriend and delete paths also do.
                Clients.Client(to_user.ConnectionId).addFriendRequest(toUserDBId);
            }

            // Change Button Text
            Clients.Caller.updateButton(toUserDBId);
        }

        public void AcceptFriendRequest(string toUserDBId)
        {
            var to_user = connectedUsers.LastOrDefault(x => x.UserId == toUserDBId);
            var from_user = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            // The direction is reversed here: the caller accepts a request the other user sent, so
            // 9 accepting 5's request finds User_Id 5, Friend_Id 9 and changes that row's Status
            // in place instead of adding a second row.
            var fr = context.Friends.First(m => m.User_Id == Convert.ToInt32(toUserDBId) && m.Friend_Id == Convert.ToInt32(from_user.UserId) && m.Status == "Pending");
            fr.Status = "Friends";
            context.SubmitChanges();

            if (to_user != null)
            {
                Clients.Client(to_user.ConnectionId).addFriendRequest(toUserDBId);
            }

            Clients.Caller.responseToAcceptAction(toUserDBId);
        }

        public void Unfriend(string toUserDBId)
        {
            var to_user = connectedUsers.LastOrDefault(x => x.UserId == toUserDBId);
            var from_user = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            // One row stands for a friendship in whichever direction the request was made, so both
            // orderings of the two ids are tried.
            var fr = context.Friends.First(m => ((m.User_Id == Convert.ToInt32(toUserDBId) && m.Friend_Id == Convert.ToInt32(from_user.UserId)) || (m.User_Id == Convert.ToInt32(from_user.UserId) && m.Friend_Id == Convert.ToInt32(toUserDBId))) && m.Status == "Friends");
            context.Friends.DeleteOnSubmit(fr);
            context.SubmitChanges();

            if (to_user != null)
            {
                Clients.Client(to_user.ConnectionId).addFriendRequest(toUserDBId);
            }

            Clients.Caller.responseToUnfriendAction(toUserDBId);
        }

        public void DeleteRequest(string toUserDBId)
        {
            var to_user = connectedUsers.LastOrDefault(x => x.UserId == toUserDBId);
            var from_user = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            // Uses the same match as AcceptFriendRequest, but deletes the pending row, which
            // declines the request.
            var fr = context.Friends.First(m => m.User_Id == Convert.ToInt32(toUserDBId) && m.Friend_Id == Convert.ToInt32(from_user.UserId) && m.Status == "Pending");
            context.Friends.DeleteOnSubmit(fr);
            context.SubmitChanges();

            if (to_user != null)
            {
                Clients.Client(to_user.ConnectionId).addFriendRequest(toUserDBId);
            }

            Clients.Caller.responseToDeleteAction(toUserDBId);
        }

        public void SendPrivateMessage(string toUserDbId, string message)
        {
            var toUser = connectedUsers.LastOrDefault(x => x.UserId == toUserDbId);
            var fromUser = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            Message mess;

            // Both branches store the message with status "Sent"; only this one also pushes it to
            // the recipient's most recent connection.
            if (toUser != null)
            {
                mess = new Message
                {
                    Sender_Id = Convert.ToInt32(fromUser.UserId),
                    Receiver_Id = Convert.ToInt32(toUser.UserId),
                    Message1 = message,
                    Date_Time = DateTime.Now,
                    Status = "Sent"
                };
                context.Messages.InsertOnSubmit(mess);
                context.SubmitChanges();

                Clients.Client(toUser.ConnectionId).sendPrivateMessage(toUserDbId, fromUser.UserId, message);
                // The caller's echo passes the sender's id as the first argument, where the
                // recipient's push passes the recipient's own id.
                Clients.Caller.sendPrivateMessage(fromUser.UserId, fromUser.UserId, message);
            }
            else
            {
                // For a recipient who is not connected, the message is only stored, with the
                // receiver id converted from the argument.
                mess = new Message
                {
                    Sender_Id = Convert.ToInt32(fromUser.UserId),
                    Receiver_Id = Convert.ToInt32(toUserDbId),
                    Message1 = message,
                    Date_Time = DateTime.Now,
                    Status = "Sent"
                };
                context.Messages.InsertOnSubmit(mess);
                context.SubmitChanges();
                

                Clients.Caller.sendPrivateMessage(fromUser.UserId, fromUser.UserId, message);
            }
        }

        /// <summary>
        /// Only a notice with the file name and type is relayed; nothing is stored.
        /// </summary>
        public void SendPrivateFile(string toUserDbId, string fileName, string fileType)
        {
            var toUser = connectedUsers.LastOrDefault(x => x.UserId == toUserDbId);
            var fromUser = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            if (toUser != null)
            {
                Clients.Client(toUser.ConnectionId).sendPrivateFile(toUserDbId, fromUser.UserId, fileName, fileType);
                Clients.Caller.sendPrivateFile(fromUser.UserId, fromUser.UserId, fileName, fileType);
            }
            else
            {
                Clients.Caller.sendPrivateFile(fromUser.UserId, fromUser.UserId, fileName, fileType);
            }

        }

        public void SendPublicFile(string fileName, string fileType)
        {
            var fromUser = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);
            // Clients.All includes the sender, so the sender's page gets the notice too.
            Clients.All.sendPublicFile(fromUser.UserId, fileName, fileType);
        }

        public void SendPublicMessage(string message)
        {
            var fromUser = connectedUsers.LastOrDefault(x => x.ConnectionId == Context.ConnectionId);

            var pubmes = new PublicMessage
            {
                User_Id = Convert.ToInt32(fromUser.UserId),
                Message = message,
                Data_Time = DateTime.Now
            };
            context.PublicMessages.InsertOnSubmit(pubmes);
            // The message is stored before the broadcast, so if the submit throws, no client
            // receives it.
            context.SubmitChanges();

            Clients.All.sendPublicMessage(fromUser.UserId, message);
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // Removes only this connection's entry; the user's other connections stay listed.
            var item = connectedUsers.FirstOrDefault(x => x.ConnectionId == Context.ConnectionId);
            if (item != null)
            {
                var user = context.Users.FirstOrDefault(m => m.Id == Convert.ToInt32(item.UserId));
                user.Seen = DateTime.Now;
                context.SubmitChanges();

                connectedUsers.Remove(item);
            }
            return base.OnDisconnected(stopCalled);
        }
    }
}
