/*
 * Wrappers around DOTween tweeners that allow null: IsPlaying is false for a null tweener, and
 * Kill, optionally completing first, only affects playing tweeners.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using DG.Tweening;

namespace CYVELIA.Helpers {
    public static class DOTweenHelper {

        public static bool IsPlaying(Tweener tweener) {
            return (tweener != null) && tweener.IsPlaying();
        }

        public static void Kill(Tweener tweener, bool isComplete = false) {
            if (IsPlaying(tweener)) {
                tweener.Kill(isComplete);
            }
        }
    }
}
