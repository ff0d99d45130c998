/*
 * Awake always exposes unityDownloader as Downloader and destroys the androidDownloader component.
 */
using UnityEngine;


public class DownloaderManager : MonoBehaviour
{
	[SerializeField] AUpdatingDownloader unityDownloader;
	[SerializeField] AUpdatingDownloader androidDownloader;
	public AUpdatingDownloader Downloader { get; private set;}

	private void Awake()
	{
		Downloader = unityDownloader;
		DestroyImmediate(androidDownloader);
	}
}
