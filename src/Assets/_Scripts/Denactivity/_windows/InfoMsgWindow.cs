/*
 * Shows a two-tab window: reward messages in a recycled grid, and news entries in a table. Awake
 * registers the static instance, builds a pool of eight award rows by cloning the template, and
 * hooks the grid's drag events to RefreshItems. OnOpen recounts the awards, adding one social
 * entry when the player's second temp currency is nonzero. It then resizes the grid, rebinds the
 * rows and requests news, and NewsUpdated sets the new-news badge from the result. The m_awards
 * flag selects which tab RefreshItems, SetItemDisplay and ForceRefreshItems act on, and
 * NewsClicked and AwardsClicked flip it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfoMsgWindow : CWindow
{
	/// <summary>
	/// Size of the award row pool; rows are rebound to rewards rather than created per reward.
	/// </summary>
	protected const int s_numEntries = 8;

	public InfoMsgItem m_item;
	public static InfoMsgWindow s_infoMsgWindow;
	
	public UIScrollView m_scrollPanel;
	public UIGridExtended m_gridEx;
	
	/// <summary>
	/// Index 0 holds the template itself and indices 1 to 7 hold its clones.
	/// </summary>
	protected InfoMsgItem[] m_items = new InfoMsgItem[s_numEntries];
	
	public GameObject m_awardsTab;
	public UISprite m_awardsButtonBG;
	public UISprite m_newAwards;

	public UISprite m_newsButtonBG;
	public GameObject m_newsTab;
	public UIScrollView m_newsScrollPanel;
	public UITable m_newsTable;
	public NewsObject m_newsObj;

	/// <summary>
	/// Static and shared; NewsUpdated checks it for unviewed items and clears it when the fetch
	/// fails, and RefreshItems builds news rows from it.
	/// </summary>
	public static List<CNewsItem> s_newsItems = new List<CNewsItem>();
	protected List<NewsObject> m_newsObjs = new List<NewsObject>();
	public static bool s_newNews = false;
	public UISprite m_newNews;

	/// <summary>
	/// True while the awards tab is shown, false while the news tab is shown.
	/// </summary>
	bool m_awards = true;

	public UILabel m_title;
	
	public CRewardMsgItem m_socialAward;
	public UILabel m_noItem;

	/// <summary>
	/// Either 0 or 1, and added to the grid's child count so the social entry gets a row.
	/// </summary>
	int m_socialAwardNum;

	public override void Awake()
	{
		s_infoMsgWindow = this;  
		base.Awake();
		Initialize();
		
		// Both drag events rebind the rows, so each row shows rewards[i] for its current grid
		// index i.
		m_gridEx.onDragFinished += RefreshItems;
		m_gridEx.onDragging += RefreshItems;
	}
	
	
	bool m_initialized;
	public virtual void Initialize()
	{
		// Guards against cloning the pool a second time if Initialize is called again.
		if (!m_initialized)
		{
			m_item.gameObject.SetActive(false);
			m_items[0] = m_item;
			m_items[0].m_index = 0;
			m_item.Initialize();
			for (int i = 1; i < s_numEntries; ++i)
			{
				GameObject itemObj = (GameObject)GameObject.Instantiate(m_item.gameObject);
				// For example, i = 3 gives the name "Entry0003".
				itemObj.name = "Entry" + i.ToString("0000");
				
				m_items[i] = itemObj.GetComponent<InfoMsgItem>();
				m_items[i].m_index = i;
				
				// Clones share the template's parent so the grid lays them out alongside it.
				itemObj.transform.parent = m_item.gameObject.transform.parent;
				itemObj.transform.localScale = Vector3.one;
				itemObj.transform.localPosition = Vector3.zero;
				m_items[i].Initialize();
			}


			m_socialAward = new CRewardMsgItem();
			m_socialAward.m_title = "Social Qubes";
			m_socialAward.m_description = "Qubes earned from other players using your social questor.";


			// The news template becomes the first pooled news object; RefreshItems adds clones
			// when there is more news than objects.
			m_newsObjs.Add(m_newsObj);
			m_newsObj.gameObject.SetActive(false);

			m_newNews.gameObject.SetActive(false);
			m_newAwards.gameObject.SetActive(false);
			m_initialized = true;
			StartCoroutine(LateStart());
		}
	}

	protected IEnumerator LateStart()
	{
		// Waits one frame, so the repositioning runs after the calls made in the current frame.
		yield return null;

		RefreshItems();
		m_scrollPanel.ResetPosition();
		m_gridEx.Reposition();

		m_newsTable.Reposition();
		m_newsScrollPanel.ResetPosition();

		// Snaps the window to whole units; for example, (10.4, -3.6, 0) becomes (10, -4, 0).
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;

	}

	public void NewsItemLoaded()
	{
		m_newsTable.Reposition();
		m_newsScrollPanel.ResetPosition();
	}

	/// <summary>
	/// The success flag is ignored; reopening recounts everything either way.
	/// </summary>
	public void SocialCollectedCallback(bool success)
	{
		OnOpen();
	}


	public override void OnOpen ()
	{
		base.OnOpen ();

		// For example, a value of 50 gives 1, so with 3 reward messages the grid gets 4 children.
		if(BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_tempCurrency2 != 0)
			m_socialAwardNum = 1;
		else
			m_socialAwardNum = 0;
		
		// Expired rewards are removed before counting, so the count matches the list that
		// RefreshItems builds.
		BridafenGlobalVariables.s_globalVariables.Player.ClearExpiredRewards();     
		
		m_gridEx.currentNumChildren = BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems.Count + m_socialAwardNum;
		m_gridEx.Reposition();

		// The awards badge appears only when awards exist and the news tab is showing.
		m_newAwards.gameObject.SetActive( m_gridEx.currentNumChildren > 0 && m_awards == false );

		// Order matters: hide all rows, rebind the visible ones, then refresh their contents.
		SetItemDisplay();
		RefreshItems();

		ForceRefreshItems();

     	UpdateNews();
		StartCoroutine(LateStart());

		
	}

	public void UpdateNews()
	{
		StartCoroutine(BridafenGameFlow.Singleton.CR_GetNews(NewsUpdated));
	}

	public void NewsUpdated(bool successAndNews)
	{
		if( successAndNews)
		{
			// Stops at the first unviewed item; one is enough to turn the badge on.
			bool newSomething = false;

			for( int i = 0; i < s_newsItems.Count; i++ )
			{
				if( s_newsItems[i].HasBeenViewed() == false )
				{
					newSomething = true;
					break;
				}
			}

			m_newNews.gameObject.SetActive(newSomething);
		}
		else
		{
			// A failed fetch empties the shared list, so the news tab shows the no-news text.
			s_newsItems.Clear();
			m_newNews.gameObject.SetActive(false);
		}
	}

	protected virtual void RefreshItems()
	{
		if( m_awards )
		{
			m_awardsButtonBG.spriteName = "ffON";
			m_newsButtonBG.spriteName = "ButtonBlue";

			m_awardsTab.SetActive(true);
			m_newsTab.SetActive(false);

			m_title.textKey = "imw.ref.atitle";

			Transform[] gridItems = m_gridEx.m_currentItems;
			
			// The social entry comes first, so grid index 0 maps to it whenever m_socialAwardNum
			// is 1.
			List<CRewardMsgItem> rewards = new List<CRewardMsgItem>();

			if( m_socialAwardNum > 0)
			{
				rewards.Add(m_socialAward);
			}
			rewards.AddRange(BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems);
			
			// With no grid items this returns before the empty-state label is updated.
			if (gridItems == null || gridItems.Length == 0) return;
			
			for (int i = 0; i < rewards.Count; i++)
			{
				if (gridItems[i] != null)
				{
					
					InfoMsgItem infoMsgItem = gridItems[i].gameObject.GetComponent<InfoMsgItem>();
					if (infoMsgItem != null)
					{
						// Reassigns only when the bound reward differs.
						if (infoMsgItem.RewardItem != rewards[i])
						{
							infoMsgItem.RewardItem = rewards[i];
						}
						infoMsgItem.gameObject.SetActive(true);
					}
				}
			}

			if(rewards.Count == 0)
			{
				m_noItem.textKey = "imw.ref.noawards";
			}
			else
			{
				m_noItem.text = string.Empty;
			}
		}
		else
		{
			m_awardsButtonBG.spriteName = "ButtonBlue";
			m_newsButtonBG.spriteName = "ffON";

			m_awardsTab.SetActive(false);
			m_newsTab.SetActive(true);
			m_title.textKey = "imw.ref.ntitle";

			for( int i = 0; i < s_newsItems.Count; i++ )
			{
				// Grows the pool by one each time the index reaches its count; existing objects
				// are reused.
				if(i == m_newsObjs.Count)
				{
					m_newsObjs.Add(CUtilFunctions.InstantiateSharedParent(m_newsObj.gameObject).GetComponent<NewsObject>());
				}
				m_newsObjs[i].SetData( s_newsItems[i] );
			}
			m_newsTable.Reposition();

			// NewsClicked checks the same panel reference to decide whether to schedule LateStart.
			if( m_newsScrollPanel.panel != null )
			{
				m_newsScrollPanel.ResetPosition();
			}

			if( s_newsItems.Count == 0 )
			{
				m_noItem.textKey = "imw.ref.nonews";
			}
			else
			{
				m_noItem.text = string.Empty;
			}
		}
	}

	private void SetItemDisplay()
	{
		if( m_awards )
		{
			for (int i = 0; i < s_numEntries; ++i)
			{
				m_items[i].gameObject.SetActive(false);
			}
		}
		else
		{
			for (int i = 0; i < m_newsObjs.Count; ++i)
			{
				m_newsObjs[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Builds the same reward list as RefreshItems but refreshes each bound row's contents instead
	/// of rebinding it.
	/// </summary>
	protected virtual void ForceRefreshItems()
	{
		if( m_awards )
		{
			Transform[] gridItems = m_gridEx.m_currentItems;
			
			List<CRewardMsgItem> rewards = new List<CRewardMsgItem>();

			if( m_socialAwardNum > 0)
			{
				rewards.Add(m_socialAward);
			}
			rewards.AddRange(BridafenGlobalVariables.s_globalVariables.Player.m_rewardMsgItems);
			
			if (gridItems == null || gridItems.Length == 0) return;
			
			for (int i = 0; i < rewards.Count; i++)
			{
				if (gridItems[i] != null)
				{
					
					InfoMsgItem infoMsgItem = gridItems[i].gameObject.GetComponent<InfoMsgItem>();
					if (infoMsgItem != null)
					{
						infoMsgItem.RefreshItem();
					}
				}
			}
		}
		else
		{
			StartCoroutine(BridafenGameFlow.Singleton.CR_ReadNews());
		}
	}
	
	
	/// <summary>
	/// Does nothing if the news tab is already showing; otherwise it marks news as read and clears
	/// the badge.
	/// </summary>
	public void NewsClicked()
	{
		if( m_awards == true )
		{
			m_awards = false;
			SetItemDisplay();
			RefreshItems();

			if( m_newsScrollPanel.panel == null )
			{
				StartCoroutine(LateStart());
			}

			StartCoroutine(BridafenGameFlow.Singleton.CR_ReadNews());
			m_newNews.gameObject.SetActive(false);
		}
	}

	public void AwardsClicked()
	{
		if( !m_awards )
		{
			m_awards = true;
			SetItemDisplay();
			RefreshItems();

			m_newAwards.gameObject.SetActive( false );
		}
	}

	public override void CloseWindow()
	{
		Reset();

		
		base.CloseWindow();
	}

	/// <summary>
	/// After resetting both scroll views, it unloads every pooled news object.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		m_scrollPanel.ResetPosition();
		m_gridEx.Reposition();

		m_newsScrollPanel.ResetPosition();
		m_newsTable.Reposition();

		for( int i = 0; i < m_newsObjs.Count; i++ )
		{
			m_newsObjs[i].Unload();
		}
	}

	public override void Back()
	{
		CloseWindow();
	}
}
