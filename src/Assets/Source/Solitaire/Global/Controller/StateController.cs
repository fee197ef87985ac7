/*
 * Keeps a set of named State objects, with one current at a time, and switches between them on
 * request. Start calls Init, which loads static data, translates texts, then registers each
 * serialized state, and the first one registered becomes current. States raise events to ask for a
 * named state or for the previous one, and the CurrentStateName setter runs the exit/enter
 * sequence. Escape is forwarded to the current state, and a scene change or destruction disposes
 * and clears every state.
 */
using UnityEngine;

using System.Collections.Generic;
using Solitaire.Global.Model;

namespace Solitaire.Global.Controller
{
    public class StateController : MonoBehaviour
    {
        [SerializeField]
        private State[] SceneStates;

        private string currentStateName;
        protected Dictionary<string, State> allStates = new Dictionary<string, State>();
        private string previousStateName;

        protected void AddState(State s)
        {
            // Dictionary.Add throws on a duplicate Name, so state names must be unique.
            allStates.Add(s.Name, s);
            s.OnGoToState += OnGoToState;
            s.OnGoToPreviousState += OnGoToPreviousState;
            // The first state added becomes current without OnEnter being called.
            if (allStates.Count == 1)
            {
                currentStateName = s.Name;
                s.Active = true;
            }

            s.Init();
        }

        private void OnGoToPreviousState()
        {
            // Only one step of history is kept, so going back twice returns to where you started.
            if (string.IsNullOrEmpty(previousStateName))
                return;

            DebugOut.Log("Previous state: {0}", previousStateName);
            CurrentStateName = previousStateName;
        }

        private void OnGoToState(string StateName)
        {
            CurrentStateName = StateName;
        }

        public string CurrentStateName
        {
            get { return currentStateName; }
            set
            {
                // Unknown names and the already-current name are ignored, so no exit or enter
                // runs.
                if (!allStates.ContainsKey(value) || currentStateName == value)
                    return;

                // For a switch from A to B, the hook runs first, then A.OnExit(B), then
                // B.OnEnter(A).
                StateChanged(allStates[currentStateName], allStates[value]);

                previousStateName = currentStateName;
                currentStateName = value;
                allStates[previousStateName].OnExit(allStates[value]);
                allStates[value].OnEnter(allStates[previousStateName]);
            }
        }

        /// <summary>
        /// Throws if no state is registered or after the states are cleared.
        /// </summary>
        public State CurrentState { get { return allStates[currentStateName]; } }

        protected virtual void StateChanged(State oldState, State newState)
        {
        }

        public virtual void Init()
        {
            // Static data and translations are ready before any state's Init runs.
            StaticModel.Init();
            TextManager.TranslateAllFoundTexts();

            for (int i = 0; i < SceneStates.Length; i++)
                AddState(SceneStates[i]);
        }

        private void Start()
        {
            Init();

            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += activeSceneChanged;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                CurrentState.OnBackPressed();
        }

        private void activeSceneChanged(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene arg1)
        {
            // Unsubscribing first means the cleanup runs once per scene change.
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= activeSceneChanged;
            ClearAllStates();
        }

        protected virtual void ClearAllStates()
        {
            foreach (var state in allStates)
            {
                state.Value.Dispose();
            }
            allStates.Clear();
        }

        private void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= activeSceneChanged;
            ClearAllStates();
        }
    }
}
