/*
 * Scene component holding a TextMeshPro dropdown set in the Inspector, plus injected
 * client-communication and file-sharing services, and exposing PlaySelectedVideo to UI callers.
 */
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.Data;
using Obletro.DeviceCommunication.ApplicationData;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.TestScripts
{
	public class VideoChooser : MonoBehaviour
	{
		[SerializeField]
		private TMP_Dropdown dropdown;

		[Inject]
		private ClientsCommunicationService clientsCommunicationService;

		[Inject]
		private ShareFilesService shareFilesService;

		public void PlaySelectedVideo()
		{
		}
	}
}
