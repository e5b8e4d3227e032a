using UnityEngine;
using System.Collections.Generic;
using DataEditor;

// The data projects (hero and minion previews, maps, atlases...), read from the data folder's Projects/<name>
// file, shared while loaded and counted by their users.
public class CAssetManager : IManagedSingleton
{
	static CAssetManager s_instance = null;
	public static CAssetManager Singleton
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new CAssetManager();
				SingletonManager.RegisterSingleton(s_instance);
			}
			return s_instance;
		}
	}

	// A restart reads the projects (and the player's flags in them) afresh.
	void IManagedSingleton.Shutdown()
	{
		s_instance = null;
	}

	Dictionary<string, ProjectObject> m_projects = new Dictionary<string, ProjectObject>();

	public void LoadProject(string name, ProjectObject.ProjectLoadedCallback cb, ref Ptr<ProjectObject> ptr, Transform parent, object param = null)
	{
		ProjectObject project;
		if (!m_projects.TryGetValue(name, out project) || project.m_loadedAsset.m_unloaded)
		{
			CLoadedAsset asset = CAssetLoader.Singleton.Load("Projects/" + name);
			TextAsset text = asset.m_asset as TextAsset;
			if (text == null)
			{
				Debug.LogWarning("CAssetManager: no project " + name + " in the data folder");
				project = new ProjectObject();
				project.m_nodeName = name;
			}
			else
			{
				project = EditableDataObjectFactory.LoadProject(text.text, name);
			}
			asset.m_assetPathStr = name;
			project.m_loadedAsset = asset;
			project.PostLoad(parent);
			project.PostLoadLate();
			m_projects[name] = project;
		}
		project.m_refCnt++;
		if (ptr == null)
			ptr = new Ptr<ProjectObject>();
		ptr.m_ptr = project;
		if (cb != null)
			cb(project, param);
	}

	// The node of that name in a loaded project (the editor's pointers reach across projects).
	public EditableDataObject FindNode(string name)
	{
		foreach (ProjectObject project in m_projects.Values)
		{
			EditableDataObject found = project.FindDescendent(name);
			if (found != null)
				return found;
		}
		return null;
	}

	public void UnloadProject(string name, ProjectObject project)
	{
		if (project == null && !m_projects.TryGetValue(name, out project))
			return;
		project.m_refCnt--;
		if (project.m_refCnt <= 0)
		{
			project.Unload();
			project.m_loadedAsset.Unload();
			m_projects.Remove(name);
		}
	}
}

// One asset read from the data folder, and the object made of it when it is a prefab.
public class CLoadedAsset
{
	public string m_assetPathStr;
	public Object m_asset;
	public GameObject InstantiatedGO;
	public bool m_unloaded = false;

	public void Unload()
	{
		CAssetLoader.Singleton.Unload(this);
	}
}

// Reads assets from the data folder and keeps the loaded ones until they are unloaded.
public class CAssetLoader
{
	static CAssetLoader s_instance = null;
	public static CAssetLoader Singleton
	{
		get
		{
			if (s_instance == null)
				s_instance = new CAssetLoader();
			return s_instance;
		}
	}

	List<CLoadedAsset> m_loaded = new List<CLoadedAsset>();
	int m_loading = 0;

	public int LoadingQueueCount { get { return m_loading; } }

	public CLoadedAsset Load(string path)
	{
		m_loading++;
		CLoadedAsset asset = new CLoadedAsset();
		asset.m_assetPathStr = path;
		asset.m_asset = Resources.Load(path);
		GameObject prefab = asset.m_asset as GameObject;
		if (prefab != null)
			asset.InstantiatedGO = (GameObject)Object.Instantiate(prefab);
		m_loaded.Add(asset);
		m_loading--;
		return asset;
	}

	public void Unload(CLoadedAsset asset)
	{
		if (asset.InstantiatedGO != null)
			Object.Destroy(asset.InstantiatedGO);
		asset.InstantiatedGO = null;
		asset.m_unloaded = true;
		m_loaded.Remove(asset);
	}

	public void Restart()
	{
		while (m_loaded.Count > 0)
			Unload(m_loaded[m_loaded.Count - 1]);
	}
}
