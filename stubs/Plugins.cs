// Stand-ins for the libraries the game uses in Unity: TextMesh Pro, DOTween and Unity Ads. Not those
// libraries: only the members that src/ and example/ call.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text = "";
        public Color32 color = new Color32(255, 255, 255, 255);
    }
}

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }

    public class Tweener
    {
        internal int loops = 1;
        internal LoopType loopType;

        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        // Scales the transform evenly from its scale now to endValue, one frame at a time; a yoyo loop goes back.
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Tweener tween = new Tweener();
            float start = target.localScale.x;
            float elapsed = 0;
            System.Action step = null;
            step = () => {
                elapsed += Engine.DELTA;
                int loop = System.Math.Min((int)(elapsed / duration), tween.loops - 1);
                float t = System.Math.Min((elapsed - loop * duration) / duration, 1f);
                if (tween.loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
                float sc = start + (endValue - start) * t;
                target.localScale = new Vector2(sc, sc);
                if (elapsed >= duration * tween.loops || target.destroyed) Engine.tweens.Remove(step);
            };
            Engine.tweens.Add(step);
            return tween;
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum UnityAdsShowCompletionState { SKIPPED, COMPLETED, UNKNOWN }

    public interface IUnityAdsShowListener
    {
        void OnUnityAdsShowComplete(string placementId, UnityAdsShowCompletionState showCompletionState);
    }

    // A plain stand-in for the ad service: no ads are fetched; it keeps what the game asked for.
    public static class Advertisement
    {
        public static bool isInitialized;
        public static List<string> loaded = new List<string>();
        public static List<string> shown = new List<string>();

        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

        public static void Load(string placementId) { loaded.Add(placementId); }

        public static void Show(string placementId) { shown.Add(placementId); }

        // The ad is watched to its end.
        public static void Show(string placementId, IUnityAdsShowListener showListener)
        {
            Show(placementId);
            showListener.OnUnityAdsShowComplete(placementId, UnityAdsShowCompletionState.COMPLETED);
        }

        public static class Banner
        {
            public static bool isShowing;

            public static void Show(string placementId) { isShowing = true; }

            public static void Hide() { isShowing = false; }
        }
    }
}
