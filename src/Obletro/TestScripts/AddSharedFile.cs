/*
 * Scene component that receives a ShareFilesService through Zenject and exposes AddFile to
 * callers.
 */
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.ApplicationData;
using UnityEngine;
using Zenject;

namespace Obletro.TestScripts
{
	public class AddSharedFile : MonoBehaviour
	{
		[Inject]
		private ShareFilesService sharedFilesService;

		public void AddFile()
		{
		}
	}
}
