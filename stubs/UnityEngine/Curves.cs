// Stand-in for Unity's AnimationCurve (with Keyframe) and Gradient (with its colour and alpha keys).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A curve key: a value at a time, with incoming and outgoing slopes.</summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time => m_Time;
        public float value => m_Value;
        public float inTangent => m_InTangent;
        public float outTangent => m_OutTangent;
    }

    /// <summary>
    /// Keys sorted by time; Evaluate is a cubic Hermite between neighbouring keys, clamped to the
    /// first and last values outside them; an empty curve gives 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve() { }

        /// <summary>Keeps a copy of the keys, sorted by time.</summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = keys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>A copy of the keys.</summary>
        public Keyframe[] keys => (Keyframe[])m_Curve.Clone();

        public int length => m_Curve.Length;

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;

            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            // Infinite tangents make a step that holds the left key's value.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;

            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value
                 + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value
                 + (s3 - s2) * dt * b.inTangent;
        }

        /// <summary>An S-curve from (timeStart, valueStart) to (timeEnd, valueEnd) with flat tangents.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }

    /// <summary>A gradient colour key (alpha ignored) at a time in [0, 1].</summary>
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    /// <summary>A gradient alpha key at a time in [0, 1].</summary>
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// Colour and alpha keys, blended linearly. A new gradient is opaque white. The key arrays
    /// are handed out and taken in as copies, so edits need SetKeys.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys => (GradientColorKey[])m_ColorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_AlphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            m_AlphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>The colour at time, clamped to [0, 1].</summary>
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Blend(m_ColorKeys, k => k.time, k => k.color, Color.Lerp, time, Color.white);
            float alpha = Blend(m_AlphaKeys, k => k.time, k => k.alpha, Mathf.Lerp, time, 1f);
            return new Color(c.r, c.g, c.b, alpha);
        }

        /// <summary>The value between the keys around time; before the first or past the last key, that key's
        /// value; with no keys, none.</summary>
        private static TValue Blend<TKey, TValue>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, TValue> valueOf,
            Func<TValue, TValue, float, TValue> lerp, float time, TValue none)
        {
            if (keys.Length == 0) return none;
            int i = 0;
            while (i < keys.Length && timeOf(keys[i]) < time) i++;
            if (i == 0) return valueOf(keys[0]);
            if (i == keys.Length) return valueOf(keys[keys.Length - 1]);
            return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), Fraction(timeOf(keys[i - 1]), timeOf(keys[i]), time));
        }

        private static float Fraction(float t0, float t1, float t) => t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
    }
}
