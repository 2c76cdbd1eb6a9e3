/*
 * Login credentials with an id key; Validate returns true only when both username and password are
 * neither null nor empty, as Login requires before contacting the server.
 */
using SQLite;

namespace EASYKASIR.Models
{
    public class User
    {
        [PrimaryKey]
        public int id { get; set; }
        public string username { get; set; }

        public string password { get; set; }

        public User()
        {

        }

        public User(int id, string username, string password)
        {
            this.id = id;
            this.username = username;
            this.password = password;
        }

        public bool Validate()
        {
            if(!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                return true;
            }

            return false;
        }
    }
}
