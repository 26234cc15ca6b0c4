/*
 * User contract exposing an ID, an Email and an IsAuthenticated flag marked Computed.
 */
using DordaTec.Dapper.Contrib.Extensions;

namespace DordaTec.Common
{
    public interface IDWebUser
    {
        int ID { get; set; }

        string Email { get; set; }

        [Computed]
        bool IsAuthenticated { get; set; }
    }
}
