// Stand-in for the Unity engine's rendering, camera, physics-query and animation types (Sprite, Material,
// renderers, Light, ParticleSystem, Canvas, TextMesh, Camera, Physics, colliders, Animator): there is no renderer,
// so visual members only keep their values; Physics raycasts are real against the enabled BoxColliders in the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An image asset; nothing is drawn, so it is only a named reference.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>A texture asset (the game uses it for the cursor image); only a named reference.</summary>
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    /// <summary>A material asset. new Material(other) makes an independent copy with the same name.</summary>
    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            if (!ReferenceEquals(source, null)) name = source.name;
        }
    }

    /// <summary>Base of the renderers: the values are kept, nothing is drawn.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public bool receiveShadows;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
        public float range = 10f;
    }

    /// <summary>
    /// A particle effect: no particles are simulated. Play/Stop keep the playing state (Play with children also
    /// plays the child systems); main gives the module whose startColor writes through to this system.
    /// </summary>
    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        MinMaxGradient mainStartColor = new MinMaxGradient(Color.white);

        public bool isPlaying => playing;

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.playing = false;
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>A view on the system's main settings: setting a member changes the system itself.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public MinMaxGradient startColor
            {
                get => system.mainStartColor;
                set => system.mainStartColor = value;
            }
        }

        /// <summary>A colour setting; here always a single constant colour.</summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) => this.color = color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    /// <summary>The root of a UI: it keeps its values, layout and drawing are not done.</summary>
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    /// <summary>3D text: the text is kept.</summary>
    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>
    /// A camera. There is no projection here: screen space is taken to be world x/y. ScreenPointToRay gives a ray
    /// from (x, y, camera z) straight along +z, and WorldToScreenPoint keeps x and y and gives the distance along z
    /// from the camera as z. orthographicSize is kept.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera tagged "MainCamera", or else the first enabled camera; null if none.
        /// Cameras that the engine made as placeholders for unassigned fields count only after the others.</summary>
        public static Camera main
        {
            get
            {
                // Blank placeholder cameras (unassigned fields) come after the cameras the scene made.
                Camera[] cameras = EngineSceneQueries.ActiveComponents<Camera>().Where(c => c.enabled).OrderBy(c => c.gameObject.placeholder).ToArray();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, transform.position.z), new Vector3(0f, 0f, 1f));

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.y, position.z - transform.position.z);
    }

    /// <summary>What a raycast hit.</summary>
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>A set of layers as a bit mask (bit n = layer n).</summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator LayerMask(int value) => new LayerMask { mask = value };
        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
    }

    /// <summary>Base of the colliders. Only enabled colliders on active objects are hit by raycasts.</summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;

        /// <summary>Distance along the ray to the first point of this collider, or null when missed.</summary>
        internal abstract float? Intersect(Ray ray);
    }

    /// <summary>
    /// An axis-aligned box (rotation is ignored) centred at transform.TransformPoint(center), of size
    /// size × the scale of the transform and its parents.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override float? Intersect(Ray ray)
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
                scale = new Vector3(scale.x * t.localScale.x, scale.y * t.localScale.y, scale.z * t.localScale.z);
            Vector3 c = transform.TransformPoint(center);
            Vector3 half = new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)) * 0.5f;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { c.x - half.x, c.y - half.y, c.z - half.z };
            float[] max = { c.x + half.x, c.y + half.y, c.z + half.z };
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return null;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) return null;
            }
            return near;
        }
    }

    /// <summary>
    /// Ray queries against the enabled colliders on active objects of the loaded scenes. A ray that starts
    /// inside a box hits it at distance 0. Layer masks test bit (1 &lt;&lt; gameObject.layer); the default mask
    /// leaves out layer 2 (Ignore Raycast), as the engine does.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);

        /// <summary>Every hit within maxDistance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (maxDistance < 0f || ray.direction.magnitude == 0f) return hits.ToArray();
            foreach (Collider c in EngineSceneQueries.ActiveComponents<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? d = c.Intersect(ray);
                if (d == null || d.Value > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = d.Value, point = ray.origin + ray.direction * d.Value });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    /// <summary>An animation clip: its name and length in seconds.</summary>
    public class AnimationClip : Object
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;

        internal AnimatorStateInfo(string stateName) => this.stateName = stateName;

        public bool IsName(string name) => name == stateName;
    }

    /// <summary>
    /// An animator without a state machine: parameters are kept in dictionaries (GetBool also reads a trigger
    /// that was set and not reset, as the engine does). The current state is the name in CurrentState (default
    /// "Idle"), which a scene builder or test may set; GetCurrentAnimatorStateInfo(layer).IsName compares with it
    /// and GetCurrentAnimatorClipInfo(layer) gives one clip named after it.
    /// </summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        [SerializeField] string currentState = "Idle";
        [NonSerialized] Dictionary<string, bool> bools;
        [NonSerialized] Dictionary<string, float> floats;
        [NonSerialized] HashSet<string> triggers;
        [NonSerialized] Dictionary<string, AnimationClip> clips;

        /// <summary>Stand-in only: the state the animator is taken to be in.</summary>
        public string CurrentState
        {
            get => currentState;
            set => currentState = value ?? "";
        }

        Dictionary<string, bool> Bools => bools ?? (bools = new Dictionary<string, bool>());
        Dictionary<string, float> Floats => floats ?? (floats = new Dictionary<string, float>());
        HashSet<string> Triggers => triggers ?? (triggers = new HashSet<string>());

        /// <summary>Stand-in only: the triggers set and not reset, then the bools as set ("IsDead on"), for a host to print.</summary>
        public IEnumerable<string> Parameters => Triggers.Concat(Bools.Select(b => b.Key + (b.Value ? " on" : " off")));

        public void SetTrigger(string name) => Triggers.Add(name);
        public void ResetTrigger(string name) => Triggers.Remove(name);
        public void SetBool(string name, bool value) => Bools[name] = value;
        public bool GetBool(string name) => Bools.TryGetValue(name, out bool b) ? b : Triggers.Contains(name);
        public void SetFloat(string name, float value) => Floats[name] = value;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(currentState);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (clips == null) clips = new Dictionary<string, AnimationClip>();
            if (!clips.TryGetValue(currentState, out AnimationClip clip))
                clips[currentState] = clip = new AnimationClip { name = currentState, length = 1f };
            return new[] { new AnimatorClipInfo { clip = clip } };
        }
    }
}

namespace UnityEngine
{
    static class EngineSceneQueries
    {
        /// <summary>The live components of type T on active objects of the loaded scenes, in creation order.</summary>
        internal static IEnumerable<T> ActiveComponents<T>() where T : Component =>
            Engine.SceneObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }
}
