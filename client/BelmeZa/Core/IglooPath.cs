using UnityEngine;

namespace BelmeZa.Core
{
    public static class IglooPath
    {
        /// <summary>Resources path of the RDataConfig (RData.asset) that fills the RData dictionary.</summary>
        public const string RDATA_CONFIG = "iGloo/RData";

        /// <summary>The asset at that Resources path if it is a T, else null.</summary>
        public static T LoadResource<T>(string aPath) where T : Object
        {
            return Resources.Load(aPath, typeof(T)) as T;
        }
    }
}
