// Stand-in for DOTween: the Transform and RectTransform shortcut tweens.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Shortcut tweens on a transform, which is their target: destroying it stops them. Start
    /// values are read on the tween's first update.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>a + (b - a) * t without clamping t (eases may overshoot).</summary>
        static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
        {
            return Vector3.FromSys(System.Numerics.Vector3.Lerp(a.ToSys(), b.ToSys(), t));
        }

        /// <summary>
        /// Moves localPosition by byValue, adding each frame the change of the eased offset since
        /// the last frame, so overlapping moves sum.
        /// </summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            Tweener t = new Tweener(duration, target);
            Vector3 done = Vector3.zero;
            t.apply = e =>
            {
                Vector3 now = byValue * e;
                target.localPosition = target.localPosition + Vector3.FromSys(now.ToSys() - done.ToSys());
                done = now;
            };
            return t;
        }

        /// <summary>Tweens localScale to endValue.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Tweener t = new Tweener(duration, target);
            Vector3 start = Vector3.zero;
            t.onStartup = () => start = target.localScale;
            t.apply = e => target.localScale = LerpUnclamped(start, endValue, e);
            return t;
        }

        /// <summary>Tweens localScale.x to endValue; y and z keep their current values.</summary>
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.x, x =>
            {
                Vector3 s = target.localScale;
                target.localScale = new Vector3(x, s.y, s.z);
            }, endValue, duration, target);
        }

        /// <summary>Tweens localPosition.y to endValue; x and z keep their current values.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }, endValue, duration, target);
        }

        /// <summary>
        /// Rotates (world rotation) to the euler angles endValue, each axis the short way round
        /// from the current euler angles.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Tweener t = new Tweener(duration, target);
            Vector3 start = Vector3.zero, change = Vector3.zero;
            t.onStartup = () =>
            {
                start = target.eulerAngles;
                change = new Vector3(Shortest(endValue.x - start.x), Shortest(endValue.y - start.y), Shortest(endValue.z - start.z));
            };
            t.apply = e => target.rotation = Quaternion.Euler(start + change * e);
            return t;
        }

        /// <summary>An angle difference brought into [-180, 180].</summary>
        static float Shortest(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Tweens anchoredPosition to endValue.</summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Tweener t = new Tweener(duration, target);
            Vector2 start = default(Vector2);
            t.onStartup = () => start = target.anchoredPosition;
            t.apply = e => target.anchoredPosition = Vector2.FromSys(System.Numerics.Vector2.Lerp(start.ToSys(), endValue.ToSys(), e));
            return t;
        }
    }
}
