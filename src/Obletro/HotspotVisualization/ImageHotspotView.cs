/*
 * Shows a hotspot's image loaded from the lesson picture directory, and shows a placeholder when
 * the file is missing or cannot be decoded.
 */
using System.IO;
using Obletro.Creator;
using Obletro.Lessons.Hotspots;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.HotspotVisualization
{
    public class ImageHotspotView : AbstractHotspotView
    {
        [SerializeField] private Image image;
        [SerializeField] private GameObject noImageObject;
        private Texture2D texture;

        public void Setup(ImageHotspotVisual hotspotVisual)
        {
            image.sprite = null;
            noImageObject.SetActive(true);

            // Frees the texture from an earlier Setup before loading a new one.
            if (texture)
            {
                Destroy(texture);
            }

            // A null image name resolves to the directory itself, which File.Exists rejects, so
            // the placeholder stays.
            string path = Path.Combine(EditLessonRepository.GetPictureDirectory(), hotspotVisual.Image ?? string.Empty);

            if (!File.Exists(path))
            {
                return;
            }

            var bytes = File.ReadAllBytes(path);
            texture = new Texture2D(1, 1);

            if (texture.LoadImage(bytes))
            {
                // LoadImage has resized the texture to the decoded size; the sprite's pivot is its
                // bottom-left corner.
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                noImageObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            Destroy(texture);
        }
    }
}
