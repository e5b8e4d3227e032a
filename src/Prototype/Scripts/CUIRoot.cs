/*
 * Registers the first instance as the static singleton, then retries Init each frame until
 * CUIManager.Singleton exists.
 */
using UnityEngine;

public class CUIRoot : MonoBehaviour
{
	public static CUIRoot Singleton { get { return s_uiRoot; } }
	private static CUIRoot s_uiRoot = null;
	private bool m_initialized = false;

	public void Awake()
    {
        if (s_uiRoot != null)
        {
            return;
        }
        s_uiRoot = this;
	}

	public void Init() 
	{
		if(CUIManager.Singleton != null)
		{
			m_initialized = true;
		}
	}
	
	// Update is called once per frame
	public void Update()
	{
		if(!m_initialized)
		{
			Init();
			return;
		}
	}
}
