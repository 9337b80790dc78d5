/*
 * Login reply; only Token is read, as the bearer token.
 */
namespace SoldaRio.WindowsService.Object
{
    public class LoginResponse
    {
        public string Token { get; set; }
        public string[] Permissions { get; set; }
    }
}
