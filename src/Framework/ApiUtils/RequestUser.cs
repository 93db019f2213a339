using System;

namespace GALREVAN.Framework.ApiUtils
{
    /// <summary>
    /// The signed-in caller, read from the claims of the request.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }

        public Guid ApplicationId { get; set; }
    }
}
