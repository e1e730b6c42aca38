/*
 * Tracks sign-in progress from signed out, through signing in, to signed in.
 */
namespace SuperAsqr
{
    public enum UserSignInState
    {
        SignedOut,
        SigningIn,
        SignedIn
    }
}
