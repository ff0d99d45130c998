/*
 * Click handler that empties the injected cache and deletes every PlayerPrefs entry, including the
 * stored logged-in user id.
 */
using UnityEngine;
using Zenject;
using TalviRen.Caching;

namespace Obletro.TestScripts
{
	public class ClearButton : MonoBehaviour
	{
		[Inject]
		private CacheManager cacheManager;

		public void OnClicked()
		{
			cacheManager.ClearCache();
			PlayerPrefs.DeleteAll();
		}
	}
}
