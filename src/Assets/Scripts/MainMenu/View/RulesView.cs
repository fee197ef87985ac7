/*
 * Rules panel whose CallOnContinue plays the button sound and then raises OnContinuePressed for
 * RulesState to handle.
 */
using System;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.MainMenu.View
{
	public class RulesView : SlidingMenuWithCards
	{
		public Button CloseButton;

		public event Action OnContinuePressed;

		public void CallOnContinue()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnContinuePressed.SafeInvoke();
		}
	}

}
