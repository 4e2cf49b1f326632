using UnityEngine;
using BelmeZa.Logging;
using System;
using AllalorTools;
using System.IO;
using BelmeZa.CommonInterface.RData;

namespace BelmeZa
{
    /// <summary>
    /// Structure used by iGloo to handle references of his content (local or from Eclipse)
    /// </summary>
    [Serializable]
    public class RData : IRData, IEquatable<RData>, OptimizedSerialization.IOptzSerializable
    {

        [SerializeField]
        string RDataGUID; //! The Guid of this Rdata.

        public bool m_ShouldBeLoadedAsync;

        Type m_CalculatedType;

        string m_IsAvailableErrorMessage;

        public RData()
        {
            // GUID stays empty; the GUID getter later tries to resolve it from the held value.
            RDataGUID = string.Empty;
        }

        public RData(string guid)
        {
            RDataGUID = guid;
            // The value is looked up at once so that path, name and type are ready right after
            // construction.
            m_Data = RDataDictionary.GetRDataValue(RDataGUID);
        }

        public RData(string aPath, string aName, Type aType) : this(aPath, aName, aType.AssemblyQualifiedName)
        {
        }

        public RData(string aPath, string aName, string aType) : this(aPath, aName, aType, default(RDataValueType))
        {
        }

        public RData(string aPath, string aName, Type aType, RDataValueType aRDataType) : this(aPath, aName, aType.AssemblyQualifiedName, aRDataType)
        {
        }

        public RData(string aPath, string aName, string aType, RDataValueType aRDataType)
        {
            m_Data = new RDataValue(aPath, aName, aType, aRDataType);
            // The GUID is resolved from path, name and type. It may stay empty if the dictionary
            // has no match, and is retried lazily by GUID.
            RDataGUID = RDataDictionary.FindGUID(m_Data);
        }

        static TaggedLogger m_Logger = TaggedLogger.Get(typeof(RData).ToString());

        RDataValue Data
        {
            get
            {
                // Outside the editor, a non-empty value is kept once found. The dictionary is only
                // queried again while the cached value is null or empty.
                if (!Application.isEditor)
                {
                    if (RDataValue.IsNullOrEmpty(m_Data))   // Try to update the value to get some data.
                    {
                        m_Data = RDataDictionary.GetRDataValue(RDataGUID);
                    }
                }
                else
                {
                    // In the editor the dictionary is re-read on every access so that edits show
                    // up. The last known value, or an empty one, is kept when the lookup fails.
                    var lValue = RDataDictionary.GetRDataValue(RDataGUID);
                    if (!RDataValue.IsNullOrEmpty(lValue))
                        m_Data = lValue;
                    else if (m_Data == null)
                        m_Data = new RDataValue();
                }

                return m_Data;
            }
        }

        RDataValue m_Data;

        public string path { get { return Data.path; } }

        public string name { get { return Data.name; } }

        /// <summary>
        /// The RData GUID. If this RData instance was not created with the GUID directly, it will be calculated from the Path and name.
        /// Note : The RDataDictionary contains these GUID which should be in sync with the Eclipse DataBase. 
        /// </summary>
        public string GUID { get {
                // Reads the m_Data field rather than the Data property, which itself looks up by
                // RDataGUID.
                if (string.IsNullOrEmpty(RDataGUID))
                {
                    RDataGUID = RDataDictionary.FindGUID(m_Data);
                }

                return RDataGUID;
            } }

        /// <summary>
        /// Is this RData loaded.
        /// </summary>
        public bool IsLoaded { get { return RDataDictionary.IsCacheLoaded(this) && RDataDictionary.GetRDataInstance(this) != null; } }
        /// <summary>
        /// Is this RData Available in the Dictionary cache relative to the LoaderDelegate.
        /// </summary>
        public bool IsAvailable { get { return BelmeZa.Data.IsAvailable(this, out m_IsAvailableErrorMessage); } }

        /// <summary>
        /// The RData Type. After a first call it will be cached.
        /// </summary>
        public Type type { get { return m_CalculatedType ?? (m_CalculatedType = Type.GetType(Data.type)); } }

        /// <summary>
        /// The RData Type name in string.
        /// </summary>
        public string TypeName { get { return Data.GetCompactTypeName(null); } }

        /// <summary>
        /// The Object in the cache Dictionary, according to the RData.
        /// </summary>
        public UnityEngine.Object target
        {
            get
            {
                // IsAvailable also refreshes m_IsAvailableErrorMessage, which the error branch
                // below logs.
                if (IsAvailable)
                {
                    if (string.IsNullOrEmpty(GUID))
                    {
                        m_Logger.LogWarning(this + " - the GUID of the requested target is null, test your RData with RData.IsNullOrEmpty before invoking .target or verify your RData values");
                    }

                    var lRes = RDataDictionary.GetRDataInstance(this);

                    if (lRes == null)
                    {
                        if (m_ShouldBeLoadedAsync)
                            m_Logger.LogWarning("Your target " + this + " is not cached but has flag ShouldBeLoadedAsync activate");

                        // Scene and plain Object references go through the editor hook when one is
                        // set. All other types load from Resources.
                        if (type.FullName == "UnityEditor.SceneAsset" || type.FullName == "UnityEngine.Object" || type.FullName == "UnityEngine.SceneAsset")
                        {
                            return BelmeZa.Data.GetObjectInEditor != null ? BelmeZa.Data.GetObjectInEditor(this) : BelmeZa.Data.GetResources(this);
                        }

                        return BelmeZa.Data.GetResources(this);

                    }
                    else
                    {
                        return lRes;
                    }
                }
                else
                {
                    m_Logger.LogError(this.m_IsAvailableErrorMessage);
                }
                return null;
            }
        }

