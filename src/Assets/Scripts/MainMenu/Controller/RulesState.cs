/*
 * Menu state that shows the rules panel while it is active and returns to the main menu when the
 * panel reports continue.
 */
using Solitaire.Global.Controller;
using Solitaire.Global.Sound;
using Solitaire.MainMenu.View;

namespace Solitaire.MainMenu.Controller
{
	public class RulesState : State
	{
		public RulesView RulesView;

		public static string StateName { get { return "RulesState"; } }
        public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			RulesView.Show();
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			RulesView.Hide();
		}

		public override void Init()
		{
			base.Init();
			// The handler is attached in Init rather than OnEnter, so it is subscribed once and is
			// not added again on each visit.
			RulesView.OnContinuePressed += RulesView_OnContinuePressed;
		}

		void RulesView_OnContinuePressed()
		{
			GoToState(MainMenuState.StateName);
		}
	}
}
