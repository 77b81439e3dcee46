namespace SayIt.Models
{
    // A message kept by ChatHub; nothing of it is read yet.
    public class MessageDetail
    {
    }
}
