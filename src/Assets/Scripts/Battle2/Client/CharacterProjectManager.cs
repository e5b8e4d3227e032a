using System.Collections.Generic;
using UnityEngine;
using DataEditor;

/**
 * Loads the data project of a character (where its preview says), shares it while its requests hold it and
 * hands its TData to each request's delegate. HeroIconManager, HeroUiSheetManager and MinionUiSheetManager.
 * */
public abstract class CCharacterProjectManager<TData, TLoad> : MonoBehaviour
	where TData : EditableDataObject
	where TLoad : CCharacterProjectManager<TData, TLoad>.LoadData
{
	public enum LoadStatus
	{
		kIdle,
		kLoading,
		kLoaded,
		kLoadError
	}

	public delegate void LoadedDelegate(TLoad loadData);

	public class LoadData
	{
		public LoadedDelegate m_loadedDelegate = null;
		public LoadStatus m_loadStatus = LoadStatus.kIdle;
		public TData m_characterData = null;
		public ProjectObject m_project = null;
		internal int m_defId;
	}

	/** The projects this manager holds, with how many requests hold each. */
	private Dictionary<string, int> m_held = new Dictionary<string, int>();

	/** Where the project of the character with this definition is. */
	protected abstract string ProjectLocation(int defId);

	protected void Request(TLoad loadData, LoadedDelegate loadedDelegate, int defId)
	{
		loadData.m_loadedDelegate = loadedDelegate;
		loadData.m_loadStatus = LoadStatus.kLoading;
		loadData.m_characterData = null;
		loadData.m_project = null;
		loadData.m_defId = defId;
		string location = defId == -1 ? null : ProjectLocation(defId);
		if (string.IsNullOrEmpty(location))
		{
			Finish(loadData, null);
			return;
		}

		int held;
		m_held.TryGetValue(location, out held);
		m_held[location] = held + 1;
		Ptr<ProjectObject> project = new Ptr<ProjectObject>();
		CAssetManager.Singleton.LoadProject(location, ProjectLoaded, ref project, transform, loadData);
	}

	protected void Unload(int defId)
	{
		string location = defId == -1 ? null : ProjectLocation(defId);
		int held;
		if (location != null && m_held.TryGetValue(location, out held))
		{
			CAssetManager.Singleton.UnloadProject(location, null);
			if (held > 1)
				m_held[location] = held - 1;
			else
				m_held.Remove(location);
		}
	}

	public void UnloadAll()
	{
		foreach (KeyValuePair<string, int> pair in m_held)
		{
			for (int i = 0; i < pair.Value; ++i)
			{
				CAssetManager.Singleton.UnloadProject(pair.Key, null);
			}
		}
		m_held.Clear();
	}

	private void ProjectLoaded(ProjectObject po, object param)
	{
		Finish((TLoad)param, po);
	}

	private void Finish(TLoad loadData, ProjectObject po)
	{
		loadData.m_project = po;
		loadData.m_characterData = po != null ? po.GetChild(typeof(TData)) as TData : null;
		loadData.m_loadStatus = loadData.m_characterData != null ? LoadStatus.kLoaded : LoadStatus.kLoadError;
		if (loadData.m_loadedDelegate != null)
		{
			loadData.m_loadedDelegate(loadData);
		}
	}
}
