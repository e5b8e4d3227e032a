/*
 * Requests and unloads a minion's UI picture project by its definition id; Awake stores the latest
 * instance in s_minionUiSheetManager.
 */
using UnityEngine;
using RalveZo;

/** The large layered pictures of minions (MinionDisplay), from each minion's UI project. */
public class MinionUiSheetManager : CCharacterProjectManager<UiMinionData, MinionUiSheetManager.MinionUiLoadData>
{
	public static MinionUiSheetManager s_minionUiSheetManager;

	public class MinionUiLoadData : LoadData
	{
	}

	void Awake()
	{
		s_minionUiSheetManager = this;
	}

	public void RequestMinion(MinionUiLoadData loadData, LoadedDelegate loadedDelegate, CMinionItem minion)
	{
		Request(loadData, loadedDelegate, minion.m_defID);
	}

	public void UnloadMinion(int defId)
	{
		Unload(defId);
	}

	protected override string ProjectLocation(int defId)
	{
		// A minion without preview data gives a null location.
		MinionPreview preview = CStaticDataCache.Singleton.FindMinionPreviewData(defId);
		return preview != null ? preview.m_uiProjectLocation : null;
	}
}