        /// <summary>
        /// Starts the loading coroutine.
        /// 
        /// NOTE : Not valid for the scene RData
        /// </summary>
        /// <returns>The load.</returns>
        public UnityEngine.Coroutine Load()
        {
            if (IsAvailable)
            {
                // An available RData with an empty GUID returns null without logging.
                if (!string.IsNullOrEmpty(GUID))
                {
                    return BelmeZa.Data.LoadResources(this);
                }
            }
            else
            {
                m_Logger.LogError(this.m_IsAvailableErrorMessage);
            }
            return null;
        }

        public void AddToCache()
        {
            BelmeZa.Data.AddToCache(this);
        }

        /// <summary>
        /// Properly dispose the held data. Must be called for avoiding Unity instance leaks.
        /// </summary>
        public void Dispose()
        {
            RDataDictionary.DisposeCache(this);
        }

        [Obsolete("1.3.14-Old method use for the multisprite, use new RData(string aPath, string aName, string aType).")]
        public static RData FromPath(string aPath, Type aType)
        {
            // Example: "Assets/Resources/UI/Icons/star.png" gives folder "UI/Icons" and name
            // "star". A path without "Resources" is split as is. aPath needs at least one
            // non-empty segment, or the index below is -1.
            int index = aPath.IndexOf("Resources");
            aPath = index != -1 ? aPath.Substring(index + "Resources/".Length) : aPath;
            string[] lFolders = aPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            int lLenght = lFolders.Length - 1;
            string lName = Path.GetFileNameWithoutExtension(lFolders[lLenght]);
            string lFolder = string.Join("/", lFolders, 0, lLenght);
            return new RData(lFolder, lName, aType);
        }

        public bool Equals(RData aOther)
        {
            // Equality depends on the GUID only. Two instances with different path or name but the
            // same GUID compare equal.
            return aOther != null && GUID == aOther.GUID;
        }

        public override string ToString()
        {
            return string.Format("[RData: path={0}, name={1}, type={2}, guid={3}]", path, name, type, GUID);
        }

        public override bool Equals(object aObject)
        {
            return aObject is RData && Equals(aObject as RData);
        }

        public override int GetHashCode()
        {
            // Kept consistent with Equals by hashing the same GUID.
            return GUID.GetHashCode();
        }

        public static bool operator ==(RData a, RData b)
        {
            // Casting to object avoids calling this operator recursively. Two nulls are equal.
            if ((object)a != null)
            {
                return a.Equals(b);
            }
            if ((object)b != null)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(RData a, RData b)
        {
            if ((object)a != null)
            {
                return !a.Equals(b);
            }
            if ((object)b != null)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Helpers for a GUID != null, invalid case take into account a null path.
        /// Note that if you create a RData with ctor (null, null, null) it will be the only non valid RData, others will use the most common state.
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(IRData aData)
        {
            // Path is not required here, so data with an empty path still counts as set.
            return aData == null || string.IsNullOrEmpty(aData.GUID) || string.IsNullOrEmpty(aData.name); // For the level, path can be null...
        }
        /// <summary>
        /// Helpers Check the data validity.
        /// Validity -> path, name valid.
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        public static bool ContainsData(RData aData)
        {
            // Stricter than IsNullOrEmpty: it also needs a non-empty path and a type that
            // resolves.
            return aData != null && !string.IsNullOrEmpty(aData.path) && !string.IsNullOrEmpty(aData.name) && aData.type != null;
        }
        /// <summary>
        /// Helpers if the type is null try to find it.
        /// </summary>
        public bool TypeExists(string aType = null)
        {
            aType = aType ?? Data.type;
            // Overwrites the cached type even when the lookup fails. A null result makes the type
            // getter retry later.
            m_CalculatedType = Type.GetType(aType);
            return m_CalculatedType != null;
        }

        public string ResourcesName
        {
            get
            {
                // Example: path "UI/Icons" and name "star" give "UI/Icons/star". An empty path
                // gives just "star".
                if (!string.IsNullOrEmpty(path))
                    return path + "/" + name;
                return name;
            }
        }

        public RDataValueType RDataValueType
        {
            get { return Data.dataType; }
        }

        public string AssetBundleName
        {
            get { return name; }
        }

        OptimizedSerialization.IOptzSerializable OptimizedSerialization.IOptzSerializable.ReadBinary(BinaryReader aInput, int aVersion)
        {
            // The read order must match WriteBinary: the GUID first, then the value. aVersion is
            // not checked.
            OptimizedSerialization.OptzSerializer<string>.Read(aInput, out RDataGUID);
            OptimizedSerialization.OptzSerializerClass<RDataValue>.Read(aInput, out m_Data);
            return this;
        }
        void OptimizedSerialization.IOptzSerializable.WriteBinary(BinaryWriter aOutput)
        {
            OptimizedSerialization.OptzSerializer<string>.Write(aOutput, RDataGUID);
            // Writes through the Data property, so the editor saves the value as freshly read from
            // the dictionary.
            OptimizedSerialization.OptzSerializerClass<RDataValue>.Write(aOutput, Data);
        }

        public int CurVersion { get { return 0; } }


    }

    [Serializable]
    public class RDataAndEnum<T>
    {
        public RData m_RData;
        public T m_Enum;
    }
}
