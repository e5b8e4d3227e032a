/*
 * Orders the registered animated sprites every frame and gives them draw depths so that sprites
 * sharing an atlas end up next to each other. Update sorts the list and recomputes overlaps
 * between every pair of sprites. UpdateDepth then groups the sprites into per-atlas lists, hands
 * those lists to the panel given to SetPanel, and numbers every grouped sprite from m_startDepth
 * in steps of m_stepDepth. The group lists come from a pool that is freed as a whole at the start
 * of each UpdateDepth, so a list can be reused from one frame to the next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IMSpriteSorter : MonoBehaviour 
{
	
	/// <summary>
	/// One batch group holds sprites of a single atlas. m_index is the group's position in
	/// m_orderedLists, and UpdateDepth compares it to decide whether a colliding sprite may join
	/// the group.
	/// </summary>
	public class IndexedList
	{
		public int m_index;
		public BetterList<IMAnimatedSprite> m_list = new BetterList<IMAnimatedSprite>();
		
		public IndexedList()
		{
		}
		
		public void Add(IMAnimatedSprite imas)
		{
			m_list.Add(imas);
		}
	}
	
	//sprites that we will sort
	private List<IMAnimatedSprite> m_sprites;
	
	/// <summary>
	/// Gap between consecutive depths. With m_startDepth 0, the first three sprites get 0, 5 and
	/// 10.
	/// </summary>
	private int m_stepDepth = 5;
	
	//====== dictionary of atlases that determines which widgets can be batched
	private Dictionary<UIAtlas, IndexedList> m_dictionaryLists = new Dictionary<UIAtlas, IndexedList>();
	/// <summary>
	/// Groups are kept in the order they were created, and this is the order in which depths are
	/// handed out.
	/// </summary>
	private BetterList<IndexedList> m_orderedLists = new BetterList<IndexedList>();
	private CObjectPool<IndexedList> m_indexListPool = new CObjectPool<IndexedList>();
	
	private UIAnimatedPanel m_animatedPanel;
	
	private IMSpriteSorter() 
	{
		m_sprites = new List<IMAnimatedSprite>();
	}
	
	public static IMSpriteSorter Singleton()
	{
		return s_instance;
	}
    
    // Use this for initialization
    void Awake () 
    {
		//======================= ASSIGN STATIC INSTANCE ==================//
		s_instance = this;
		// The pool must be initialised before the first UpdateDepth reserves groups from it.
		m_indexListPool.Init(100);
    }
    
    public void SetPanel(UIAnimatedPanel panel)
    {
		m_animatedPanel = panel;
    }
    
    public void SetScrolling(bool val)
    {
		// SetPanel must have been called first, because m_animatedPanel is not null-checked here.
		m_animatedPanel.alwaysOnScreen = val;
    }
        
    public void Add( IMAnimatedSprite imAS )
    {
		m_sprites.Add(imAS);
    }
    
    public void Remove( IMAnimatedSprite imAS )
    {
		// Only the last matching entry is removed. Add does not reject duplicates, so a sprite
		// added twice needs two Remove calls.
		for (int i=m_sprites.Count-1;i>=0;i--)
		{
			if (m_sprites[i]==imAS)
			{
				m_sprites.RemoveAt(i);
				break;
			}	
		}
    }
    
    public void Update()
    {
	  m_NumSprites = m_sprites.Count;
      // The sprites' own comparison decides this order, and that order in turn fixes how groups
      // form and which depths are assigned.
      m_sprites.Sort();  
	  CheckCollisions();
	  UpdateDepth();
	}
    
    void CheckCollisions()
    {
	  for (int i=0;i<m_sprites.Count;i++)
	  {
		// Every sprite's collision state is cleared before any pair is tested, so results from the
		// previous frame cannot carry over.
		m_sprites[i].m_collisions.Clear();
		m_sprites[i].m_collisionsAlt.Clear();
		m_sprites[i].m_hasCollision = false;
	  }
	  for (int i=0;i<m_sprites.Count;i++)
	  {
		// Each unordered pair is tested once, so 4 sprites give 6 calls.
		for (int j=i+1;j<m_sprites.Count;j++)
		{
			m_sprites[i].CheckCollision(m_sprites[j]);
		}
	  }
    }
    
    void UpdateDepth()
    {
	    int depth = m_startDepth;
	   
	    //=== CLEAR DICTIONARY OF ATLAS
	    m_dictionaryLists.Clear();
	    m_orderedLists.Clear();
	    m_indexListPool.FreeAll();
	    
	    IndexedList indexedList;
	    IMAnimatedSprite sprite;
	    bool newOrder = false;
	    for (int i=0;i<m_sprites.Count;i++)
	    {
			newOrder = false;
			sprite = m_sprites[i];
			// The first pass places only colliding sprites that have an atlas. Non-colliding
			// sprites are appended in the second pass, and sprites without an atlas get no depth
			// from this method.
			if (!sprite.m_hasCollision || sprite.Atlas==null)
			{
				continue;
			}
			
			//if list doesn't contain atlas, lets add it, get a new list and continue
			if (!m_dictionaryLists.ContainsKey(sprite.Atlas))
			{
				//===retrieve 
				indexedList = m_indexListPool.ReserveObject();
				indexedList.m_list.Clear();
				indexedList.Add(sprite);

				m_dictionaryLists.Add(sprite.Atlas,indexedList);
				m_orderedLists.Add(indexedList);
				sprite.m_orderedList = indexedList;
				indexedList.m_index = m_orderedLists.Count-1;
			}
			else
			{
				//if widget is already in widget list, lets add it and finish
				indexedList = m_dictionaryLists[sprite.Atlas];
				
				for (int j=0;j<sprite.m_collisions.Count;j++)
				{
					var other = sprite.m_collisions[j];
					
					//check if other widget is already in batch
					if (other.m_orderedList!=null && other.m_orderedList.m_index>indexedList.m_index)
					{
						newOrder = true;
						break;
					}
				}
				if (newOrder)
				{
					indexedList = m_indexListPool.ReserveObject();
					indexedList.m_list.Clear();
					indexedList.Add(sprite);
					
					m_dictionaryLists[sprite.Atlas] = indexedList;
					m_orderedLists.Add(indexedList);
					sprite.m_orderedList = indexedList;
					indexedList.m_index = m_orderedLists.Count-1;
				}
				else
				{
					indexedList.Add(sprite);
					sprite.m_orderedList = indexedList;
				}
			}
	    }
	    
	    //===add widget without collisions into widget lists
	    for (int i=0;i<m_sprites.Count;i++)
	    {
			// A non-colliding sprite joins whichever group is current for its atlas, which after
			// the first pass is the newest group for that atlas.
			if (m_sprites[i].m_hasCollision==false && m_sprites[i].Atlas!=null)
			{
				sprite = m_sprites[i];
				
				if (!m_dictionaryLists.ContainsKey(sprite.Atlas))
				{
					//===retrieve 
					indexedList = m_indexListPool.ReserveObject();
					indexedList.m_list.Clear();
					m_dictionaryLists.Add(sprite.Atlas,indexedList);
					m_orderedLists.Add(indexedList);
					indexedList.m_index = m_orderedLists.Count-1;
				}
				else
				{
					indexedList = m_dictionaryLists[sprite.Atlas];
				}
				indexedList.Add(sprite);
				sprite.m_orderedList = indexedList;
			}
	    }
	    
	    if (m_animatedPanel!=null)
	    {
			m_animatedPanel.SetWidgets(m_orderedLists);
	    }
	    
	    //=== FINALLY REORDER
	    for (int j=0;j<m_orderedLists.Count;j++)
	    {
			indexedList = m_orderedLists[j];
			for (int i=0;i<indexedList.m_list.Count;i++)
			{
				// Example: groups [a, b] and [c] with m_startDepth 10 and step 5 give a=10, b=15
				// and c=20.
				indexedList.m_list[i].m_depth = depth;
				depth += m_stepDepth;
			}
	    }
	}
    
    //======================= STATIC MEMBERS ==================//
	private static IMSpriteSorter s_instance;
    
    public int m_startDepth;
    public int m_NumSprites;
    private int m_endDepth;
}
