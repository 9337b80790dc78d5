/*
 * Posts fuel sale movements to the configured API, logging in lazily for a bearer token. The login
 * body is built once from settings and the operating system description. Token logs in and caches
 * the token on first read, and setting it to null forces a new login on the next read.
 */
using SoldaRio.WindowsService.Framework;
using SoldaRio.WindowsService.Object;

namespace SoldaRio.WindowsService.Import
{
    public static class ApiConsume
    {
        private static readonly Login Login;
        private static string _token;

        static ApiConsume()
        {
            Login = new Login
            {
                UserName = Properties.Settings.Default.ApiUser,
                Password = Properties.Settings.Default.ApiPassword,
                BrowserPlatform = System.Environment.OSVersion.Platform.ToString(),
                BrowserVersion = System.Environment.OSVersion.VersionString,
                BrowserName = System.Environment.OSVersion.ToString()
            };
        }

        public static string Token
        {
            get
            {
                if (string.IsNullOrEmpty(_token))
                {
                    // When login fails PostConsumer returns null, the token stays empty, and the
                    // next read tries again.
                    _token = RestHelper.PostConsumer<LoginResponse>(Properties.Settings.Default.ApiUrl, "login", Login)?.Token;
                }
                return _token;
            }
            set
            {
                _token = value;
            }
        }

        public static void InsertSalesMovent(SaleMovementEdit sales)
        {
            // isThrowError is true, so a failed post throws to the caller instead of being
            // ignored.
            RestHelper.PostConsumer<SaleMovementEdit>(Properties.Settings.Default.ApiUrl, "salemovement", sales, sales.CompanyEntityId.ToString(), Token, false, "", "", "", true);
        }
    }
}
