// Stands in for Unity's rendering types: materials keep their properties, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a shader here, unlike Unity, where Shader.Find returns null for a shader
        /// it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public int renderQueue = 2000;

        public Material(Shader shader) => name = shader.name;

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        // A property exists once it has a value.
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetInt(string property, int value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
        public int GetInt(string property) => Convert.ToInt32(properties[property]);
        public Color GetColor(string property) => properties.TryGetValue(property, out object v) ? (Color)v : default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        private Material[] materialArray = Array.Empty<Material>();
        [NonSerialized] private bool ownsMaterial;

        // One array behind both, as nothing here tells shared materials from instanced ones.
        public Material[] sharedMaterials { get => materialArray; set => materialArray = value; }
        public Material[] materials { get => materialArray; set => materialArray = destroyed ? throw new MissingReferenceException(name) : value; }

        // This renderer's own copy of its first material, made on first use.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    materialArray[0] = new Material(materialArray[0]);
                    ownsMaterial = true;
                }
                return materialArray[0];
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { One = 1, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}
