/*
 * Authentication token returned by the server and stored locally, keyed by employee id.
 */
using SQLite;
using System;

namespace EASYKASIR.Models
{
    public class Token
    {
        [PrimaryKey]
        public int id { get; set; }

        public string api_key { get; set; }

        public string error_description { get; set; }

        public DateTime expire_time { get; set; }
    }
}
