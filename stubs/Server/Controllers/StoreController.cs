// Part of the replacement server (stubs/Server): what every controller shares.
using System;
using Microsoft.AspNetCore.Mvc;

namespace Server.Controllers
{
    /// <summary>
    /// Gives the controllers the store, the account of the request's bearer token and the
    /// statuses the client tells apart.
    /// </summary>
    [ApiController]
    public abstract class StoreController : ControllerBase
    {
        protected readonly Store store;

        protected StoreController(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// The token that the Authorization header bears, or null.
        /// </summary>
        protected string Token()
        {
            string header = Request.Headers.Authorization.ToString();
            const string scheme = "Bearer ";
            return header.StartsWith(scheme) ? header.Substring(scheme.Length).Trim() : null;
        }

        /// <summary>
        /// Runs the action under the store's lock for the account of the request's token; 401
        /// without a valid one.
        /// </summary>
        protected IActionResult Authorized(Func<Store.Account, IActionResult> action)
        {
            lock (store.Lock)
            {
                string token = Token();
                return token != null && store.Tokens.TryGetValue(token, out var account) ? action(account) : Unauthorized();
            }
        }

        /// <summary>
        /// 402, which the client reads as "already exists".
        /// </summary>
        protected IActionResult AlreadyExists()
        {
            return StatusCode(402);
        }
    }
}
