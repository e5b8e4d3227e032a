using UnityEngine;
using System.Collections;

// Used by the Particle Manager to automatically release a particle back into the
//   game object pool once prompted. Releasing the particle effect is done using
//   the ReturnObject() function.
[RequireComponent(typeof(ParticleSystem))]
public class ParticleAutoRelease : GameObjectPoolObject
{
	private float m_trailTime;
	
	private void OnEnable()
	{
		if (ParticleManager.s_initialized)
		{
	        TrailRenderer tr = GetTrailRenderer();
	        if (tr != null)
	        {
	            // Store the value in the inspector then disable it so the clear is instant
                // Only store the time if it was not already cleared
                if (tr.time != -1f)
                    m_trailTime = tr.time;
	            // -1 marks a trail that is already cleared, so enabling again before
	            // ResetTrailTimer runs does not overwrite the stored inspector time.
	            tr.time = -1f;
	            StartCoroutine(ResetTrailTimer());
	        }
	
			StartCoroutine("CR_CheckIfAlive");
		}
	}
	
	// Checks every half second to see if our particle effect is still alive. If not we
	// release it back to the pool.
	private IEnumerator CR_CheckIfAlive()
	{
		while (enabled)
		{
			yield return new WaitForSeconds(0.5f);
			// enabled is checked again after the wait because the object may have been disabled or
			// released during that half second.
			if (!particleSystem.IsAlive(true) && enabled)
			{
				ReturnObject();
			}
		}
	}
	
	public void ReturnObject()
	{
		// See if we need to kill this
		if (particleSystem != null && particleSystem.IsAlive(true))
			particleSystem.Stop(true);
		
		ParticleManager.GoPoolMgr.ReleaseObject(this);
		// Reparents under the manager so a pooled effect no longer follows the parent that
		// PlayEffect may have given it.
		transform.parent = ParticleManager.s_instance.transform;
	}
	
	IEnumerator ResetTrailTimer()
	{
	    // Two frames pass with the trail time at -1, so the old trail is cleared before its length
	    // comes back.
	    yield return null;
        yield return null;
	    TrailRenderer tr = GetTrailRenderer();
		if (tr != null)
		{
            tr.time = m_trailTime;
		}
	}
	
    TrailRenderer GetTrailRenderer()
    {
        try
        {
            // The cast throws when the renderer is some other type; the catch turns that into a
            // null return.
            TrailRenderer tr = (TrailRenderer) gameObject.renderer;
            return tr;
        }
        catch (System.Exception)
        {
            // Getting TrailRenderer is failing
            // No big deal
        }

        return null;
    }
}
