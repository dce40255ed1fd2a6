/*
 * Stand-in for the Unity engine's built-in components, with no rendering, physics or sound device:
 * sprites are blank, the 2D physics is the point test alone, the pointer is set by the host, and a
 * sound that starts prints one line "[sound] CLIP-NAME".
 */
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public static class Physics2D
    {
        /// <summary>The collider of an active object whose box, scaled as its object, holds the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point) => Object.FindObjectsOfType<BoxCollider2D>().FirstOrDefault(c =>
        {
            Vector3 p = c.transform.position, s = c.transform.lossyScale;
            return Math.Abs(point.x - p.x) <= c.size.x * s.x / 2 && Math.Abs(point.y - p.y) <= c.size.y * s.y / 2;
        });
    }

    public class Camera : Behaviour
    {
        static Camera _main;

        public static Camera main
        {
            get
            {
                if (_main == null) _main = new GameObject("Main Camera").AddComponent<Camera>();
                return _main;
            }
        }

        /// <summary>Screen units are world units here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Input
    {
        static bool _down;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;

        /// <summary>The host's part: moves the pointer, and presses the button for the next frame.</summary>
        public static void SetMouse(Vector3 position, bool press)
        {
            mousePosition = position;
            _down = press;
        }

        internal static void EndFrame() => _down = false;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float _end;

        public bool isPlaying => Time.time < _end;

        public void Play()
        {
            Console.WriteLine("[sound] " + clip.name);
            _end = Time.time + clip.length;
        }

        public void Stop() => _end = 0;
    }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        float _end;

        private void Awake() => _end = Time.time + duration;

        public bool IsAlive() => Time.time < _end;
    }
}
