/*
 * Loads a minion's character project by definition id and keeps each loaded project in a
 * dictionary keyed by project path, so repeat requests reuse it. A request goes from the id to its
 * preview data and project path. It then checks the dictionary and the linked-list cache, and only
 * otherwise asks CAssetManager for an asynchronous load that reports back through ProjectLoaded.
 * Every path ends in MinionLoaded, which fills the load data, calls the caller's delegate and then
 * clears the minion reference. Singleton is only set once Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;
using DataEditor;
using RalveZo;

public class MinionAssetManager : MonoBehaviour
{
	public delegate void MinionLoadedDelegate(MinionLoadData loadData);

	private Dictionary<string, ProjectObject> m_minionDictionary = new Dictionary<string, ProjectObject>();

	/// <summary>
	/// A requested project found here is moved out of this list and into the dictionary.
	/// </summary>
	private LinkedList<ProjectObject> m_assetCache = new LinkedList<ProjectObject>();
	private int m_cacheSize = 3;

	public enum LoadStatus
	{
		kIdle,
		kLoading,
		kLoaded,
		kLoadError
	}

	public class MinionLoadData
	{
		public MinionLoadedDelegate m_loadedDelegate = null;
		public CMinionItem m_minion = null;
		public LoadStatus m_loadStatus = LoadStatus.kIdle;
		public CharacterData m_characterData = null;
		public ProjectObject m_project = null;
		/// <summary>
		/// Copied from the minion's m_defID when a request starts.
		/// </summary>
		internal int m_defId;

		public void Clear()
		{
			m_minion = null;
		}
	}
	
	public MinionAssetManager()
	{
	}

	static private MinionAssetManager s_instance = null;
	static public MinionAssetManager Singleton
	{
		get { return s_instance; }
	}

	void Awake()
	{
		s_instance = this;
	}
	
	/// <summary>
	/// Returns the data only if the project is already in the dictionary; it never starts a load
	/// and never touches the reference count.
	/// </summary>
	public CharacterData RequestLoadedMinion(int defId)
	{
		MinionPreview minionStatData = CStaticDataCache.Singleton.FindMinionPreviewData(defId);
		if (m_minionDictionary.ContainsKey(minionStatData.m_projectLocation))
		{
			ProjectObject project = m_minionDictionary[minionStatData.m_projectLocation];
			return project.GetChild(typeof(CharacterData)) as CharacterData;
		}

		return null;
	}

	public void RequestMinion(MinionLoadData loadData, MinionLoadedDelegate loadedDelegate, CMinionItem minion)
	{
		loadData.m_loadedDelegate = loadedDelegate;
		loadData.m_minion = minion;
		loadData.m_loadStatus = LoadStatus.kLoading;
		loadData.m_characterData = null;
		loadData.m_project = null;
		loadData.m_defId = minion.m_defID;

		// An id of -1 fails at once: the delegate runs with kLoadError before this method returns,
		// and no project is used.
		if (loadData.m_defId == -1)
		{
			MinionLoaded(loadData, null, LoadStatus.kLoadError);
			return;
		}

		MinionPreview minionStatData = CStaticDataCache.Singleton.FindMinionPreviewData(loadData.m_defId);
		if (m_minionDictionary.ContainsKey(minionStatData.m_projectLocation))
		{
			ProjectObject project = m_minionDictionary[minionStatData.m_projectLocation];
			// Each request served from the dictionary adds one reference, which a later
			// UnloadMinion is expected to balance.
			project.m_refCnt++;
			MinionLoaded(loadData, project, LoadStatus.kLoaded);
			return;
		}
		else
		{
			for (LinkedListNode<ProjectObject> node = m_assetCache.First; node != null; node = node.Next)
			{
				if (node.Value.m_loadedAsset.m_assetPathStr == minionStatData.m_projectLocation)
				{
					m_assetCache.Remove(node);
					m_minionDictionary.Add(minionStatData.m_projectLocation, node.Value);
					// The delegate runs before m_refCnt++, so during the callback the count does
					// not yet include this request.
					MinionLoaded(loadData, node.Value, LoadStatus.kLoaded);
					node.Value.m_refCnt++;
					return;
				}
			}
		}

		Ptr<ProjectObject> myProj = new Ptr<ProjectObject>();
		// loadData rides along as the callback parameter and comes back to ProjectLoaded as its
		// object argument.
		CAssetManager.Singleton.LoadProject(minionStatData.m_projectLocation, new ProjectObject.ProjectLoadedCallback(ProjectLoaded), ref myProj, transform, loadData);
	}
	
	public void UnloadMinion(int defId)
	{
		if (defId == -1)
		{
			return;
		}
			
		MinionPreview minionStatData = CStaticDataCache.Singleton.FindMinionPreviewData(defId);
		if (m_minionDictionary.ContainsKey(minionStatData.m_projectLocation))
		{
			ProjectObject project = m_minionDictionary[minionStatData.m_projectLocation];
			CAssetManager.Singleton.UnloadProject(minionStatData.m_projectLocation, project);
			// The entry stays while references remain, so other holders can keep finding it.
			if (project.m_refCnt <= 0)
			{
				m_minionDictionary.Remove(minionStatData.m_projectLocation);
			}
			Resources.UnloadUnusedAssets();
		}
	}
	
	private void ProjectLoaded(ProjectObject po, object param)
	{
		MinionLoadData loadData = (MinionLoadData)param;
		CharacterData characterData = po.GetChild(typeof(CharacterData)) as CharacterData;
		if (characterData != null)
		{
			// These adjustments run only after a fresh load, before any delegate sees the data;
			// later requests reuse the adjusted object.
			characterData.SetYAdjust();
			characterData.SetHealthLoc();
			MinionLoaded(loadData, po, LoadStatus.kLoaded);

			// Two requests for the same path can both start a load before either finishes, so the
			// second arrival must not add the key again.
			if (!m_minionDictionary.ContainsKey(po.m_loadedAsset.m_assetPathStr))
			{
				m_minionDictionary.Add(po.m_loadedAsset.m_assetPathStr, po);
			}
		}
		else
		{
			MinionLoaded(loadData, po, LoadStatus.kLoadError);
		}
	}
	
	private void MinionLoaded(MinionLoadData loadData, ProjectObject po, LoadStatus status)
	{
		loadData.m_loadStatus = status;
		if (status == LoadStatus.kLoaded)
		{
			loadData.m_project = po;
			loadData.m_characterData = po.GetChild(typeof(CharacterData)) as CharacterData;
		}

		if (loadData.m_loadedDelegate != null)
		{
			loadData.m_loadedDelegate(loadData);
		}
		
		// Only m_minion is dropped; status, project and character data stay readable after the
		// callback.
		loadData.Clear();
	}
}
