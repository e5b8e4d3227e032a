/*
 * Loads and unloads each hero's UI character data through the base project manager, keyed by the
 * hero's definition id. RequestHero passes the hero's m_defID on, and ProjectLocation takes the
 * project path from that hero's preview data, or null when there is none.
 */
using UnityEngine;
using RalveZo;

/** The large layered pictures of heroes (HeroDisplay), from each hero's UI project. */
public class HeroUiSheetManager : CCharacterProjectManager<UiCharacterData, HeroUiSheetManager.HeroUiLoadData>
{
	public static HeroUiSheetManager s_heroUiSheetManager;

	public class HeroUiLoadData : LoadData
	{
	}

	void Awake()
	{
		s_heroUiSheetManager = this;
	}

	public void RequestHero(HeroUiLoadData loadData, LoadedDelegate loadedDelegate, CHeroItem hero)
	{
		Request(loadData, loadedDelegate, hero.m_defID);
	}

	public void UnloadHero(int defId)
	{
		Unload(defId);
	}

	protected override string ProjectLocation(int defId)
	{
		HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData(defId);
		return preview != null ? preview.m_uiProjectLocation : null;
	}
}
