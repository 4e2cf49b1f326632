/*
 * Keeps two static lookup tables, GUID to RDataValue and back, filled once from the RDataConfig
 * asset in the static constructor. It also keeps a reference-counted cache of loaded Unity objects
 * keyed by RData. RData equality and hashing go by GUID, so instances with the same GUID share one
 * cache entry. Data's loaders call AddToCache first: true means the caller must load the object
 * and store it with UpdateCacheInstance; false only raises the count. DisposeCache lowers the
 * count and drops the entry at zero.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelmeZa.Logging;
using BelmeZa.Core;
using AllalorTools;
using UnityEngine;

namespace BelmeZa
{
    public class RDataDictionary
    {

        /// <summary>
        /// One cache slot per RData. Loaded turns true only through Update, so a slot can exist
        /// with a null Instance while its load is still running.
        /// </summary>
        public class InstanceCount
        {
            UnityEngine.Object mInstance;
            bool mLoaded;
            /// <summary>
            /// The slot is created for its first caller, so that caller's later Dispose brings the
            /// count to zero.
            /// </summary>
            int mCount = 1; // Avoid one second disposal due to async.

            public UnityEngine.Object Instance { get { return mInstance; } internal set { mInstance = value; } }

            public int Count { get { return mCount; } internal set { mCount = value; } }

            public bool Loaded { get { return mLoaded; } }

            public void Update(UnityEngine.Object aInstance)
            {
                mInstance = aInstance;
                mLoaded = true;
            }
        }

        static TaggedLogger m_Logger = TaggedLogger.Get(typeof(RDataDictionary).ToString());

        /// <summary>
        /// The two tables are always written together, so FindGUID and GetRDataValue invert each
        /// other; the reverse table depends on RDataValue equality.
        /// </summary>
        internal static Dictionary<string, RDataValue> m_RDataDictionary; // Dictionary containing all RData
        internal static Dictionary<RDataValue, string> m_ReversedDictionary; // Dictionary containing all RData
        private static Dictionary<RData, InstanceCount> m_RDataInstances = new Dictionary<RData, InstanceCount>();
        /// <summary>
        /// Read-only wrapper over the same dictionary, so callers see live contents but cannot
        /// change them.
        /// </summary>
        private static AllalorTools.ReadOnlyDictionary<RData, InstanceCount> m_ReadOnlyRDataInstances = new AllalorTools.ReadOnlyDictionary<RData, InstanceCount>(m_RDataInstances);

        static RDataDictionary()
        {
            m_RDataDictionary = new Dictionary<string, RDataValue>(); // Dictionary containing all RData
            m_ReversedDictionary = new Dictionary<RDataValue, string>(); // Dictionary containing all RData
            // The tables allocated above stay empty if LoadDictionary finds no config asset, so
            // lookups return empty values rather than failing.
            if (!m_DictionaryLoaded)
            {
                LoadDictionary();
                m_DictionaryLoaded = true;
            }
        }

        public static bool m_DictionaryValid { get; private set; }
        public static bool m_DictionaryLoaded { get; private set; }
        public static AllalorTools.ReadOnlyDictionary<RData, InstanceCount> ReadOnlyRDataInstances { get { return m_ReadOnlyRDataInstances; } }
        /// <summary>
        /// Update value for existing dictionaries
        /// </summary>
        /// <param name="guid"></param>
        internal static RDataValue GetRDataValue(string guid)
        {
            // An empty or unknown GUID both yield a fresh empty RDataValue, never null, which lets
            // RData read its fields without null checks.
            if (string.IsNullOrEmpty(guid))
            {
                return new RDataValue();
            }
            RDataValue lValue = null;
            if (!m_RDataDictionary.TryGetValue(guid, out lValue))
            {
                lValue = new RDataValue();
            }
            return lValue;
        }
        internal static string FindGUID(RDataValue aValue)
        {
            // Null or unregistered values give an empty GUID, which RData.IsNullOrEmpty treats as
            // not valid.
            if(aValue == null)
            {
                return string.Empty;
            }
            string lGUID = string.Empty;
            if(!m_ReversedDictionary.TryGetValue(aValue, out lGUID))
            {
                lGUID = string.Empty;
            }
            return lGUID;
        }

        public static int GetRDataInstanceCount(RData data)
        {
            // An RData with no cache entry reports zero holders.
            if (m_RDataInstances.ContainsKey(data))
            {
                return m_RDataInstances[data].Count;
            }
            return 0;
        }

        internal static UnityEngine.Object GetRDataInstance(RData data)
        {
            if (m_RDataInstances.ContainsKey(data))
            {
                return m_RDataInstances[data].Instance;
            }
            return null;
        }

        internal static bool IsCacheLoaded(RData data)
        {
            // This becomes true only after UpdateCacheInstance; RData.IsLoaded also requires the
            // stored instance to be non-null.
            return m_RDataInstances.ContainsKey(data) && m_RDataInstances[data].Loaded;
        }

        internal static RDataAddResult DisposeCache(RData data)
        {
            if (m_RDataInstances.ContainsKey(data))
            {
                var lInstanceCount = m_RDataInstances[data];
                // Example: two Load calls leave the count at 2. The first Dispose lowers it to 1
                // and keeps the entry; the second reaches 0, clears the instance and removes the
                // entry.
                if (--lInstanceCount.Count <= 0)  // Avoid race condition && sync issue for multiple calls to load.
                {
                    m_RDataInstances[data].Instance = null;
                    m_RDataInstances.Remove(data);
                }
                return RDataAddResult.None;
            }

            return RDataAddResult.UnknowError;
        }
        internal static bool AddToCache(RData data)
        {
            // Example: the first Load of an RData adds a slot with count 1 and returns true to
            // start loading. A second Load raises the count to 2 and returns false, so Data waits
            // on the first load instead.
            if (m_RDataInstances.ContainsKey(data))
            {
                m_RDataInstances[data].Count += 1;
                return false; // No loading required.
            }

            m_RDataInstances.Add(data, new InstanceCount());
            return true;
        }

        internal static RDataAddResult UpdateCacheInstance(RData data, UnityEngine.Object instance)
        {
            // If every holder disposed the entry before the load finished, the object is not
            // stored and None is returned.
            if (m_RDataInstances.ContainsKey(data))
            {
                m_RDataInstances[data].Update(instance);
                return RDataAddResult.Added;
            }

            return RDataAddResult.None;

        }

        public static RDataAddResult AddValue(string aGUID, RDataValue aValue)
        {


            var lResult = RDataAddResult.Added;
            // Rejects an empty GUID. A value already mapped to a non-empty GUID is left unchanged
            // and gives None. A value mapped to an empty GUID is remapped and gives Modified.
            if (string.IsNullOrEmpty(aGUID))
            {
                m_Logger.LogError("You are trying to add a null GUID to the Dictionary, this is not allowed : " + aValue);
                return RDataAddResult.UnknowError;
            }
            if (m_ReversedDictionary.ContainsKey(aValue))
            {
                if (!string.IsNullOrEmpty(m_ReversedDictionary[aValue]))
                {
                    return RDataAddResult.None;
                }
                else
                {
                    lResult = RDataAddResult.Modified;
                    m_ReversedDictionary.Remove(aValue);
                }
            }

            if (m_RDataDictionary.ContainsKey(aGUID))
            {
                // On a GUID clash the given key is replaced by the value's name followed by its
                // hash code. For example, name "Hero" with hash 1234 becomes "Hero1234".
                aGUID = aValue.name + aValue.GetHashCode();
            }

            m_RDataDictionary.Add(aGUID, aValue); //! Create a new entry in the dictionary.
            m_ReversedDictionary.Add(aValue, aGUID);

            return lResult;
        }

        private static void LoadDictionary()
        {
            m_Logger.Log("[RDataDictionary] Init - Log");
            RDataConfig lRDataConfig = IglooPath.LoadResource<RDataConfig>(IglooPath.RDATA_CONFIG);

            if (lRDataConfig != null)
            {
                m_RDataDictionary = new Dictionary<string, RDataValue>(lRDataConfig.m_RDataConfig.Count);
                m_ReversedDictionary = new Dictionary<RDataValue, string>(lRDataConfig.m_RDataConfig.Count);
                // Entries with an empty GUID are logged and skipped. When a GUID or a value
                // repeats, the first entry wins and the later one is skipped without a log.
                for (int i = 0; i < lRDataConfig.m_RDataConfig.Count; ++i)
                {
                    if (string.IsNullOrEmpty(lRDataConfig.m_RDataConfig[i].m_RDataGUID))
                    {
                        m_Logger.LogError("[RData] An entry value in the RData.asset is null ! : " + lRDataConfig.m_RDataConfig[i].m_Value);
                        continue;
                    }
                    if (!m_RDataDictionary.ContainsKey(lRDataConfig.m_RDataConfig[i].m_RDataGUID) && !m_ReversedDictionary.ContainsKey(lRDataConfig.m_RDataConfig[i].m_Value))
                    {
                        m_RDataDictionary.Add(lRDataConfig.m_RDataConfig[i].m_RDataGUID, lRDataConfig.m_RDataConfig[i].m_Value);
                        m_ReversedDictionary.Add(lRDataConfig.m_RDataConfig[i].m_Value, lRDataConfig.m_RDataConfig[i].m_RDataGUID);
                    }
                }
            }
            else
            {
                // The empty tables from the static constructor remain, so every GUID lookup
                // returns an empty value.
                m_Logger.LogWarning("Unable to load the RData Dictionary, RData in playmode will fail. Use iGloo/RData/Rebuild Dictionary in the editor.");
            }
        }
    }
}
