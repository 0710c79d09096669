/*
 * Carries account email, password, confirmation flag and Id for the user controller operations.
 */
using System;

namespace Shared.Dto.User {
    [Serializable]
    public class UserDto :ModelDto {
        public string Email{ get; set;}
        public string Password{get; set;}
        public Boolean IsConfirmed {get; set;}
    }
}
