using System.Collections.Generic;

namespace ZenneBex.Classes
{
    /// <summary>
    /// The signed-in table official, as LoginService builds it from the decrypted user data.
    /// </summary>
    public class RPUser
    {
        public string id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string token { get; set; }
        public List<string> leagues { get; set; }
    }
}
