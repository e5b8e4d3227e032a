/*
 * Describes a run of equally sized cells inside the enclosing TextureAtlasData. Cell n maps to
 * atlas entry m_firstFrameIndex + n in both the atlas's sprite list and its UI sprite list; for
 * example, first index 12 and cell 3 read entry 15.
 */
using UnityEngine;
using DataEditor;

namespace EngineData
{
    public class SpriteTiledData : EditableDataObject
    {
        TextureAtlasData m_atlas;
        public int m_cellSize;
        public int m_firstFrameIndex;
        public int m_imageWidth;
        public int m_imageHeight;
        public Int2[] m_offsets;

        public override bool Registerable {
            get { return true; }
        }

        public TextureAtlasData textureAtlasData {
            get { return m_atlas; }
        }

        public UISpriteData GetuiSpriteData(int cell)
        {
            return m_atlas.m_uiSpriteDatas[m_firstFrameIndex + cell];
        }

        public AtlasSpriteData GetCellSprite(int cell)
        {
            return m_atlas.m_atlasSprites[m_firstFrameIndex + cell];
        }

        public override void PostLoad( Transform parent )
        {
            // The atlas is found among this object's ancestors before the base PostLoad runs, and
            // both cell getters need it to be set.
            m_atlas = this.GetAncestor( typeof(TextureAtlasData) ) as TextureAtlasData;
            base.PostLoad(parent);
        }
    }
}
