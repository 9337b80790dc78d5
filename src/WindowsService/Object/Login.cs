/*
 * Credentials and client description sent as the JSON body of the login request.
 */
namespace SoldaRio.WindowsService.Object
{
    public class Login
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string BrowserName { get; set; }
        public string BrowserPlatform { get; set; }
        public string BrowserVersion { get; set; }
    }
}
