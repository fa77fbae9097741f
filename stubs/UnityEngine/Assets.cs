// Stand-in for the Unity engine's assets and components: text assets are read from the Resources
// folder beside the build; art that is not shipped (prefabs, sounds, sprites, animator
// controllers) loads as a blank placeholder. Nothing is drawn, played or simulated.
using System;
using System.IO;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the bytes without decoding them; the texture stays blank.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            // This stub returns true for any non-empty bytes and keeps width and height, unlike
            // Unity, which returns false for data it cannot decode and resizes the texture to the
            // image.
            return data != null && data.Length > 0;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { name = texture == null ? string.Empty : texture.name };
        }
    }

    public class AudioClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a shader in this stub, unlike Unity, which returns null when no
            // shader has that name.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            name = shader == null ? string.Empty : shader.name;
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            _floats.TryGetValue(name, out value);
            return value;
        }
    }

    public static class Resources
    {
        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string dir = Path.GetDirectoryName(Path.Combine(Root, path));
                string file = Directory.Exists(dir) ? Array.Find(Directory.GetFiles(dir), f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
                return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) } as T;
            }
            if (typeof(T) == typeof(GameObject))
            {
                return new GameObject(Path.GetFileName(path), false) { placeholder = true } as T;
            }
            // Any other type gets a new instance whatever the path, so a missing asset never gives
            // null here, unlike Unity, which returns null.
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }

        public static void UnloadAsset(Object asset)
        {
        }

        public static void UnloadUnusedAssets()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        public float speed = 1;
        public RuntimeAnimatorController runtimeAnimatorController;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        public void SetBool(int id, bool value)
        {
            _bools[id] = value;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Rigidbody2D : Component
    {
    }

    /// <summary>
    /// No physics runs: whoever plays the physics engine calls OnTriggerEnter2D with the collider.
    /// </summary>
    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
    }

    /// <summary>
    /// An orthographic camera whose view is 2 * orthographicSize units high.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5.4f;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = Screen.height / (2 * orthographicSize);
            Vector3 local = position - transform.position;
            // The z is always 0 in this stub, unlike Unity, which puts the world-unit distance
            // from the camera there.
            return new Vector3(local.x * pixelsPerUnit + Screen.width / 2f, local.y * pixelsPerUnit + Screen.height / 2f, 0);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The blend factors of a shader's blend state.
    /// </summary>
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10,
    }
}
