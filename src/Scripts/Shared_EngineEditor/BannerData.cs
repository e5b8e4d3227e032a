/*
 * Editable data records for a banner layout: the banner holds an overall size, and each
 * positioned, depth-ordered item is either an animated image with an optional size override or a
 * text label with its own size, font and pivot alignment.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class BannerData : EditableDataObject
    {
        public Vector2 m_bannerSize;
    }

    public class BannerItem : EditableDataObject
    {
        public Vector2              m_pos;
        public int                  m_depth;
    }
    
    public class BannerImage : BannerItem
    {
        public SpriteAnimData       m_animatedImage = null;
        public Vector2              m_overrideSize  = Vector2.zero;
    }

    public class BannerLabel : BannerItem
    {
        public string               m_labelName   = null;
        public Vector2              m_labelSize   = Vector2.zero;
        public eFont                m_font;
        public UIWidget.Pivot       m_alignment;
    }
}
