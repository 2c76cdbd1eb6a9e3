/*
 * Wraps every HTTP call the app makes over one HttpClient with a five-second timeout. Each method
 * reads its URL from App.ConfigDB.Config, deserializes the JSON reply with Json.NET and reports
 * failures by returning null or false and putting a message in App.LastError, so callers only
 * check the return value. Timeouts and network errors surface as exceptions that each method's
 * catch turns into that same null or false result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EASYKASIR.Models
{
    public class RestService
    {
        HttpClient client;

        private string grant_type = "password";
        public RestService()
        {
            client = new HttpClient();
            // Requests running longer than five seconds are cancelled, and the resulting exception
            // is handled by the catch blocks below.
            client.Timeout = TimeSpan.FromSeconds(5);
        }


        public async Task<Token> login(User user)
        {
            try
            {
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("username", user.username),
                    new KeyValuePair<string, string>("password", user.password)

                };

                // Credentials are sent form-encoded, as username and password fields.
                var content = new FormUrlEncodedContent(values);

                var weburl = App.ConfigDB.Config.PostLoginURL;

                var response = await client.PostAsync(weburl, content);

                // The body is deserialized whatever the status code, so a server error reply still
                // yields a Token whose error_description the caller checks.
                Token output = JsonConvert.DeserializeObject<Token>( response.Content.ReadAsStringAsync().Result);

                return output;
            }
            catch(Exception ex)
            {
                App.LastError = "Unable to connect to server. Please check connection";
                App.Log(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Form-posting variant that returns the deserialized body for any status code, or null
        /// when the request or parse throws.
        /// </summary>
        public async Task<T> PostResponse<T>(String weburl, FormUrlEncodedContent content)
        where T: class
        {
            try
            {
  
                var response = await client.PostAsync(weburl, content);

                T output = JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);

                return output;
            }
            catch (Exception ex)
            {
                App.LastError = "Unable to connect to server. Please check connection";
                App.Log(ex.Message);
                return null;
            }
        }

        public async Task<T>PostResponse<T>(String weburl, String jsonstring) 
        where T: class
        {
            Token token = App.TokenDB.GetToken();

            //the JSON String that should be used is defined by a content type
            string type = "application/json";

            //define Headers

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.api_key);

            try
            {
                var response = await client.PostAsync(weburl, new StringContent(jsonstring, Encoding.UTF8, type));

                T output = JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);

                if( response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return output;
                }
                else
                {
                    // A 406 reply still returns the deserialized body, with LastError set, so the
                    // caller can read the server's message; other non-200 codes return null.
                    if(response.StatusCode == System.Net.HttpStatusCode.NotAcceptable)
                    {
                        App.LastError = "API Key is Invalid";
                        return output;
                    }
                    App.LastError = string.Format("Error {0} received from server: {1}", response.StatusCode, response.ReasonPhrase);
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.LastError = "Unable to connect to server. Please check connection";
                App.Log(ex.Message + ex.StackTrace);
                return null;
            }
        }

        public async Task<T> GetResponse<T>(String weburl)
        where T: class

        {
            Token token = App.TokenDB.GetToken();

            try
            {
                var response = await client.GetAsync(weburl);

                // Only a 200 reply is parsed; any other status falls through to the final null
                // without setting LastError.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var table = response.Content.ReadAsStringAsync().Result;

                    try
                    {
                        T output = JsonConvert.DeserializeObject<T>( table);

                        return output;
                    }
                    catch(Exception ex)
                    {
                        App.Log(String.Format("Error Deserializing Object: {0}", ex.Message));

                        App.LastError = ex.Message + ex.StackTrace;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log(String.Format("Error Reetrieving Item Data: {0}", ex.Message));

                App.LastError = ex.Message + ex.StackTrace;
            }

            return null;
        }

        public async Task<bool> TestPing()
        {
            var weburl = App.ConfigDB.Config.GetPingURL;

            try
            {
                App.Log(String.Format("Pinging {0}", weburl));
                var response = await client.GetAsync(weburl);

                App.Log(String.Format("Response received. Status OK? {0}", response.IsSuccessStatusCode));
                if (response.IsSuccessStatusCode)
                {
                    App.Log("Reading string Response");
                    var responsestring = response.Content.ReadAsStringAsync().Result;
                    // The ping only counts as passed when the HTTP call succeeds and the body's
                    // success flag is true.
                    API_Response api_response = JsonConvert.DeserializeObject<API_Response>(responsestring);
                    App.Log(String.Format("Success?: {0}", api_response.success));

                    
                    return api_response.success;
                    
                }
                else
                {
                    App.LastError = "Unable to communicate with the server";
                    return false;
                }
            }
            catch(Exception ex)
            {
                App.LastError = ex.Message + ex.InnerException + ex.StackTrace;
                return false;
            }

        }

        public async Task<User> VerifyToken(Token token)
        {
            try
            {
                var weburl = App.ConfigDB.Config.GetVerifyURL;

                // The key is posted as a form field named api_key, not as a header.
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("api_key", token.api_key),
                };

                var content = new FormUrlEncodedContent(values);

                App.Log(String.Format("Querying server {0} for token validation", weburl));
                var response = await client.PostAsync(weburl, content);

                String output = response.Content.ReadAsStringAsync().Result;

                App.Log("Response received");

                API_Response api_response = JsonConvert.DeserializeObject<API_Response>(output);

                App.Log(String.Format("Response success status: {0}", api_response.success));
                // A false success flag is reported as an expired token, whatever the server's
                // reason.
                if (!api_response.success ) {  App.LastError = "Expired Token. Please re-login";  return null; }


                // The data field carries the user as a JSON string, so it is deserialized a second
                // time.
                return JsonConvert.DeserializeObject<User>(api_response.data);
            }
            catch (Exception ex)
            {
                App.LastError = ex.Message + ex.InnerException + ex.StackTrace;
                return null;
            }

        }
    }
}
