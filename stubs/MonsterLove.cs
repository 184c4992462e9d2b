// Stand-in for MonsterLove.StateMachine (StateMachine<T>, StateTransition, the StateMachineRunner): states are the component's methods named <State>_Enter / _Exit / _Finally / _Update / _FixedUpdate / _LateUpdate, as the library finds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public enum StateTransition
    {
        Safe,
        Overwrite
    }

    public interface IStateMachine
    {
        MonoBehaviour Component { get; }
        bool IsInTransition { get; }
        void CallUpdate();
        void CallFixedUpdate();
        void CallLateUpdate();
    }

    // Added to the component's GameObject by Initialize: calls the current state's Update / FixedUpdate / LateUpdate
    // of each machine (not while a transition runs, nor while the component is disabled) and runs the state coroutines.
    public class StateMachineRunner : MonoBehaviour
    {
        private readonly List<IStateMachine> stateMachineList = new List<IStateMachine>();

        public StateMachine<T> Initialize<T>(MonoBehaviour component) where T : struct, Enum
        {
            StateMachine<T> fsm = new StateMachine<T>(this, component);
            stateMachineList.Add(fsm);
            return fsm;
        }

        private bool Runs(IStateMachine fsm)
        {
            return !fsm.IsInTransition && fsm.Component != null && fsm.Component.enabled;
        }

        private void FixedUpdate()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (Runs(fsm))
                {
                    fsm.CallFixedUpdate();
                }
            }
        }

        private void Update()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (Runs(fsm))
                {
                    fsm.CallUpdate();
                }
            }
        }

        private void LateUpdate()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (Runs(fsm))
                {
                    fsm.CallLateUpdate();
                }
            }
        }
    }

    public class StateMachine<T> : IStateMachine where T : struct, Enum
    {
        private class StateMapping
        {
            public T state;
            public bool hasEnterRoutine;
            public Action EnterCall = () => { };
            public Func<IEnumerator> EnterRoutine = () => null;
            public bool hasExitRoutine;
            public Action ExitCall = () => { };
            public Func<IEnumerator> ExitRoutine = () => null;
            public Action Finally = () => { };
            public Action Update = () => { };
            public Action FixedUpdate = () => { };
            public Action LateUpdate = () => { };
        }

        private readonly StateMachineRunner engine;
        private readonly MonoBehaviour component;
        private readonly Dictionary<T, StateMapping> stateLookup = new Dictionary<T, StateMapping>();

        private StateMapping currentState;
        private StateMapping destinationState;
        private bool isInTransition;
        private IEnumerator currentTransition;
        private IEnumerator exitRoutine;
        private IEnumerator enterRoutine;
        private IEnumerator queuedChange;
        private int transitionVersion;

        public StateMachine(StateMachineRunner engine, MonoBehaviour component)
        {
            this.engine = engine;
            this.component = component;

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (!stateLookup.ContainsKey(value))
                {
                    stateLookup[value] = new StateMapping { state = value };
                }
            }

            // The component's own methods first, then its base classes' (a derived class's method wins).
            HashSet<string> seen = new HashSet<string>();
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MethodInfo method in methods)
                {
                    if (method.GetParameters().Length != 0 || method.IsDefined(typeof(CompilerGeneratedAttribute), true) || !seen.Add(method.Name))
                    {
                        continue;
                    }
                    int separator = method.Name.IndexOf('_');
                    if (separator <= 0)
                    {
                        continue;
                    }
                    T key;
                    string stateName = method.Name.Substring(0, separator);
                    if (Array.IndexOf(Enum.GetNames(typeof(T)), stateName) < 0 || !Enum.TryParse(stateName, out key))
                    {
                        continue;
                    }
                    Bind(stateLookup[key], method.Name.Substring(separator + 1), method);
                }
            }
        }

        private void Bind(StateMapping target, string kind, MethodInfo method)
        {
            bool routine = method.ReturnType == typeof(IEnumerator);
            if (!routine && method.ReturnType != typeof(void))
            {
                return;
            }
            Action call = routine ? null : (Action)Delegate.CreateDelegate(typeof(Action), component, method);
            Func<IEnumerator> start = routine ? (Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), component, method) : null;
            switch (kind)
            {
                case "Enter":
                    target.hasEnterRoutine = routine;
                    if (routine)
                    {
                        target.EnterRoutine = start;
                    }
                    else
                    {
                        target.EnterCall = call;
                    }
                    break;
                case "Exit":
                    target.hasExitRoutine = routine;
                    if (routine)
                    {
                        target.ExitRoutine = start;
                    }
                    else
                    {
                        target.ExitCall = call;
                    }
                    break;
                case "Finally":
                    target.Finally = call ?? target.Finally;
                    break;
                case "Update":
                    target.Update = call ?? target.Update;
                    break;
                case "FixedUpdate":
                    target.FixedUpdate = call ?? target.FixedUpdate;
                    break;
                case "LateUpdate":
                    target.LateUpdate = call ?? target.LateUpdate;
                    break;
            }
        }

        public static StateMachine<T> Initialize(MonoBehaviour component)
        {
            StateMachineRunner engine = component.GetComponent<StateMachineRunner>();
            if (engine == null)
            {
                engine = component.gameObject.AddComponent<StateMachineRunner>();
            }
            return engine.Initialize<T>(component);
        }

        public MonoBehaviour Component { get { return component; } }
        public bool IsInTransition { get { return isInTransition; } }
        public T State { get { return currentState == null ? default(T) : currentState.state; } }

        public void ChangeState(T newState)
        {
            ChangeState(newState, StateTransition.Safe);
        }

        // Safe: an Exit coroutine runs to its end before the next state's Enter; Overwrite: running Enter / Exit coroutines are stopped.
        public void ChangeState(T newState, StateTransition transition)
        {
            StateMapping nextState;
            if (!stateLookup.TryGetValue(newState, out nextState))
            {
                throw new Exception("No state with the name " + newState + " can be found. Please make sure you are called the correct type the statemachine was initialized with");
            }
            if (currentState == nextState)
            {
                return;
            }

            if (queuedChange != null)
            {
                engine.StopCoroutine(queuedChange);
                queuedChange = null;
            }

            switch (transition)
            {
                case StateTransition.Safe:
                    if (isInTransition)
                    {
                        if (exitRoutine != null)
                        {
                            // Still leaving the current state: go to the new target instead.
                            destinationState = nextState;
                            return;
                        }
                        if (enterRoutine != null)
                        {
                            // Still entering the last target: change once that ends.
                            queuedChange = WaitForPreviousTransition(nextState);
                            engine.StartCoroutine(queuedChange);
                            return;
                        }
                    }
                    break;
                case StateTransition.Overwrite:
                    if (currentTransition != null)
                    {
                        engine.StopCoroutine(currentTransition);
                    }
                    if (exitRoutine != null)
                    {
                        engine.StopCoroutine(exitRoutine);
                    }
                    if (enterRoutine != null)
                    {
                        engine.StopCoroutine(enterRoutine);
                    }
                    break;
            }

            transitionVersion++;
            exitRoutine = null;
            enterRoutine = null;
            if ((currentState != null && currentState.hasExitRoutine) || nextState.hasEnterRoutine)
            {
                isInTransition = true;
                currentTransition = ChangeToNewStateRoutine(nextState, transition, transitionVersion);
                engine.StartCoroutine(currentTransition);
            }
            else
            {
                // Same-frame change: no coroutine. An Enter that changes state again starts its own transition.
                currentTransition = null;
                isInTransition = false;
                if (currentState != null)
                {
                    currentState.ExitCall();
                    currentState.Finally();
                }
                currentState = nextState;
                currentState.EnterCall();
            }
        }

        // Ends early if a later ChangeState took over (it also stops this coroutine).
        private IEnumerator ChangeToNewStateRoutine(StateMapping newState, StateTransition transition, int version)
        {
            destinationState = newState;
            if (currentState != null)
            {
                if (currentState.hasExitRoutine)
                {
                    exitRoutine = currentState.ExitRoutine();
                    if (exitRoutine != null && transition != StateTransition.Overwrite)
                    {
                        yield return engine.StartCoroutine(exitRoutine);
                        if (version != transitionVersion)
                        {
                            yield break;
                        }
                    }
                    exitRoutine = null;
                }
                else
                {
                    currentState.ExitCall();
                }
                currentState.Finally();
            }

            currentState = destinationState;

            if (currentState.hasEnterRoutine)
            {
                enterRoutine = currentState.EnterRoutine();
                if (enterRoutine != null)
                {
                    yield return engine.StartCoroutine(enterRoutine);
                    if (version != transitionVersion)
                    {
                        yield break;
                    }
                }
                enterRoutine = null;
            }
            else
            {
                currentState.EnterCall();
            }
            isInTransition = false;
        }

        private IEnumerator WaitForPreviousTransition(StateMapping nextState)
        {
            while (isInTransition)
            {
                yield return null;
            }
            queuedChange = null;
            ChangeState(nextState.state);
        }

        void IStateMachine.CallUpdate()
        {
            if (currentState != null)
            {
                currentState.Update();
            }
        }

        void IStateMachine.CallFixedUpdate()
        {
            if (currentState != null)
            {
                currentState.FixedUpdate();
            }
        }

        void IStateMachine.CallLateUpdate()
        {
            if (currentState != null)
            {
                currentState.LateUpdate();
            }
        }
    }
}
