/*
 * Two UI buttons that save sample data through StandaloneFileBrowser's save dialog. One writes a
 * fixed text string, and the other writes a 100x100 red PNG encoded once in Awake. Each button
 * registers its OnClick in Start, and a null or empty path from the dialog writes nothing. The
 * OnPointerDown handlers do nothing.
 */
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    private string _data = "Example text created by StandaloneFileBrowser";
    public Text output;


    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnClick()
    {
        // Offers "sample" with extension "txt" as the default name, and WriteAllText overwrites
        // any existing file at the chosen path.
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }
}

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;

    private void Awake()
    {
        int width = 100;
        int height = 100;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (int y = 0; y < width; y++)
        {
            for (int x = 0; x < height; x++)
            {
                texture.SetPixel(x, y, Color.red);
            }
        }
        texture.Apply();

        // Encoded once here, and the same bytes are reused by every save.
        _textureBytes = texture.EncodeToPNG();

        // Only the byte array is kept, so the texture is destroyed right after encoding.
        Destroy(texture);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        if (!string.IsNullOrEmpty(path))
        {
            // Every click writes the same bytes, overwriting any existing file at the chosen path.
            File.WriteAllBytes(path, _textureBytes);
        }
    }
    
}
