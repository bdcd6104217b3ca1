// Stand-in for Unity's Transform and RectTransform: parent and children, local and world poses
// (System.Numerics does the quaternion and matrix work).
using System;
using System.Collections.Generic;
using Sys = System.Numerics;

namespace UnityEngine
{
    public enum Space
    {
        Self
    }

    /// <summary>
    /// Position, rotation and scale of an object, and its place in the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Vector3 _localPosition = Vector3.zero;
        [NonSerialized] private Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = Quaternion.FromSys(Sys.Quaternion.Normalize(value.ToSys())); }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        internal Sys.Matrix4x4 LocalToWorld()
        {
            Sys.Matrix4x4 m = Sys.Matrix4x4.CreateScale(_localScale.ToSys())
                * Sys.Matrix4x4.CreateFromQuaternion(_localRotation.ToSys())
                * Sys.Matrix4x4.CreateTranslation(_localPosition.ToSys());
            return parentValue == null ? m : m * parentValue.LocalToWorld();
        }

        public Vector3 position
        {
            get { return Vector3.FromSys(LocalToWorld().Translation); }
            set
            {
                if (parentValue == null)
                {
                    _localPosition = value;
                    return;
                }
                Sys.Matrix4x4.Invert(parentValue.LocalToWorld(), out Sys.Matrix4x4 inverse);
                _localPosition = Vector3.FromSys(Sys.Vector3.Transform(value.ToSys(), inverse));
            }
        }

        public Quaternion rotation
        {
            get
            {
                if (parentValue == null) return _localRotation;
                return Quaternion.FromSys(Sys.Quaternion.Normalize(parentValue.rotation.ToSys() * _localRotation.ToSys()));
            }
            set
            {
                Sys.Quaternion q = value.ToSys();
                if (parentValue != null) q = Sys.Quaternion.Inverse(parentValue.rotation.ToSys()) * q;
                localRotation = Quaternion.FromSys(q);
            }
        }

        /// <summary>The world rotation as X, Y and Z angles in degrees (applied Z, then X, then Y), each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Sys.Quaternion q = rotation.ToSys();
                double x = Math.Asin(Math.Clamp(2 * (q.W * q.X - q.Y * q.Z), -1.0, 1.0));
                double y = Math.Atan2(2 * (q.W * q.Y + q.X * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y));
                double z = Math.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.X * q.X + q.Z * q.Z));
                return new Vector3(Degrees(x), Degrees(y), Degrees(z));
            }
            set { rotation = Quaternion.Euler(value); }
        }

        private static float Degrees(double radians)
        {
            double d = radians * 180.0 / Math.PI % 360.0;
            return (float)(d < 0 ? d + 360.0 : d);
        }

        private Sys.Vector3 LossyScale()
        {
            Sys.Vector3 s = _localScale.ToSys();
            return parentValue == null ? s : s * parentValue.LossyScale();
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value); }
        }

        /// <summary>Moves this transform under the given parent, keeping its world pose.</summary>
        public void SetParent(Transform p)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Sys.Vector3 scale = LossyScale();
            bool was = gameObject.activeInHierarchy;
            Reparent(p);
            position = pos;
            rotation = rot;
            Sys.Vector3 parentScale = p == null ? Sys.Vector3.One : p.LossyScale();
            _localScale = Vector3.FromSys(new Sys.Vector3(Div(scale.X, parentScale.X), Div(scale.Y, parentScale.Y), Div(scale.Z, parentScale.Z)));
            World.HierarchyChanged(gameObject, was);
        }

        private static float Div(float a, float b)
        {
            return b == 0 ? a : a / b;
        }

        /// <summary>Changes the parent without touching the local pose.</summary>
        internal void Reparent(Transform p)
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if (p != null) p.children.Add(this);
        }

        internal virtual void CopyFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        public void LookAt(Transform target)
        {
            Sys.Vector3 forward = target.position.ToSys() - position.ToSys();
            if (forward.LengthSquared() < 1e-10f) return;
            rotation = Quaternion.LookRotation(Vector3.FromSys(forward), Vector3.up);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = Quaternion.FromSys(_localRotation.ToSys() * Quaternion.Euler(eulers).ToSys());
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return Vector3.FromSys(Sys.Vector3.Transform(direction.ToSys(), rotation.ToSys()));
        }
    }

    /// <summary>
    /// The transform of a UI element; its anchored position is its local position in the plane.
    /// </summary>
    public class RectTransform : Transform
    {
        [NonSerialized] private Vector2 _sizeDelta;

        public Vector2 anchoredPosition
        {
            // With no anchors or pivot in this stub, the anchored position is just the local x and
            // y; Unity measures it from the anchors, so the two differ there whenever the anchors
            // lie away from the parent's pivot.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) _sizeDelta = r._sizeDelta;
        }
    }
}
