/*
 * Label that writes the application's version string into its required text component once, on
 * Awake.
 */
using TMPro;
using UnityEngine;

namespace Obletro.UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class Version : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<TMP_Text>().text = Application.version;
        }
    }
}
