/*
 * Displays a minion's UI animation, requested asynchronously from MinionIconManager by definition
 * id, with a waiting sprite shown until the load completes. Depth and colour are stored so
 * MinionLoaded can apply them to the sprite once it plays.
 */
using UnityEngine;

public class MinionIcon : MonoBehaviour 
{
	private IMAnimatedSprite	m_sprite;
	
	private MinionIconManager.MinionIconLoadData	m_loadData;
	
	public	UISprite	m_waitingSprite;
	
	[HideInInspector]
	public bool				m_imageLoaded = false;
	
	protected bool m_initialized = false;
	
	public int Depth
	{
		set
		{
			// The setters call Initialize themselves because they may run before Awake.
			Initialize();
			c_spriteDepths = value;
			m_sprite.Depth = value;
		}
	}
	
	public Color color
	{
		set
		{
			Initialize();
			m_sprite.color = value;
			m_color = value;
		}
	}
	
	private	int	m_minionDefID;
	public int DefID
	{
		set 
		{ 
			if(m_minionDefID != value)
			{
				Initialize();
				m_minionDefID = value;
				
				// An id of 0 is recorded but makes no request, so the previous image stays.
				if(value != 0)
				{
					m_waitingSprite.gameObject.SetActive(true);
					m_sprite.gameObject.SetActive(false);
					m_imageLoaded = false;
					MinionIconManager.s_minionIconManager.RequestMinion(m_loadData,MinionLoaded,value);
				}
			}
		}
	}
	
	private CMinionItem m_item;
	public CMinionItem MinionItem
	{
		get { return m_item; }
		set 
		{ 
			if(m_item != value)
			{
				m_item = value;
				
				if(value != null)
				{
					Initialize();
					m_waitingSprite.gameObject.SetActive(true);
					m_sprite.gameObject.SetActive(false);
					
					// A null item clears the reference but leaves the current display as it is.
					MinionIconManager.s_minionIconManager.RequestMinion(m_loadData,MinionLoaded,m_item.m_defID);
				}
			}
		}
	}
	
	int c_spriteDepths = 100;
	
	Color m_color = Color.white;
	
	void Awake()
	{
		Initialize();
	}
	
	public virtual void Initialize()
	{
		if(!m_initialized)
		{
			// The same load-data object is reused for every request this icon makes.
			m_loadData =  new MinionIconManager.MinionIconLoadData();
			m_sprite = gameObject.GetComponent<IMAnimatedSprite>();
	
			m_waitingSprite.gameObject.SetActive(false);
			m_initialized = true;
		}
	}
	
	void Update () 
	{
	
	}
	
	private void MinionLoaded(MinionIconManager.MinionIconLoadData loadData)
	{
		// Any status other than kLoaded leaves the waiting sprite showing.
		if(loadData.m_loadStatus == MinionIconManager.LoadStatus.kLoaded)
		{
			EngineData.SpriteAnimData animData = loadData.m_characterData.m_uiAnim;
			
			if(animData != null)
			{
				m_sprite.PlayAnim(animData,FixedPoint.Zero);
	   			m_sprite.Depth = c_spriteDepths;
				m_sprite.gameObject.SetActive(true);
				m_sprite.color = m_color;
			}
	
			m_waitingSprite.gameObject.SetActive(false);
			m_imageLoaded = true;
		}
	}
}
