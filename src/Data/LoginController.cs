/*
 * Drives sign-in and sign-out against the server and the app's shared user, token and sale state.
 * Login and ValidateExistingToken both ping the server first and stop on failure; on success they
 * publish the user and token through setupUserToken, which also stores the token locally. Logout
 * reverses this by clearing the shared user, token and cart and deleting the stored token.
 */
using EASYKASIR.Models;
using System;
using System.Threading.Tasks;

namespace EASYKASIR.Data
{
    public class LoginController
    {
        public LoginController()
        {

        }

        /// <summary>
        /// Perform Login Operation to the Server. Successful login will send the Token and Store it on the local DB
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<bool> Login(User user)
        {
            App.Log(String.Format("Trying to login with username {0}", user.username));
            // Blank credentials are rejected locally, without a server call, and the message is
            // left in App.LastError.
            if (!user.Validate()) { App.Log("User is invalid (username/password) is blank"); App.LastError = "Username & Password cannot be blank"; return false; }
            
            //ping server
            App.Log("Pinging Server");
            var ping = await App.RestService.TestPing();

            App.Log(String.Format("Ping Result: {0}", ping));

            if (!ping) { App.Log("Ping server failed. Canceling login"); return false; }

            //get token
            Token output = await App.RestService.login(user);

            // A null token means the request or parse failed; RestService.login has already set
            // App.LastError.
            if (output == null) { return false; }

            App.Log(String.Format("Employee ID {0} Received", output.id));

            //store token employee number
            user.id = output.id;


            // Only an exactly empty error_description lets login continue; a null description also
            // counts as an error here.
            if (output.error_description != "") { App.Log(String.Format("Error was received from server: {0}", output.error_description)); App.LastError = output.error_description; return false; }


            //setup to static properties
            setupUserToken(user, output);
            

            return true;

        }

        /// <summary>
        /// Sets the shared user and token first, then saves the token so a later
        /// ValidateExistingToken can restore the session.
        /// </summary>
        void setupUserToken(User user, Token token)
        {
            App.Log("Setting up static user and token");
            App.UserDB.Active_User = user;
            App.TokenDB.Active_Token = token;

            App.Log("Saving token to DB for later use");
            App.TokenDB.SaveToken(token);
        }

        public void Logout()
        {
            App.Log("Cleaning up static user and token");
            App.UserDB.Active_User = null;
            App.TokenDB.Active_Token = null;

            App.Log("Delete token in DB");
            App.TokenDB.DeleteToken();

            App.Log("Cleaning up active cart");
            App.SalesDB.Active_Sale = null;
            App.SalesDB.SaleItems = null;
            App.SalesDB.Payments = null;
        }

        /// <summary>
        /// True whenever the token store returns a token, without checking with the server that it
        /// is still valid.
        /// </summary>
        public bool IsTokenSaved
        {
            get
            {
                var token = App.TokenDB.GetToken();
                if (token != null) return true;
                return false; 
            }
        }
        

        /// <summary>
        /// With no argument the locally stored token is used; the server returns the User the token
        /// belongs to, and that user becomes the active one.
        /// </summary>
        public async Task<bool> ValidateExistingToken( Token token = null)
        {



            //Server Ping
            App.Log("Pinging Server");
            var ping = await App.RestService.TestPing();

            App.Log(String.Format("Ping Result: {0}", ping));

            if (!ping) { App.Log("Ping server failed. Canceling check"); return false; }



            //Token
            if (token == null) {
                App.Log("Retrieving Token from local DB");
                token = App.TokenDB.GetToken();
                if (token == null) {
                    App.Log("No Token Saved");
                    return false;
                }
            
            }

            User user = await App.RestService.VerifyToken(token);

            if (user == null ) { return false; }



            //user

            setupUserToken(user, token);

            return true;
        }
    }
}
