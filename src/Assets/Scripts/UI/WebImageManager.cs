/*
 * UIWebImage holds a widget's texture and the request it is waiting on. LoadImage turns a name
 * into a server URL, and LoadURL builds a request, marks the widget and applies an image already
 * in memory at once. Any other request is queued, and the single loading coroutine is started if
 * it is not running. CR_LoadImages takes requests in the order they came, reads the device copy or
 * downloads and saves it, and keeps each texture by name. Apply gives a texture only to a widget
 * whose latest request is this one, so a late older request cannot replace a newer image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** A texture on a UI widget that comes from the image server. */
public class UIWebImage : MonoBehaviour
{
	public UITexture m_uiTexture;
	[HideInInspector] public string m_imageName = string.Empty;
	[HideInInspector] public string m_url = string.Empty;
	[HideInInspector] public bool m_loaded = false;
	[HideInInspector] public WebImageManager.WebImageRequest m_webImageRequest = null;
	[HideInInspector] public OKPressedCallback m_loadedCallback = null;

	void Awake()
	{
		if (m_uiTexture == null)
		{
			m_uiTexture = GetComponent<UITexture>();
		}
	}
}

/**
 * Loads the images named by the data from the image server (or the copy kept on the device) into UIWebImages.
 * A name is the path on the image server without ".png"; a URL can be given instead.
 * */
public class WebImageManager : MonoBehaviour
{
	public const string WEBIMAGE_DIR = "/WebImages/";
	const string c_imageServer = "https://images.example/";

	public class WebImageRequest
	{
		public string m_imageName;
		public string m_url;
		public UIWebImage m_webImage;
	}

	static WebImageManager s_instance = null;
	/// <summary>
	/// On first use this creates the manager on a new object that is kept across scene loads.
	/// </summary>
	public static WebImageManager Singleton
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("WebImageManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<WebImageManager>();
			}
			return s_instance;
		}
	}

	private Dictionary<string, Texture2D> m_images = new Dictionary<string, Texture2D>();
	private List<WebImageRequest> m_requests = new List<WebImageRequest>();
	private bool m_loading = false;

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	string CachePath(string imageName)
	{
		// For example "heroes/a1" becomes persistentDataPath + "/WebImages/heroes_a1.png", so
		// every name maps to one file in one folder.
		return Application.persistentDataPath + WEBIMAGE_DIR + imageName.Replace('/', '_') + ".png";
	}

	public void LoadImage(string imageName, UIWebImage webImage)
	{
		LoadImage(imageName, webImage, null);
	}

	public void LoadImage(string imageName, UIWebImage webImage, Texture2D loadingImage)
	{
		LoadURL(c_imageServer + imageName + ".png", imageName, webImage, loadingImage);
	}

	/** Shows the loading image until the image is loaded; a null webImage only fetches the image. */
	public void LoadURL(string url, string imageName, UIWebImage webImage, Texture2D loadingImage)
	{
		WebImageRequest request = new WebImageRequest();
		request.m_url = url;
		request.m_imageName = imageName;
		request.m_webImage = webImage;
		if (webImage != null)
		{
			// From here Apply accepts only this request for the widget; any earlier one still
			// queued for it is ignored when it finishes.
			webImage.m_webImageRequest = request;
			webImage.m_imageName = imageName;
			webImage.m_url = url;
			webImage.m_loaded = false;
			if (loadingImage != null && webImage.m_uiTexture != null)
			{
				webImage.m_uiTexture.mainTexture = loadingImage;
			}
		}

		Texture2D texture;
		// An image already in memory is applied before this call returns, so m_loaded is set and
		// the callback runs inside LoadURL.
		if (m_images.TryGetValue(imageName, out texture))
		{
			Apply(request, texture);
			return;
		}
		m_requests.Add(request);
		// Requests added while the coroutine runs are picked up by its loop, so a second coroutine
		// is never needed.
		if (!m_loading)
		{
			StartCoroutine(CR_LoadImages());
		}
	}

	IEnumerator CR_LoadImages()
	{
		m_loading = true;
		while (m_requests.Count > 0)
		{
			WebImageRequest request = m_requests[0];
			Texture2D texture;
			// Two queued requests for the same name load it once; the second finds it here.
			if (!m_images.TryGetValue(request.m_imageName, out texture))
			{
				string path = CachePath(request.m_imageName);
				byte[] data = null;
				if (System.IO.File.Exists(path))
				{
					data = System.IO.File.ReadAllBytes(path);
				}
				else
				{
					WWW www = new WWW(request.m_url);
					yield return www;
					// After a failed download no texture is stored, so the request is dropped
					// without Apply: the widget keeps its loading image, m_loaded stays false, and
					// the next request for that name tries the server again.
					if (www.error == null)
					{
						data = www.bytes;
						System.IO.Directory.CreateDirectory(Application.persistentDataPath + WEBIMAGE_DIR);
						System.IO.File.WriteAllBytes(path, data);
					}
					else
					{
						DebugConsole.LogWarning("Web image " + request.m_url + ": " + www.error);
					}
				}
				if (data != null)
				{
					// The 2x2 size is replaced by the size of the decoded image.
					texture = new Texture2D(2, 2);
					texture.LoadImage(data);
					m_images[request.m_imageName] = texture;
				}
			}
			// If ClearList ran during the download, this finds nothing, the texture is still
			// applied, and the loop then ends.
			m_requests.Remove(request);
			if (texture != null)
			{
				Apply(request, texture);
			}
		}
		m_loading = false;
	}

	void Apply(WebImageRequest request, Texture2D texture)
	{
		UIWebImage webImage = request.m_webImage;
		if (webImage == null || webImage.m_webImageRequest != request)
		{
			return;
		}
		if (webImage.m_uiTexture != null)
		{
			webImage.m_uiTexture.mainTexture = texture;
		}
		webImage.m_loaded = true;
		if (webImage.m_loadedCallback != null)
		{
			webImage.m_loadedCallback();
		}
	}

	public void UnloadImage(string imageName)
	{
		UnloadImage(imageName, false);
	}

	/** Forgets the loaded image; destroyTexture also frees the texture. */
	public void UnloadImage(string imageName, bool destroyTexture)
	{
		Texture2D texture;
		if (imageName != null && m_images.TryGetValue(imageName, out texture))
		{
			m_images.Remove(imageName);
			if (destroyTexture)
			{
				// Without destroyTexture only the cache forgets the texture, and a later load
				// reads it again from the device copy.
				Destroy(texture);
			}
		}
	}

	/** Forgets every loaded image. */
	public void Unload()
	{
		// Textures are not destroyed, and later loads come back from the device copies.
		m_images.Clear();
	}

	/** Drops the images waiting to be loaded. */
	public void ClearList()
	{
		// Widgets waiting on dropped requests keep their loading image; the running coroutine ends
		// at its next check of the list.
		m_requests.Clear();
	}
}
