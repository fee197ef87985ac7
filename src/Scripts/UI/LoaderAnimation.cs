/*
 * Abstract loader visual that a scene transition can start, stop, pause and resume.
 */
using DG.Tweening;
using Solitaire.Utilities;
using UnityEngine;

namespace Solitaire.Global.View
{
    public abstract class LoaderAnimation : MonoBehaviour
    {
        public abstract void Play();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();
    }
}
