/*
 * Keeps fixed pools of 2D sprite particles, emitters and systems, and runs them each frame.
 * Initialize must run first: it builds every particle GameObject up front, and until then both
 * update entry points do nothing. CreateSystem takes a system node from its pool, and the system's
 * Start takes one emitter node per emitter definition. On each Step, emitters pop free particle
 * indexes and set them up in Spawned. The per-particle loop then ages them and pushes their
 * indexes back when they die. Emitters released while their particles still live wait in a list
 * until their active count reaches zero. Panel systems are stepped from Update with
 * Time.deltaTime, and panel-less systems only from UpdateTick, so every object is advanced by
 * exactly one of the two passes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class ParticleSystem2DManager : MonoBehaviour
{
    /// <summary>
    /// Parent of every idle particle and of panel-less live particles; KillParticle moves panel
    /// particles back here.
    /// </summary>
    public Transform      m_particlesGroup;
    /// <summary>
    /// Fixed-size pool; an index into this array is what the free stack stores.
    /// </summary>
    private Particle2D[]  m_particles;

    /// <summary>
    /// Indexes of particles not in use. GetFreeParticle pops from it, and Step and
    /// KillSystemsParticles push back after KillParticle.
    /// </summary>
    private Stack<int>    m_freeParticleIndexes;
    private FreeList<ParticleEmitter> m_emitters;
    private FreeList<ParticleSystem> m_systems;
    /// <summary>
    /// Emitters handed to FreeEmitter while they still had live particles; the end of Step returns
    /// each to the pool once its count is zero.
    /// </summary>
    private List<LinkedListNode<ParticleEmitter>> m_stoppedEmitters = new List<LinkedListNode<ParticleEmitter>>();

    public static int s_uiLayer;
    public static int s_defaultLayer;

    /// <summary>
    /// The three pool sizes are only read in Initialize, so changing them afterwards has no effect
    /// on the pools.
    /// </summary>
    public int m_maxSystems = 50;
    public int m_maxEmitters = 50;
    public int m_maxParticles = 600;

    /// <summary>
    /// Set in Awake; KillParticle and ParticleSystem.Stop reach the manager through this rather
    /// than a stored reference.
    /// </summary>
    public static ParticleSystem2DManager s_particleSystem2DManager;

    void Awake()
    {
        s_particleSystem2DManager = this;
    }

    bool m_initialized = false;

    public void Initialize(Transform particlesGroup)
    {
        s_uiLayer = LayerMask.NameToLayer("gui");
        s_defaultLayer = LayerMask.NameToLayer("Default");

        m_particlesGroup = particlesGroup;

        m_systems     = new FreeList<ParticleSystem>(m_maxSystems);
        m_emitters    = new FreeList<ParticleEmitter>(m_maxEmitters);
        m_particles   = new Particle2D[m_maxParticles];

        // Indexes are pushed from 0 upward, so the first particle handed out is the last one in
        // the array.
        m_freeParticleIndexes = new Stack<int>(m_maxParticles);
        for (int i = 0; i < m_maxParticles; i++)
        {
            // instantiate particle components
            Particle2D particle = new Particle2D();
            m_particles[i] = particle;
            m_freeParticleIndexes.Push(i);

            // The name is the zero-padded index, e.g. index 7 gives "P0007".
            GameObject particleGameObject = new GameObject("P" + i.ToString("D4"));
            particle.m_sprite = particleGameObject.AddComponent<IMAnimatedSprite>();
            particleGameObject.AddComponent<UISprite>();
            // Stays inactive until an emitter's Spawned activates it.
            particleGameObject.SetActive(false);

            particleGameObject.gameObject.layer = s_defaultLayer;
            CUtilFunctions.ParentAndZeroTransforms(particleGameObject, m_particlesGroup);
        }

        m_initialized = true;
    }

    /// <summary>
    /// m_deathAge is the lifetime in seconds, while m_age is the fraction of it used so far (0 to
    /// 1). m_frame holds the frame last applied, and -1 forces the next SetFrame to apply one.
    /// </summary>
    public class Particle2D
    {
        public ParticleEmitter          m_emitter;
        public Vector3                  m_pos;
        public Vector3                  m_speed;
        public IMAnimatedSprite         m_sprite;
        public float                    m_deathAge;
        public float                    m_age;
        public int                      m_frame;
        public int                      m_startFrame;
        public float                    m_numAnimLoops;
        public EngineData.AnimCurveIterator        m_sizeOverLifeIterator = new EngineData.AnimCurveIterator();
        public EngineData.AnimCurveIterator        m_frameOverLifeIterator = new EngineData.AnimCurveIterator();
        public EngineData.ColorCurveIterator       m_colorOverLifeIterator = new EngineData.ColorCurveIterator();
        public float                    m_angle;
        public float                    m_angleSpeed;
        public bool                     m_alive;
        public Vector2                  m_lastDirection;
        public UIPanel                  m_parentPanel;
        public BoardYtoZDelegate        m_boardYtoZDelegate;
        public ParticleSystem           m_system;
    }

    /// <summary>
    /// Handle kept by the caller of CreateSystem. It is filled on creation and cleared by
    /// FreeSystem, so the caller sees a null m_system once the pooled system is reused.
    /// </summary>
    public class ParticleSystemPointer
    {
        public ParticleSystem                           m_system;
        public LinkedListNode<ParticleSystem>           m_psNode;
    }

    /// <summary>
    /// Returns null when all particles are live; the emitter then simply spawns fewer. Popping does
    /// not mark the particle alive, Spawned does.
    /// </summary>
    public Particle2D GetFreeParticle()
    {
        if (m_freeParticleIndexes.Count > 0)
        {
            int index = m_freeParticleIndexes.Pop();
            return m_particles[index];
        }
        else
            return null;
    }

    /// <summary>
    /// World-space overload: no panel and depth 0, which places the system in the UpdateTick pass.
    /// </summary>
    public ParticleSystem CreateSystem(
        EngineData.ParticleSystemData data,
        ParticleSystemPointer createdSystemPointer,
        Transform parentObject,
        Vector3 pos,
        int followParent = 0)
    {
        return CreateSystem(data, createdSystemPointer, parentObject, pos, null, 0, followParent);
    }

    public ParticleSystem CreateSystem(
        EngineData.ParticleSystemData data,
        ParticleSystemPointer createdSystemPointer,
        Transform parentObject,
        Vector3 pos,
        UIPanel parentPanel,
        int depth,
        int followParent = 0)
    {
        // When the system pool is full this returns null and leaves createdSystemPointer
        // untouched.
        LinkedListNode<ParticleSystem> psystemNode = m_systems.GetFree();
        if (psystemNode == null)
            return null;

        // Converts pos into the panel's space by adding the local positions of parentObject and
        // each ancestor up to, but not including, the panel transform. Example: parent at (10,0)
        // under a node at (5,5) directly under the panel gives pos += (15,5).
        if (parentPanel != null)
        {
            var topLevelParent = parentPanel.transform;
            var parent = parentObject;
            Vector3 correction = Vector2.zero;
            while (parent != null && parent != topLevelParent)
            {
                correction += parent.localPosition;
                parent = parent.parent;
            }

            pos += correction;
        }

        ParticleSystem psystem = psystemNode.Value;
        psystem.m_panel = parentPanel;
        psystem.m_depth = depth;
        // The node is recycled, so a delegate from its previous use is cleared; callers may set it
        // on the returned system before particles spawn, since Spawned copies it per particle.
        psystem.m_boardYtoZDelegate = null;

        psystem.m_pointedTo = createdSystemPointer;
        if (createdSystemPointer != null)
        {
            createdSystemPointer.m_system = psystem;
            createdSystemPointer.m_psNode = psystemNode;
        }

        // Must come after the pointer and panel fields are set, because Start grabs emitters and
        // later spawning reads m_panel.
        psystem.Start(this, data, parentObject, pos, followParent);

        return psystem;
    }

    /// <summary>
    /// May return null when the emitter pool is empty; ParticleSystem.Start then keeps only the
    /// emitters obtained so far.
    /// </summary>
    public LinkedListNode<ParticleEmitter> GetEmitter()
    {
        return m_emitters.GetFree();
    }

    // an emitter whose particles still live goes back to the pool once they are gone (Step)
    public void FreeEmitter(LinkedListNode<ParticleEmitter> node)
    {
        // The node is added, not freed, so it must not be handed to the pool again until its
        // particles die.
        if (node.Value.m_numActiveParticles > 0)
        {
            m_stoppedEmitters.Add(node);
            return;
        }
        m_emitters.Free(node);
    }

    public LinkedListNode<ParticleSystem> GetSystem()
    {
        return m_systems.GetFree();
    }

    /// <summary>
    /// Breaks the link with the caller's handle in both directions and drops segment data, so the
    /// next user of this node starts with shape-based emission.
    /// </summary>
    public void FreeSystem(LinkedListNode<ParticleSystem> node)
    {
        if (node.Value.m_pointedTo != null)
        {
            node.Value.m_pointedTo.m_system = null;
            node.Value.m_pointedTo.m_psNode = null;
            node.Value.m_pointedTo = null;
        }

        node.Value.m_segmentData = null;

        m_systems.Free(node);
    }

    /// <summary>
    /// World pass: only systems without a panel are stepped, with a delta chosen by the caller.
    /// </summary>
    public void UpdateTick(float deltaTime)
    {
        if (m_initialized)
        {
            Step(deltaTime, true);
        }
    }

    /// <summary>
    /// UI pass: only systems with a panel are stepped, using Unity's frame delta.
    /// </summary>
    void Update()
    {
        if (m_initialized)
        {
            Step(Time.deltaTime, false);
        }
    }

    public void Step(float deltaTime, bool worldParticles)
    {
        var psystemNode = m_systems.GetFirstActive();
        while (psystemNode != null)
        {
            var psystem = psystemNode.Value;

            // != binds tighter than ^, so this is worldParticles ^ (panel != null). With
            // worldParticles true it selects panel-less systems; with false it selects panel
            // systems.
            bool uiSystem = worldParticles ^ psystem.m_panel != null;
            if (uiSystem)
            {
                bool done = psystem.Step(this, deltaTime);
                if (done)
                    FreeSystem(psystemNode);
            }

            psystemNode = m_systems.GetNextActive();
        }

        // Same pass filter per particle. m_system is set for every live particle, because Spawned
        // sets it and KillParticle clears it together with m_alive.
        for (int i = 0; i < m_particles.Length; i++)
        {
            Particle2D p = m_particles[i];
            if (!p.m_alive)
                continue;

            bool uiSystem = worldParticles ^ p.m_system.m_panel != null;
            if (!uiSystem)
                continue;

            // Spawned turns on AutoSort only for panel-less particles. Any other combination is
            // only logged and the particle is still updated.
            if (p.m_parentPanel != null && p.m_sprite.AutoSort)
                Debug.LogError("Particle error");
            else if (p.m_parentPanel == null && !p.m_sprite.AutoSort)
                Debug.LogError("Particle error");

            UpdateParticle(p, deltaTime);
            // UpdateParticle clears m_alive once the lifetime is used up. KillParticle then lowers
            // the emitter's count and the index goes back on the free stack.
            if (!p.m_alive)
            {
                KillParticle(p);
                m_freeParticleIndexes.Push(i);
            }
        }

        // Walks backwards so RemoveAt does not shift entries not yet checked.
        for (int i = m_stoppedEmitters.Count - 1; i >= 0; i--)
        {
            if (m_stoppedEmitters[i].Value.m_numActiveParticles == 0)
            {
                m_emitters.Free(m_stoppedEmitters[i]);
                m_stoppedEmitters.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Matches by owning system. Dead particles have a null m_system, so they are neither killed
    /// twice nor pushed onto the free stack twice.
    /// </summary>
    public void KillSystemsParticles(ParticleSystem system)
    {
        for (int i = 0; i < m_particles.Length; i++)
        {
            Particle2D p = m_particles[i];
            if (p.m_system == system)
            {
                KillParticle(p);
                m_freeParticleIndexes.Push(i);
            }
        }
    }

    /// <summary>
    /// Calls the sprite's frame setter only when the frame changes. The uniform scale is clamped
    /// per axis: scalef 3 with a max of (2,4) gives (2,3).
    /// </summary>
    void SetFrame(Particle2D p, int frame, float scalef)
    {
        if (frame != p.m_frame)
        {
            p.m_frame = frame;
            p.m_sprite.SetFrameNoFacings(frame);
        }

        Vector2 scale = new Vector2(scalef, scalef);
        if (scale.x > p.m_emitter.m_data.m_sizeOverLifeMax.x)
            scale.x = p.m_emitter.m_data.m_sizeOverLifeMax.x;
        if (scale.y > p.m_emitter.m_data.m_sizeOverLifeMax.y)
            scale.y = p.m_emitter.m_data.m_sizeOverLifeMax.y;
        p.m_sprite.Scale    = Fixed2.FromVector2(scale);
        p.m_sprite.transform.localPosition      = p.m_pos;
        // Sort depth is -y plus the emitter's z offset, e.g. y 10 and z 2 give -8, so lower
        // particles get a larger value.
        p.m_sprite.m_sortDepth  = -p.m_pos.y + p.m_emitter.m_data.m_pos.z;

        float angle = p.m_angle;
        if (p.m_emitter.m_data.m_faceDir)
        {
            // With face-direction on, the sprite turns toward its last motion: (0,-1) gives
            // atan2(0,1)=0, so 180°, and (1,0) gives 90°+180° = 270°.
            angle = Mathf.Atan2(p.m_lastDirection.x, -p.m_lastDirection.y);
            angle = 180 + angle * Mathf.Rad2Deg;
        }
        p.m_sprite.transform.localRotation   = Quaternion.Euler(new Vector3(0, 0, angle));
    }

    /// <summary>
    /// Age advances by the fraction of lifetime this delta represents: deathAge 2s and delta 0.5
    /// give 0.25, so the fourth such step reaches 1 and kills. The curve iterators are advanced by
    /// the same normalized delta.
    /// </summary>
    void UpdateParticle(Particle2D p, float deltaTime)
    {
        float normDelta = deltaTime/p.m_deathAge;
        p.m_age += normDelta;
        if (p.m_age >= 1.0f)
        {
            p.m_alive = false;
            return;
        }

        EngineData.ParticleEmitterData data = p.m_emitter.m_data;

        float sizef    = p.m_sizeOverLifeIterator.GetNextValue(normDelta);
        float frame     = p.m_frameOverLifeIterator.GetNextValue(normDelta);

        p.m_sprite.color = p.m_colorOverLifeIterator.GetNextValue(normDelta);

        // Gravity is applied in two half steps around the move, so the position uses the average
        // velocity. Gravity -10, dt 0.1, speed 0: speed -0.5, pos -0.05, speed -1.0.
        p.m_speed.y += data.m_gravity*deltaTime/2;
        p.m_pos     += p.m_speed*deltaTime;
        p.m_speed.y += data.m_gravity*deltaTime/2;
        // Drag removes a fixed fraction per call, not per second: 0.1 cuts speed by 10% each step
        // regardless of deltaTime.
        p.m_speed   -= p.m_speed*data.m_drag;
        p.m_angle   += p.m_angleSpeed*deltaTime;

        // Local-space particles are shifted by the system's movement this step so they travel with
        // it.
        if (data.m_coordinates == EngineData.ParticleEmitterData.Coordinates.kLocal)
            p.m_pos += p.m_emitter.m_system.m_moved;

        if (p.m_emitter.m_system.m_followParent && p.m_emitter.m_parent != null)
            p.m_pos += p.m_emitter.m_system.m_moved;

        // Near-zero speed keeps the previous direction instead of normalizing a tiny vector.
        if (p.m_speed.magnitude > 0.001f)
        {
            p.m_lastDirection = p.m_speed;
            p.m_lastDirection.Normalize();
        }

        if (p.m_boardYtoZDelegate != null)
            p.m_sprite.m_sortDepth = -p.m_boardYtoZDelegate(p.m_pos.y);

        // The frame curve runs 0 to 1 over life and is scaled by loops and frame count, then
        // offset and wrapped. Curve 0.5, 2 loops, 8 frames, start 3 gives 8+3 = 11, and 11 % 8 =
        // 3.
        int frameInt = (int)(frame*p.m_numAnimLoops*p.m_emitter.m_data.m_particleAnim.m_numFrames) + p.m_startFrame;
        frameInt = frameInt%p.m_emitter.m_data.m_particleAnim.m_numFrames;

        SetFrame(p, frameInt, sizef);
    }

    /// <summary>
    /// Does not push the index back on the free stack; each caller does that itself.
    /// </summary>
    void KillParticle(Particle2D p)
    {
        p.m_emitter.m_numActiveParticles--;
        p.m_sprite.AutoSort = false;
        p.m_sprite.gameObject.SetActive(false);
        p.m_alive = false;
        p.m_system = null;

        // Panel particles are returned to the default layer and the shared group, so a later spawn
        // can be either kind.
        if (p.m_parentPanel != null)
        {
            p.m_sprite.gameObject.layer = s_defaultLayer;
            CUtilFunctions.ParentAndZeroTransforms(p.m_sprite.gameObject, s_particleSystem2DManager.m_particlesGroup);
            p.m_parentPanel = null;
        }
    }

    public partial class ParticleEmitter
    {
        public ParticleSystem m_system;
        /// <summary>
        /// Set to zero by Start and added into each spawn position.
        /// </summary>
        private Vector3       m_pos;
        public EngineData.ParticleEmitterData   m_data;
        /// <summary>
        /// m_time accumulates this emitter's stepped time, and m_nextSpawnTime is when the next
        /// particle is due; both restart at zero in Start.
        /// </summary>
        private float       m_nextSpawnTime;
        private float       m_time;
        public float        m_lifeTime;
        public float        m_startDelay;
        public Transform    m_parent;
        public int          m_numSpawned;
        public int          m_numActiveParticles;
        public bool         m_followParent;

        /// <summary>
        /// Counts spawn times passed by the accumulated time, drawing a fresh rate for each gap. At
        /// a rate of 10 and m_time 0.25 from a fresh start, spawns fall at 0, 0.1 and 0.2,
        /// returning 3 with the next one due at 0.3.
        /// </summary>
        public int NumToSpawn(float deltaTime)
        {
            m_time += deltaTime;

            int num = 0;
            while (m_time > m_nextSpawnTime)
            {
                num++;
                m_nextSpawnTime += 1.0f/UnityEngine.Random.Range(m_data.m_emissionRate.x, m_data.m_emissionRate.y);
            }

            // A zero max means unlimited. Otherwise the count is capped: max 20, 18 spawned and 5
            // due gives 2.
            if (m_data.m_maxLifetimeParticles != 0 && m_numSpawned + num > m_data.m_maxLifetimeParticles)
            {
                num = m_data.m_maxLifetimeParticles - m_numSpawned;
                if (num < 0)
                    num = 0;
            }

            return num;
        }

        /// <summary>
        /// Picks a point on a disc of radius m_emitCone[0] in the XZ plane. The direction rises by
        /// the inner radius plus one, leans sideways by a matching point on a disc of radius
        /// m_emitCone[1], and is then rotated in the XY plane by the emitter's precomputed sine and
        /// cosine.
        /// </summary>
        private void GetConePosDir(ref Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data)
        {
            float innerRadius = UnityEngine.Random.Range(0f, data.m_emitCone[0]);
            float tempAngle = UnityEngine.Random.Range(0f, 2 * Mathf.PI);

            pos.x = Mathf.Sin(tempAngle) * innerRadius;
            pos.z = Mathf.Cos(tempAngle) * innerRadius;
            pos.y = 0;

            float outerRadius = 0;
            // Keeps the point at the same fraction of both radii: cone (2,4) with innerRadius 1
            // gives outerRadius 2. A near-zero inner radius draws the outer one independently.
            if (data.m_emitCone[0] > 0.001f)
                outerRadius = innerRadius * data.m_emitCone[1]/data.m_emitCone[0];
            else
                outerRadius = UnityEngine.Random.Range(0f, data.m_emitCone[1]);

            // giving it some height makes the dirs point where we want
            const float coneHeight = 1.0f;
            float testDirX = Mathf.Sin(tempAngle)*outerRadius;
            float testDirZ = data.m_emitCone[0] + coneHeight;

            dir.x = testDirX*data.m_cosAngle - testDirZ*data.m_sinAngle;
            dir.z = 0;
            dir.y = testDirX*data.m_sinAngle + testDirZ*data.m_cosAngle;

            dir.Normalize();
        }

        /// <summary>
        /// Initializes a popped particle from this emitter's data and activates it, counting it in
        /// m_numSpawned and m_numActiveParticles.
        /// </summary>
        public void Spawned(ParticleSystem2DManager manager, Particle2D p, int index, ParticleSystem system)
        {
            p.m_emitter = this;
            p.m_system = system;

            p.m_parentPanel = m_system.m_panel;
            // Panel particles are moved under the panel's GameObject on the UI layer; others stay
            // under the shared group.
            if (p.m_parentPanel != null)
            {
                p.m_sprite.gameObject.layer = s_uiLayer;
                CUtilFunctions.ParentAndZeroTransforms(
                    p.m_sprite.gameObject, p.m_parentPanel.gameObject);
            }

            p.m_boardYtoZDelegate = system.m_boardYtoZDelegate;

            Vector3 pos = new Vector3(0.0f, 0.0f);
            Vector3 dir = new Vector3(0.0f, 0.0f);

            // Segment data, when set, replaces the emit shape for both position and direction.
            if(system.m_segmentData != null)
            {
                pos = system.m_segmentData.GetPoint(ref dir);
            }
            else
            {
                switch (p.m_emitter.m_data.m_emitShape)
                {
                    case EngineData.ParticleEmitterData.EmitShape.kCone:
                        GetConePosDir(ref pos, ref dir, m_data);
                        break;
                    case EngineData.ParticleEmitterData.EmitShape.kCircle:
                        GetCirclePosDir(ref pos, ref dir, m_data);
                        break;
                    case EngineData.ParticleEmitterData.EmitShape.kBox:
                        GetBoxPosDir(ref pos, ref dir, m_data);
                        break;
                    case EngineData.ParticleEmitterData.EmitShape.kRectangle:
                        GetRectPosDir(ref pos, ref dir, m_data);
                        break;
                    case EngineData.ParticleEmitterData.EmitShape.kLineSeg:
                        GetLineSegPosDir(ref pos, ref dir, m_data, system);
                        break;
                    // Unknown shapes leave pos and dir at zero, so the particle starts at the
                    // system and emitter offsets with zero start speed.
                    default:
                        break;
                }
            }

            p.m_lastDirection   = dir;
            // The integer Random.Range excludes its maximum, so (0,4) yields 0 to 3, which is then
            // wrapped into the animation's frame count.
            p.m_startFrame      = UnityEngine.Random.Range((int)m_data.m_startFrame.x, (int)m_data.m_startFrame.y);
            p.m_startFrame      = p.m_startFrame%m_data.m_particleAnim.m_numFrames;
            // Spawn position is the sum of system position, emitter data offset, emitter offset
            // and shape offset.
            p.m_pos             = m_system.m_pos + m_data.m_pos + m_pos + pos;
            p.m_speed           = dir*UnityEngine.Random.Range(m_data.m_startSpeed.x, m_data.m_startSpeed.y);
            p.m_numAnimLoops    = UnityEngine.Random.Range(m_data.m_numAnimLoops.x, m_data.m_numAnimLoops.y);
            p.m_deathAge        = UnityEngine.Random.Range(m_data.m_startLifetime.x, m_data.m_startLifetime.y);

            float startSizef       = UnityEngine.Random.Range(m_data.m_startSize.x, m_data.m_startSize.y);

            // The size curve's range is the start size times the scale pair: start size 2 with
            // scale (0.5,1.5) maps the curve onto 1 to 3.
            p.m_sizeOverLifeIterator.Init(m_data.m_sizeOverLife,
                startSizef*m_data.m_sizeOverLifeScale.x, startSizef*m_data.m_sizeOverLifeScale.y);

            p.m_frameOverLifeIterator.Init(m_data.m_frameOverLife, 0f, 1f);

            p.m_colorOverLifeIterator.Init(m_data.m_colorOverLife);

            p.m_sprite.PlayAnim(m_data.m_particleAnim, 0);

            // The draw depth is the system depth plus the emitter's z offset, rounded to an
            // integer.
            p.m_sprite.Depth    = m_system.m_depth + Mathf.RoundToInt(m_data.m_pos.z);

            float sizef    = p.m_sizeOverLifeIterator.GetFirstValue();
            float frame     = p.m_frameOverLifeIterator.GetFirstValue();

            p.m_sprite.color = p.m_colorOverLifeIterator.GetFirstValue();

            if (m_data.m_pivot == EngineData.ParticleEmitterData.Pivot.kBottom)
                p.m_sprite.AlignBottom();
            else
                p.m_sprite.AlignCenter();

            p.m_angle           = UnityEngine.Random.Range(m_data.m_startAngle.x, m_data.m_startAngle.y);
            p.m_angleSpeed      = UnityEngine.Random.Range(m_data.m_angleSpeed.x, m_data.m_angleSpeed.y);
            p.m_age             = 0.0f;
            p.m_alive           = true;
            // -1 never equals a real frame, so the SetFrame below always applies the start frame.
            p.m_frame           = -1;
            p.m_sprite.transform.localRotation   = Quaternion.identity;

            manager.SetFrame(p, p.m_startFrame, sizef);

            p.m_sprite.gameObject.SetActive(true);
            m_numSpawned++;
            m_numActiveParticles++;

            // Only panel-less particles auto-sort, which is what the check in Step expects;
            // KillParticle turns it off again.
            if (p.m_parentPanel == null)
                p.m_sprite.AutoSort = true;
        }

        /// <summary>
        /// Once the lifetime has run out, this returns before spawning unless emitterLifetime.y is
        /// zero, which means endless.
        /// </summary>
        public void Step(ParticleSystem2DManager manager, float deltaTime, ParticleSystem system)
        {
            m_lifeTime -= deltaTime;
            if (m_lifeTime < 0 && m_data.m_emitterLifetime.y != 0)
                return;

            int numToSpawn = NumToSpawn(deltaTime);
            
            for (int i=0; i<numToSpawn; i++)
            {
                Particle2D p = manager.GetFreeParticle();
                if (p != null)
                {
                    Spawned(manager, p, i, system);
                    // Velocity inheritance is added after setup; the system's speed only changes
                    // when it has a parent transform.
                    if (m_data.m_coordinates == EngineData.ParticleEmitterData.Coordinates.kWorldInheritVeolcity)
                        p.m_speed += m_system.m_speed;
                }
            }
        }

        /// <summary>
        /// m_data must be assigned before this runs, because the lifetime is drawn from it;
        /// ParticleSystem.Start does so.
        /// </summary>
        public void Start(ParticleSystem system, Transform parentObject, Vector3 pos)
        {
            m_system = system;
            m_pos    = Vector3.zero;

            m_parent = parentObject;

            m_time = 0;
            m_nextSpawnTime = 0;
            m_numSpawned = 0;
            m_numActiveParticles = 0;
            m_lifeTime = UnityEngine.Random.Range(m_data.m_emitterLifetime.x, m_data.m_emitterLifetime.y);
        }
    }

    /// <summary>
    /// Maps a particle's y position to a value whose negation becomes its sort depth.
    /// </summary>
    public delegate float BoardYtoZDelegate(float y);

    /// <summary>
    /// Emits along a polyline through the local positions of given transforms, returning a point on
    /// it and the segment's side normal.
    /// </summary>
    public class PaticleSegmentData
    {
        UnityEngine.Transform[] m_positions;
        UnityEngine.Vector2[] m_directions;
        UnityEngine.Vector2[] m_outDirections;
        float[] m_lengths;
        float m_totalLength;

        float m_sequentialPos;
        /// <summary>
        /// Distance moved along the line per GetPoint call in sequential mode, not per second.
        /// </summary>
        public float m_sequentialSpeed;

        public enum EmitType
        {
            kRandom,
            kSequential
        };
        EmitType m_emitType;

        float m_testpos;

        static public PaticleSegmentData Create(UnityEngine.Transform[] points, EmitType emitType)
        {
            PaticleSegmentData psd = new PaticleSegmentData();
            psd.Init(points, emitType);
            return psd;
        }

        /// <summary>
        /// Positions are read once here, so later movement of the transforms is not reflected in
        /// the segment data. A single point leaves no segments, and every GetPoint then returns
        /// that point.
        /// </summary>
        public void Init(UnityEngine.Transform[] points, EmitType emitType)
        {
            m_positions = points;
            m_emitType = emitType;
            m_directions = new UnityEngine.Vector2[points.Length - 1];
            m_outDirections = new UnityEngine.Vector2[points.Length - 1];
            m_lengths = new float[points.Length - 1];
            m_totalLength = 0;

            for(int i = 0; i < m_lengths.Length; ++i)
            {
                // Length and total are taken before normalizing; the Vector3 difference is
                // converted to Vector2, dropping z.
                m_directions[i] = m_positions[i + 1].localPosition - m_positions[i].localPosition;
                m_lengths[i] = m_directions[i].magnitude;
                m_totalLength += m_lengths[i];
                m_directions[i].Normalize();
            }

            for(int i = 0; i < m_lengths.Length; ++i)
            {
                // Crossing with forward gives the right-hand normal: direction (1,0) yields
                // (0,-1).
                m_outDirections[i] = UnityEngine.Vector3.Cross(m_directions[i], UnityEngine.Vector3.forward);
            }
        }

        /// <summary>
        /// Finds the segment holding the distance by subtracting lengths. With lengths (3,5),
        /// distance 4 lands 1 unit into the second segment. The final fallback returns the first
        /// point and leaves randDir unchanged.
        /// </summary>
        public UnityEngine.Vector2 GetPoint(ref UnityEngine.Vector3 randDir)
        {
            float pos = 0;
            if (m_emitType == EmitType.kRandom)
            {
                pos = UnityEngine.Random.Range(0, m_totalLength);
            }
            else // kSequential
            {
                // Returns the current distance and then advances it, wrapping by the total: with
                // total 8 and speed 3 the sequence is 0, 3, 6, 1.
                pos = m_sequentialPos;

                m_sequentialPos += m_sequentialSpeed;
                while (m_sequentialPos > m_totalLength)
                {
                    m_sequentialPos -= m_totalLength;
                }
            }
            for (int i = 0; i < m_lengths.Length; ++i)
            {
                if (pos <= m_lengths[i])
                {
                    UnityEngine.Vector2 p = (UnityEngine.Vector2)m_positions[i].localPosition + m_directions[i] * pos;
                    randDir = m_outDirections[i];
                    return p;
                }
                else
                {
                    pos -= m_lengths[i];
                }
            }
            return m_positions[0].localPosition;
        }
    }

    public class ParticleSystem
    {
        /// <summary>
        /// Size of the per-system emitter array allocated in the constructor.
        /// </summary>
        const int c_maxEmitters = 4;

        public EngineData.ParticleSystemData m_data;
        public Vector3 m_pos;
        public Vector3 m_lastPos;
        public Vector3 m_speed;
        /// <summary>
        /// Movement of the parent since the last Step; local and follow-parent particles add it to
        /// their positions.
        /// </summary>
        public Vector3 m_moved;
        public Vector3 m_direction;
        public float   m_length;
        public LinkedListNode<ParticleEmitter>[]    m_emitters;
        public int     m_numEmitters;
        public float   m_systemTime;
        public Transform m_parent;
        public bool m_followParent;

        public UIPanel m_panel;
        public int m_depth;

        bool m_active;
        public BoardYtoZDelegate m_boardYtoZDelegate;
        public ParticleSystemPointer m_pointedTo;

        ParticleSystem2DManager m_manager;

        public PaticleSegmentData m_segmentData;

        public ParticleSystem()
        {
            m_emitters = new LinkedListNode<ParticleEmitter>[c_maxEmitters];
            m_depth = 0;
        }

        /// <summary>
        /// Any nonzero followParent enables following. If the emitter pool runs out, m_numEmitters
        /// is cut to the emitters obtained, so later loops ignore the rest.
        /// </summary>
        public void Start(ParticleSystem2DManager manager, EngineData.ParticleSystemData data, Transform parentObject,
            Vector3 pos, int followParent = 0)
        {
            m_parent = parentObject;
            m_followParent = (followParent == 0) ? false : true;

            m_data      = data;
            m_pos       = pos;
            m_lastPos   = pos;
            m_speed     = Vector2.zero;
            m_moved     = Vector3.zero;
            m_systemTime = 0;
            m_numEmitters = data.m_emitters.Count;
            m_active = true;

            m_manager = manager;

            for (int i=0; i<m_numEmitters; i++)
            {
                m_emitters[i] = manager.GetEmitter();

                if (m_emitters[i] == null)
                {
                    m_numEmitters = i;
                    break;
                }

                var emitter = m_emitters[i].Value;

                emitter.m_data       = data.m_emitters[i];
                // Each emitter gets its own random delay; Step skips that emitter until the system
                // time passes it.
                emitter.m_startDelay = UnityEngine.Random.Range(emitter.m_data.m_startDelay.x, emitter.m_data.m_startDelay.y);

                emitter.Start(this, parentObject, pos);
            }
        }

        public void Stop()
        {
            Stop(false);
        }

        public void StopAndKillParticles()
        {
            Stop(true);
        }

        /// <summary>
        /// Emitters with live particles are parked by FreeEmitter. When killing immediately,
        /// KillSystemsParticles then drops their counts to zero, so the next manager Step returns
        /// them to the pool. The system node is freed here only through the caller's handle;
        /// otherwise the cleared m_active makes the next Step report done.
        /// </summary>
        private void Stop(bool destroyPariclesImmediately)
        {
            m_active = false;

            for (int i = 0; i < m_numEmitters; i++)
            {
                if (m_emitters[i] == null)
                    continue;

                m_manager.FreeEmitter(m_emitters[i]);
                m_emitters[i] = null;
            }

            if (destroyPariclesImmediately)
                m_manager.KillSystemsParticles(this);

            if (m_pointedTo != null && m_pointedTo.m_psNode != null)
            {
                ParticleSystem2DManager.s_particleSystem2DManager.FreeSystem(m_pointedTo.m_psNode);
            }
        }

        // returns true when container particle system should be dead
        public bool Step(ParticleSystem2DManager manager, float deltaTime)
        {
            // A stopped system reports done so the manager frees its node.
            if (!m_active)
                return true;

            m_systemTime += deltaTime;

            bool allDone = true;

            // With a parent, the position is re-read every step and movement and speed are derived
            // from it; without one, m_moved and m_speed stay at the zeros set by Start.
            if (m_parent != null)
            {
                m_pos = m_parent.localPosition;

                if (m_panel != null)
                {
                    var topLevelParent = m_panel.transform;
                    var parent = m_parent.parent;
                    Vector3 correction = Vector2.zero;
                    while (parent != null && parent != topLevelParent)
                    {
                        correction += parent.localPosition;
                        parent = parent.parent;
                    }

                    m_pos += correction;
                }

                m_moved = m_pos - m_lastPos;
                m_speed.x = m_moved.x / deltaTime;
                m_speed.y = m_moved.y / deltaTime;
                m_lastPos = m_pos;
            }

            for (int i = 0; i < m_numEmitters; i++)
            {
                if (m_emitters[i] == null)
                    continue;

                bool stopSpawning = true;
                var emitter = m_emitters[i].Value;

                // An emitter keeps spawning while under its particle cap, or, with no cap, while
                // its lifetime remains or emitterLifetime.y is zero.
                if (emitter.m_data.m_maxLifetimeParticles != 0)
                {
                    if (emitter.m_numSpawned < emitter.m_data.m_maxLifetimeParticles)
                    {
                        allDone = false;
                        stopSpawning = false;
                    }
                }
                else if(emitter.m_lifeTime > 0 || emitter.m_data.m_emitterLifetime.y == 0)
                {
                    allDone = false;
                    stopSpawning = false;
                }

                if (stopSpawning)
                {
                    // A finished emitter is released only when none of its particles remain;
                    // otherwise the system stays alive.
                    if (m_emitters[i].Value.m_numActiveParticles == 0)
                    {
                        manager.FreeEmitter(m_emitters[i]);
                        m_emitters[i] = null;
                    }
                    else
                        allDone = false;
                }
                else
                {
                    // Emitter Step, including the countdown of its lifetime, only starts once the
                    // system time passes that emitter's start delay.
                    if (m_systemTime > emitter.m_startDelay)
                        emitter.Step(manager, deltaTime, this);
                }
            }

            return allDone;
        }
    }
}
