// Stand-in for Unity's cameras and physics (UnityEngine): camera rays through pixelRect, and
// raycasts against BoxColliders as axis-aligned boxes, with no renderer behind them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> all = new List<Camera>();
        [SerializeField] private Rect? rect;
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;

        internal override void OnAdd() => all.Add(this);
        internal override void OnRemove() => all.Remove(this);

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main => all.Find(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        /// <summary>The whole screen unless set.</summary>
        public Rect pixelRect { get => rect ?? new Rect(0f, 0f, Screen.width, Screen.height); set => rect = value; }

        private float TanHalfFov => MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        public Ray ViewportPointToRay(Vector3 p)
        {
            float tan = TanHalfFov, aspect = pixelRect.width / pixelRect.height;
            return new Ray(transform.position, transform.rotation * new Vector3((p.x * 2f - 1f) * tan * aspect, (p.y * 2f - 1f) * tan, 1f));
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var r = pixelRect;
            return ViewportPointToRay(new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float tan = TanHalfFov;
            var r = pixelRect;
            return new Vector3(r.x + (local.x / (local.z * tan * r.width / r.height) + 1f) * 0.5f * r.width,
                r.y + (local.y / (local.z * tan) + 1f) * 0.5f * r.height, local.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        internal override void OnAdd() => Physics.colliders.Add(this);
        internal override void OnRemove() => Physics.colliders.Remove(this);
    }

    public static class Physics
    {
        internal static readonly List<BoxCollider> colliders = new List<BoxCollider>();

        /// <summary>The nearest enabled collider on an active object whose layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            foreach (var c in colliders)
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var scale = c.transform.lossyScale;
                var center = c.transform.position + Vector3.Scale(c.center, scale);
                var half = Vector3.Scale(c.size, scale) * 0.5f;
                float near = 0f, far = hit.collider == null ? maxDistance : hit.distance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    float o = ray.origin[i] - center[i], d = ray.direction[i], h = MathF.Abs(half[i]);
                    if (d == 0f) { if (MathF.Abs(o) > h) near = far + 1f; continue; }
                    float t1 = (-h - o) / d, t2 = (h - o) / d;
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                if (near <= far) hit = new RaycastHit { collider = c, point = ray.origin + ray.direction * near, distance = near };
            }
            return hit.collider != null;
        }
    }

    public static class LayerMask
    {
        private static readonly List<string> names = new List<string> { "Default" };

        /// <summary>Each name gets a layer number of its own on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName)) names.Add(layerName);
            return names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }
}
