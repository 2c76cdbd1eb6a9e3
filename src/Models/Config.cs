/*
 * Builds the server URLs the app calls. Each one is a normalized base address followed by a
 * relative endpoint path taken from Constants.
 */
using System;
using System.Net.Http;

namespace EASYKASIR.Models
{
    public class Config
    {
        private string _baseURL = string.Empty;
        public string BaseURL
        {
            // Until a non-empty value is set, the getter falls back to Constants.BaseURL and
            // stores it in the field.
            get {
                if (_baseURL == string.Empty)
                {
                    _baseURL = Constants.BaseURL;
                }
                return _baseURL; 
            }
            set
            {
                if (value != "")
                {
                    string newServerUrl = value;
                    if (!newServerUrl.StartsWith("http://") && !newServerUrl.StartsWith("https://"))
                    {
                        newServerUrl = "http://" + newServerUrl;
                    }
                    if (!newServerUrl.EndsWith("/"))
                    {
                        newServerUrl += "/";
                    }
                    this._baseURL = newServerUrl;
                }
            }
        }
        public string PicURL { get => BaseURL + Constants.PicController; }
        public string PostLoginURL { get => BaseURL + Constants.LoginController; }
        public string GetItemURL { get => BaseURL + Constants.ItemController; }
        public string PostSaleURL { get => BaseURL + Constants.SalesController; }
        public string GetVerifyURL { get => BaseURL + Constants.VerifyController; }
        public string GetPingURL { get => BaseURL + Constants.PingController; }
    }
}
