/*
 * Loads a minion's icon project by definition id and keeps each loaded project in a dictionary
 * keyed by icon project path, with a reference count per project. A request checks the dictionary
 * and then the linked-list cache. Otherwise it starts an asynchronous CAssetManager load that
 * reports back through ProjectLoaded. Every outcome goes through MinionLoaded, which sets the
 * status, calls the delegate and then clears the icon data. UnloadAll releases every project in
 * the dictionary at once. Awake publishes the instance through s_minionIconManager.
 */
using System.Collections.Generic;
using UnityEngine;
using RalveZo;
using DataEditor;

public class MinionIconManager : MonoBehaviour
{
	public delegate void MinionIconLoadedDelegate(MinionIconLoadData loadData);
	public static MinionIconManager s_minionIconManager;
	private Dictionary<string, ProjectObject> m_minionDictionary = new Dictionary<string, ProjectObject>();
	
	private LinkedList<ProjectObject> m_assetCache = new LinkedList<ProjectObject>();
	private int m_cacheSize = 3;
	
	public enum LoadStatus
	{
		kIdle,
		kLoading,
		kLoaded,
		kLoadError
	}
	
	public class MinionIconLoadData
	{
		public MinionIconLoadedDelegate m_loadedDelegate = null;
		public LoadStatus m_loadStatus = LoadStatus.kIdle;
		public MinionIconData m_characterData = null;
		public ProjectObject m_project = null;
		/// <summary>
		/// Set from the defID argument at the start of each request.
		/// </summary>
		internal int m_defId;
		
		/// <summary>
		/// Clearing the icon data means a delegate must read or copy m_characterData during its
		/// call, because afterwards only m_project still reaches it.
		/// </summary>
		public void Clear()
		{
			m_characterData = null;
		}
	}
	
	public MinionIconManager()
	{

	}
	
	void Awake()
	{
		s_minionIconManager = this;
	}
	
	
	public void RequestMinion(MinionIconLoadData loadData, MinionIconLoadedDelegate loadedDelegate, int defID)
	{
		loadData.m_loadedDelegate = loadedDelegate;
		loadData.m_loadStatus = LoadStatus.kLoading;
		loadData.m_characterData = null;
		loadData.m_project = null;
		loadData.m_defId = defID;
		
		// An id of -1 reports kLoadError to the delegate synchronously, without looking up preview
		// data.
		if (loadData.m_defId == -1)
		{
			MinionLoaded(loadData, null, LoadStatus.kLoadError);
			return;
		}
		
		MinionPreview minionStatData = CStaticDataCache.Singleton.FindMinionPreviewData(loadData.m_defId);
		if (m_minionDictionary.ContainsKey(minionStatData.m_iconProjectLocation))
		{
			ProjectObject project = m_minionDictionary[minionStatData.m_iconProjectLocation];
			// A dictionary hit adds one reference and completes synchronously.
			project.m_refCnt++;
			MinionLoaded(loadData, project, LoadStatus.kLoaded);
			return;
		}
		else
		{
			for (LinkedListNode<ProjectObject> node = m_assetCache.First; node != null; node = node.Next)
			{
				if (node.Value.m_loadedAsset.m_assetPathStr == minionStatData.m_iconProjectLocation)
				{
					m_assetCache.Remove(node);
					m_minionDictionary.Add(minionStatData.m_iconProjectLocation, node.Value);
					// The callback runs before this project's m_refCnt++.
					MinionLoaded(loadData, node.Value, LoadStatus.kLoaded);
					node.Value.m_refCnt++;
					return;
				}
			}
		}
		
		Ptr<ProjectObject> myProj = new Ptr<ProjectObject>();
		CAssetManager.Singleton.LoadProject(minionStatData.m_iconProjectLocation, new ProjectObject.ProjectLoadedCallback(ProjectLoaded), ref myProj, transform, loadData);
	}
	
	public void UnloadMinion(int defId)
	{
		if (defId == -1)
		{
			return;
		}
		
		MinionPreview minionStatData = CStaticDataCache.Singleton.FindMinionPreviewData(defId);
		// An id whose icon project is not in the dictionary is ignored.
		if (m_minionDictionary.ContainsKey(minionStatData.m_iconProjectLocation))
		{
			ProjectObject project = m_minionDictionary[minionStatData.m_iconProjectLocation];
			CAssetManager.Singleton.UnloadProject(minionStatData.m_iconProjectLocation, project);
			// Removes the key only once no references remain.
			if (project.m_refCnt <= 0)
			{
				m_minionDictionary.Remove(minionStatData.m_iconProjectLocation);
			}
			Resources.UnloadUnusedAssets();
		}
	}
	
	public void UnloadAll()
	{
		// Every project is unloaded once, whatever its m_refCnt.
		foreach(KeyValuePair<string,ProjectObject> pair in m_minionDictionary)
		{
			ProjectObject project = pair.Value;
			string key = pair.Key;
			
			CAssetManager.Singleton.UnloadProject(key, project);
		}
		
		// Clearing after the loop avoids changing the dictionary while it is being enumerated.
		m_minionDictionary.Clear();
		
		Resources.UnloadUnusedAssets();
	}
	
	private void ProjectLoaded(ProjectObject po, object param)
	{
		MinionIconLoadData loadData = (MinionIconLoadData)param;
		MinionIconData characterData = po.GetChild(typeof(MinionIconData)) as MinionIconData;
		// The result is stored before the null check, so a failed lookup leaves the field null on
		// the error path.
		loadData.m_characterData = characterData;
		if (characterData != null)
		{
			MinionLoaded(loadData, po, LoadStatus.kLoaded);
			
			// Guards against a second load of the same path finishing after the first has already
			// added the key.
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
	
	private void MinionLoaded(MinionIconLoadData loadData, ProjectObject po, LoadStatus status)
	{
		loadData.m_loadStatus = status;
		if (status == LoadStatus.kLoaded)
		{
			loadData.m_project = po;
			loadData.m_characterData = po.GetChild(typeof(MinionIconData)) as MinionIconData;
		}

		if (loadData.m_loadedDelegate != null)
		{
			loadData.m_loadedDelegate(loadData);
		}
		
		loadData.Clear();
	}
}
