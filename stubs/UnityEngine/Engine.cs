// Stand-in for the engine's player loop. The host calls Engine.Step once per frame with the
// frame's duration, as the engine would run a frame; the rest is what the engine does by itself:
// waking components, running coroutines, cloning and destroying objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static readonly HashSet<string> s_EngineState = new HashSet<string> { "m_GameObject", "m_Awoken", "m_Started", "m_Parent", "m_Children", "m_Components", "m_DontDestroyOnLoad" };

        internal static double s_Time;

        /// <summary>
        /// Runs one frame lasting aSeconds: scene loads finish, Start, Update, coroutines whose
        /// wait is over, then what Destroy was given is destroyed.
        /// </summary>
        public static void Step(float aSeconds)
        {
            Time.frameCount++;
            // Time.deltaTime takes aSeconds unchanged. In Unity, deltaTime is scaled by
            // Time.timeScale and capped by Time.maximumDeltaTime.
            Time.deltaTime = aSeconds;
            s_Time += aSeconds;

            // Every pending operation finishes at the next Step, whatever it stands for. In Unity,
            // an asynchronous scene load finishes only when its background work is done, which can
            // take several frames.
            foreach (var operation in s_Operations.ToArray())
            {
                s_Operations.Remove(operation);
                operation.m_OnDone();
            }

            var behaviours = s_Behaviours.ToArray();
            foreach (var behaviour in behaviours)
            {
                if (Runs(behaviour) && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    Call(behaviour, "Start");
                }
            }
            // A frame step calls only Start and Update on behaviours. Unity also calls FixedUpdate
            // and LateUpdate, so a behaviour here never gets those.
            foreach (var behaviour in behaviours)
                if (Runs(behaviour) && behaviour.m_Started)
                    Call(behaviour, "Update");

            foreach (var coroutine in s_Coroutines.ToArray())
                if (coroutine.IsReady)
                    Advance(coroutine);

            while (s_DestroyQueue.Count > 0)
            {
                var obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                if (Object.IsAlive(obj))
                    DestroyNow(obj);
            }
        }

        static bool Runs(MonoBehaviour aBehaviour)
        {
            return Object.IsAlive(aBehaviour) && aBehaviour.m_Awoken && aBehaviour.enabled && aBehaviour.gameObject.activeInHierarchy;
        }

        internal static void Register(GameObject aObject) { s_GameObjects.Add(aObject); }

        internal static void Register(MonoBehaviour aBehaviour) { s_Behaviours.Add(aBehaviour); }

        /// <summary>Runs the parameterless method of that name, private too, the most derived one.</summary>
        internal static void Call(object aTarget, string aName)
        {
            // Out of play mode only [ExecuteInEditMode] behaviours get their callbacks.
            if (aTarget is MonoBehaviour && !Application.isPlaying && !aTarget.GetType().IsDefined(typeof(ExecuteInEditMode), true))
                return;
            var method = FindMethod(aTarget.GetType(), aName, 0);
            if (method == null)
                return;
            try
            {
                method.Invoke(aTarget, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMethod(Type aType, string aName, int aParameterCount)
        {
            var key = aType.AssemblyQualifiedName + "|" + aName + "|" + aParameterCount;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
                return found;
            for (var type = aType; found == null && type != null && type.Assembly != typeof(Engine).Assembly; type = type.BaseType)
                foreach (var method in type.GetMethods(Declared))
                    if (method.Name == aName && method.GetParameters().Length == aParameterCount)
                        found = method;
            return s_Methods[key] = found;
        }

        internal static void Wake(MonoBehaviour aBehaviour)
        {
            if (!aBehaviour.m_Awoken)
            {
                aBehaviour.m_Awoken = true;
                Call(aBehaviour, "Awake");
            }
            if (Object.IsAlive(aBehaviour) && aBehaviour.enabled && aBehaviour.gameObject.activeInHierarchy)
                Call(aBehaviour, "OnEnable");
        }

        /// <summary>An object and the children that follow it went on (wake them) or off.</summary>
        internal static void ActivationChanged(GameObject aObject, bool aActive)
        {
            foreach (var component in aObject.m_Components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (!Object.IsAlive(behaviour))
                    continue;
                if (aActive)
                    Wake(behaviour);
                else
                {
                    if (behaviour.m_Awoken && behaviour.enabled)
                        Call(behaviour, "OnDisable");
                    StopCoroutines(behaviour);
                }
            }
            foreach (var child in aObject.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf)
                    ActivationChanged(child.gameObject, aActive);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            var coroutine = new Coroutine(aOwner, aRoutine);
            s_Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour aOwner, string aMethodName, object[] aArguments)
        {
            var method = FindMethod(aOwner.GetType(), aMethodName, aArguments.Length);
            return StartCoroutine(aOwner, (IEnumerator)method.Invoke(aOwner, aArguments));
        }

        /// <summary>Runs a coroutine up to its next wait; one that yields a finished coroutine goes on at once.</summary>
        static void Advance(Coroutine aCoroutine)
        {
            while (!aCoroutine.m_Done)
            {
                bool more;
                try
                {
                    more = aCoroutine.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (aCoroutine.m_Done)
                    return;
                if (!more)
                {
                    Finish(aCoroutine);
                    return;
                }
                var wait = aCoroutine.m_Routine.Current;
                var inner = wait as Coroutine;
                if (inner != null && inner.m_Done)
                    continue;
                aCoroutine.m_Wait = wait;
                aCoroutine.m_Frame = Time.frameCount;
                if (inner != null)
                    inner.m_Waiters.Add(aCoroutine);
                var seconds = wait as WaitForSeconds;
                if (seconds != null)
                    aCoroutine.m_Until = s_Time + seconds.m_Seconds;
                return;
            }
        }

        /// <summary>A coroutine ended: those waiting on it go on in the same frame.</summary>
        static void Finish(Coroutine aCoroutine)
        {
            aCoroutine.m_Done = true;
            s_Coroutines.Remove(aCoroutine);
            foreach (var waiter in aCoroutine.m_Waiters)
                Advance(waiter);
        }

        internal static void StopCoroutines(MonoBehaviour aOwner)
        {
            foreach (var coroutine in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(coroutine.m_Owner, aOwner))
                {
                    coroutine.m_Done = true;
                    s_Coroutines.Remove(coroutine);
                }
            }
        }

        internal static AsyncOperation StartOperation(Action aOnDone)
        {
            var operation = new AsyncOperation { m_OnDone = aOnDone };
            s_Operations.Add(operation);
            return operation;
        }

        /// <summary>Loading a scene destroys every root object not kept by DontDestroyOnLoad.</summary>
        internal static void UnloadScene()
        {
            foreach (var obj in s_GameObjects.ToArray())
                if (Object.IsAlive(obj) && (object)obj.transform.m_Parent == null && !obj.m_DontDestroyOnLoad)
                    DestroyNow(obj);
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object aObject)
        {
            if (!s_DestroyQueue.Contains(aObject))
                s_DestroyQueue.Add(aObject);
        }

        internal static void DestroyNow(Object aObject)
        {
            var go = aObject as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                    ActivationChanged(go, false);
                go.m_ActiveSelf = false;
                foreach (var child in go.transform.m_Children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (var part in go.m_Components.ToArray())
                    if (!(part is Transform))
                        DestroyComponent(part);
                var parent = go.transform.m_Parent;
                if ((object)parent != null)
                    parent.m_Children.Remove(go.transform);
                go.transform.m_Destroyed = true;
                go.m_Destroyed = true;
                s_GameObjects.Remove(go);
                return;
            }
            var component = aObject as Component;
            if (component != null)
                DestroyComponent(component);
            else
                aObject.m_Destroyed = true;
        }

        static void DestroyComponent(Component aComponent)
        {
            var behaviour = aComponent as MonoBehaviour;
            if (behaviour != null)
            {
                if (behaviour.m_Awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    Call(behaviour, "OnDisable");
                StopCoroutines(behaviour);
                if (behaviour.m_Awoken)
                    Call(behaviour, "OnDestroy");
                s_Behaviours.Remove(behaviour);
            }
            aComponent.gameObject.m_Components.Remove(aComponent);
            aComponent.m_Destroyed = true;
        }

        // ---- cloning ----

        /// <summary>
        /// Instantiate: a GameObject is copied with its components and children, another object
        /// alone. The engine's own fields are copied (arrays as copies), references into the
        /// copied objects point to the copies. The copy wakes when it is active.
        /// </summary>
        internal static Object Clone(Object aOriginal)
        {
            var map = new Dictionary<Object, Object>();
            var go = aOriginal as GameObject;
            Object root;
            if (go != null)
                root = CloneTree(go, map);
            else
                map[aOriginal] = root = (Object)Activator.CreateInstance(aOriginal.GetType(), true);
            foreach (var pair in map)
                CopyFields(pair.Key, pair.Value, map);
            root.name = aOriginal.name + "(Clone)";
            if (go != null && go.activeInHierarchy)
                ActivationChanged((GameObject)root, true);
            return root;
        }

        static GameObject CloneTree(GameObject aSource, Dictionary<Object, Object> aMap)
        {
            var copy = new GameObject(aSource.name);
            aMap[aSource] = copy;
            aMap[aSource.transform] = copy.transform;
            foreach (var component in aSource.m_Components)
            {
                if (component is Transform || !Object.IsAlive(component))
                    continue;
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.m_GameObject = copy;
                copy.m_Components.Add(clone);
                aMap[component] = clone;
                if (clone is MonoBehaviour)
                    Register((MonoBehaviour)clone);
            }
            foreach (var child in aSource.transform.m_Children)
            {
                var childCopy = CloneTree(child.gameObject, aMap);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object aSource, object aCopy, Dictionary<Object, Object> aMap)
        {
            // Only fields declared by types in the engine's own assembly are copied, so fields of
            // script classes from other assemblies keep the values the clone's constructor gave
            // them. Unity's Instantiate also copies a script's serialized fields, both public ones
            // and those marked SerializeField.
            for (var type = aSource.GetType(); type != typeof(Object) && type != typeof(object); type = type.BaseType)
                if (type.Assembly == typeof(Engine).Assembly)
                    foreach (var field in type.GetFields(Declared))
                        if (!s_EngineState.Contains(field.Name))
                            field.SetValue(aCopy, Copy(field.GetValue(aSource), aMap));
        }

        static object Copy(object aValue, Dictionary<Object, Object> aMap)
        {
            if (aValue == null)
                return null;
            var obj = aValue as Object;
            if (obj != null)
            {
                Object copy;
                return aMap.TryGetValue(obj, out copy) ? copy : obj;
            }
            var type = aValue.GetType();
            if (type.IsArray)
            {
                var array = (Array)((Array)aValue).Clone();
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Copy(array.GetValue(i), aMap), i);
                return array;
            }
            return aValue;
        }
    }
}
