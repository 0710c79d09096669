/*
 * Account operations sharing one result type T; every method takes a UserDto except
 * DeleteUserAccount, which takes nothing.
 */
using Shared.Dto.User;

namespace Shared.ServerController {
    public interface IServerUserController<T> {
        T RegisterUser (UserDto user);

        T LoginUser (UserDto user);

        T DeleteUserAccount ();

        T ResetUserPassword (UserDto user);

        T ChangeUserPassword (UserDto updatedUser);

        T ChangeUserMail (UserDto updatedUser);
    }
}
