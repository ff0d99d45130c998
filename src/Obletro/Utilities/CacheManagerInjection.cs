/*
 * When Zenject injects this component, it hands the DownloaderManager to the CacheManager on the
 * same GameObject, which RequireComponent guarantees.
 */
using System;
using UnityEngine;
using Zenject;
using TalviRen.Caching;
using Object = UnityEngine.Object;

namespace Obletro.Utilities
{
    [RequireComponent(typeof(CacheManager))]
    public class CacheManagerInjection : MonoBehaviour
    {
        [Inject]
        public void Inject(DownloaderManager downloaderManager)
        {
            GetComponent<CacheManager>().SetDownloadManager(downloaderManager);
        }
    }
}
