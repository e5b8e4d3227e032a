/*
 * Shows one news item in a list. Awake hooks ImageLoaded as the web image's load callback; it
 * notifies InfoMsgWindow and sizes the texture widget to the image. SetData fills the labels,
 * requests the image by URL only when the item or URL has changed, and flags a resize. Update
 * waits until the texture is no longer the loading placeholder, then sizes the background to cover
 * the lower of the image and the description. Unload releases the image and resets the URL so the
 * next SetData loads it again.
 */
using UnityEngine;

public class NewsObject : MonoBehaviour
{
	public UILabel m_title;
	public UILabel m_description;
	public UIWebImage m_webImage;
	public GameObject m_new;
	public UISprite m_background;
	public Texture2D m_loadingImage;
	
	public bool m_needsResize = false;

	CNewsItem m_newsItem;

	/// <summary>
	/// Padding in pixels added below the description and below the texture when sizing the
	/// background.
	/// </summary>
	float m_bottomOfDescOffset = 30.0f;
	float m_bottomOfTextureOffset = 29.0f;

	public void Awake()
	{
		m_webImage.m_loadedCallback = ImageLoaded;
	}

	public void SetData( CNewsItem newsItem )
	{
		// Passing the same item again skips the reload and only reactivates the object.
		if ( m_newsItem != newsItem )
		{
			m_newsItem = newsItem;
			m_title.text = m_newsItem.m_title;
			m_description.text = m_newsItem.m_description;
			if ( !m_webImage.m_url.Equals( m_newsItem.m_imageURL ) )
			{
				// The image is cached under "URLImages/" plus the item's image name, with
				// m_loadingImage shown meanwhile.
				WebImageManager.Singleton.LoadURL( newsItem.m_imageURL, "URLImages/" + m_newsItem.m_imageName, m_webImage, m_loadingImage );
			}
			m_needsResize = true;
			m_new.SetActive( !m_newsItem.HasBeenViewed() );
		}
		gameObject.SetActive(true);
	}

	public void Update()
	{
		if(m_needsResize && m_webImage.m_uiTexture.mainTexture != m_loadingImage)
		{
			//we need to do this after the image has loaded, because the size will be wrong before this.
			m_webImage.m_uiTexture.MakePixelPerfect();
			// Example: texture at y -100 with height 200 gives 100 + 29 + 200 = 329; description
			// at y -50 with height 120 gives 200; the background becomes 329.
			float imageBottomPos = Mathf.Abs( m_webImage.transform.localPosition.y ) + m_bottomOfTextureOffset + m_webImage.m_uiTexture.height;
			float descBottomPos = Mathf.Abs(m_description.transform.localPosition.y) + m_bottomOfDescOffset + m_description.height;
			m_background.height = (int)Mathf.Max(imageBottomPos, descBottomPos);
			m_needsResize = false;
        }
	}

	public void ImageLoaded()
	{
		InfoMsgWindow.s_infoMsgWindow.NewsItemLoaded();
        m_webImage.m_uiTexture.width = m_webImage.m_uiTexture.mainTexture.width;
		m_webImage.m_uiTexture.height = m_webImage.m_uiTexture.mainTexture.height;
    }

	public void Unload()
	{
		if (m_newsItem != null)
		{
			WebImageManager.Singleton.UnloadImage(m_newsItem.m_imageName);
			m_webImage.m_uiTexture.mainTexture = m_loadingImage;
			// Emptying the URL makes the next SetData with the same URL load the image again.
			m_webImage.m_url = string.Empty;
			m_newsItem = null;
		}
	}

}
