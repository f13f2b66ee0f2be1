// Stand-in for the Unity engine (not the engine itself): cameras that project through their
// transform, ray casts against the world bounds of colliders, and plain audio, video and web
// loading objects that neither play nor decode media.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public int targetDisplay;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>Enabled cameras on active game objects.</summary>
        public static Camera[] allCameras { get { return EngineHost.Active<Camera>().Where(c => c.enabled).ToArray(); } }

        public Rect pixelRect
        {
            get
            {
                Display display = Display.displays[targetDisplay < Display.displays.Length ? targetDisplay : 0];
                return new Rect(rect.x * display.renderingWidth, rect.y * display.renderingHeight, rect.width * display.renderingWidth, rect.height * display.renderingHeight);
            }
        }

        /// <summary>Half the view's height and width at the given distance along the view.</summary>
        private Vector2 HalfView(float distance)
        {
            Rect px = pixelRect;
            float halfHeight = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector2(halfHeight * px.width / px.height, halfHeight);
        }

        /// <summary>Screen pixels from the bottom-left; z is the distance along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfView(local.z);
            Rect px = pixelRect;
            return new Vector3(px.x + (local.x / half.x + 1) / 2 * px.width, px.y + (local.y / half.y + 1) / 2 * px.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect px = pixelRect;
            Vector2 half = HalfView(1);
            Vector3 onView = new Vector3(((position.x - px.x) / px.width * 2 - 1) * half.x, ((position.y - px.y) / px.height * 2 - 1) * half.y, 1);
            if (orthographic)
            {
                return new Ray(transform.position + transform.rotation * new Vector3(onView.x, onView.y, 0), transform.forward);
            }
            return new Ray(transform.position, transform.rotation * onView);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        /// <summary>World bounds of a box given in the object's local space.</summary>
        internal static Bounds WorldBounds(Transform transform, Vector3 center, Vector3 size)
        {
            Bounds b = new Bounds(transform.TransformPoint(center - size / 2), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f))));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return WorldBounds(transform, center, size); } }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;

        public Bounds bounds { get { return Collider.WorldBounds(transform, Vector3.zero, new Vector3(size.x, size.y, 0)); } }
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Collider collider;
    }

    public struct RaycastHit2D
    {
        public float distance;
        public Vector2 point;
        public Collider2D collider;
    }

    public static class Physics
    {
        /// <summary>Hits of the ray on the world bounds of enabled colliders of active objects, unsorted.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (Collider collider in EngineHost.Active<Collider>())
            {
                float distance;
                bool skipped = !collider.enabled || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore);
                if (!skipped && count < results.Length && collider.bounds.IntersectRay(ray, out distance) && distance <= maxDistance)
                {
                    results[count++] = new RaycastHit { distance = distance, point = ray.GetPoint(distance), collider = collider };
                }
            }
            return count;
        }
    }

    public static class Physics2D
    {
        /// <summary>Hits of the ray on the world bounds of enabled 2D colliders of active objects, unsorted.</summary>
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance, int layerMask)
        {
            int count = 0;
            foreach (Collider2D collider in EngineHost.Active<Collider2D>())
            {
                float hit;
                if (collider.enabled && count < results.Length && collider.bounds.IntersectRay(ray, out hit) && hit <= distance)
                {
                    results[count++] = new RaycastHit2D { distance = hit, point = ray.GetPoint(hit), collider = collider };
                }
            }
            return count;
        }
    }

    public struct AudioConfiguration
    {
        public int sampleRate;
    }

    /// <summary>Reports a fixed output rate; no audio device is opened.</summary>
    public static class AudioSettings
    {
        public static int outputSampleRate { get { return 48000; } }

        public static AudioConfiguration GetConfiguration() { return new AudioConfiguration { sampleRate = outputSampleRate }; }
    }

    /// <summary>Plays nothing; the engine's audio thread is played by EngineHost.FilterAudio.</summary>
    public class AudioSource : Behaviour
    {
        public float spatialBlend;
    }

    /// <summary>Loads a local file at once; no network.</summary>
    public class WWW : IDisposable
    {
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public WWW(string url)
        {
            try { bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url); }
            catch (Exception e) { error = e.Message; }
        }

        public Texture2D texture { get { Texture2D tex = new Texture2D(2, 2); LoadImageIntoTexture(tex); return tex; } }

        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

        public void Dispose() { }
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    /// <summary>Keeps its settings and play state; decodes no video, so time and length stay 0.</summary>
    public class VideoPlayer : Behaviour
    {
        private readonly Dictionary<ushort, bool> _mutedTracks = new Dictionary<ushort, bool>();

        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
        public string url;
        public bool waitForFirstFrame = true;
        public bool playOnAwake = true;
        public bool isLooping;
        public double time;
        public double length;
        public bool isPlaying { get; private set; }

        public void SetDirectAudioMute(ushort trackIndex, bool mute) { _mutedTracks[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { bool mute; return _mutedTracks.TryGetValue(trackIndex, out mute) && mute; }
        public void Prepare() { }
        public void Play() { isPlaying = true; }
    }
}
