// Part of the replacement server (stubs/Server): the accounts.
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Shared.Dto.User;
using Shared.ServerController;

namespace Server.Controllers
{
    [Route("api/user")]
    public class UserController : StoreController, IServerUserController<IActionResult>
    {
        public UserController(Store store) : base(store)
        {
        }

        [HttpPost("register")]
        public IActionResult RegisterUser(UserDto user)
        {
            if (string.IsNullOrWhiteSpace(user?.Email) || string.IsNullOrEmpty(user.Password))
            {
                return BadRequest();
            }
            lock (store.Lock)
            {
                if (store.FindAccount(user.Email) != null)
                {
                    return AlreadyExists();
                }
                store.Accounts.Add(new Store.Account { Email = user.Email, Password = user.Password });
                return Ok();
            }
        }

        [HttpPost("login")]
        public IActionResult LoginUser(UserDto user)
        {
            lock (store.Lock)
            {
                var account = store.FindAccount(user?.Email);
                if (account == null || account.Password != user.Password)
                {
                    return Unauthorized();
                }
                string token = Guid.NewGuid().ToString("N");
                store.Tokens[token] = account;
                return Content(token, "text/plain");
            }
        }

        [HttpPost("reset")]
        public IActionResult ResetUserPassword(UserDto user)
        {
            lock (store.Lock)
            {
                var account = store.FindAccount(user?.Email);
                if (account == null)
                {
                    return Unauthorized();
                }
                // The new password goes out by e-mail; this replacement prints the mail instead.
                account.Password = Guid.NewGuid().ToString("N").Substring(0, 10);
                Console.WriteLine($"Mail to {account.Email}: your new password is {account.Password}");
                return Ok();
            }
        }

        [HttpPost("changeemail")]
        public IActionResult ChangeUserMail(UserDto updatedUser)
        {
            return Authorized(account =>
            {
                if (string.IsNullOrWhiteSpace(updatedUser?.Email))
                {
                    return BadRequest();
                }
                var holder = store.FindAccount(updatedUser.Email);
                if (holder != null && holder != account)
                {
                    return AlreadyExists();
                }
                account.Email = updatedUser.Email;
                return Ok();
            });
        }

        [HttpPost("changepassword")]
        public IActionResult ChangeUserPassword(UserDto updatedUser)
        {
            return Authorized(account =>
            {
                if (string.IsNullOrEmpty(updatedUser?.Password))
                {
                    return BadRequest();
                }
                account.Password = updatedUser.Password;
                return Ok();
            });
        }

        [HttpDelete("delete")]
        public IActionResult DeleteUserAccount()
        {
            return Authorized(account =>
            {
                store.Devices.Where(device => device.Owner == account).ToList().ForEach(store.RemoveDevice);
                store.Accounts.Remove(account);
                store.Tokens.Where(token => token.Value == account).ToList().ForEach(token => store.Tokens.Remove(token.Key));
                return Ok();
            });
        }

        [HttpPost("logout")]
        public IActionResult LogoutUser()
        {
            return Authorized(account =>
            {
                store.Tokens.Remove(Token());
                return Ok();
            });
        }
    }
}
