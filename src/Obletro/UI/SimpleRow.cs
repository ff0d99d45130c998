/*
 * Builds a row by cloning a hidden template field once per string, replacing clones from any
 * earlier Setup; Awake caches the Renderer whose bounds give the row's width.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obletro.UI
{
    public class SimpleRow: MonoBehaviour
    {
        private readonly List<SimpleValue> createdTextFields = new List<SimpleValue>();

        [SerializeField]
        private SimpleValue simpleValue;

        private Renderer renderer;

        public void Setup(string[] values)
        {
            // The template stays hidden; only its clones are shown.
            simpleValue.gameObject.SetActive(false);

            // Destroying earlier clones keeps repeated calls from piling up fields.
            foreach (var oldField in createdTextFields)
                Destroy(oldField.gameObject);
            createdTextFields.Clear();

            foreach (var value in values)
            {
                var newField = Instantiate(simpleValue, this.transform);
                newField.gameObject.SetActive(true);
                newField.Setup(value);
                createdTextFields.Add(newField);
            }
        }

        private void Awake()
        {
            renderer = GetComponent<Renderer>();
        }

        private float GetWidth()
        {
            // Relies on Awake having cached the renderer; this is the world-space width along x.
            return renderer.bounds.size.x;
        }
    }
}
