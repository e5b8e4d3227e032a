using UnityEngine;

// Freezes an object's animations while the game pauses them (TickManager.PausedAnim) and restores them after.
// Subclasses record what to freeze in SetupPause, freeze it in SetupPrePause and restore it in LoadPostPause.
public abstract class CPauseMecanim : MonoBehaviour
{
	private bool m_paused = false;

	protected virtual void Start()
	{
		SetupPause();
	}

	protected virtual void Update()
	{
		bool paused = TickManager.s_tickManager != null && TickManager.s_tickManager.PausedAnim;
		if (paused == m_paused)
		{
			return;
		}
		m_paused = paused;
		if (paused)
		{
			SetupPrePause();
		}
		else
		{
			LoadPostPause();
		}
	}

	protected virtual void SetupPause()
	{
	}

	protected virtual void SetupPrePause()
	{
	}

	protected virtual void LoadPostPause()
	{
	}
}
