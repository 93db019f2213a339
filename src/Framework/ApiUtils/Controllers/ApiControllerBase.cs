using GALREVAN.Framework.Common.Responses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Runs an action's function and answers its result, or its error, in the response envelope.
    /// Every route needs a signed-in user unless it is marked [AllowAnonymous].
    /// </summary>
    [Authorize]
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly ILogger _logger;

        protected ApiControllerBase(ILogger logger)
        {
            _logger = logger;
        }

        protected Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            var user = new RequestUser
            {
                UserId = Guid.Parse(User.FindFirstValue("UserId")),
                ApplicationId = Guid.Parse(User.FindFirstValue("ApplicationId"))
            };
            return ExecuteFunction(applicationId => function(user, applicationId));
        }

        /// <summary>
        /// The function gets the request's applicationId query value, or null when there is none.
        /// </summary>
        protected async Task<IActionResult> ExecuteFunction<T>(Func<Guid?, Task<T>> function)
        {
            try
            {
                Guid? applicationId = Guid.TryParse(Request.Query["applicationId"], out var id) ? id : null;
                var result = await function(applicationId);
                return Ok(result is Response ? result : new ResponseObject<T>(result));
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new Response(HttpStatusCode.BadRequest, ex.Message));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, new Response(HttpStatusCode.InternalServerError, ex.Message));
            }
        }
    }
}
