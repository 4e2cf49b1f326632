/*
 * Holds one quality level's shader LOD value and the name of the Unity quality level it maps to,
 * and resolves that name to Unity's level index on request.
 */
using UnityEngine;
using System;
using BelmeZa.Logging;

namespace BelmeZa
{
    /// <summary>
    /// Manage QualitySettings
    /// </summary>
    [System.Serializable]
    public class QualitySettings : ScriptableObject
    {
        public int m_ShaderLOD = 100;
        public string m_UnityQualitySettings = "Good";

        int m_CachedUnityQualitySettings = -1;

        /// <summary>
        /// Finds the name's index in UnityEngine.QualitySettings.names and caches it; a name that
        /// matches nothing returns -1 and is searched again on every call.
        /// </summary>
        public int GetUnityQualitySettings()
        {
            if (m_CachedUnityQualitySettings == -1)
            {
                for (int i = 0; i < UnityEngine.QualitySettings.names.Length; i++)
                {
                    if (UnityEngine.QualitySettings.names[i].CompareTo(m_UnityQualitySettings) == 0)
                    {
                        m_CachedUnityQualitySettings = i;
                        break;
                    }
                }
            }

            return m_CachedUnityQualitySettings;
        }
    }
}
