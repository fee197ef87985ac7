/*
 * Runs the leaderboard screen. Setup clears the view, wires the return and toggle events and the
 * billing leaderboard callback, then requests the Around leaderboard. Each toggle change clears
 * the view and requests the matching type. A response is drawn only when its type still matches
 * the active toggle. Return and back both load the menu scene.
 */
using System.Linq;
using Solitaire.Global.Controller;
using Solitaire.Game.Model;
using Solitaire.Global.Model.Protocol;
using Solitaire.Global.Model;
using Solitaire.Leaderboard.View;
using Solitaire.Login.Controller;
using Solitaire.Global.View;
using Solitaire.MainMenu.Controller;
using Solitaire.Data;

namespace Solitaire.Leaderboard.Controller
{
    public class LeaderboardState : State
    {
        public LeaderboardView LeaderboardView;
        public static string StateName { get { return "LeaderboardState"; } }
        public override string Name { get { return StateName; } }

        public override void Init()
        {
            base.Init();
            LeaderboardView.Clear();
            LeaderboardView.OnReturnPressed += LeaderboardView_OnReturnPressed;
            LeaderboardView.OnToggleChanged += LeaderboardView_OnToggleChanged;
            StaticModel.Billing.OnLeaderboardSuccess += Billing_OnLeaderboardSuccess;
            // This first request asks for the Around type whatever the view's toggle shows; the
            // reply is drawn only if that toggle maps to the same type.
            StaticModel.Billing.GetLeaderboard(LeaderboardProtocol.LeaderboardType.Around);
        }

        public override void Dispose()
        {
            StaticModel.Billing.OnLeaderboardSuccess -= Billing_OnLeaderboardSuccess;   
        }

        /// <summary>
        /// Maps a protocol entry to a game Player, turning the numeric id into a string; the other
        /// constructor arguments are fixed.
        /// </summary>
        private Player LeaderboardPlayerConversion(LeaderboardProtocol.Player player)
        {
            return new Player(player.id.ToString(), player.username, player.avatar, player.score, player.rank, int.MaxValue, false, 0);
        }

        void Billing_OnLeaderboardSuccess(LeaderboardProtocol.Response result)
        {
            // Uses the same 2 - index mapping as the request and drops replies of any other type,
            // so a late reply for an earlier toggle cannot overwrite the current list.
            if ((byte)LeaderboardProtocol.LeaderboardTypeFromCmd(result.cmd) == (byte)(2 - LeaderboardView.GetActiveToggle()))
            {
                LeaderboardView.InitLeaderboard(
                    result.top.Select(LeaderboardPlayerConversion).ToArray(), 
                    result.scores.Select(LeaderboardPlayerConversion).ToArray()
                );
            }
        }

        void LeaderboardView_OnToggleChanged(int toggleIndex)
        {
            LeaderboardView.Clear();
            // Toggle index 0 requests type value 2 and index 2 requests type value 0.
            StaticModel.Billing.GetLeaderboard((LeaderboardProtocol.LeaderboardType)(2 - toggleIndex));
        }

        void LeaderboardView_OnReturnPressed()
        {
            ScreenManager.GoToScene(Scenes.MenuScene);
        }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            LeaderboardView.BlurredBackground.Hide();
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            LeaderboardView.BlurredBackground.Show();
        }

        public override void OnBackPressed()
        {
            LeaderboardView_OnReturnPressed();
        }
    }
}
