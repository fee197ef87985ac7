/*
 * Game clock giving elapsed time as a total and in parts, with an update event.
 */
using System;

namespace Solitaire.Game.View
{
    public interface ITimer
    {
        event Action<ITimer> OnTimeUpdate;

        float TotalSeconds { get; }

        int Hours { get; }

        int Minutes { get; }

        int Seconds { get; }

        void Play(float step = 1f);
    }
}
