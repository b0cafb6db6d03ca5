/* Stand-in for PRIROLOR.SSO.Core (the maker's SSO library, not in this repository): the reason a
 * sign-in ended without a token. The values are fixed numbers because the Android login task reads
 * the reason back as an int from the sign-in screen's result and casts it. */
namespace PRIROLOR.SSO.Core
{
    public enum CancelReason
    {
        UserCanceled = 0,
        SslError = 1,
        LoginError = 2,
        UnknownError = 3,
        Other = 4
    }
}
