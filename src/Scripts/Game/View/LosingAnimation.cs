/*
 * Plays the losing effect on the board. After a short wait it plays the lose sound, then gathers
 * every card view from the tableau piles, stock, waste and foundations, makes each non-interactive
 * and moves it under its TopParent. Each card is then sent along a curved path to below the bottom
 * of the screen while spinning, with start times staggered one after another. The class is not a
 * MonoBehaviour, so the coroutine runs on the GameView passed to Play.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Solitaire.Global.Sound;
using UnityEngine;

namespace Solitaire.Game.View
{
    public class LosingAnimation : IGameAnimation
    {
        public float StartingWaitTime = .3f;
        public float DelayMultiplier = .05f;
        public float RotationSpeed = 5;
        public float XDistance = 5;
        public float YDistance = .2f;
        public float Duration = 3;

        public void Play(GameView gameView)
        {
            gameView.StartCoroutine(playCoroutine(gameView));
        }

        private void AddCard(CardView card, List<CardView> list)
        {
            
            card.Interactable = false;
            // DOComplete jumps any running tween to its end, so the falling path starts from the
            // card's final resting position.
            card.transform.DOComplete();
            card.gameObject.SetActive(true);
            card.transform.SetParent(card.TopParent);
            list.Add(card);
        }

        private Vector3 ScreenToWorld(Vector2 vec)
        {
            // A depth of 10 in front of the camera is used for the conversion; only the y of the
            // result is read later.
            return Camera.main.ScreenToWorldPoint(new Vector3(vec.x, vec.y, 10));
        }

        IEnumerator playCoroutine(GameView gameView)
        {
            List<CardView> cards = new List<CardView>();
            yield return new WaitForSeconds(StartingWaitTime);

            SoundManager.PlaySound(SoundManager.Sounds.Lose);
            for (int i = 0; i < gameView.TableauPileViews.Length; i++)
            {
                List<CardView> tempCards = gameView.TableauPileViews[i].CardViews;
                for (int j = 0; j < tempCards.Count; j++)
                {
                    AddCard(tempCards[j], cards);
                }
            }

            {
                List<CardView> tempCards = gameView.StockWasteView.GetStockCards();
                for (int i = 0; i < tempCards.Count; i++)
                {
                    CardView card = tempCards[i];
                    // Stock cards are turned face down and waste cards face up; the waste list is
                    // walked from its last card to its first.
                    card.FaceUp = false;
                    AddCard(card, cards);
                }
            }

            {
                List<CardView> tempCards = gameView.StockWasteView.GetWasteCards();
                for (int i = 0; i < tempCards.Count; i++)
                {
                    CardView card =tempCards[tempCards.Count-1-i];
                    card.FaceUp = true;
                    AddCard(card, cards);
                }
            }

            // Foundation piles are collected from the highest index down to 0.
            for (int i = gameView.FoundationView.Cards.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < gameView.FoundationView.Cards[i].Count; j++)
                {
                    AddCard(gameView.FoundationView.Cards[i][j], cards);
                }
            }

            // The path reaches half of its progress at 30% of the duration and covers the rest
            // more slowly.
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(new Keyframe(0,0,0,0));//start
            curve.AddKey(new Keyframe(0.3f, 0.5f, 0.0f,0));
            curve.AddKey(1, 1);//end

            for (int i = 0; i < cards.Count; i++)
            {
                // Cards are launched in reverse collection order, so foundation cards fall first;
                // the card at step i waits DelayMultiplier * i, e.g. with 0.05 the 20th card (i =
                // 19) starts 0.95 s after the first.
                CardView card = cards[cards.Count-1-i];
                // Screen point (0, -Screen.height) lies one screen height below the bottom edge,
                // so every card ends off-screen.
                Vector2 point = ScreenToWorld(new Vector2(0, -Screen.height));
                float x = Random.Range(-XDistance, XDistance);
                float y = Random.Range(0.1f, YDistance);
                Vector3 rotateVector = new Vector3(Random.Range(-RotationSpeed, RotationSpeed), Random.Range(-RotationSpeed, RotationSpeed), Random.Range(-RotationSpeed, RotationSpeed));
                
                
                // Three waypoints: the current position, a point half the sideways offset across
                // and slightly lower, and the full offset across at the off-screen height,
                // smoothed as a Catmull-Rom curve.
                card.transform.DOPath(new[] { card.transform.position, card.transform.position + new Vector3(x * 0.5f, -y), new Vector3(card.transform.position.x + x, point.y, card.transform.position.z)}, Duration,PathType.CatmullRom, PathMode.Ignore,10, Color.red).SetEase(curve).SetDelay(DelayMultiplier * i)
                    .OnUpdate(
                    () =>
                    {
                        // Adds rotateVector degrees on every tween update, so each card spins for
                        // as long as it moves.
                        card.transform.Rotate(rotateVector);
                    }
                    );
            }
        }
    }
}
