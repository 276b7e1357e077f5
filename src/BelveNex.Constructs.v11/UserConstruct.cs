/*
 * User and user group constructs. A user keeps its name and cipher password and can tell whether
 * it is a directory account.
 */
namespace BelveNex.Constructs.v11
{
    public class UserConstruct : AutomationConstruct
    {
        public UserConstruct()
        {
            // The name starts empty rather than null.
            Username = string.Empty;
        }

        public string Username { get; set; }
        public string CipherPassword { get; set; }

        public override ConstructType Type
        {
            get { return ConstructType.User; }
        }

        /// <summary>
        /// True for directory users, whose user name carries a domain (DOMAIN\name).
        /// </summary>
        public bool ShouldValidateByAD()
        {
            return !string.IsNullOrEmpty(Username) && Username.IndexOf('\\') > 0;
        }
    }

    public class UserGroupConstruct : AutomationConstruct
    {
        public override ConstructType Type
        {
            get { return ConstructType.UserGroup; }
        }
    }
}
