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
            var operation = Resources.Load(aData.ResourcesName, aData.type);
            if (operation == null && Data.GetObjectInEditor != null)
            {
                operation = Data.GetObjectInEditor(aData);
            }
            yield return operation;

        }
        public IEnumerator LoadLevel(RData aData)
        {
            var operation = SceneManager.LoadSceneAsync(aData.name);
            yield return operation;
        }

        public Object GetResources(RData aData)
        {
            Object operation = null;

            operation = Resources.Load(aData.ResourcesName, aData.type);

            return operation;
        }
        public bool IsAvailable(RData aData, out string aErrorMessage)
        {
            var lRes = !RData.IsNullOrEmpty(aData);
            aErrorMessage = lRes ? null : string.Format("RData {0} : GUID or name isn't defined.", aData);
            return lRes;
        }
    }
}
