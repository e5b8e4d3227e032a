/*
 * Builds a banner from banner data by placing one animated sprite per BannerImage and one label
 * per BannerLabel. Awake registers the serialized template sprite and label as slot 0 of two pools
 * and hides them. Setup walks the image and label descendants in order and fills slot i for entry
 * i, cloning the template when i reaches the pool's size. Pools only grow, and slots from an
 * earlier, larger banner are left as they were.
 */
using UnityEngine;
using System.Collections.Generic;

public class BannerObject:MonoBehaviour
{
    public IMAnimatedSprite m_sprite;
    public UILabel m_label;

    public UIFont m_titleFont;
    public UIFont m_bigFont;
    public UIFont m_medFont;
    public UIFont m_smallFont;
    public UIFont m_plainFont;

    private RalveZo.BannerData m_bannerData;
    private List<IMAnimatedSprite> m_spriteList = new List<IMAnimatedSprite>();
    private List<UILabel> m_labelList = new List<UILabel>();

    public void Awake()
    {
        m_spriteList.Add(m_sprite);
        m_labelList.Add(m_label);
        m_sprite.gameObject.SetActive(false);
        m_label.gameObject.SetActive(false);
    }

    public void Setup(RalveZo.BannerData bannerData)
    {
        m_bannerData = bannerData;
        List<RalveZo.BannerImage> bannerImageList = m_bannerData.GetDescendentsOfType<RalveZo.BannerImage>();
        for (int i = 0; i < bannerImageList.Count; ++i)
        {
            SetupImage(bannerImageList[i], i);
        }

        List<RalveZo.BannerLabel> bannerLabelList = m_bannerData.GetDescendentsOfType<RalveZo.BannerLabel>();
        for (int i = 0; i < bannerLabelList.Count; ++i)
        {
            SetupLabel(bannerLabelList[i], i);
        }
    }

    public void SetupImage(RalveZo.BannerImage imageData, int index)
    {
        // Slots are requested in increasing order from 0. An index equal to the count adds exactly
        // one clone, which shares the template's parent.
        if(index == m_spriteList.Count)
        {
            GameObject go = CUtilFunctions.InstantiateSharedParent(m_sprite.gameObject);
            go.SetActive(true);
            m_spriteList.Add(go.GetComponent<IMAnimatedSprite>());
        }

        IMAnimatedSprite sprite = m_spriteList[index];
        sprite.transform.localPosition = imageData.m_pos;
        sprite.PlayAnim(imageData.m_animatedImage, FixedPoint.Zero);
        sprite.Depth = imageData.m_depth;
        // A zero override on either axis keeps the size set by the animation; non-zero values are
        // cast to whole pixels.
        if(imageData.m_overrideSize.x != 0)
        {
            sprite.Sprite.width = (int)imageData.m_overrideSize.x;
        }
        if(imageData.m_overrideSize.y != 0)
        {
            sprite.Sprite.height = (int)imageData.m_overrideSize.y;
        }
        sprite.gameObject.SetActive(true);
    }

    public void SetupLabel(RalveZo.BannerLabel labelData, int index)
    {
        if(index == m_labelList.Count)
        {
            GameObject go = CUtilFunctions.InstantiateSharedParent(m_label.gameObject);
            go.SetActive(true);
            m_labelList.Add(go.GetComponent<UILabel>());
        }

        UILabel label = m_labelList[index];
        label.pivot = labelData.m_alignment;
        label.transform.localPosition = labelData.m_pos;
        label.depth = labelData.m_depth;
        // The label name is applied as a text key.
        label.textKey = labelData.m_labelName;
        label.width = (int)labelData.m_labelSize.x;
        label.height = (int)labelData.m_labelSize.y;
        // A font value not matched below leaves the label's existing font in place.
        switch(labelData.m_font)
        {
            case eFont.kTitle:
                label.font = m_titleFont;
                break;
            case eFont.kBig:
                label.font = m_bigFont;
                break;
            case eFont.kMed:
                label.font = m_medFont;
                break;
            case eFont.kSmall:
                label.font = m_smallFont;
                break;
            case eFont.kPlain:
                label.font = m_plainFont;
                break;
        }
        label.gameObject.SetActive(true);
    }
}
