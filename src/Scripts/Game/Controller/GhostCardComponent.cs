/*
 * Plays a hint: a ghost card, face down when no card is given, glows red while the hint button is
 * disabled. It fades in at one point, moves to another and fades out. When done it is hidden, and
 * the hint button comes back only if the game is not won.
 */
using DG.Tweening;
using Solitaire.Game.Model;
using Solitaire.Game.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.Controller
{
	public class GhostCardComponent : MonoBehaviour
	{
		public float GhostFadeDuration = 0.5f;
		public float GhostMoveDuration = 1f;
		public float GhostAlpha = 0.8f;
		public void AnimateGhostCard(GameState GameState, Vector3 from, Vector3 to, Model.Card c)
		{
			DebugOut.Log("Ghost card from {0} to {1}, {2}", from, to, c);

			if (c == null)
			{
				GameState.GameView.GhostCard.FaceUp = false;
			}
			else
			{
				GameState.GameView.GhostCard.FaceUp = true;
				GameState.GameView.GhostCard.Card = c;
			}
			GameState.GameView.GhostCard.GlowColor = Color.red;
			GameState.GameView.GhostCard.GlowActive = true;
			GameState.GameView.MenuView.HintButton.interactable = false;
			GameState.GameView.GhostCard.gameObject.SetActive(true);
			// The parent is set without keeping the world position, and the world position is then
			// assigned directly, so the start point is exactly from.
			GameState.GameView.GhostCard.transform.SetParent(GameState.GameView.TableauPileViews[0].transform.parent, false);
			GameState.GameView.GhostCard.transform.position = from;
			GameState.GameView.GhostCard.Alpha = 0f;
			Sequence s = DOTween.Sequence();
			s.Append(GameState.GameView.GhostCard.CanvasGroup.DOFade(GhostAlpha, GhostFadeDuration));
			s.Append(GameState.GameView.GhostCard.transform.DOMove(to, GhostMoveDuration));
			s.Append(GameState.GameView.GhostCard.CanvasGroup.DOFade(0, GhostFadeDuration));
			s.OnComplete(() =>
			{
				GameState.GameView.GhostCard.gameObject.SetActive(false);
				
				if (!GameState.Game.CheckWin())
				{
					GameState.GameView.MenuView.HintButton.interactable = true;
				}
			});
			s.Play();

		}
	}
}
