/*
 * Keeps a list of prefab adaptors and answers a prefab lookup by asking each adaptor in turn.
 * Adding the same adaptor twice still leaves only one entry.
 */
using System.Collections.Generic;
using allalor.common.patterns;
using com.garrarel.entitysystem.prefab.adaptor;

namespace com.garrarel.entitysystem.prefab
{
    /// <summary>
    /// Registry of the prefab adaptors: a prefab name is taken when any registered adaptor holds
    /// it.
    /// </summary>
    public class PrefabManager : Singleton<PrefabManager>
    {
        private List<IPrefabAdaptor> adaptors;

        public PrefabManager()
        {
            adaptors = new List<IPrefabAdaptor>();
        }

        public void AddAdaptor(IPrefabAdaptor adaptor)
        {
            // Contains uses the adaptor's equality, so a second add of an equal adaptor is ignored
            // and HasPrefab asks it only once.
            if(!adaptors.Contains(adaptor))
                adaptors.Add(adaptor);
        }

        public void RemoveAdaptor(IPrefabAdaptor adaptor)
        {
            adaptors.Remove(adaptor);
        }

        public bool HasPrefab(string prefabName)
        {
            // Stops at the first adaptor that holds the name; with no adaptors registered, the
            // answer is false.
            foreach(var adaptor in adaptors)
            {
                if(adaptor.HasPrefab(prefabName))
                    return true;
            }

            return false;
        }
    }
}
