/*
 * Upload popup with a fill image showing progress. The factory creates it and injection parents it
 * to the canvas. Callers then push values through SetProgress until Close destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Obletro.UI.Popup
{
    public class UploadProgressPopup : MonoBehaviour
    {
        [SerializeField] private Image loadingImage;

        [Inject]
        public void Inject(Canvas canvas)
        {
            transform.SetParent(canvas.transform, false);
        }

        private void Start()
        {
            // Starts with an empty bar; a SetProgress call made before the first frame is replaced
            // by this reset.
            SetProgress(0);
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        public void SetProgress(float progress)
        {
            // Clamped to 0..1, so 1.4 fills the bar fully and -0.2 empties it.
            loadingImage.fillAmount = Mathf.Clamp01(progress);
        }

        public class Factory : PlaceholderFactory<UploadProgressPopup>
        {
        }
    }
}
