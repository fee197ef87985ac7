/*
 * Base Unity component for the states of a state machine: each subclass supplies a Name, and
 * OnEnter and OnExit set the Active flag. A state changes screens only by raising events, to a
 * named state or back to the previous one. Whatever subscribes performs the switch; with no
 * subscriber the request is dropped.
 */
using UnityEngine;
using System;

namespace Solitaire.Global.Controller
{
    public abstract class State : MonoBehaviour, IDisposable
    {
        public delegate void OnGoToStateDelegate(string StateName);
        public delegate void OnGoToPreviousStateDelegate();

        public bool Active { get; set; }

        public abstract string Name { get; }

        public virtual void OnEnter(State oldState)
        {
            this.Active = true;
        }

        public virtual void OnExit(State newState)
        {
            this.Active = false;
        }

        public event OnGoToStateDelegate OnGoToState;

        /// <summary>
        /// Only raises the event; nothing happens here unless a handler was attached to
        /// OnGoToState.
        /// </summary>
        protected void GoToState(string StateName)
        {
            if(this.OnGoToState != null)
                this.OnGoToState(StateName);
        }

        public event OnGoToPreviousStateDelegate OnGoToPreviousState;

        protected void GoToPreviousState()
        {
            if(OnGoToPreviousState != null)
                OnGoToPreviousState();
        }

        public virtual void Init()
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Back press defaults to returning to the previous state; overrides can replace this.
        /// </summary>
        public virtual void OnBackPressed()
        {
            this.GoToPreviousState();
        }
    }
}
