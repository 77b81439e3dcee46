namespace SayIt.Models
{
    // A user connected to ChatHub.
    public class UserDetail
    {
        public string ConnectionId { get; set; }
        /// <summary>
        /// A string, whereas User.Id is an int.
        /// </summary>
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
