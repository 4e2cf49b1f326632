// Stand-in for the engine's Resources and SceneManager: assets come from a table the host fills
// (what a build would ship under Resources/), and any scene name loads an empty scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>
        /// For the host: puts an asset at a path (no extension), replacing one there. Assets are
        /// not part of a scene, so loading a scene keeps a GameObject put here.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            s_Assets[path] = asset;
            if (asset is GameObject)
                Object.DontDestroyOnLoad(asset);
        }

        /// <summary>The live asset at that path if it is a systemTypeInstance, else null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            return s_Assets.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
    }

    /// <summary>Stand-in for the engine's ScriptableObject: a data object outside any GameObject.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_Active;

        public static Scene GetActiveScene() { return s_Active; }

        /// <summary>
        /// In the next frame step the scene replaces the current one: root objects not kept by
        /// DontDestroyOnLoad are destroyed, and the operation is done.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.StartOperation(() =>
            {
                Engine.UnloadScene();
                s_Active = new Scene { name = sceneName };
            });
        }
    }
}
