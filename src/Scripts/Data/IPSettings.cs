/*
 * Billing server address, game name and port; only the port can change at run time.
 */
namespace Solitaire.Data
{
    public static class IPSettings
    {
        public const string BillingAddress = "http://127.0.0.1";
        public const string BillingGameName = "solitaire";
        public static int BillingPort = 18200;
    }
}
