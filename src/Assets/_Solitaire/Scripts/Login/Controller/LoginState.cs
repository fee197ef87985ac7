/*
 * Runs the login screen as a state. It offers VK or Facebook login depending on the system
 * language, plus guest play. It moves to the menu scene once a social login reports success or the
 * guest button is pressed. The login buttons only start a login through the shared model, and the
 * scene change comes later from the model's events.
 */
using Solitaire.Global.Controller;
using Solitaire.Game.Model;
using Solitaire.Global.Model;
using UnityEngine;
using Solitaire.Utilities;
using Solitaire.Global.Model.Protocol;
using Solitaire.Login.View;
using Solitaire.Global.View;
using com.playGenesis.VkUnityPlugin;
using Solitaire.MainMenu.Controller;
using Solitaire.Data;

namespace Solitaire.Login.Controller
{
    public class LoginState : State
    {
        public LoginView LoginView;
        public NotificationState NotificationState;

        public static string StateName { get { return "LoginState"; } }
        public override string Name { get { return StateName; } }
        
		public override void Init()
        {
            base.Init();

            // A Russian or Belarusian system language shows the VK button; any other language
            // shows the Facebook button.
            LoginView.InitSocial(Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Belarusian);
            LoginView.OnFBLogin += LoginView_OnFBLogin;
            LoginView.OnVKLogin += LoginView_OnVKLogin;
            LoginView.OnGuestPress += LoginView_OnGuestPress;

            StaticModel.Facebook.OnLoggedIn += StaticModel_Facebook_OnLoggedIn;
            StaticModel.VK.OnGotVKUserInfo += StaticModel_VK_OnGotVKUserInfo;

            // An existing session skips this screen. This check runs after all handlers are
            // attached.
            if (StaticModel.Facebook.LoggedIn || StaticModel.VK.IsLoggedIn)
            {
                ScreenManager.GoToScene(Data.Scenes.MenuScene);
            }
        }

        /// <summary>
        /// For VK, navigation waits until the user info arrives, not just until the login itself
        /// completes.
        /// </summary>
        void StaticModel_VK_OnGotVKUserInfo(VKUser user)
        {
            ScreenManager.GoToScene(Data.Scenes.MenuScene);
        }

        void StaticModel_Facebook_OnLoggedIn(FacebookModel.User obj)
        {
            ScreenManager.GoToScene(Data.Scenes.MenuScene);
        }

        void LoginView_OnGuestPress()
        {
            ScreenManager.GoToScene(Data.Scenes.MenuScene);
        }

        void LoginView_OnVKLogin()
        {
            StaticModel.VK.Login();
        }

        void LoginView_OnFBLogin()
        {
            StaticModel.Facebook.Login();
        }

        /// <summary>
        /// Detaches the handlers that Init added to the static model, so later login events no
        /// longer trigger a scene change from this state.
        /// </summary>
        public override void Dispose()
        {
            StaticModel.Facebook.OnLoggedIn -= StaticModel_Facebook_OnLoggedIn;
            StaticModel.VK.OnGotVKUserInfo -= StaticModel_VK_OnGotVKUserInfo;
        }

        public override void OnBackPressed()
        {
            // Yes quits the application. No supplies no callback.
            NotificationState.ShowNotification(
                TextManager.GetString("*Exit"),
                TextManager.GetString("*Do you really want to exit?"),
                TextManager.GetString("*Yes"),
                TextManager.GetString("*No"),
                () => Application.Quit(),
                null);
        }

        /// <summary>
        /// The blurred background is hidden while this state is active and shown again on exit.
        /// </summary>
        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            LoginView.BlurredBackground.Hide();
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            LoginView.BlurredBackground.Show();
        }
    }
}
