/*
 * Holds the users connected to the chat hub in a list. List.Remove uses default equality, which
 * for UserDetail is reference equality, so removing needs the very instance that was added; adding
 * the same user twice keeps two entries, and Remove takes out only the first.
 */
using System.Collections;
using System.Collections.Generic;

namespace SayIt.Models
{
    // Shared by all of ChatHub's calls: changed under a lock, enumerated as a copy.
    public class ConnectedUserList : IEnumerable<UserDetail>
    {
        private readonly List<UserDetail> users = new List<UserDetail>();

        public void Add(UserDetail user)
        {
            lock (users)
            {
                users.Add(user);
            }
        }

        public bool Remove(UserDetail user)
        {
            lock (users)
            {
                return users.Remove(user);
            }
        }

        public IEnumerator<UserDetail> GetEnumerator()
        {
            lock (users)
            {
                return new List<UserDetail>(users).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
