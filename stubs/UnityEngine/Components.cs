// Stands in for Unity's built-in components (camera, colliders, rigidbody, renderers, particles, animation): plain state, real camera maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Built-in components are kept as plain state with no rendering or physics simulation. Camera
	/// alone does real conversions between world, viewport and screen space, from its transform,
	/// its field of view or orthographic size, and the Screen size.
	/// </summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// Starts orthographic with size 1, whereas a new Unity camera is perspective with size 5.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 1f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public float aspect
		{
			get { return pixelRect.width / pixelRect.height; }
		}

		float HalfHeight(float distance)
		{
			return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}

		// Viewport: (0,0) bottom left to (1,1) top right, z the distance in front of the camera (its scale is ignored, as in Unity).
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeight(local.z);
			return new Vector3(local.x / (half * aspect) * 0.5f + 0.5f, local.y / half * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float half = HalfHeight(position.z);
			var local = new Vector3((position.x - 0.5f) * 2f * half * aspect, (position.y - 0.5f) * 2f * half, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public bool isKinematic;
		public float mass = 1f;
		/// <summary>
		/// Nothing here applies gravity or moves the body; velocity changes only through
		/// AddExplosionForce or direct assignment.
		/// </summary>
		public Vector3 velocity;

		// One physics step of a push away from the explosion, fading to nothing at its radius.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			Vector3 away = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
			float fade = explosionRadius > 0f ? Mathf.Clamp01(1f - away.magnitude / explosionRadius) : 1f;
			if (!isKinematic)
			{
				velocity += away.normalized * explosionForce * fade / mass * Host.FixedDeltaTime;
			}
		}
	}

	public class Renderer : Component
	{
		Material m_material;

		public bool enabled = true;
		public Material sharedMaterial;

		// This renderer's own copy of its shared material, made on first use.
		public Material material
		{
			get
			{
				if (m_material == null)
				{
					m_material = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
					sharedMaterial = m_material;
				}
				return m_material;
			}
			set
			{
				m_material = value;
				sharedMaterial = value;
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh;

		// This filter's own mesh, made on first use from the shared one.
		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
					if (sharedMesh != null)
					{
						m_mesh.vertices = (Vector3[])sharedMesh.vertices.Clone();
						m_mesh.triangles = (int[])sharedMesh.triangles.Clone();
						m_mesh.colors32 = (Color32[])sharedMesh.colors32.Clone();
					}
					sharedMesh = m_mesh;
				}
				return m_mesh;
			}
			set
			{
				m_mesh = value;
				sharedMesh = value;
			}
		}
	}

	public class LightProbeGroup : Component
	{
	}

	// Plays from the moment it is made (play on awake) for its duration; emitted particles live for their lifetime.
	public class ParticleSystem : Component
	{
		readonly List<float> m_particleDeaths = new List<float>();
		float m_playStart;
		bool m_playing = true;

		public float duration = 1f;
		public bool loop;

		public ParticleSystem()
		{
			m_playStart = Time.time;
		}

		public bool isPlaying
		{
			get { return m_playing && (loop || Time.time < m_playStart + duration); }
		}

		int particleCount
		{
			get
			{
				m_particleDeaths.RemoveAll(t => t <= Time.time);
				return m_particleDeaths.Count;
			}
		}

		public void Play()
		{
			m_playing = true;
			m_playStart = Time.time;
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_playing = false;
			}
		}

		public bool IsAlive(bool withChildren = true)
		{
			return Array.Exists(Systems(withChildren), ps => ps.isPlaying || ps.particleCount > 0);
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			m_particleDeaths.Add(Time.time + lifetime);
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	// Time runs with Time.time at the state's speed; a clip plays once through its length.
	public class AnimationState
	{
		float m_time;
		float m_speed = 1f;
		float m_lastUpdate;

		bool m_enabled;

		public string name;
		public AnimationClip clip;

		public bool enabled
		{
			get { return m_enabled; }
			set { Advance(); m_enabled = value; }
		}

		void Advance()
		{
			if (m_enabled)
			{
				m_time += (Time.time - m_lastUpdate) * m_speed;
			}
			m_lastUpdate = Time.time;
		}

		public float speed
		{
			get { return m_speed; }
			set { Advance(); m_speed = value; }
		}

		public float time
		{
			get { Advance(); return m_time; }
			set { Advance(); m_time = value; }
		}

		public float length
		{
			get { return clip.length; }
		}

		internal void Start()
		{
			enabled = true;
			m_time = 0f;
		}

		internal bool Playing
		{
			get { return enabled && time < length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();

		public AnimationClip clip;

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState state = this[newName] ?? new AnimationState { name = newName };
			state.clip = clip;
			if (!m_states.Contains(state))
			{
				m_states.Add(state);
			}
			if (this.clip == null)
			{
				this.clip = clip;
			}
		}

		public AnimationState this[string name]
		{
			get { return m_states.Find(s => s.name == name); }
		}

		public int GetClipCount()
		{
			return m_states.Count;
		}

		public IEnumerator GetEnumerator()
		{
			return m_states.GetEnumerator();
		}

		// A clip the editor would have set up is a one-second placeholder.
		public bool Play(string animation)
		{
			// Unity returns false for a name it has no clip for; this stub adds a placeholder clip
			// and always returns true.
			if (this[animation] == null)
			{
				AddClip(new AnimationClip { name = animation }, animation);
			}
			foreach (AnimationState s in m_states)
			{
				s.enabled = false;
			}
			this[animation].Start();
			return true;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public void Stop()
		{
			foreach (AnimationState s in m_states)
			{
				s.enabled = false;
			}
		}

		public bool isPlaying
		{
			get { return m_states.Exists(s => s.Playing); }
		}
	}
}
