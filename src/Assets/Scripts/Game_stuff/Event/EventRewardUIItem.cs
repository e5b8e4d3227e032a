/*
 * Shows one event reward as a widget. SetReward fills each optional label and image only when its
 * reference is set, and blanks or hides them for a null reward. An image name containing "/" is
 * loaded as a web texture with a placeholder, while any other name is used as a sprite. The
 * collected and not-collected markers both hide for a null reward. ImageLoaded resizes the texture
 * widget to the downloaded image's size.
 */
using UnityEngine;

public class EventRewardUIItem : MonoBehaviour
{
	public GameObject m_imageBG;
	public UIWebImage m_webImage;
	public UISprite m_sprite;
	public UILabel m_eventCubes;
	public UILabel m_rewardName;
	public UILabel m_rewardDesc;
	public GameObject m_collected;
	public GameObject m_notCollected;

	public EventReward m_reward;

	public void Awake()
	{
		// Registered once, so every later load through this widget resizes it.
		m_webImage.m_loadedCallback = ImageLoaded;
	}
	
	public void Init()
	{
	}
	
	public void SetReward(EventReward reward, bool collected = false)
	{
		m_reward = reward;
		
		if (m_rewardName != null)
		{
			if(reward == null)
			{
				m_rewardName.text = string.Empty;
			} else
			{
				// Name and description are set as text keys rather than literal text.
				m_rewardName.textKey = m_reward.m_name;
			}
		}
		
		if (m_rewardDesc != null)
		{
			if(reward  == null)
			{
				m_rewardDesc.text = string.Empty;
			} else
			{
				m_rewardDesc.textKey = m_reward.m_description;
			}
		}
		
		if(m_eventCubes != null){
			if(reward == null)
			{
				m_eventCubes.text = string.Empty;
			}else
			{
				// "N0" adds group separators and no decimals, so 12000 shows as "12,000" in an
				// English culture.
				m_eventCubes.text = m_reward.m_eventCubeReq.ToString("N0");
			}
		}
		
		if (m_webImage != null)
		{
			if(reward == null)
			{
				m_webImage.gameObject.SetActive(false);
			} else
			{
				m_webImage.gameObject.SetActive(true);

				// A null image name leaves the previous texture or sprite in place.
				if(m_reward.m_imageName != null){
					if(m_reward.m_imageName.Contains("/")){
						// Uses the static placeholder if any EventRewardsUI has woken; otherwise
						// it uses the event window's rewards list placeholder.
						if(EventRewardsUI.s_loadingImage != null)
						{
							WebImageManager.Singleton.LoadImage(m_reward.m_imageName, m_webImage,
							                                    EventRewardsUI.s_loadingImage);
						} else
						{
							WebImageManager.Singleton.LoadImage(m_reward.m_imageName, m_webImage,
							                                    EventWindow.s_eventWindow.m_rewardsList.m_loadingImage);
						}

						m_webImage.m_uiTexture.gameObject.SetActive(true);
						CUtilFunctions.SetSprite(m_sprite, string.Empty, false);
					} else
					{
						m_webImage.m_uiTexture.gameObject.SetActive(false);
						CUtilFunctions.SetSprite(m_sprite, m_reward.m_imageName, false);
					}
				}
		    }
		}

		if(m_notCollected != null)
		{
			m_notCollected.SetActive(!collected && reward != null);
		}

		if(m_collected != null)
		{
			m_collected.SetActive(collected && reward != null);
		}
	}

	public void ImageLoaded()
	{
		m_webImage.m_uiTexture.width = m_webImage.m_uiTexture.mainTexture.width;
		m_webImage.m_uiTexture.height = m_webImage.m_uiTexture.mainTexture.height;
	}

	public void Reset()
	{
		// Clearing m_reward makes the parent's RefreshItems comparison bind this item again on the
		// next pass.
		m_reward = null;
		gameObject.SetActive(false);
	}
}
