/*
 * Serialized asset that lists GUID and RDataValue pairs. RDataDictionary.LoadDictionary reads it
 * once to fill its forward and reverse lookup tables.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
    public class RDataConfig : ScriptableObject
    {
        public List<RDataInfos> m_RDataConfig = new List<RDataInfos>();

        [System.Serializable]
        public class RDataInfos
        {
            public string                                   m_RDataGUID;    //! Per GUID.
            public RDataValue                               m_Value;        //! The RDataValue.
        }
    }
}
