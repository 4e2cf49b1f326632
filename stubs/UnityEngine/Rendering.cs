// Stand-in for the engine's rendering objects: meshes, renderers, materials, shaders, textures
// and gizmos keep their settings and references; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering components that only store what they are given; nothing is drawn or computed.
    /// </summary>
    public class Mesh : Object
    {
        public int subMeshCount { get; set; }

        /// <summary>
        /// Always the default Bounds here; Unity's mesh bounds can be set and follow the vertices.
        /// </summary>
        public Bounds bounds { get; }

        public void MarkDynamic()
        {
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        /// <summary>
        /// Same object as sharedMesh, unlike Unity, where reading mesh copies a shared mesh.
        /// </summary>
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }

        public bool receiveShadows { get; set; }

        public bool useLightProbes { get; set; }

        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
    }

    /// <summary>Each shader made by the host (new Shader { name = ... }) is one Find knows.</summary>
    public class Shader : Object
    {
        static readonly List<Shader> s_Shaders = new List<Shader>();

        public Shader()
        {
            s_Shaders.Add(this);
        }

        public int maximumLOD { get; set; } = -1;

        /// <summary>The live shader of that name, else null.</summary>
        public static Shader Find(string name)
        {
            foreach (var shader in s_Shaders)
                if (shader != null && shader.name == name)
                    return shader;
            return null;
        }
    }

    public class Texture2D : Object
    {
    }

    /// <summary>Editor drawing: the settings are kept, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; }

        public static Color color { get; set; }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
    }
}
