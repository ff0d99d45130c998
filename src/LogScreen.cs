using UnityEngine;
using UnityEngine.UI;

public class LogScreen : MonoBehaviour
{
    private static LogScreen instance;
    public static LogScreen Instance
    {
        get
        {
            // Caches the scene search; the lookup runs again while no instance is found or the
            // cached one was destroyed.
            return instance = instance != null ? instance : FindObjectOfType<LogScreen>();
        }
    }


    public void SetLogText(string text)
    {
        // Showing a log re-activates the overlay if HideLog had turned it off.
        if(!this.gameObject.activeSelf)
            this.gameObject.SetActive(true);

        this.GetComponentInChildren<Text>().text = text;
    }

    public void HideLog()
    {
        this.gameObject.SetActive(false);
    }
}
