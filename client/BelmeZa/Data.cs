using UnityEngine;
using BelmeZa.Logging;
using System.Collections;
using System;
using Object = UnityEngine.Object;

namespace BelmeZa
{

    /// <summary>
    /// Data class : can be used to load prefab, raw data (sprite, audio, ...) or level
    /// </summary>
    public static class Data
    {
        private static IDataLoader s_DataLoader;
        private static IDataLoader s_TempLoader;

        /// <summary>
        /// Use it to Register a DataLoader class which inherits from IDataLoader
        /// </summary>
        /// <param name="aDataLoaderInstance">IDataLoader inheritance class</param>
        public static void RegisterDataLoader(IDataLoader aDataLoaderInstance)
        {
            if (s_DataLoader == null)
            {
                s_DataLoader = aDataLoaderInstance;
            }
            else
            {
                BelmeZa.Logging.Debug.LogWarning("Data.RegisterDataLoader - A IDataLoader has already been attached to the Data class. Ignoring this new RegisterDataLoader call");
            }
        }

        /// <summary>
        /// Use it to UnRegister a DataLoader class which inherits from IDataLoader
        /// </summary>
        /// <param name="aDataLoaderInstance">IDataLoader inheritance class to UnRegister</param>
        public static void UnRegisterDataLoader(IDataLoader aDataLoaderInstance)
        {
            if (s_DataLoader == aDataLoaderInstance)
            {
                s_DataLoader = null;
            }
            else
            {
                BelmeZa.Logging.Debug.LogWarning("Data.UnRegisterDataLoader - You are trying to UnRegister a DataLoader who is not the current DataLoader.");
            }
        }

        /// <summary>
        /// Use it to Get a resource from your DataLoader inheritance class
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        public static Object GetResources(RData aData)
        {
            if (s_DataLoader == null)
                return GetResources_Default(aData);

            return s_DataLoader.GetResources(aData);
        }

        /// <summary>
        /// Use it to Load a RData from the RData GUID, path or name.
        /// NOTE : Register your RData in the RDataDictionary or use the RData enum and its attribute.
        /// </summary>
        /// <param name="aData"></param>
        public static Coroutine LoadResources(RData aData)
        {
            if (s_DataLoader == null)
                return LoadResources_Default(aData);

            // Special case for the Cache
            if (RDataDictionary.AddToCache(aData))
                return s_DataLoader.GetInstance().StartCoroutineAdvanced(LoadResources_Internal(aData));
            return s_DataLoader.GetInstance().StartCoroutineAdvanced(WaitForRDataLoading(aData));
        }
        public static void AddToCache(RData aData)
        {
            RDataDictionary.AddToCache(aData);
        }

        /// <summary>
        /// Use it to Test the Data availibility
        /// </summary>
        /// <param name="aData">RData to test</param>
        /// <param name="aErrorMessage">Error message if any</param>
        /// <returns></returns>
        public static bool IsAvailable(RData aData, out string aErrorMessage)
        {
            if (s_DataLoader == null)
                return IsAvailable_Default(aData, out aErrorMessage);

            return s_DataLoader.IsAvailable(aData, out aErrorMessage);
        }

        /// <summary>
        /// Use it to Load a Level from the RData GUID, path or name.
        /// NOTE : Register your RData in the RDataDictionary or use the RData enum and its attribute.
        /// </summary>
        /// <param name="aData"></param>
        public static Coroutine LoadLevel(RData aData)
        {
            if (s_DataLoader == null)
                return LoadLevel_Default(aData);

            return s_DataLoader.GetInstance().StartCoroutineAdvanced(s_DataLoader.LoadLevel(aData));
        }

        private static IEnumerator WaitForRDataLoading(RData aData)
        {
            while (!aData.IsLoaded)
                yield return null;
        }

        private static IEnumerator LoadResources_Internal(RData aData)
        {
            Coroutine<Object> Operation = MonoBehaviourExt.StartCoroutine<Object>(s_DataLoader.GetInstance(), s_DataLoader.LoadResources(aData));

            yield return Operation.coroutine;

            switch (RDataDictionary.UpdateCacheInstance(aData, Operation.Value))
            {
                case RDataAddResult.None: break;
                case RDataAddResult.Added: break;
            }
        }

        public static Coroutine LoadResources_Default(RData aData)
        {
            s_TempLoader = s_TempLoader != null ? s_TempLoader : CreateDefaultLoader();
            // Special case for the Cache
            if (RDataDictionary.AddToCache(aData))
                return s_TempLoader.GetInstance().StartCoroutineAdvanced(LoadResources_Internal_Default(aData));
            return s_TempLoader.GetInstance().StartCoroutineAdvanced(WaitForRDataLoading(aData));
        }
        static Object GetResources_Default(RData aData)
        {
            s_TempLoader = s_TempLoader != null ? s_TempLoader : CreateDefaultLoader();

            return s_TempLoader.GetResources(aData);
        }

        private static bool IsAvailable_Default(RData aData, out string aErrorMessage)
        {
            s_TempLoader = s_TempLoader != null ? s_TempLoader : CreateDefaultLoader();
            return s_TempLoader.IsAvailable(aData, out aErrorMessage);
        }

        private static IEnumerator LoadResources_Internal_Default(RData aData)
        {

            Coroutine<Object> operation = MonoBehaviourExt.StartCoroutine<Object>(s_TempLoader.GetInstance(), s_TempLoader.LoadResources(aData));

            yield return operation.coroutine;

            switch (RDataDictionary.UpdateCacheInstance(aData, operation.Value))
            {
                case RDataAddResult.None: break;
                case RDataAddResult.Added: break;
            }
        }

        public static Func<RData,Object> GetObjectInEditor;
        static IDataLoader CreateDefaultLoader()
        {
            var lGameObject = new GameObject("BaseLoader");
            if (Application.isPlaying)
                GameObject.DontDestroyOnLoad(lGameObject);

            lGameObject.hideFlags = HideFlags.HideAndDontSave;
            var lRes = lGameObject.AddComponent<BaseLoader>();
            s_TempLoader = lRes;
            return lRes;
        }

        private static Coroutine LoadLevel_Default(RData aData)
        {
            s_TempLoader = s_TempLoader != null ? s_TempLoader : CreateDefaultLoader();
            return s_TempLoader.GetInstance().StartCoroutineAdvanced(s_TempLoader.LoadLevel(aData));
        }
    }
}
