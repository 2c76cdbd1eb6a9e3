/*
 * Plain data shape for a server reply: success flag, message, HTTP status code and a payload kept
 * as one string.
 */
using System;

namespace EASYKASIR.Models
{
    public class API_Response
    {
        public string format { get; set; }
        public string lang { get; set; }
        public Boolean success { get; set; }
        public string message { get; set; }
        public int http_code { get; set; }
        public string data { get; set; }
    }
}
