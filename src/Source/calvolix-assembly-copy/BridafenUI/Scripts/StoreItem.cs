/*
 * Displays one store entry (title, description, web image and price) and reports clicks to the
 * store window. Assigning the item or the IsUSC flag redraws the entry through RefreshItem, and a
 * null item hides the whole object.
 */
using UnityEngine;
using Mobage;

public class StoreItem : MonoBehaviour 
{
	public UILabel m_title;
	public UILabel m_description;
	public UIWebImage m_webImage;

	public UILabel m_usdPrice;
	public UILabel m_goldCubePrice;

	public GameObject m_usdObj;
	public GameObject m_goldCubeObj;

	[HideInInspector]
	public int m_index;
	protected ItemData m_storeItem;
	private string m_url;

	private bool m_isUSC;

	public ItemData storeItem
	{
		get { return m_storeItem; }
		set
		{
			m_storeItem = value;
			RefreshItem();
		}
	}

	public bool IsUSC
	{
		get { return m_isUSC; }
		set { m_isUSC = value; RefreshItem(); }
	}

	public void RefreshItem()
	{
		if(m_storeItem != null)
		{
			m_title.text = m_storeItem.name;
			m_description.text = m_storeItem.longDescription;

			// An image load starts only when the widget has no request named after this URL and
			// its current URL differs as well; otherwise only a debug line is logged.
			if(m_webImage.m_webImageRequest == null || !m_webImage.m_webImageRequest.m_imageName.Equals(m_storeItem.imageUrl))
			{
				if(!m_webImage.m_url.Equals(storeItem.imageUrl))
				{
					WebImageManager.Singleton.LoadURL(m_storeItem.imageUrl, m_storeItem.imageUrl, m_webImage, StoreWindow.s_storeWindow.m_loadingImage);
				}
				else 
				{
					DebugConsole.Log("Didn't refresh 1 " + m_storeItem.imageUrl);
				}
			}
			else
			{
				DebugConsole.Log("Didn't refresh " + m_storeItem.imageUrl);
			}

			if(IsUSC)
			{
				m_usdPrice.text = m_storeItem.originPriceLabel;
				m_usdObj.SetActive(true);
				m_goldCubeObj.SetActive(false);
			}
			else
			{
				// The price is shown with group separators and no decimals; for example, 12500
				// appears as 12,500 under an English culture.
				m_goldCubePrice.text = string.Format ("{0:n0}", m_storeItem.price);
				m_usdObj.SetActive(false);
				m_goldCubeObj.SetActive(true);
			}


			gameObject.SetActive(true);
		}
		else
			gameObject.SetActive(false);
	}

	public void OnClick()
	{
		StoreWindow.s_storeWindow.ItemClicked(this);
	}
}
