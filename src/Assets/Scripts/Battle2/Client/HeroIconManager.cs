/*
 * Serves hero icon projects: RequestHero hands straight to the shared Request, and ProjectLocation
 * finds the icon project through the hero's preview.
 */
using UnityEngine;
using RalveZo;

/** The small pictures of heroes (HeroIcon), the hero twin of MinionIconManager. */
public class HeroIconManager : CCharacterProjectManager<HeroIconData, HeroIconManager.HeroIconLoadData>
{
	public static HeroIconManager s_heroIconManager;

	public class HeroIconLoadData : LoadData
	{
	}

	void Awake()
	{
		s_heroIconManager = this;
	}

	public void RequestHero(HeroIconLoadData loadData, LoadedDelegate loadedDelegate, int defID)
	{
		Request(loadData, loadedDelegate, defID);
	}

	/// <summary>
	/// A defId with no preview gives null, which Request reports as kLoadError without loading
	/// anything.
	/// </summary>
	protected override string ProjectLocation(int defId)
	{
		HeroPreview preview = CStaticDataCache.Singleton.FindPreviewData(defId);
		return preview != null ? preview.m_iconProjectLocation : null;
	}
}
