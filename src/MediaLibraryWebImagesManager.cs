using System.Collections;
using System.Collections.Generic;
using TelneMex.Utils;
using UnityEngine;
using UnityEngine.Events;

public class MediaLibraryWebImagesManager : MediaLibraryBaseManager
{
	private readonly List<Coroutine> _coroutineList = new List<Coroutine>();

	[SerializeField] private PixabayManager pixabayManager;

	private void Start()
	{
		// A new result replaces the cells of the last one and stops their loads.
		pixabayManager.onSearchResult.AddListener(dataList =>
		{
			ClearCoroutines();
			RemoveAllImages();
			_coroutineList.Add(StartCoroutine(LoadPixabayPreviewImages(dataList)));
		});
		pixabayManager.onApiError.AddListener(MessageController.Instance.ShowErrorMessage);
		pixabayManager.onTestFail.AddListener(MessageController.Instance.ShowErrorMessage);
		pixabayManager.onTestOK.AddListener(() => MessageController.Instance.ShowWarningMessage(
			LocalizationManager.sharedInstance.Localize("The key works.")));
		pixabayManager.onRequestTooLong.AddListener(() => MessageController.Instance.ShowWarningMessage(
			LocalizationManager.sharedInstance.Localize("The search text is too long.")));
	}

	/// <summary>
	/// Called to load and create all cells with textures by urls list.
	/// </summary>
	/// <param name="dataList">List of pixabay data from JSON database.Already in formed state</param>
	internal IEnumerator LoadPixabayPreviewImages(List<PixabayData> dataList)
	{
		// Waiting for the end of the frame delays cell creation until the current frame is drawn.
		yield return new WaitForEndOfFrame();
		foreach (var item in dataList)
		{
			// The caption is the full image size, such as "640x427", and this caption is also the
			// name the cells are sorted by.
			var captionTitle = item.webformatWidth + "x" + item.webformatHeight;
			// This cast yields null when the prefab lacks a MediaLibraryWebElement, and the next
			// line would then throw.
			var mediaLibraryElement = CreateCell(captionTitle) as MediaLibraryWebElement;
			mediaLibraryElement.TextureUrl = item.webformatURL;
			mediaLibraryElement.ActivityIndicatorActive = true;
			UnityAction<Texture2D, string> callback = (texture, errorMessage) =>
			{
				if (string.IsNullOrEmpty(errorMessage))
				{
					mediaLibraryElement.Texture = texture;
				
					mediaLibraryElement.ActivityIndicatorActive = false;
				}
				else
				{
					MessageController.Instance.ShowErrorMessage(errorMessage);
					// A preview that fails to load has its cell removed, so only loaded previews
					// stay.
					RemoveImage(mediaLibraryElement);
				}
			};
			// Coroutine handles are kept so ClearCoroutines can stop pending loads, for example
			// before the list is refilled.
			_coroutineList.Add(StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(item.previewURL, callback)));
		}
		SortByName();
	}
	
	/// <summary>
	/// Called to remove all cells
	/// </summary>
	public void RemoveAllImages()
	{
		foreach (var element in mediaLibraryElementsList)
		{
			Destroy(element.gameObject);
		}
		// Cells are destroyed directly, bypassing RemoveImage, and the list is cleared afterwards
		// so the loop never iterates a list that is changing.
		placeholder.gameObject.SetActive(true);
		mediaLibraryElementsList.Clear();
	}

	/// <summary>
	/// Stop and clear all of existing coroutines
	/// </summary>
	internal void ClearCoroutines()
	{
		foreach (var coroutine in _coroutineList)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
			}
		}
		_coroutineList.Clear();
	}
}
