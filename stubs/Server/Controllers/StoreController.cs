// Part of the replacement server (stubs/Server): what every controller shares.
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
        /// The account whose token the Authorization header bears, or null. Call under the lock.
        /// </summary>
        protected Store.Account CurrentAccount()
        {
            string header = Request.Headers.Authorization.ToString();
            const string scheme = "Bearer ";
            if (!header.StartsWith(scheme))
            {
                return null;
            }
            store.Tokens.TryGetValue(header.Substring(scheme.Length).Trim(), out var account);
            return account;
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
