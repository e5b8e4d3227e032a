/*
 * Loads hero character projects on request and reports each result through a delegate carried in a
 * HeroLoadData object. A hero's definition id maps through CStaticDataCache to a project location,
 * which keys m_heroDictionary, so heroes with the same location share one ProjectObject. A request
 * is answered at once from that dictionary or the m_assetCache list; otherwise CAssetManager loads
 * the project and calls back into ProjectLoaded. Every outcome ends in HeroLoaded, which fills the
 * load data and fires the delegate.
 */
using UnityEngine;

using System.Collections.Generic;

using DataEditor;
using RalveZo;

public class HeroAssetManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Singleton returns null until this component has awoken.
    /// </summary>
    private static HeroAssetManager s_instance;

    public static HeroAssetManager Singleton
    {
        get { return s_instance; }
    }

    public enum LoadStatus
    {
        kIdle,
        kLoading,
        kLoaded,
        kLoadError
    }

    /// <summary>
    /// Per-request state handed to the caller's delegate; each Request call overwrites its fields,
    /// so one object can be reused.
    /// </summary>
    public class HeroLoadData
    {
        public HeroLoadedDelegate m_loadedDelegate;
        public CHeroItem m_hero;
        public LoadStatus m_loadStatus;
        public CharacterData m_characterData;
        public ProjectObject m_project;
        internal int m_defId;

        /// <summary>
        /// Only the hero reference is dropped; status, project and character data stay readable
        /// after the delegate returns.
        /// </summary>
        public void Clear()
        {
            m_hero = null;
        }
    }

    /// <summary>
    /// Projects currently in use, keyed by project location string.
    /// </summary>
    Dictionary<string, ProjectObject> m_heroDictionary = new Dictionary<string, ProjectObject>();

    /// <summary>
    /// Searched by asset path when a location is missing from the dictionary; a match is moved out
    /// of this list and back into the dictionary.
    /// </summary>
    LinkedList<ProjectObject> m_assetCache = new LinkedList<ProjectObject>();
    int m_cacheSize = 3;

    void Awake()
    {
        s_instance = this;
    }

    /// <summary>
    /// Looks only in the dictionary, not the cache list, and leaves the reference count unchanged;
    /// returns null when the project is not held.
    /// </summary>
    public CharacterData RequestLoadedHero(int defId)
    {
        // first see if its already been loaded
        var projLoc = CStaticDataCache.Singleton.FindPreviewData(defId);
        if (m_heroDictionary.ContainsKey(projLoc.m_projectLocation))
        {
            // we found it!
            var pj = m_heroDictionary[projLoc.m_projectLocation];
            return pj.GetChild(typeof(CharacterData)) as CharacterData;
        }

        return null;
    }

    public delegate void HeroLoadedDelegate(HeroLoadData loadData);

    public void RequestHero(HeroLoadData loadData, HeroLoadedDelegate loadedDelegate, CHeroItem hero)
    {
        loadData.m_loadedDelegate = loadedDelegate;
        loadData.m_hero = hero;
        loadData.m_loadStatus = LoadStatus.kLoading;
        loadData.m_characterData = null;
        loadData.m_project = null;
        loadData.m_defId = hero.m_defID;
        // An id of -1 fails at once: the delegate runs synchronously with kLoadError and no
        // project.
        if (loadData.m_defId == -1)
        {
            HeroLoaded(loadData, null, LoadStatus.kLoadError);
            return;
        }

        // first see if its already been loaded
        var projLoc = CStaticDataCache.Singleton.FindPreviewData(loadData.m_defId);
        if (m_heroDictionary.ContainsKey(projLoc.m_projectLocation))
        {
            // we found it!
            var pj = m_heroDictionary[projLoc.m_projectLocation];
            // Each successful request adds one reference for UnloadHero to release.
            pj.m_refCnt++;
            HeroLoaded(loadData, pj, LoadStatus.kLoaded);
            return;
        }

        for (var node = m_assetCache.First;
            node != null;
            node = node.Next)
        {
            if (node.Value.m_loadedAsset.m_assetPathStr == projLoc.m_projectLocation)
            {
                m_assetCache.Remove(node);
                m_heroDictionary.Add(projLoc.m_projectLocation, node.Value);
                HeroLoaded(loadData, node.Value, LoadStatus.kLoaded);
                // The count rises after the delegate has run, so the delegate sees the value from
                // before this request.
                node.Value.m_refCnt++;
                return;
            }
        }
        
        Ptr<ProjectObject> proj = new Ptr<ProjectObject>();
        // Asynchronous path: loadData travels as the callback parameter to ProjectLoaded, and its
        // status stays kLoading until then.
        CAssetManager.Singleton.LoadProject(projLoc.m_projectLocation, ProjectLoaded, ref proj, transform, loadData);        
    }

    /// <summary>
    /// Same path as RequestHero, with the social item stored as the hero.
    /// </summary>
    public void RequestSocialHero(HeroLoadData loadData, HeroLoadedDelegate loadedDelegate, CSocialItem si)
    {
        loadData.m_loadedDelegate = loadedDelegate;
        loadData.m_hero = si;
        loadData.m_loadStatus = LoadStatus.kLoading;
        loadData.m_characterData = null;
        loadData.m_project = null;
        loadData.m_defId = si.m_defID;
        if (loadData.m_defId == -1)
        {
            HeroLoaded(loadData, null, LoadStatus.kLoadError);
            return;
        }

        // first see if its already been loaded
        var projLoc = CStaticDataCache.Singleton.FindPreviewData(loadData.m_defId);
        if (m_heroDictionary.ContainsKey(projLoc.m_projectLocation))
        {
            // we found it!
            var pj = m_heroDictionary[projLoc.m_projectLocation];
            pj.m_refCnt++;
            HeroLoaded(loadData, pj, LoadStatus.kLoaded);
            return;
        }

        for (var node = m_assetCache.First;
            node != null;
            node = node.Next)
        {
            if (node.Value.m_loadedAsset.m_assetPathStr == projLoc.m_projectLocation)
            {
                m_assetCache.Remove(node);
                m_heroDictionary.Add(projLoc.m_projectLocation, node.Value);
                HeroLoaded(loadData, node.Value, LoadStatus.kLoaded);
                node.Value.m_refCnt++;
                return;
            }
        }

        Ptr<ProjectObject> proj = new Ptr<ProjectObject>();
        CAssetManager.Singleton.LoadProject(projLoc.m_projectLocation, ProjectLoaded, ref proj, transform, loadData);
    }

    public void UnloadHero(int defId)
    {
        if (defId == -1)
            return;

        var projLoc = CStaticDataCache.Singleton.FindPreviewData(defId);
        if (m_heroDictionary.ContainsKey(projLoc.m_projectLocation))
        {
            var project = m_heroDictionary[projLoc.m_projectLocation];
            // The reference count below is read after UnloadProject has run.
            CAssetManager.Singleton.UnloadProject(projLoc.m_projectLocation, project);

            if (project.m_refCnt <= 0)
            {
                m_heroDictionary.Remove(projLoc.m_projectLocation);
            }

            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// A project without a CharacterData child is reported as kLoadError and is not stored.
    /// </summary>
    void ProjectLoaded(ProjectObject po, object param)
    {
        HeroLoadData hld = (HeroLoadData)param;

        var hld1 = po.GetChild(typeof(CharacterData)) as CharacterData;
        if (hld1 != null)
        {
            hld1.SetYAdjust();
            hld1.SetHealthLoc();
            // The delegate runs before the project enters the dictionary, so on a first load
            // RequestLoadedHero still returns null inside it.
            HeroLoaded(hld, po, LoadStatus.kLoaded);

            if (!m_heroDictionary.ContainsKey(po.m_loadedAsset.m_assetPathStr))
                m_heroDictionary.Add(po.m_loadedAsset.m_assetPathStr, po);
        }
        else
        {
            HeroLoaded(hld, po, LoadStatus.kLoadError);
        }
    }

    /// <summary>
    /// Shared end point for every outcome; on kLoadError the project and character data keep the
    /// nulls set by the request.
    /// </summary>
    void HeroLoaded(HeroLoadData loadData, ProjectObject po, LoadStatus status)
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

        // Runs after the delegate, so m_hero can only be read inside the delegate.
        loadData.Clear();
    }
}
