// Stand-in for the Gamelogic Extensions package's StateMachine: labelled states, each with optional
// start, update and fixed-update handlers.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
    public class StateMachine<TLabel>
    {
        private class State
        {
            public Action onStart;
            public Action onUpdate;
            public Action onFixedUpdate;
        }

        private readonly Dictionary<TLabel, State> states = new Dictionary<TLabel, State>();
        private State currentState;
        private TLabel currentLabel;

        public void AddState(TLabel label, Action onStart = null, Action onUpdate = null, Action onFixedUpdate = null)
        {
            states[label] = new State
            {
                onStart = onStart,
                onUpdate = onUpdate,
                onFixedUpdate = onFixedUpdate
            };
        }

        /// <summary>
        /// Setting the label first, then running the new state's onStart, so a change of state
        /// made inside onStart stands.
        /// </summary>
        public TLabel CurrentState
        {
            get { return currentLabel; }
            set
            {
                State state;
                states.TryGetValue(value, out state);
                currentLabel = value;
                currentState = state;
                if (state != null && state.onStart != null)
                {
                    state.onStart();
                }
            }
        }

        public void Update()
        {
            if (currentState != null && currentState.onUpdate != null)
            {
                currentState.onUpdate();
            }
        }

        public void FixedUpdate()
        {
            if (currentState != null && currentState.onFixedUpdate != null)
            {
                currentState.onFixedUpdate();
            }
        }
    }
}
