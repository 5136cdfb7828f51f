namespace EvbeDex.Web
{
    #region Imports

    using System;
    using System.Data.SqlTypes;

    #endregion

    /// <summary>
    /// Base class for authentication methods.
    /// </summary>
    public class AuthenticationBase
    {
        #region Members

        private bool authenticated = false;
        private string userName = "";
        private string password = "";
        private AuthenticationSecurityLevel securityLevel = AuthenticationSecurityLevel.User;
        /// <summary>
        /// Starts as an empty array, so Clear has nothing to reset until Flags is assigned.
        /// </summary>
        private bool[] flags = new bool[0];

        #endregion

        #region Properties

        /// <summary>
        /// Whether or not this is in fact authenticated
        /// </summary>
        public bool Authenticated
        {
            get { return authenticated; }
            set { authenticated = value; }
        }

        /// <summary>
        /// The username of the person who authenticated
        /// </summary>
        public string Username
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// The password to the account
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Various flags that may be stored in some authentication method for use by users
        /// </summary>
        public bool[] Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// The level of security granted to this user
        /// </summary>
        public AuthenticationSecurityLevel SecurityLevel
        {
            get { return securityLevel; }
            set { securityLevel = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the AuthenticationBase class
        /// </summary>
        public AuthenticationBase()
        {
            // do nothing else
        }

        #region Functions

        /// <summary>
        /// Default authenticate method, which always fails
        /// </summary>
        /// <param name="domain">The domain of the account</param>
        /// <param name="userName">The username of the person trying to authenticate</param>
        /// <param name="password">The password</param>
        /// <returns>True if authenticated, false if not</returns>
        public virtual bool Authenticate(string domain, string userName, string password)
        {
            // default method always fails, so override it with something that does something
            return false;
        }

        /// <summary>
        /// Resets the various member variables of this object back to the defaults
        /// </summary>
        public virtual void Clear()
        {
            Authenticated = false;
            Username = "";
            Password = "";

            // The flags are reset in place, so the array length stays the same and any caller
            // holding the same array sees the values become false.
            bool[] locFlags = Flags;
            if (locFlags != null)
            {
                for (int i = 0; i < locFlags.Length; i++)
                {
                    locFlags[i] = false;
                }
            }

            // The level goes back to User, the same value a new instance starts with.
            SecurityLevel = AuthenticationSecurityLevel.User;
        }

        #endregion
    }
}
