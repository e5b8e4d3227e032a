/*
 * Holds the per-cube state that VoxelManager reads and advances, switches its rigidbody between
 * kinematic and simulated, and paints one colour over every vertex of its mesh. Init lazily caches
 * the mesh, rigidbody and collider, and only SetColors calls it, so SetColors must run before
 * MakeKinematic or EnableCollisions touch the still-unset rigidbody and collider.
 */
using UnityEngine;
using P31;

public class VoxelObject : MonoBehaviour {
    public enum VoxelMode {
        kExploding,
        kAssembling,
        kAssembled,
        kSwitching,
        kSwitched,
        kDead
    }

		[HideInInspector]
		public float m_lifeTimer;
		[HideInInspector]
		public float m_freezeTimer;
		[HideInInspector]
		public Vector3 m_explodeCenter;
		[HideInInspector]
		public Vector3 m_startPos;
		[HideInInspector]
		public Vector3 m_endPos;
		[HideInInspector]
    public Quaternion m_endRot;
		[HideInInspector]
		public Rigidbody m_rigidBody;
		[HideInInspector]
		public float m_displayScale;
		[HideInInspector]
		public float m_endDisplayScale;
		[HideInInspector]
		public float m_explodeScale;
    [HideInInspector]
    public BridafenCharacter m_owner;

		[HideInInspector]
		public VoxelMode m_mode;

		[HideInInspector]
		public RalveZo.MapCollector m_collector;

		Mesh m_mesh;
    Color32[] m_colors;
    BoxCollider m_collider;
    bool m_initialized = false;
		
	void Init() {
		if(m_initialized) {
			return;
		}
		m_initialized = true;
		
		m_mesh = GetComponent<MeshFilter>().mesh;
		m_rigidBody = GetComponent<Rigidbody>();
		m_collider = GetComponent<BoxCollider>();
        // One entry per mesh vertex, reused by every SetColors call so the cube is flat-coloured.
        m_colors = new Color32[m_mesh.vertices.Length];
	}

	void Start() {

    }

    /// <summary>
    /// Unlike EnableCollisions(false), leaves the collider on while stopping physics motion.
    /// </summary>
    public void MakeKinematic() {
        m_rigidBody.useGravity = false;
        m_rigidBody.isKinematic = true;
        m_collider.enabled = true;
    }

    /// <summary>
    /// false means kinematic, no gravity and no collider, so the cube stays where it is placed.
    /// </summary>
    public void EnableCollisions(bool enable) {
        if (enable) {
            m_rigidBody.useGravity = true;
            m_rigidBody.isKinematic = false;
            m_collider.enabled = true;
        } else {
            m_rigidBody.useGravity = false;
            m_rigidBody.isKinematic = true;
            m_collider.enabled = false;
        }
    }
	
    public void SetColors(Color32 color) {
        Init();
        for (int i = 0; i < m_colors.Length; i++) {
            m_colors[i] = color;
        }
        m_mesh.colors32 = m_colors;
    }
	
	// Update is called once per frame
	void Update () {
	}
}
