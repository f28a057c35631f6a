// Stand-in for Unity's UnityEngine.Events: UnityAction, UnityEvent. Persistent
// (inspector) calls live in a serialized list so Instantiate remaps their targets; the host adds
// them with AddPersistentListener. They run first, by reflection (private methods too), then the
// runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        // An inspector's fixed argument: an Object, or a string/number/bool kept as text.
        public Object objectArgument;
        public string argument;
        public string argumentType;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // The method is found by name on the target when the event is invoked: one taking the fixed
        // argument when given, else one taking the event's arguments, else one without parameters.
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            var call = new PersistentCall { target = target, methodName = methodName };
            if (argument is Object) call.objectArgument = (Object)argument;
            else if (argument != null)
            {
                call.argument = Convert.ToString(argument, System.Globalization.CultureInfo.InvariantCulture);
                call.argumentType = argument.GetType().AssemblyQualifiedName;
            }
            m_PersistentCalls.Add(call);
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
                object[] pass = args;
                if (call.objectArgument != null) pass = new object[] { call.objectArgument };
                else if (call.argumentType != null)
                {
                    Type t = Type.GetType(call.argumentType);
                    pass = new object[] { t.IsEnum ? Enum.Parse(t, call.argument) : Convert.ChangeType(call.argument, t, System.Globalization.CultureInfo.InvariantCulture) };
                }
                MethodInfo m = Find(call.target.GetType(), call.methodName, pass.Length) ?? Find(call.target.GetType(), call.methodName, 0);
                if (m == null) { Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target.GetType().Name); continue; }
                try { m.Invoke(call.target, m.GetParameters().Length == 0 ? null : pass); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        static MethodInfo Find(Type type, string name, int parameters)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction a in m_Calls.ToArray()) a();
        }
    }
}
