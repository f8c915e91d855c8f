// Stand-in for Nancy 1.x (not served by any registry): the identity a logged-in request carries.
using System.Collections.Generic;

namespace Nancy.Security
{
    public interface IUserIdentity
    {
        string UserName { get; }

        IEnumerable<string> Claims { get; }
    }
}
