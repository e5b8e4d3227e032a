/*
 * Displays one static sprite. Setup reuses or adds a UISprite on this GameObject, points it at the
 * sprite data's NGUI atlas, selects the sprite within it and gives it its pixel-perfect size.
 * Nothing runs per frame.
 */
using UnityEngine;
using EngineData;

// Container for NON-ANIMATING sprite data
// Atlas level

public class IMSprite : MonoBehaviour
{
    SpriteData m_sourceSpriteData;
    UISprite m_sprite;

    public void Setup(SpriteData spriteData) {
        m_sprite = gameObject.GetComponent<UISprite>();

        if (m_sprite == null)
        {
            m_sprite = gameObject.AddComponent<UISprite>();
        }
        

        m_sourceSpriteData = spriteData;
        UIAtlas atlas = m_sourceSpriteData.textureAtlasData.nguiAtlas;
        m_sprite.atlas = atlas;
        m_sprite.SetAtlasSprite(m_sourceSpriteData.uiSpriteData);
        m_sprite.MakePixelPerfect();
    }
    
	void Update()
	{
        
	}
}
