/*
 * Plays the win effect: after a short wait and the win sound, every foundation card is detached to
 * its top-level parent and sent onto its own endless circular path. Each card gets a random
 * radius, start angle, lap time and spin. Cards start one after another, with a delay that grows
 * by DelayMultiplier per card. The coroutine runs on the GameView, the MonoBehaviour that can host
 * it.
 */
using Solitaire.Game.View;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Solitaire.Global.Sound;
using Solitaire.Utilities;
using System.Collections.Generic;
using System;

namespace Solitaire.Game.Animation
{
    public class WinningAnimation : IGameAnimation
    {
        public float StartingWaitTime = 0.3f;
        public float DelayMultiplier = 0.05f;
        public float RotationSpeed = 5;

        private Vector3[] GeneratePath(int points, Vector2 center, float radius, float startingValue = 0f)
        {
            Vector3[] result = new Vector3[points];
            // Dividing by points - 1 makes the last point land on the first, closing the loop;
            // with 9 points the step is 2π/8 = π/4.
            float step = Mathf.PI * 2 / (points - 1);
            float val = startingValue;
            for(int i = 0; i < points; i++)
            {
                // Screen-space circle point at depth 10 in front of the camera; val 0 gives the
                // top of the circle, and as val grows x decreases first. Example: center (960,
                // 540), radius 375 and val 0 give screen (960, 915).
                result[i] = Camera.main.ScreenToWorldPoint(new Vector3(center.x - radius * Mathf.Sin(val), center.y + radius * Mathf.Cos(val), 10));
                val += step;
            }
            return result;
        }

        public void Play(GameView gameView)
        {
            gameView.StartCoroutine(playCoroutine(gameView));
        }

        private IEnumerator playCoroutine(GameView gameView)
        {
            yield return new WaitForSeconds(StartingWaitTime);
            SoundManager.PlaySound(SoundManager.Sounds.Win);
            int count = 0;
            // The first pass only completes running tweens and reparents, so no card is still
            // tweening or nested in its pile when the paths start.
            for(int i = gameView.FoundationView.Cards.Length - 1; i >= 0; i--)
            {
                for(int j = 0; j < gameView.FoundationView.Cards[i].Count; j++)
                {
                    var card = gameView.FoundationView.Cards[i][j];
                    card.transform.DOComplete();
                    card.transform.SetParent(card.TopParent);
                }
            }
            for(int i = 0; i < gameView.FoundationView.Cards.Length; i++)
            {
                for(int j = gameView.FoundationView.Cards[i].Count - 1; j >= 0; j--)
                {
                    var card = gameView.FoundationView.Cards[i][j];
                    card.Interactable = false;
                    Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                    float radMul = UnityEngine.Random.Range(0.2f, 1f);
                    // Radius is the mean of half width and half height scaled by radMul; on
                    // 1920x1080 that mean is 750, so radMul 0.5 gives 375 pixels.
                    float rad = (center.x + center.y) * 0.5f * radMul;
                    var path = GeneratePath(9, center, rad, UnityEngine.Random.Range(0f, Mathf.PI));
                    // count runs across all piles, so with 0.05 per card the 52nd card waits 2.55
                    // seconds.
                    float timeDelay = count * DelayMultiplier;

                    Vector3 rotateVector = new Vector3(UnityEngine.Random.Range(-RotationSpeed, RotationSpeed), UnityEngine.Random.Range(-RotationSpeed, RotationSpeed), UnityEngine.Random.Range(-RotationSpeed, RotationSpeed));
                    // The card first flies to the path start over radMul + 0.1 seconds. It then
                    // loops the closed path forever, taking 0.8 to 1.2 times radMul * 5 seconds
                    // per lap, and rotates by rotateVector on every tween update.
                    card.transform.DOMove(path[0], (radMul + 0.1f) * 1).SetDelay(timeDelay).SetEase(Ease.InCubic).OnComplete(() => {
                        card.transform.DOPath(path, radMul * UnityEngine.Random.Range(0.8f, 1.2f) * 5, PathType.CatmullRom, PathMode.Ignore, 4, Color.red
                    ).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        card.transform.Rotate(rotateVector);
                    }).SetLoops(-1);
                    });
                  
                    count++;
                }
            }
        }
    }
}
