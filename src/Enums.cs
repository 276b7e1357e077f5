using System;

namespace BelveNex.SMC.Managers
{
    #region Enumerations
    public enum ListType
    {
        Any,
        Workflows,
        Repository,
        Users,
        Agents
    }

    public enum AuthenticationState
    {
        Undefined,
        InProgress,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Describes which front end the user is working in; it is exposed through the UIInterface
    /// property.
    /// </summary>
    public enum UIInterfaceType
    {
        /// <summary>
        /// User is interacting with the Standard Management Console user interface.
        /// </summary>
        SMC,
        /// <summary>
        /// User is interacting with the comman line interface of the SMC.
        /// </summary>
        CommandLine,
        /// <summary>
        /// User is interacting with the web interface.
        /// </summary>
        Web,
        WFD,
        AMA
    }

    /// <summary>
    /// Values start at 1, so the default value 0 is not a named operation.
    /// </summary>
    public enum EditOperation
    {
        Copy = 1,
        Cut = 2,
        Move = 3
    }
    #endregion

}
