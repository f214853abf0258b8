// Stand-in for DOTween's shortcut methods (namespace DG.Tweening): DOScale, DOScaleY, DOMove, DOBlendableLocalMoveBy, DOFade.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Shortcut tweens on engine objects; each targets the object it is called on.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration,
                () => from = target.localScale,
                f => target.localScale = from + (endValue - from) * f);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration,
                () => from = target.localScale.y,
                f =>
                {
                    Vector3 s = target.localScale;
                    s.y = from + (endValue - from) * f;
                    target.localScale = s;
                });
        }

        /// <summary>Moves the world position.</summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(target, duration,
                () => from = target.position,
                f => target.position = Snap(from + (endValue - from) * f, snapping));
        }

        /// <summary>
        /// Moves the local position by <paramref name="byValue"/>, adding only its own change each
        /// frame, so other moves of the same transform add up with it.
        /// </summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = Vector3.zero;
            return new Tweener(target, duration,
                () => applied = Vector3.zero,
                f =>
                {
                    Vector3 now = Snap(byValue * f, snapping);
                    target.localPosition += now - applied;
                    applied = now;
                });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        private static Tweener Fade(Object target, System.Func<Color> get, System.Action<Color> set, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration,
                () => from = get().a,
                f =>
                {
                    Color c = get();
                    c.a = from + (endValue - from) * f;
                    set(c);
                });
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
    }
}
