/*
 * Enumerations used inside messages. In each one the first member has value zero, so an unset
 * field reads as that member, for example AuthenticationResult.Success.
 */
namespace BelveNex.Messages.WCF
{
    public enum AuthenticationResult
    {
        Success,
        BadUsernameOrPassword,
        TooManyLicensedConnectionsPostCAL,
        UserNotExist,
        PasswordExpired,
        UserNotApprovedForDesigners
    }

    public enum AgentEventType
    {
        Added,
        BecameAvailable,
        BecameUnavailable,
        ErrorMessage,
        GroupAdded,
        GroupRemoved
    }

    public enum MetricsSource
    {
        ExecutionServer,
        ManagementServer
    }
}
