/*
 * Default IDataLoader that Data creates when no loader is registered. It loads objects from
 * Unity's Resources folder by path, name and type, and loads scenes asynchronously by name. When
 * Resources.Load finds nothing, the optional Data.GetObjectInEditor hook gets a second try.
 */
using System.Collections;
using BelmeZa.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BelmeZa
{
    internal class BaseLoader : MonoBehaviour,
        IDataLoader
    {
        static TaggedLogger m_Logger = TaggedLogger.Get(typeof(BaseLoader).ToString());

        public MonoBehaviour GetInstance() { return this; }

        public IEnumerator LoadResources(RData aData)
        {
            var asset = Resources.Load(aData.ResourcesName, aData.type);
            // Only the coroutine path tries the hook; GetResources below calls Resources.Load
            // alone.
            if (asset == null && Data.GetObjectInEditor != null)
            {
                asset = Data.GetObjectInEditor(aData);
            }
            yield return asset;

        }
        public IEnumerator LoadLevel(RData aData)
        {
            yield return SceneManager.LoadSceneAsync(aData.name);
        }

        public Object GetResources(RData aData)
        {
            return Resources.Load(aData.ResourcesName, aData.type);
        }
        public bool IsAvailable(RData aData, out string aErrorMessage)
        {
            var lRes = !RData.IsNullOrEmpty(aData);
            aErrorMessage = lRes ? null : string.Format("RData {0} : GUID or name isn't defined.", aData);
            return lRes;
        }
    }
}
