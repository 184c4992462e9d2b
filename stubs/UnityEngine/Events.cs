// Stand-in for Unity's UnityEngine.Events (UnityEvent): the persistent (prefab-wired) calls, found by name through reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // One call as the inspector stores it: target, method name, and the fixed argument (null: none).
        // Serializable, so that Instantiate copies it with the target pointing into the copy.
        [Serializable]
        private class PersistentCall
        {
            public object target;
            public string methodName;
            public object argument;
        }

        private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        // Stand-in only: adds a call as the inspector's list would hold it (what the views loader uses).
        // The method is found by name on the target's type (private too). With an argument, a one-parameter
        // method gets it converted to its parameter type; without one, a method taking the event's own
        // arguments (UnityEvent<T>) gets them, else a parameterless one is called.
        public void AddPersistentListener(object target, string methodName, object argument = null)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (FindMethods(target, methodName).Count == 0)
            {
                throw new ArgumentException("No method " + methodName + " on " + target.GetType().Name);
            }
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target is Object unityObject && unityObject == null)
                {
                    continue;
                }
                InvokeCall(call, eventArgs);
            }
        }

        private static List<MethodInfo> FindMethods(object target, string methodName)
        {
            var found = new List<MethodInfo>();
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(AnyMethod | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == methodName && !method.IsGenericMethodDefinition)
                    {
                        found.Add(method);
                    }
                }
            }
            return found;
        }

        private static void InvokeCall(PersistentCall call, object[] eventArgs)
        {
            List<MethodInfo> methods = FindMethods(call.target, call.methodName);
            MethodInfo chosen = null;
            object[] args = null;
            if (call.argument != null)
            {
                chosen = methods.Find(m => m.GetParameters().Length == 1);
                if (chosen != null)
                {
                    args = new[] { ConvertArgument(call.argument, chosen.GetParameters()[0].ParameterType) };
                }
            }
            if (chosen == null && eventArgs.Length > 0)
            {
                chosen = methods.Find(m => Accepts(m.GetParameters(), eventArgs));
                args = eventArgs;
            }
            if (chosen == null)
            {
                chosen = methods.Find(m => m.GetParameters().Length == 0);
                args = new object[0];
            }
            if (chosen == null)
            {
                // A one-parameter method with no argument set: Unity passes the argument's default.
                chosen = methods.Find(m => m.GetParameters().Length == 1);
                if (chosen == null)
                {
                    throw new InvalidOperationException("No matching overload of " + call.methodName + " on " + call.target.GetType().Name);
                }
                Type parameterType = chosen.GetParameters()[0].ParameterType;
                args = new[] { parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null };
            }
            try
            {
                chosen.Invoke(chosen.IsStatic ? null : call.target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] eventArgs)
        {
            if (parameters.Length != eventArgs.Length)
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (eventArgs[i] == null ? type.IsValueType : !type.IsInstanceOfType(eventArgs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static object ConvertArgument(object argument, Type type)
        {
            if (type.IsInstanceOfType(argument))
            {
                return argument;
            }
            if (type.IsEnum)
            {
                return argument is string name ? Enum.Parse(type, name) : Enum.ToObject(type, argument);
            }
            return Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent(new object[0]);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
        }
    }
}
