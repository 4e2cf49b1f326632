// Stand-in for the engine's UnityEngine.Object: a named engine object; once destroyed it compares
// equal to null and converts to false. Instantiate clones, Destroy waits for the end of the frame.
namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() { return m_Name; }

        internal virtual void SetName(string aName) { m_Name = aName; }

        internal static bool IsAlive(Object aObject) { return (object)aObject != null && !aObject.m_Destroyed; }

        /// <summary>
        /// Clones a GameObject with its components and children (references inside the copy point
        /// into the copy), or any other object; the copy's name ends in "(Clone)".
        /// </summary>
        public static Object Instantiate(Object original)
        {
            return Engine.Clone(original);
        }

        /// <summary>Destroys the object at the end of the current frame step.</summary>
        public static void Destroy(Object obj)
        {
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj))
                Engine.DestroyNow(obj);
        }

        /// <summary>Keeps the root GameObject when a scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).m_DontDestroyOnLoad = true;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return IsAlive(exists); }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (Object)other;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }
}
