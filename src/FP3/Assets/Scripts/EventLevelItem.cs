/*
 * Fills one event level entry from an EventEndlessDungeonLevelInfo. It sets the title, energy
 * cost, event points, monster affinity icon, a map preview texture looked up in the event window's
 * UI project, and a play or replay label. PlayClicked passes the stored level to the endless
 * dungeon selection, so Setup must run first. Reset clears the stored data and hides the entry.
 */
using UnityEngine; 
using System.Collections.Generic; 
using EngineData;

public class EventLevelItem : MonoBehaviour 
{
	public UILabel m_title;
	public UITexture m_levelPreviewImage;
	public Texture2D m_loadingImage;
	public UILabel m_cost;
	public UILabel m_eventCubes;
	public GameObject m_noAffinity;
	public UISprite m_affinityIcon;
	public UIGrid m_affinityGrid;
	public UIButton m_playButton;
	public UILabel m_playButtonText;
	public UILabel m_complete;
	public EventEndlessDungeonLevelInfo m_info;
	public EventInfo m_eventInfo;
	private List<UISprite> m_affinityIcons = new List<UISprite>();

	public void Init() 
	{

	}

	public void Awake()
	{
		m_affinityIcons.Add(m_affinityIcon);
	}

	public void Setup(EventEndlessDungeonLevelInfo levelInfo, EventInfo eventInfo, bool replay = false)
	{
		DebugConsole.Log(gameObject.name + " " + levelInfo.ID);
		m_info = levelInfo;
		m_eventInfo = eventInfo;
		
		// The level number is formatted with thousands separators into the localized title
		// pattern.
		m_title.text = string.Format(IdolLanguage.Get("evw.level.title"), m_info.m_level.ToString("N0"));
		m_cost.text = string.Format("{0:n0}", m_info.m_energy);
		m_eventCubes.text = string.Format("{0:n0}", m_info.m_eventPoints);

		string monsterAffinity = StatData.GetSmallAffinitySpriteName(m_info.m_monsterAffinity);
		
		// An empty sprite name means no affinity, so the placeholder is shown instead.
		if(monsterAffinity != string.Empty)
		{
			m_affinityIcon.gameObject.SetActive(true);
			m_noAffinity.gameObject.SetActive(false);
			CUtilFunctions.SetSprite(m_affinityIcon, monsterAffinity, true);
		}
		else
		{
			m_affinityIcon.gameObject.SetActive(false);
			m_noAffinity.gameObject.SetActive(true);
		}
		
		if(replay)
		{
			m_playButtonText.textKey = "evw.level.replay";
			
			// m_complete is optional on this entry; replay mode shows it and play mode hides it.
			if(m_complete != null)
			{
				m_complete.gameObject.SetActive(true);
			}
		}
		else
		{
			m_playButtonText.textKey = "evw.level.play";
			
			if(m_complete != null)
			{
				m_complete.gameObject.SetActive(false);
			}
		}
		
		if(!string.IsNullOrEmpty(m_info.m_mapPreview) && EventWindow.s_eventWindow.UIProject != null)
		{
			var images = EventWindow.s_eventWindow.UIProject.GetDescendentsOfType<ImageData>();
			// Takes the first image whose lowercased node name contains m_mapPreview; only the
			// node name side is lowercased.
			var image = images.Find(i => i.m_nodeName.ToLower().Contains(m_info.m_mapPreview));
			
			if(image != null)
			{				
				m_levelPreviewImage.mainTexture = image.GetAsTexture();
			}
			else
			{
				// A missing or unmatched preview falls back to m_loadingImage.
				m_levelPreviewImage.mainTexture = m_loadingImage;
			}
		}
		else
		{
			m_levelPreviewImage.mainTexture = m_loadingImage;
		}
		
		m_affinityGrid.Reposition();
		
		m_playButton.gameObject.SetActive( true );
	}
	
	public void PlayClicked()
	{
		DebugConsole.Log(m_eventInfo.m_projName + " " + m_info.ID);
		BridafenGlobalVariables.s_globalVariables.m_endlessDungeon.SelectLevel(m_eventInfo.m_projName, m_info);
	}
	
	public void Reset()
	{
		// Cleared so a hidden entry holds no level until Setup runs again.
		m_info = null;
		m_eventInfo = null;
		
		this.gameObject.SetActive(false);
	}
}
