/*
 * Downloads images by URI through ApiService and turns them into Sprites. Each Sprite is kept in
 * an in-memory dictionary keyed by the URI string, so later requests for the same URI reuse it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Obletro.Api;
using UnityEngine;
using TalviRen.Caching;
using Zenject;

namespace Obletro.Thumbnails
{
	public class ThumbnailsRepository
	{
		private readonly ApiService apiService;

		private readonly Dictionary<string, Sprite> storedThumbnails = new Dictionary<string, Sprite>();

		[Inject]
		public ThumbnailsRepository(ApiService apiService)
		{
			this.apiService = apiService;
		}

		public async Task<Sprite> TryGetThumbnail(string uri)
		{
			// Blank input returns null without a lookup or download.
			if (string.IsNullOrWhiteSpace(uri))
			{
				return null;
			}

			if (storedThumbnails.TryGetValue(uri, out var thumbnail))
			{
				return thumbnail;
			}

			try
			{
				// A malformed string makes new Uri throw UriFormatException, which the
				// WebException handler does not catch. A null texture returns null and is not
				// cached, so a later call tries again.
				var texture2d = await apiService.DownloadTextureAsync(new Uri(uri));
				if (texture2d == null)
				{
					return null;
				}

				// The sprite covers the whole texture, with its pivot at the bottom-left corner.
				storedThumbnails[uri] = Sprite.Create(texture2d, new Rect(0, 0, texture2d.width, texture2d.height), Vector2.zero);
				return storedThumbnails[uri];
			}
			catch (WebException ex)
			{
				Debug.LogError(ex);
				return null;
			}
		}
	}
}
