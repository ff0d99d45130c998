using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace TalviRen.VideoPlayer
{
    /// <summary>
    /// Singleton that fades a set of canvas groups along fadeCurve, where curve time 0 is the
    /// faded-in state and the last key's time is fully faded out.
    /// </summary>
    public class FadeScreen : MonoBehaviour
    {
        private static FadeScreen instance;
        [SerializeField]
        private bool startFadedOut;

        [SerializeField]
        private AnimationCurve fadeCurve;

        [SerializeField]
        private List<CanvasGroup> canvasGroups;

        [SerializeField]
        private GameObject loadingImage;

        /// <summary>
        /// t persists between fades, so a new fade continues from wherever the previous one was
        /// stopped instead of restarting.
        /// </summary>
        private float t; // time parameter 
        private float maxT; // maximum time parameter based on the last keyframe in the animationCurve
        private Coroutine fadeRoutine;
        private IFadeCallback waitForCallback;

        public delegate void FadeCallback();
        public FadeCallback onFadeCompleted;
        public bool IsFading { get; internal set; }
        public static FadeScreen Instance
        {
            get
            {
                //If we have not created an instance of the FadeScreen
                if (instance == null)
                {
                    //Check if there is one in the scene, otherwise create a new one
                    instance = FindObjectOfType<FadeScreen>() ?? AddFadeScreen();
                }
                //Return the instance
                return instance;
            }
        }

        private static FadeScreen AddFadeScreen()
        {
            Debug.LogError("No FadeScreen component found in Scene, adding CameraFadeCanvas prefab to the main camera");

            // Needs a CameraFadeCanvas prefab under a Resources folder and a camera tagged
            // MainCamera, otherwise this throws.
            var fadeCanvas = Instantiate(Resources.Load("CameraFadeCanvas")) as GameObject;
            fadeCanvas.transform.SetParent(Camera.main.transform);

            return fadeCanvas.GetComponentInChildren<FadeScreen>();
        }

        private void Awake()
        {
            //Get the key time by looking at the animation curve
            maxT = fadeCurve.keys[fadeCurve.keys.Length - 1].time;

            //Make sure the fade object is not active
            ToggleLoadingIcon(false);

            //Start out by setting the canvasgroup alpha to what it should be based on the fadeCurve
            t = startFadedOut ? maxT : 0;
            SetCanvasGroupAlpa(fadeCurve.Evaluate(t));
        }

        public void FadeOut(FadeCallback callback, IFadeCallback waitForCallback = null)
        {
            ConfigureFade(callback, waitForCallback);

            //Start the fade coroutine
            fadeRoutine = StartCoroutine(FadeOutRoutine());
        }

        public void FadeIn(FadeCallback callback, IFadeCallback waitForCallback = null)
        {
            ConfigureFade(callback, waitForCallback);

            //Start the fade coroutine
            fadeRoutine = StartCoroutine(FadeInRoutine());
        }

        public void FullFade(FadeCallback callback, IFadeCallback waitForCallback = null)
        {
            ConfigureFade(callback, waitForCallback);

            //Start the fade coroutine
            fadeRoutine = StartCoroutine(FullFadeRoutine());
        }

        IEnumerator FullFadeRoutine()
        {
            //Enable the loading icon
            ToggleLoadingIcon(true);

            //Fade to complete black
            yield return FadeOutRoutine();

            // Clearing the callback here means the caller's callback never runs after the fade to
            // black; it runs once the fade back in finishes.
            onFadeCompleted = null;
            IsFading = true;
            // Holds at full black until the IFadeCallback fires; with no wait object this passes
            // at once.
            yield return new WaitUntil(() => waitForCallback == null);

            //Fade from black back to the original state
            yield return FadeInRoutine();

            //Disable the loading Icon
            ToggleLoadingIcon(false);
        }

        IEnumerator FadeInRoutine()
        {
            IsFading = true;

            while (t > 0)
            {
                //Set the alpha value of the canvasgroups
                SetCanvasGroupAlpa(fadeCurve.Evaluate(t));
                // Uses the unscaled frame time, so a fade whose last key is at 1 lasts about one
                // second of curve time.
                t -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the end value because the loop can overshoot below 0 and skip evaluating
            // the final point.
            SetCanvasGroupAlpa(fadeCurve.Evaluate(0));

            //If there is a callback, call it
            if (onFadeCompleted != null) { onFadeCompleted.Invoke(); }

            //Disable the loading icon
            ToggleLoadingIcon(false);

            IsFading = false;
        }

        IEnumerator FadeOutRoutine()
        {
            IsFading = true;

            while (t < maxT)
            {
                //Set the alpha value of the canvasgroups
                SetCanvasGroupAlpa(fadeCurve.Evaluate(t));
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the end value because the last step can overshoot maxT.
            SetCanvasGroupAlpa(fadeCurve.Evaluate(maxT));

            //If there is a callback, call it
            if (onFadeCompleted != null) { onFadeCompleted.Invoke(); }

            IsFading = false;
        }

        /// <summary>
        /// A new fade replaces both the callback and the wait object of any fade in progress, so
        /// the stopped fade's callback is never called.
        /// </summary>
        void ConfigureFade(FadeCallback callback, IFadeCallback waitForCallback)
        {
            if (this.waitForCallback != null)
            {
                this.waitForCallback.callback -= OnWaitForCompleted;
            }

            onFadeCompleted = callback;
            this.waitForCallback = waitForCallback;

            if (waitForCallback != null)
            {
                this.waitForCallback.callback += OnWaitForCompleted;
            }

            //Stop any fading that might already be happening
            if (fadeRoutine != null)
            {
                // Stopping the old routine leaves IsFading as it was and t where it stopped; the
                // new routine sets IsFading again and carries on from that t.
                StopCoroutine(fadeRoutine);
            }
        }

        private void OnWaitForCompleted()
        {
            // Unsubscribes so that a single IFadeCallback fires this handler only once.
            waitForCallback.callback -= OnWaitForCompleted;
            waitForCallback = null;
        }

        private void ToggleLoadingIcon(bool enable)
        {
            if (loadingImage != null)
            {
                loadingImage.SetActive(enable);
            }
        }

        private void SetCanvasGroupAlpa(float alpha)
        {
            canvasGroups.ForEach(c => c.alpha = alpha);
        }
    }
}
