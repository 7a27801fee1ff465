// Stand-in for the sign-in service, which is not rebuilt: the signed-in role is the AuthUser
// name in the environment variable CYVOVEL_USER, and NoUser when it is unset or names no role.
using System;

namespace CyvoVel
{
    public static class SignIn
    {
        public const string UserVariable = "CYVOVEL_USER";

        public static AuthUser GetSignedInRole()
        {
            string name = Environment.GetEnvironmentVariable(UserVariable);
            return Array.IndexOf(Enum.GetNames(typeof(AuthUser)), name) >= 0 ? (AuthUser)Enum.Parse(typeof(AuthUser), name) : AuthUser.NoUser;
        }
    }
}
