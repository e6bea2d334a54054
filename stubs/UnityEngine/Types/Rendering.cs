// Stand-in for Unity's renderer-side types: plain holders, nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>A blank image with a name (100 x 100 pixels, pivot in the middle, 100 pixels a unit).</summary>
    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public Vector2 pivot = new Vector2(50, 50);
        public float pixelsPerUnit = 100f;
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Renderer : Component
    {
        [NonSerialized] private Material mat;

        /// <summary>This renderer's own material, made on first use as Unity does.</summary>
        public Material material { get { return mat ?? (mat = new Material { name = "Default-Material (Instance)" }); } set { mat = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Animator : Behaviour
    {
        // Nothing reads animator parameters: the call does nothing.
        public void SetInteger(string name, int value) { }
    }

    /// <summary>Plays from Play() until stopped (a looping effect).</summary>
    public class ParticleSystem : Component
    {
        private bool playing;

        public void Play() { playing = true; }

        public bool isStopped { get { return !playing; } }
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
    }
}
