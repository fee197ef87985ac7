/*
 * Holds the app-wide models, built once by Init; later calls return at once because SavedGame is
 * already set. Init also connects logins to billing. A VK login asks for the user's info, and that
 * info or a Facebook login is sent to Billing.LoginBilling. The request carries the display name,
 * user id and avatar, with 1 for VK or 2 for Facebook as its second argument.
 */
using Solitaire.Global.Model.Protocol;

namespace Solitaire.Global.Model
{
    public static class StaticModel
    {
        public static SavedGameModel SavedGame { get; private set; }

        public static SettingsModel Settings { get; private set; }

        public static StatisticsModel Statistics { get; private set; }

        public static BillingModel Billing { get; private set; }

        public static OneSignalModel OneSignal { get; private set; }

        public static VKModel VK { get; private set; }

        public static FacebookModel Facebook { get; private set; }

        public static void Init()
        {
            if (SavedGame != null)
            {
                return;
            }
            SavedGame = new SavedGameModel();
            Settings = new SettingsModel();
            Statistics = new StatisticsModel();
            Billing = new BillingModel();
            OneSignal = new OneSignalModel();
            VK = new VKModel();
            VK.Init();
            Facebook = new FacebookModel();
            VK.OnLoggedVK += userId => VK.GetUserInfo();
            VK.OnGotVKUserInfo += user => Billing.LoginBilling(new AuthenticationProtocol.Request(
                string.Format("{0} {1}", user.first_name, user.last_name), 1, user.id.ToString(), user.photo_200));
            Facebook.OnLoggedIn += user => Billing.LoginBilling(new AuthenticationProtocol.Request(user.Name, 2, user.Id, user.Avatar));
        }
    }
}
