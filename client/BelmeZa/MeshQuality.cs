/*
 * Keeps one instance of the prefab loaded through m_BaseMesh as a child of this object, and
 * reloads it at start, when SetMesh supplies a new source and whenever QualityManager raises
 * OnQualityChange. Each load ends in Data_OnMeshLoaded, which replaces the child only when the
 * loaded object's name differs from the current child's name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using BelmeZa.Extension.Unity;
using BelmeZa.Logging;

namespace BelmeZa
{
    /// <summary>
    /// Change the model display according to the device quality settings
    /// For low settings display a low poly model with 1 material, and for high settings display a full poly model with 2 materials
    /// </summary>
    internal class MeshQuality : UnityBehaviour
    {
        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(MeshQuality).ToString());
        public RData m_BaseMesh = null;
        private Transform m_CurrentMesh = null;

        void Start()
        {
            QualityManager.OnQualityChange += QualityManager_OnQualityChange;
            this.StartCoroutineAdvanced(UpdateMesh());
        }

        IEnumerator UpdateMesh()
        {
            yield return m_BaseMesh.Load();
            Data_OnMeshLoaded(m_BaseMesh.target);
        }

        protected new void OnDestroy()
        {
            base.OnDestroy();
            m_BaseMesh.Dispose();
            QualityManager.OnQualityChange -= QualityManager_OnQualityChange;
        }

        public void SetMesh(RData a_NewMesh)
        {
            m_BaseMesh.Dispose();
            m_BaseMesh = a_NewMesh;
            this.StartCoroutineAdvanced(UpdateMesh());
        }

        /// <summary>
        /// The same source is released and loaded again; if the result carries the same name as the
        /// current child, that child is kept.
        /// </summary>
        void QualityManager_OnQualityChange(int a_NewQuality, QualitySettings a_NewQualitySettings)
        {
            m_BaseMesh.Dispose();
            this.StartCoroutineAdvanced(UpdateMesh());
        }

        void Data_OnMeshLoaded(UnityEngine.Object a_MeshObject)
        {
            if (a_MeshObject == null)
            {
                m_Logger.LogWarning("Unable to load the RData : " + m_BaseMesh, gameObject);
                return;
            }

            // Names can be compared because the instance is renamed below to drop Unity's
            // "(Clone)" suffix, so reloading the same object leaves the existing child in place.
            if (m_CurrentMesh == null || m_CurrentMesh.name.CompareTo(a_MeshObject.name) != 0)
            {
                if (m_CurrentMesh != null)
                {
                    UnityEngine.Object.Destroy(m_CurrentMesh.gameObject);
                }

                m_CurrentMesh = (UnityEngine.Object.Instantiate(a_MeshObject) as GameObject).transform;
                // These transform values are taken before reparenting, while the instance has no
                // parent, and are reapplied below as local values, so the prefab's own root
                // offset, scale and rotation end up relative to this object.
                var position = m_CurrentMesh.position;
                var scale = m_CurrentMesh.lossyScale;
                var rot = m_CurrentMesh.rotation;
                m_CurrentMesh.name = a_MeshObject.name;

                m_CurrentMesh.ChangeParentExt(transform, true);

                m_CurrentMesh.localPosition = position;
                m_CurrentMesh.localScale = scale;
                m_CurrentMesh.localRotation = rot;
            }
        }
    }
}
