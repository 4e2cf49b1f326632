using UnityEngine;
using BelmeZa.Extension.Unity;
using BelmeZa.Logging;

namespace BelmeZa
{
    /// <summary>
    /// Change the shader used according to the device quality settings
    /// </summary>
    internal class ShaderQuality : UnityBehaviour
    {
        void Start()
        {
            // The event fires only on later changes, so the current quality is applied here first.
            QualityManager_OnQualityChange(MonoSingleton<QualityManager>.Instance.CurrentQuality, MonoSingleton<QualityManager>.Instance.m_QualitySettings[MonoSingleton<QualityManager>.Instance.CurrentQuality]);
            QualityManager.OnQualityChange += QualityManager_OnQualityChange;
        }

        protected new void OnDestroy()
        {
            base.OnDestroy();
            QualityManager.OnQualityChange -= QualityManager_OnQualityChange;
        }

        void QualityManager_OnQualityChange(int a_NewQuality, QualitySettings a_NewQualitySettings)
        {
            // maximumLOD is set on the shader itself, so it affects every material that uses this
            // shader. The shared material is read, so no per-renderer copy is made.
            GetComponent<Renderer>().sharedMaterial.shader.maximumLOD = a_NewQualitySettings.m_ShaderLOD;
        }
    }
}
