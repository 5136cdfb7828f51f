/*
 * Lets a remote caller add, update, delete, list and check the users of a site. Each web method
 * first calls AuthenticateWithException and returns ResultCode -403 with the exception message if
 * that fails. It then loads or changes ConfigUser records and reports through a result struct with
 * Result, ResultCode and Message. Code 1 means success, -1 a failed lookup or check, and AddUser
 * uses -2 for a failed save. The admin flag maps to SecurityLevel "Admin" or "User"; site
 * ownership is changed only by AddUser (always false) and SetSiteOwner.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using SmarterStats.Config;
using SSWeb.HelperClasses;

namespace SSWeb.Services
{
    /// <summary>
    /// Web Service to allow Create/Update/Delete of users from another source.
    /// </summary>
    [WebService(Namespace = "http://www.vendor.example/analytics/UserAdmin.asmx")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class UserAdmin : System.Web.Services.WebService
    {
        #region "Enums/Structs/Results/Classes"
        /// <summary>
        /// Result shape for methods that return no data.
        /// </summary>
        public struct GenericResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
        }

        /// <summary>
        /// Same fields as GenericResult, used only by ValidateLogin.
        /// </summary>
        public struct LoginResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
        }


        /// <summary>
        /// Flat copy of a ConfigUser. IsAdmin is true only when SecurityLevel is exactly "Admin".
        /// </summary>
        public struct UserInfo
        {
            public int SiteID;
            public string UserName;
            public string Password;
            public string FirstName;
            public string LastName;
            public bool IsAdmin;
            public bool IsSiteOwner;
        }

        /// <summary>
        /// Envelope for GetUser. On failure, user keeps its default field values.
        /// </summary>
        public struct UserInfoResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public UserInfo user;
        }

        /// <summary>
        /// Envelope for GetUsers. On failure the user array stays null.
        /// </summary>
        public struct UserInfoResultArray
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public UserInfo[] user;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Checks the credentials for emptiness, builds the user, rejects duplicate names and then
        /// saves.
        /// </summary>
        [WebMethod(Description = "Adds a user to a site.")]
        public GenericResult AddUser(string authUserName, string authPassword, int SiteID, string UserName, string Password, string FirstName, string LastName, bool IsAdmin)
        {
            ConfigUser objUser = new ConfigUser();
            ConfigUser[] users;

            GenericResult gr = new GenericResult();
            bool bValid = false;
            string sError = "";

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                gr.Result = false;
                gr.ResultCode = -403;
                gr.Message = ex.Message;

                return gr;
            }

            // "Add" is the only action validateLoginInfo accepts.
            bValid = validateLoginInfo("Add", UserName, Password, ref sError);

            if (!bValid)
            {
                gr.Message = sError;
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            //Creates new user
            users = ConfigUser.GetAllForSite(SiteID); //loads settings from the repository
            // The site's existing users are loaded before the new object is filled in, so the
            // duplicate check below runs against stored users only.
            objUser.SiteID = SiteID;
            objUser.UserName = UserName;
            objUser.Password = Password;
            objUser.FirstName = FirstName;
            objUser.LastName = LastName;
            // A user added through this method is never the site owner; ownership moves only
            // through SetSiteOwner.
            objUser.IsSiteOwner = false;
            if (IsAdmin) { objUser.SecurityLevel = "Admin"; }
            else { objUser.SecurityLevel = "User"; }

            //validate if username is in the list of users
            foreach (ConfigUser user in users)
            {
                // Plain string equality, so the match is case-sensitive: "Bob" does not match a
                // stored "bob".
                if (user.UserName == objUser.UserName)
                {
                    gr.Message = "User already exists. Please choose another username.";
                    gr.Result = false;
                    gr.ResultCode = -1;
                    return gr;
                }
            }

            try
            {
                // A save failure returns -2, unlike the -1 used for validation and duplicate
                // errors.
                objUser.Save();
            }
            catch (Exception ex)
            {
                gr.Message = "Error occurred while saving user. " + ex.Message;
                gr.Result = false;
                gr.ResultCode = -2;
                return gr;
            }

            gr.Message = "User: " + objUser.UserName + " Added.";
            gr.Result = true;
            gr.ResultCode = 1;
            return gr;
        }

        [WebMethod(Description = "Updates a user for a site.")]
        public GenericResult UpdateUser(string authUserName, string authPassword, int SiteID, string UserName, string Password, string FirstName, string LastName, bool IsAdmin)
        {
            ConfigUser objUser;

            GenericResult gr = new GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                gr.Result = false;
                gr.ResultCode = -403;
                gr.Message = ex.Message;

                return gr;
            }

            // The third argument is passed as false. A null return is the only not-found case
            // handled.
            objUser = ConfigUser.GetOne(SiteID, UserName, false);

            if (objUser == null)
            {
                gr.Message = "Could not load user at this time.";
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            // Password, names and admin level are overwritten on every call, so callers must
            // resend current values for fields they want to keep. IsSiteOwner is left unchanged.
            objUser.Password = Password; //if the password needs to be changed
            objUser.FirstName = FirstName; //if the name needs to be changed
            objUser.LastName = LastName; //if the name needs to be changed
            if (IsAdmin) { objUser.SecurityLevel = "Admin"; }
            else { objUser.SecurityLevel = "User"; }

            try
            {
                objUser.Save();
            }
            catch (Exception ex)
            {
                gr.Message = "An error occurred while trying to save user information. " + ex.Message;
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            gr.Message = "User saved.";
            gr.Result = true;
            gr.ResultCode = 1;

            return gr;
        }

        /// <summary>
        /// Returns false without setting retError for any action other than "Add". Only exact empty
        /// strings are rejected, so null or whitespace values pass.
        /// </summary>
        private bool validateLoginInfo(string sAction, string username, string pass, ref string retError)
        {

            if (sAction == "Add")
            {
                if (username == "")
                {
                    retError = "No user name entered. Please enter a Valid user name.";
                    return false;
                }

                if (pass == "")
                {
                    retError = "No Password entered. Please enter a valid password";
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes a user only when the site has other users and the user is not the site owner.
        /// </summary>
        [WebMethod(Description = "Deletes a user for a site.")]
        public GenericResult DeleteUser(string authUserName, string authPassword, int SiteID, string UserName)
        {
            ConfigUser objUser = new ConfigUser();
            ConfigUser[] objUsers;

            GenericResult gr = new GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                gr.Result = false;
                gr.ResultCode = -403;
                gr.Message = ex.Message;

                return gr;
            }

            // The full list is loaded only so its count can be checked below.
            objUsers = ConfigUser.GetAllForSite(SiteID);
            objUser = ConfigUser.GetOne(SiteID, UserName, false);

            if (objUser == null)
            {
                gr.Message = "An error occurred while getting user information.";
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            // With one user or none, the delete is refused even if that user is not the owner. For
            // example, a site with just "admin" gets the "at least one user" message.
            if (objUsers.Length > 1)
            {
                if (objUser.IsSiteOwner == true)
                {
                    gr.Message = "You cannot delete the site owner. You must first make another user site owner.";
                    gr.Result = false;
                    gr.ResultCode = -1;
                    return gr;
                }
                else
                {
                    // This call is not inside a try block, so an exception from Delete is not
                    // turned into a result code here.
                    ConfigUser.Delete(SiteID, UserName);
                    gr.Message = "";
                    gr.Result = true;
                    gr.ResultCode = 1;
                }
            }
            else
            {
                gr.Message = "You must have at least one user. To Delete this user, you must first create another user && make them the site owner.";
                gr.Result = false;
                gr.ResultCode = -1;
            }

            return gr;
        }

        /// <summary>
        /// Returns one user's details, including the stored password.
        /// </summary>
        [WebMethod(Description = "Returns a user for a site.")]
        public UserInfoResult GetUser(string authUserName, string authPassword, int SiteID, string UserName)
        {
            UserInfoResult tr = new UserInfoResult();
            UserInfo userInfo = new UserInfo();
            ConfigUser objUser;

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                tr.Result = false;
                tr.ResultCode = -403;
                tr.Message = ex.Message;

                return tr;
            }

            objUser = ConfigUser.GetOne(SiteID, UserName, false);
            
            //Sets return values
            if (objUser == null)
            {
                tr.Result = false;
                tr.Message = "An error occurred while getting the user information.";
                tr.ResultCode = -1;
                return tr;
            }

            userInfo.FirstName = objUser.FirstName;
            userInfo.LastName = objUser.LastName;
            userInfo.Password = objUser.Password;
            // Echoes the caller's UserName argument, not the stored name, so its casing follows
            // the request.
            userInfo.UserName = UserName;
            userInfo.IsSiteOwner = objUser.IsSiteOwner;
            // Any level other than exactly "Admin" is reported as not admin.
            if (objUser.SecurityLevel == "Admin") { userInfo.IsAdmin = true; }
            else { userInfo.IsAdmin = false; }
            userInfo.SiteID = SiteID;

            tr.Message = "";
            tr.Result = true;
            tr.ResultCode = 1;
            tr.user = userInfo;
            return tr;
        }

        /// <summary>
        /// Lists every user of the site in the flat UserInfo form.
        /// </summary>
        [WebMethod(Description = "Returns all users for a site.")]
        public UserInfoResultArray GetUsers(string authUserName, string authPassword, int SiteID)
        {
            ConfigUser[] objUsers;
            UserInfoResultArray tr = new UserInfoResultArray();
            ArrayList users = new ArrayList();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                tr.Result = false;
                tr.ResultCode = -403;
                tr.Message = ex.Message;

                return tr;
            }

            try
            {
                objUsers = ConfigUser.GetAllForSite(SiteID);

                foreach (ConfigUser obUser in objUsers)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.FirstName = obUser.FirstName;
                    userInfo.LastName = obUser.LastName;
                    userInfo.Password = obUser.Password;
                    userInfo.UserName = obUser.UserName;
                    userInfo.IsSiteOwner = obUser.IsSiteOwner;
                    if (obUser.SecurityLevel == "Admin") { userInfo.IsAdmin = true; }
                    else { userInfo.IsAdmin = false; }
                    userInfo.SiteID = SiteID;

                    users.Add(userInfo);
                }
                
                tr.Result = true;
                tr.ResultCode = 1;
                tr.Message = String.Empty;
                // A site with no users gives a zero-length array with Result true.
                tr.user = (UserInfo[])users.ToArray(typeof(UserInfo));

                return tr;
            }
            catch (Exception ex)
            {
                tr.Result = false;
                tr.ResultCode = -1;
                tr.Message = "An error occurred while getting the users. " + ex.Message;

                return tr;
            }
        }

        /// <summary>
        /// Moves site ownership to the named user. Both that user and the current owner must load
        /// first.
        /// </summary>
        [WebMethod(Description = "Sets one user the site owner for a site.")]
        public GenericResult SetSiteOwner(string authUserName, string authPassword, int SiteID, string UserName)
        {
            ConfigUser newUser;
            ConfigUser oldUser;
            GenericResult gr = new GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                gr.Result = false;
                gr.ResultCode = -403;
                gr.Message = ex.Message;

                return gr;
            }

            newUser = ConfigUser.GetOne(SiteID, UserName, false);
            // The current owner is needed so their flag can be cleared; if none is found, nothing
            // changes.
            oldUser = ConfigUser.GetSiteOwner(SiteID);

            if (newUser == null)
            {
                gr.Message = "An error occurred while getting the user.";
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            if (oldUser == null)
            {
                gr.Message = "An error occurred while getting the current site owner.";
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            try
            {
                // The new owner is also raised to Admin. The old owner keeps their security level
                // and loses only the owner flag.
                newUser.IsSiteOwner = true;
                newUser.SecurityLevel = "Admin";
                oldUser.IsSiteOwner = false;

                // The old owner is saved first. If the new owner's save then throws, the old
                // record has already been saved without the flag, and -1 is returned.
                oldUser.Save();
                newUser.Save();
            }
            catch (Exception ex)
            {
                gr.Message = "An error occurred while saving the user. " + ex.Message;
                gr.Result = false;
                gr.ResultCode = -1;
                return gr;
            }

            gr.Message = "";
            gr.Result = true;
            gr.ResultCode = 1;

            return gr;
        }

        [WebMethod(Description = "Returns login results for a user.")]
        public LoginResult ValidateLogin(string authUserName, string authPassword, int SiteID, string UserName, string Password)
        {
            ConfigUser objUser;
            // Not initialized. The struct is usable because each path assigns all three fields
            // before returning.
            LoginResult lr;

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception ex)
            {
                lr.Result = false;
                lr.ResultCode = -403;
                lr.Message = ex.Message;

                return lr;
            }

            objUser = ConfigUser.GetOne(SiteID, UserName, false);

            //Checks whether the user exists in the system
            if (objUser == null)
            {
                // An unknown user and a wrong password both give -1 and differ only in Message.
                lr.Message = "User does not exist.";
                lr.Result = false;
                lr.ResultCode = -1;
                return lr;
            }

            //Checks if the password are same
            if (objUser.Password != Password)
            {
                lr.Result = false;
                lr.Message = "Passwords do not match.";
                lr.ResultCode = -1;
                return lr;
            }

            lr.Result = true;
            lr.Message = String.Empty;
            lr.ResultCode = 1;

            return lr;
        }
        #endregion
    }
}
