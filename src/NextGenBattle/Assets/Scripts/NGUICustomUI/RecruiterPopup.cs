/*
 * RecruiterItem shows one RecruiterLoot entry in the recruiter list and sends its clicks to the
 * shared RecruiterWindow.s_recruiterWindow instance. Assigning a new non-null loot to
 * recruiterItem runs RefreshItem. RefreshItem fills the labels, picks a cube icon by cost type and
 * asks WebImageManager for the artwork. When that image is already requested, it replays the
 * loaded callback instead of loading again. It then shows as many rarity sprites as the loot's
 * minimum rarity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RecruiterItem : MonoBehaviour
{
    public UILabel m_title;
    public UILabel m_description;
    public UISprite m_gachaSprite;
    public UILabel m_coinCount;
    public UIButton m_itemRedeem;
    public UISprite[] m_rarity;
    public UIWebImage m_webImage;
    private string m_url;

    [HideInInspector]
    public int m_index;

    protected RecruiterLoot m_recruiterItem;
    public RecruiterLoot recruiterItem
    {
        get { return m_recruiterItem; }
        set
        {
            // Assigning the same reference does not refresh; assigning null stores it but leaves
            // the previous text and image on screen.
            if(m_recruiterItem != value)
            {
                m_recruiterItem = value;

                if(value != null)
                {
                    RefreshItem();
                }
            }
        }
    }

    public void RefreshItem()
    {
        m_title.text = m_recruiterItem.m_title;
        m_description.text = m_recruiterItem.m_description;
        m_coinCount.text = m_recruiterItem.m_cost.ToString();


        // A cost type outside these three cases keeps whatever sprite name was set before.
        switch (m_recruiterItem.m_costType)
        {
            case RecruiterLoot.RecruiterCostType.kSocialCube:
                m_gachaSprite.spriteName = "icon_cube_white";
                break;

            case RecruiterLoot.RecruiterCostType.kSummonCube:
                m_gachaSprite.spriteName = "icon_cube_summon_outline";
                break;

            case RecruiterLoot.RecruiterCostType.kGoldCube:
                m_gachaSprite.spriteName = "icon_cube_gold_large";
                break;
        }

        // A new load starts, and m_loaded is reset, only when there is no request yet or the
        // request is for a different image name.
        if (m_webImage.m_webImageRequest == null || !m_webImage.m_webImageRequest.m_imageName.Equals(m_recruiterItem.m_imageName))
        {
            m_webImage.m_loaded = false;

            switch (m_recruiterItem.m_costType)
            {
                case RecruiterLoot.RecruiterCostType.kSocialCube:
                    WebImageManager.Singleton.LoadImage(m_recruiterItem.m_imageName, m_webImage, RecruiterWindow.s_recruiterWindow.m_loadingImage);
                    break;

                case RecruiterLoot.RecruiterCostType.kSummonCube:
                    WebImageManager.Singleton.LoadImage(m_recruiterItem.m_imageName, m_webImage, RecruiterWindow.s_recruiterWindow.m_loadingImage);
                    break;

                case RecruiterLoot.RecruiterCostType.kGoldCube:
                    // For gold cubes the image name is passed as a URL, both as key and address,
                    // and the load is skipped when the web image already points at it.
                    if (!m_webImage.m_url.Equals(m_recruiterItem.m_imageName))
                    {
                        WebImageManager.Singleton.LoadURL(m_recruiterItem.m_imageName, m_recruiterItem.m_imageName, m_webImage, RecruiterWindow.s_recruiterWindow.m_loadingImage);
                    }
                    else
                    {
                        DebugConsole.Log("Dup URL " + m_recruiterItem.m_imageName);
                    }
                    break;
            }
        }
        else
        {
            DebugConsole.Log("Dup image " + m_recruiterItem.m_imageName);
            // For a duplicate image, CR_FakeLoad still fires the loaded callback one frame later,
            // so anything waiting on the load is notified.
            StartCoroutine(CR_FakeLoad());
        }


        // Example: with m_minRarity 3 and five sprites, indices 0 to 2 are shown and 3 to 4
        // hidden.
        for (int i = 0; i < m_rarity.Length; i++)
        {
            m_rarity[i].gameObject.SetActive(i < m_recruiterItem.m_minRarity);
        }
    }

    IEnumerator CR_FakeLoad()
    {
        yield return null;

        // The callback is cleared before it is invoked, so it runs once even if it registers a new
        // callback.
        if (m_webImage.m_loadedCallback != null)
        {
            OKPressedCallback cb = m_webImage.m_loadedCallback;
            m_webImage.m_loadedCallback = null;
            cb();
        }
    }

    public void Initialize()
    {

    }

    public void GachaClicked()
    {
        RecruiterWindow.s_recruiterWindow.GachaClicked(m_recruiterItem);
    }

    public void GoldClicked()
    {
        RecruiterWindow.s_recruiterWindow.GoldClicked(m_recruiterItem);
    }
}
