using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The manifest of asset bundles (data projects as "<project>.bytes"): every bundle the game has ships in the
// data folder's Projects/; one that is asked for and is not there is reported and dropped.
public class CBundleManifester
{
	public delegate void ManifestCallback();

	public static bool s_downloadingBundles = false;
	static CBundleManifester s_instance = null;
	public static CBundleManifester Singleton
	{
		get
		{
			if (s_instance == null)
				s_instance = new CBundleManifester();
			return s_instance;
		}
	}

	List<string> m_pending = new List<string>();

	public void LoadVersions(ManifestCallback cb)
	{
		m_pending.Clear();
		s_downloadingBundles = false;
		if (cb != null)
			cb();
	}

	public void CheckForNew(List<string> bundles)
	{
		for (int i = 0; i < bundles.Count; ++i)
		{
			string project = "Projects/" + System.IO.Path.ChangeExtension(bundles[i], null);
			if (Resources.Load(project) == null && !m_pending.Contains(bundles[i]))
				m_pending.Add(bundles[i]);
		}
	}

	public int GetRemainingCount()
	{
		return m_pending.Count;
	}

	public IEnumerator CheckVersions(ManifestCallback cb = null)
	{
		s_downloadingBundles = m_pending.Count > 0;
		while (m_pending.Count > 0)
		{
			Debug.LogWarning("CBundleManifester: bundle " + m_pending[0] + " is not in the data folder");
			m_pending.RemoveAt(0);
			yield return null;
		}
		s_downloadingBundles = false;
		if (cb != null)
			cb();
	}
}
