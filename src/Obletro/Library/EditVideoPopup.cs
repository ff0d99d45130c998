/*
 * Lets the user edit one library video's title, projection, stereo packing and visibility, then
 * sends the change and closes. Zenject's Factory supplies the video id, and Inject parents the
 * popup under the canvas and starts LoadData. LoadData fetches the video and its thumbnail, splits
 * the stored title into a plain title plus a projection and packing suffix, and fills the
 * controls. The dropdown and toggle listeners wired in OnEnable keep selectedProjection,
 * stereoPacking and isPublic current. SaveVideo rebuilds the full title from those fields with
 * AddSuffix before calling UpdateVideoAsync.
 */
using System;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Data.Api.Model;
using Obletro.Lessons.Slides;
using Obletro.Thumbnails;
using Obletro.UI;
using Obletro.UI.Popup;
using Obletro.Utilities;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Obletro.Library {
	public class EditVideoPopup : MonoBehaviour {
		[SerializeField] private TMP_InputField titleInput;
		[SerializeField] private GameObject loadingContainer;
		[SerializeField] private TMP_Dropdown projectionDrowdown;
		[SerializeField] private TMP_Dropdown stereoPackingDropdown;
		[SerializeField] private SlideToggle publicToggle;
		[SerializeField] private Image image;

		private LibraryController libraryController;
		private ThumbnailsRepository thumbnailsRepository;
		/// <summary>
		/// Selection state mirrored from the controls. SaveVideo reads these fields, not the
		/// dropdowns, so the listeners must keep them in step.
		/// </summary>
		private Projection selectedProjection;
		private StereoPacking stereoPacking;
		private bool isPublic;
		private long videoId;

		[Inject]
		public void Inject(long videoId, Canvas canvas, LibraryController libraryController, ThumbnailsRepository thumbnailsRepository) {
			this.libraryController = libraryController;
			this.videoId = videoId;
			this.thumbnailsRepository = thumbnailsRepository;

			// Passing false keeps the prefab's local layout under the canvas instead of preserving
			// its world position.
			transform.SetParent(canvas.transform, false);

			LoadData(videoId);
		}

		public void Close() {
			Destroy(gameObject);
		}

		/// <summary>
		/// This is async void, so callers cannot await it. The loading overlay stays on until the
		/// update returns. A WebException is caught and reported inside UpdateVideoAsync, so Close
		/// still runs after it.
		/// </summary>
		public async void SaveVideo() {
			loadingContainer.SetActive(true);
			await libraryController.UpdateVideoAsync(videoId, titleInput.text.AddSuffix(selectedProjection, stereoPacking), isPublic);
			Close();
		}

		private void OnEnable() {
			projectionDrowdown.onValueChanged.AddListener(OnProjectionChanged);
			stereoPackingDropdown.onValueChanged.AddListener(OnStereoPackingChanged);
			publicToggle.ValueChanged.AddListener(OnPublicChanged);
		}

		private void OnDisable() {
			projectionDrowdown.onValueChanged.RemoveListener(OnProjectionChanged);
			stereoPackingDropdown.onValueChanged.RemoveListener(OnStereoPackingChanged);
			publicToggle.ValueChanged.RemoveListener(OnPublicChanged);
		}

		private async void LoadData(long id) {
			loadingContainer.SetActive(true);

			VideoFileDetailsBody video = await libraryController.GetVideo(id);

			Sprite thumbnail = await thumbnailsRepository.TryGetThumbnail(video.Thumbnail);

			selectedProjection = video.Title.GetProjection();
			stereoPacking = video.Title.GetStereoPacking();
			// Any visibility other than Public counts as not public here.
			isPublic = video.Visibility == VideoFileDetailsBody.VisibilityEnum.Public;
			titleInput.text = video.Title.RemoveSuffix();

			publicToggle.SetState(isPublic);
			projectionDrowdown.value = GetProjectionIndex(selectedProjection);
			stereoPackingDropdown.value = GetStereoPackingIndex(stereoPacking);

			// Without a thumbnail, the image keeps whatever sprite the prefab has.
			if (thumbnail != null) {
				image.sprite = thumbnail;
			}

			loadingContainer.SetActive(false);
		}


		private void OnPublicChanged(bool isPublic) {
			this.isPublic = isPublic;
		}

		/// <summary>
		/// Dropdown index order must match GetProjectionIndex: 0 is Equirectangular, 1 is
		/// Equiangular. An unknown index keeps the previous selection.
		/// </summary>
		private void OnProjectionChanged(int index) {
			switch (index) {
				case 0:
					selectedProjection = Projection.Equirectangular;
					break;
				case 1:
					selectedProjection = Projection.Equiangular;
					break;
				default:
					Debug.LogError($"Missing {index} projection");
					break;
			}
		}

		/// <summary>
		/// Dropdown index order must match GetStereoPackingIndex: 0 Monoscopic, 1 StereoTopBottom, 2
		/// StereoLeft. An unknown index keeps the previous selection.
		/// </summary>
		private void OnStereoPackingChanged(int index) {
			switch (index) {
				case 0:
					stereoPacking = StereoPacking.Monoscopic;
					break;
				case 1:
					stereoPacking = StereoPacking.StereoTopBottom;
					break;
				case 2:
					stereoPacking = StereoPacking.StereoLeft;
					break;
				default:
					Debug.LogError($"Missing {index} projection");
					break;
			}
		}

		/// <summary>
		/// Inverse of OnProjectionChanged. Unmapped values are logged and shown as index 0, the
		/// Equirectangular entry.
		/// </summary>
		private int GetProjectionIndex(Projection projection) {
			switch (projection) {
				case Projection.Equirectangular:
					return 0;
				case Projection.Equiangular:
					return 1;
				default:
					Debug.LogError($"Case {projection} is missing");

					return 0;
			}
		}

		/// <summary>
		/// Reverse of OnStereoPackingChanged; unmapped values are logged and shown as index 0.
		/// </summary>
		private int GetStereoPackingIndex(StereoPacking stereoPacking) {
			switch (stereoPacking) {
				case StereoPacking.Monoscopic:
					return 0;
				case StereoPacking.StereoTopBottom:
					return 1;
				case StereoPacking.StereoLeft:
					return 2;
				default:
					Debug.LogError($"Case {stereoPacking} is missing");
					return 0;
			}
		}

		/// <summary>
		/// Zenject factory whose long argument becomes the videoId parameter of Inject.
		/// </summary>
		public class Factory : PlaceholderFactory<long ,EditVideoPopup> { }
	}
}
