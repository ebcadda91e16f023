/*
 * Login and password pair that Json.NET maps to the lowercase names "login" and "password".
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class Credentials
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
