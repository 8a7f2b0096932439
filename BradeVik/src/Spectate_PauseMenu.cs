/*
 * Shows and hides a pause menu by fading its canvas group's alpha in real time. Show and Hide each
 * stop the opposite coroutine by its string name before starting their own fade, and the shared
 * inFade flag tracks whether a fade is running. Hiding also clears the current client's paused
 * state.
 */
using GameLogic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

    public class Spectate_PauseMenu : MonoBehaviour {
        [SerializeField] private Selectable firstSelectable;
        [SerializeField] private CanvasGroup canvasGroup;

        private const float FadeDurationSeconds = 0.2f;

        [HideInInspector]
        public bool inFade;

        /// <summary>
        /// The menu starts inactive until Show is called.
        /// </summary>
        void Awake () {
            gameObject.SetActive (false);
        }

        public void Show () {
            gameObject.SetActive (true);

            // Stopping a running fade-out keeps it from deactivating the object after it has been
            // shown again.
            if (inFade) {
                StopCoroutine ("FadeOutCoroutine");
                inFade = false;
            }

            FadeIn ();
        }

        public void Hide () {
            // Hide does nothing if the menu is already inactive or while the game manager reports
            // a scene is loading.
            if (!this.gameObject.activeSelf || GameManager.GMInstance.loadingScene) {
                return;
            }

            if (inFade) {
                StopCoroutine ("FadeInCouroutine");
                inFade = false;
            }

            FadeOut ();

            MatchManager.Instance.currentClient.clientState.paused = false;
        }

        private void FadeIn () {
            StartCoroutine ("FadeInCouroutine");
        }

        System.Collections.IEnumerator FadeInCouroutine () {
            // Input is blocked until the menu is fully visible, and then the first control gets
            // focus.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            yield return Fade (0f, 1f, FadeDurationSeconds);

            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            firstSelectable.Select ();
            EventSystem.current.SetSelectedGameObject (firstSelectable.gameObject);
        }

        private void FadeOut () {
            StartCoroutine ("FadeOutCoroutine");
        }

        System.Collections.IEnumerator FadeOutCoroutine () {
            yield return Fade (1f, 0f, FadeDurationSeconds);

            EventSystem.current.SetSelectedGameObject (null);
            gameObject.SetActive (false);
        }

        System.Collections.IEnumerator Fade (float start, float end, float duration) {
            inFade = true;
            canvasGroup.alpha = start;

            // Step is +1 when fading in and -1 when fading out. Unscaled time keeps the fade
            // moving when the time scale is zero; at 60 fps each frame moves alpha by about 0.083,
            // so a fade takes about 12 frames.
            float step = UnityEngine.Mathf.Sign (end - start);
            while (canvasGroup.alpha != end) {
                float alpha = canvasGroup.alpha + step * (Time.unscaledDeltaTime / duration);
                alpha = GameLogic.Math.Mathf.Clamp (0f, alpha, 1f);
                canvasGroup.alpha = alpha;
                yield return null;
            }
            inFade = false;
        }
        
        public void ExitMatchClicked () {
            GameManager.GMInstance.Quit ();
        }
    }
