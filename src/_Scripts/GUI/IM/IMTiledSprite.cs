/*
 * Displays a tiled image as one UISprite per cell offset, laid out around this object's centre.
 * SetTiledSprite stores the data and rebuilds the sprites, reusing existing child UISprites before
 * it creates new child objects. The Depth and ShowSprite members then apply to every one of those
 * sprites.
 */
using UnityEngine;

public class IMTiledSprite : MonoBehaviour 
{
	private EngineData.SpriteTiledData m_tiledSpriteData;
	
	private UISprite[] m_sprites;
	
	private int		m_depth;
    
    public IMTiledSprite() 
    {
    }

	public UISprite FirstSprite
	{
		get
		{
			if (m_sprites==null || m_sprites.Length==0)
				return null;
			return m_sprites[0];
		}
	}
	
	public void SetTiledSprite(EngineData.SpriteTiledData tiledData)
	{
		m_tiledSpriteData = tiledData;
		CreateSprites();
	}
	
	private void CreateSprites()
	{
		m_sprites = new UISprite[m_tiledSpriteData.m_offsets.Length];
		
		UIAtlas atlas = m_tiledSpriteData.textureAtlasData.nguiAtlas;
		
		// This also returns a UISprite on this object itself, and it picks up sprites disabled by
		// an earlier rebuild.
		UISprite[] availableNguiSprites = gameObject.GetComponentsInChildren<UISprite>();
	
		for (int i=0;i<m_sprites.Length;i++)
		{
			var uiSpriteData = m_tiledSpriteData.GetuiSpriteData(i);
			var atlasSprite = m_tiledSpriteData.GetCellSprite(i);
			
			//take widget from children if there is any available
			if (i < availableNguiSprites.Length)
			{
				m_sprites[i] = availableNguiSprites[i];
				m_sprites[i].gameObject.name = atlasSprite.m_spriteName;
				m_sprites[i].enabled = true;
			}
			else
			{
				GameObject spriteGo = new GameObject();
			    spriteGo.name = atlasSprite.m_spriteName;
			    spriteGo.layer = gameObject.layer;
			    m_sprites[i] = spriteGo.AddComponent<UISprite>();
				spriteGo.transform.parent = transform;
			}
			m_sprites[i].atlas = atlas;
			m_sprites[i].SetAtlasSprite(uiSpriteData);
			m_sprites[i].MakePixelPerfect();
			
			var offset = m_tiledSpriteData.m_offsets[i];
			// Each sprite's centre is its cell corner plus half its size, shifted by half the
			// image. Example: c=1, r=2, cell 32, sprite 32x32 and image 64x96 give (16, 32).
			var pos = new Vector2(offset.c*m_tiledSpriteData.m_cellSize + atlasSprite.m_originalWidth*0.5f
								 ,offset.r*m_tiledSpriteData.m_cellSize + atlasSprite.m_originalHeight*0.5f);
			pos.x -= m_tiledSpriteData.m_imageWidth*0.5f;
			pos.y -= m_tiledSpriteData.m_imageHeight*0.5f;
			// Y is negated because rows count downward while local y points up.
			m_sprites[i].gameObject.transform.localPosition = new Vector3(pos.x,-pos.y,0.0f);
		}
		
		//=== DISABLE LAST FREE SPRITES
		for (int i=m_sprites.Length;i<availableNguiSprites.Length;i++)
		{
			// Surplus sprites are only disabled, not destroyed, so a later rebuild with more cells
			// can reuse them.
			availableNguiSprites[i].enabled = false;
		}
	}
	
	public void ShowSprite(bool show)
	{
		if (m_sprites!=null)
		{
			foreach (var sprite in m_sprites)
			{
				sprite.enabled = show;
			}
		}
	}
	
	private void UpdateDepths()
	{
		if (m_sprites!=null)
		{
		  foreach (var sprite in m_sprites)
		  {
			  // All cells share one depth.
			  sprite.depth = m_depth;
		  }
		}
	}
	
	public int Depth
	{
		get
		{
			return m_depth;
		}
		set
		{
			m_depth = value;
			UpdateDepths();
		}
	}
}
