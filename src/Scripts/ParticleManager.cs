using UnityEngine;

// Used to maintain a global particle manager for playing particle effects which
//   are limted in number at any single time. This keeps new particle effects from
//   being created beyond the limit of the specific particle effect.
public class ParticleManager : MonoBehaviour
{
    public static bool s_initialized = false;
    public static ParticleManager s_instance = null;
    
    public ParticleAutoRelease[] m_effects = new ParticleAutoRelease[0];
    public int[] m_maxSimultaneous = new int[0];

    private GameObjectPoolManager m_goPoolMgr = new GameObjectPoolManager();
    public static GameObjectPoolManager GoPoolMgr { get { return s_instance.m_goPoolMgr; } }

    protected virtual void Start()
    {
        // m_effects and m_maxSimultaneous are parallel: entry x of the second is the pool size
        // preloaded for entry x of the first. On a length mismatch this instance never sets
        // s_initialized or s_instance, so ParticleAutoRelease skips its alive checks and GoPoolMgr
        // dereferences a null s_instance.
        if (m_effects.Length != m_maxSimultaneous.Length)
        {
            DebugConsole.LogError("[ParticleManager.Start] error, effects must have same number of entries as maxSimultaneous");
            return;
        }

        // Preload all particle prefabs if we have them
        for (int x=0; x < m_effects.Length; x++)
        {
            // Null effect slots get no pool.
            if (m_effects[x] != null)
                m_goPoolMgr.PreloadObject(m_effects[x].gameObject, m_maxSimultaneous[x], transform);
        }

		s_initialized = true;
        s_instance = this;
    }

    private void Update()
    {
    }

    public virtual void OnDestroy()
    {
        s_instance = null;
    }

    // Call this to play a particle effect based on the particleId passed in
    public ParticleAutoRelease PlayEffect(int effectNum, Vector3 position)
    {
        // Valid numbers run from 0 to m_effects.Length - 1. Anything outside that range is logged
        // and returns null.
        if (effectNum >= m_effects.Length || effectNum < 0)
        {
            DebugConsole.LogError("[ParticleManager.PlayEffect] error, trying to play an undefined effect number " + effectNum);
        }
        else
        {
            GameObject newObject = m_goPoolMgr.GetNextObject(m_effects[effectNum].gameObject, false);
            // A null result from the pool is passed back to the caller as null.
            if (newObject != null)
            {
                newObject.transform.position = position;
                // Position is set before activation because SetActive runs
                // ParticleAutoRelease.OnEnable, so the effect starts in its final place.
                newObject.SetActive(true);

                return newObject.GetComponent<ParticleAutoRelease>();
            }
        }

        return null;
    }

    // Call this to play a particle effect based on the particleId passed in, specifying normal forwards
    public ParticleAutoRelease PlayEffect(int effectNum, Vector3 position, Vector3 normForward)
    {
        if (effectNum >= m_effects.Length || effectNum < 0)
        {
            DebugConsole.LogError("[ParticleManager.PlayEffect] error, trying to play an undefined effect number " + effectNum);
        }
        else
        {
            GameObject newObject = m_goPoolMgr.GetNextObject(m_effects[effectNum].gameObject, false);
            if (newObject != null)
            {
                newObject.transform.position = position;
                // Points the effect's local Z axis along normForward.
                newObject.transform.forward = normForward;
                newObject.SetActive(true);

                return newObject.GetComponent<ParticleAutoRelease>();
            }
        }

        return null;
    }

    // Call this to play a particle effect based on the particleId passed in, specifying a parent object
    public ParticleAutoRelease PlayEffect(int effectNum, Vector3 position, GameObject parentGO)
    {
        if (effectNum >= m_effects.Length || effectNum < 0)
        {
            DebugConsole.LogError("[ParticleManager.PlayEffect] error, trying to play an undefined effect number " + effectNum);
        }
        else
        {
            GameObject newObject = m_goPoolMgr.GetNextObject(m_effects[effectNum].gameObject, false);
            if (newObject != null)
            {
                newObject.transform.position = position;
                newObject.SetActive(true);
                // A null parentGO keeps the current parent, which is the manager after a release.
                if (parentGO != null)
                    newObject.transform.parent = parentGO.transform;

                return newObject.GetComponent<ParticleAutoRelease>();
            }
        }

        return null;
    }

}
