/*
 * Declares MessageDetail, a model class that has no members.
 */
namespace SayIt.Models
{
    public class MessageDetail
    {
    }
}
