/*
 * Single text cell whose Setup writes the given string into its text field.
 */
using TMPro;
using UnityEngine;

namespace Obletro.UI
{
    public class SimpleValue : MonoBehaviour
    {
        [SerializeField] private TMP_Text textField;

        public void Setup(string value)
        {
            textField.text = value;
        }
    }
}
