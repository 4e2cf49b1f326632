using System.Collections;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// What Data hands its work to: the game may register its own loader, else Data makes a BaseLoader.
    /// </summary>
    public interface IDataLoader
    {
        /// <summary>The component the loading coroutines run on.</summary>
        MonoBehaviour GetInstance();

        /// <summary>A routine whose last yielded Object is the loaded asset.</summary>
        IEnumerator LoadResources(RData aData);

        IEnumerator LoadLevel(RData aData);

        Object GetResources(RData aData);

        bool IsAvailable(RData aData, out string aErrorMessage);
    }
}
