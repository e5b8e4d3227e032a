/*
 * Pools up to 500 voxel cubes and animates characters built up at, or blown apart from, a board
 * position. Models arrive as Color32 arrays whose first entry holds the extents and whose later
 * entries give one cube's r/g/b grid coordinates and an a palette index. Each frame Update walks
 * the active pool, advances every cube by its VoxelObject mode and frees the finished ones. Awake
 * must run before BoardToWorld, and Update must run once before any method that spawns or releases
 * cubes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using P31;

public class VoxelManager : MonoBehaviour {
    const int c_maxVoxels = 500;
    const float c_cameraDownAngle = 40f * Mathf.Deg2Rad;

    public const float c_voxelPosScale = 0.6f;
    public const float c_explodeFadeTime = 2f;

    const float c_boardToWorldScale = 0.0278125f;
    const float c_explodeForce = 300f;
    const float c_explodeRadius = 8f;

    public VoxelObject m_voxelCubePrefab;
    public Transform m_voxelContainer;

    ComponentFreeList<VoxelObject> m_voxels;

    public Camera m_camera;

    public static VoxelManager s_voxelManager;

    /// <summary>
    /// Lazily builds the pool; only Update calls it, so ReleaseAll and the spawning methods need
    /// one Update to have run first.
    /// </summary>
    void Init() {
        if (m_initialized) {
            return;
        }
        m_initialized = true;
        
        m_voxels = new ComponentFreeList<VoxelObject>(c_maxVoxels, m_voxelCubePrefab.gameObject, m_voxelContainer);
    }

    bool m_initialized = false;

    static float s_invSinCameraAngle;

    void Awake() {
        s_voxelManager = this;
        s_invSinCameraAngle = 1f / Mathf.Sin(c_cameraDownAngle);
    }

    /// <summary>
    /// Returns the point on the world y = 0 plane that shows at the same screen spot: the board
    /// point is projected through the game board's camera to a viewport point, and a ray from this
    /// manager's camera through that point is cut with the plane. It also moves
    /// m_miscDisplayContainer to the board position.
    /// </summary>
    public static Vector3 BoardToWorld(Vector3 board) {
        Vector3 world = board;                  // board is in board pixels
        world.x *= c_boardToWorldScale;         // now its in board units
        world.y = 0;
        world.z = board.y * s_invSinCameraAngle * c_boardToWorldScale;

        //transform the world position to screen position using the camera component of BridafenGameBoard
        BridafenGameBoard.s_gameBoard.m_miscDisplayContainer.transform.localPosition = board;
        Vector3 wpos = BridafenGameBoard.s_gameBoard.m_miscDisplayContainer.transform.position;
        Vector3 vpos = BridafenGameBoard.s_gameBoard.m_camera.camera.WorldToViewportPoint(wpos);
        Ray ray = s_voxelManager.m_camera.ViewportPointToRay(vpos);

        //transform the viewport to world position using the camera component of VoxelManager
        float origD = Vector3.Dot(Vector3.up, ray.origin);
        float dirD = Vector3.Dot(Vector3.up, ray.direction);
        // Ray-plane cut at y = 0: an origin at height 10 with direction y of -0.5 follows the ray
        // 20 units, ending at height 10 - 20*0.5 = 0.
        Vector3 pworld = ray.origin - (ray.direction * origD / dirD);
        return pworld;
    }

    // Update is called once per frame
    void Update() {
        Init();

        // kAssembled and kSwitched have no branch, so such cubes sit unchanged until their mode
        // changes or ReleaseAll frees them.
        var node = m_voxels.GetFirstActive();
        int count = 0;

        while (node != null) {
            count++;

            VoxelObject vo = node.Value;

            if (vo.m_mode == VoxelObject.VoxelMode.kExploding) {
                UpdateExploder(node);
            } else if (vo.m_mode == VoxelObject.VoxelMode.kAssembling) {
                UpdateAssembler(node);
            } else if (vo.m_mode == VoxelObject.VoxelMode.kSwitching) {
                UpdateSwitcher(node);
            } else if (vo.m_mode == VoxelObject.VoxelMode.kDead) {
                vo.gameObject.SetActive(false);
                m_voxels.Free(node);
            }

            node = m_voxels.GetNextActive();
        }
    }

    public void ReleaseAll() {
        var node = m_voxels.GetFirstActive();
        int count = 0;

        while (node != null) {
            VoxelObject vo = node.Value;
            vo.gameObject.SetActive(false);
            vo.m_mode = VoxelObject.VoxelMode.kDead;
            m_voxels.Free(node);
            node = m_voxels.GetNextActive();
        }
    }

    // reduce life to 0, then recycle
    void UpdateExploder(LinkedListNode<VoxelObject> vonode) {
        VoxelObject vo = vonode.Value;

        vo.m_lifeTimer -= TickManager.deltaTime;

        // Both explode methods set this delay to 0.002 s, so on the first update with a step at
        // least that long the cube becomes a falling rigidbody and gets one impulse; the timer
        // then stays at or below 0.
        if (vo.m_freezeTimer > 0) {
            vo.m_freezeTimer -= TickManager.deltaTime;

            if (vo.m_freezeTimer <= 0) {
                vo.EnableCollisions(true);
                // Force is 300 plus or minus up to 100, times m_explodeScale, over an 8-unit
                // radius; an explodeScale of 1.5 gives 300 to 600.
                vo.m_rigidBody.AddExplosionForce((c_explodeForce + UnityEngine.Random.Range(-100f, 100f)) * vo.m_explodeScale, vo.m_explodeCenter, c_explodeRadius, 0f);
            }
        }

        // Expired cubes are freed directly while still kExploding; in their last second they
        // either leave for a collector or shrink.
        if (vo.m_lifeTimer <= 0) {
            vo.gameObject.SetActive(false);
            m_voxels.Free(vonode);
            return;
        } else if (vo.m_lifeTimer < 1f) {
            if (vo.m_collector != null) {
                vo.MakeKinematic();
                HeadToSwitch(vo);
            } else {
                vo.EnableCollisions(false);
                // Linear shrink to zero: displayScale 0.6 with 0.25 s left gives 0.15.
                float s = vo.m_displayScale * vo.m_lifeTimer; // shrink
                vo.transform.localScale = new Vector3(s, s, s);
                return;
            }
        }
    }

    /// <summary>
    /// Glides from the current position to m_endPos, which must already hold the destination, at 3
    /// units per second, so a 6-unit gap takes 2 s; m_freezeTimer keeps that total for
    /// UpdateSwitcher's fraction.
    /// </summary>
    void HeadToSwitch(VoxelObject vo) {
        vo.m_startPos = vo.transform.localPosition;
        vo.m_mode = VoxelObject.VoxelMode.kSwitching;
        float dist = Vector3.Distance(vo.m_endPos, vo.m_startPos);
        vo.m_lifeTimer = dist / 3f;
        vo.m_freezeTimer = vo.m_lifeTimer;
    }

    void UpdateSwitcher(LinkedListNode<VoxelObject> vonode) {
        VoxelObject vo = vonode.Value;

        vo.m_lifeTimer -= TickManager.deltaTime;

        // Clamping to 0 makes the lerps land exactly on the end values, and kSwitched has no
        // Update branch, so PieceArrived runs once per glide.
        if (vo.m_lifeTimer <= 0) {
            vo.m_lifeTimer = 0;
            vo.m_mode = VoxelObject.VoxelMode.kSwitched;
            vo.m_collector.PieceArrived(vo); // tells map collector we have gotten somewhere
        }

        // t falls from 1 to 0: with 2 s total and 0.5 s left, t = 0.25 and the cube is three
        // quarters of the way there. Rotation lerps from the current rotation, closing a share of
        // the remaining gap each frame.
        float t = vo.m_lifeTimer / vo.m_freezeTimer;
        vo.transform.localPosition = Vector3.Lerp(vo.m_endPos, vo.m_startPos, t);
        vo.transform.localRotation = Quaternion.Lerp(vo.m_endRot, vo.transform.localRotation, t);
        float s = Mathf.Lerp(vo.m_endDisplayScale, vo.m_displayScale, t); // shrink
        vo.transform.localScale = new Vector3(s, s, s);
    }

    void UpdateAssembler(LinkedListNode<VoxelObject> vonode) {
        VoxelObject vo = vonode.Value;

        // Exactly 2, the value AssembleCharacter writes before any cube is counted, drops to 1,
        // the value the coroutine leaves when done.
        if (vo.m_owner.m_assemblingPiecesCount == 2) {
            vo.m_owner.m_assemblingPiecesCount = 1;
        }

        // At 0, each of the owner's assembling cubes hides and returns to the pool.
        if (vo.m_owner.m_assemblingPiecesCount == 0) {
            vo.gameObject.SetActive(false);
            m_voxels.Free(vonode);
        }
    }

    public void AssembleCharacter(BridafenCharacter owner, Vector3 boardPos, Color32[] positions, Color32[] colors, float assembleTime, float displayScale) {
        // this is set in the face, however this function will take a few frames to reflect this change, so the super badguy won't attack
        // if try to attack immediately, so we are forcing it up right away here, the extra voxel left over will be removed at the end of the process in the CR
        owner.m_assemblingPiecesCount = 2; 
        StartCoroutine(CR_AssembleCharacter(owner, boardPos, positions, colors, assembleTime, displayScale));
    }

    /// <summary>
    /// Spawns a stationary cube per model entry, pausing 0.05 s after every eighth: 100 entries
    /// give 99 cubes and 12 pauses, about 0.6 s. Each cube bumps the owner's count, which keeps
    /// UpdateAssembler from freeing it.
    /// </summary>
    public IEnumerator CR_AssembleCharacter(BridafenCharacter owner, Vector3 boardPos, Color32[] positions, Color32[] colors, float assembleTime, float displayScale) {
        Vector3 basePos = BoardToWorld(boardPos);
        Vector3 startPos = basePos;
        startPos.z -= 20f;
        startPos.y += 10f;

        // owner facing
        bool flipped = false;
        float angle = 0;
        if (owner.m_animSprite.numFacings == 4 && IMAnimatedSprite.HACKED_ROTATION) {
            // fixed angles for the hacked rotation setup.
            int facing = owner.m_animSprite.DirectionToFacing(out flipped);
            switch (facing) {
            case 0: angle = 32.48f; break;
            case 1: angle = 62.37f; break;
            case 2: angle = 117.6f; break;
            case 3: angle = 147.5f; break;
            }
            if (flipped) { angle = -angle; }
        } else {
            // some simple atan stuff here to find the angle we should be rotating
            Vector2 dir = owner.m_animSprite.m_facingDir.ToVector2();
            // Atan2(x, y) measures from +y toward +x, so facing (1, 0) gives 90 degrees and (0,
            // -1) gives 180; negative results are moved into 0 to 360.
            angle = Mathf.Atan2(dir.x, dir.y);
            if (angle < 0) { angle = Mathf.PI*2 + angle; }
            angle = angle*Mathf.Rad2Deg;

            // pre-load flipped value
            flipped = false;
            // Angles over 180 are mirrored, e.g. 270 becomes 90 with flipped set; flipped then
            // decides whether each cube's x is negated.
            if (angle > 180) { flipped = true; angle = 360 - angle; }
        }

        // this does the conversion from our interval and facing and all that
        if (!flipped) {
            angle -= 180;
            angle = -angle;
        } else {
            angle += 180;
        }

        Quaternion rot = Quaternion.Euler(new Vector3(0, angle, 0));

        Color32 tbox = positions[0];
        float scale = displayScale * c_voxelPosScale;
        // positions[0] gives the model's x size in r and z size in b, so this centres it on x and
        // z with y unchanged; r = 10 shifts every cube 5 units in -x before scaling.
        Vector3 center = new Vector3(tbox.r * -0.5f, 0, tbox.b * -0.5f);
        byte height = 0;

        for (int i = 1; i < positions.Length; i++) {
            Color32 position = positions[i];

            var vonode = m_voxels.GetFree();
            
            if (vonode != null) {
                VoxelObject vo = vonode.Value;
                vo.m_owner = owner;
                owner.m_assemblingPiecesCount++;
                vo.m_displayScale = scale;
                vo.m_endDisplayScale = scale;
                // Centred, scaled by displayScale times 0.6 and yawed, so a displayScale of 1
                // spaces neighbouring cubes 0.6 units apart.
                Vector3 localPos = new Vector3((float)position.r, (float)position.g, (float)position.b);
                localPos += center;
                localPos *= scale;
                localPos = rot*localPos;

                
                if (!flipped) { localPos.x = -localPos.x; }

                Vector3 endPos = localPos + basePos;

                vo.transform.localPosition = endPos;
                vo.transform.localRotation = rot;
                vo.gameObject.SetActive(true);
                vo.m_lifeTimer = 0f;
                vo.m_freezeTimer = 1;
                vo.m_startPos = endPos;
                vo.m_endPos = endPos;
                int colorIndex = position.a;
                vo.SetColors(colors[colorIndex]);
                vo.EnableCollisions(false);
                Vector3 scalev = new Vector3(scale, scale, scale);
                vo.transform.localScale = scalev;
                vo.m_mode = VoxelObject.VoxelMode.kAssembling;
            }

            if (i % 8 == 0) {
                height = positions[i].g;
                yield return new WaitForSeconds(0.05f);
            }
        }
        // Overwrites the per-cube increments, so the count no longer tracks cubes; it stays
        // nonzero until set to 0, which frees the whole figure.
        owner.m_assemblingPiecesCount = 1;
    }

    public void ExplodeCharacter(Fixed2 boardPos, Vector3 hitDir, Color32[] positions, Color32[] colors, float fadeTime, float displayScale, float explodeScale, bool triggerCollectors) {
        Color32 tbox = positions[0];
        Vector3 basePos = BoardToWorld(boardPos.ToVector3());
        float scale = displayScale * c_voxelPosScale;

        RalveZo.MapCollector freshlyGrabbedCollector = null;

        // positions[0] should be bounding box
        // the rest should be positions and color indices

        if (triggerCollectors) {
            // Only the first cube spawned is handed to this collector; the variable is cleared
            // right after.
            freshlyGrabbedCollector = BridafenGameBoard.s_gameBoard.m_waves.GrabbyShortcut(boardPos);
        }

        Vector3 center = new Vector3(tbox.r * -0.5f, 0, tbox.b * -0.5f);

        hitDir.Normalize();
        float offset = UnityEngine.Random.Range(1.8f, 2.2f);
        // The origin sits 1.8 to 2.2 units opposite the hit, pushing cubes along it: a +x hit with
        // offset 2 puts it 2 units in -x.
        Vector3 explodeCenter = basePos - (hitDir * offset);

        // start from 1, so we don't replace the tbox!
        for (int i = 1; i < positions.Length; i++) {
            Color32 position = positions[i];

            var vonode = m_voxels.GetFree();

            if (vonode != null) {
                VoxelObject vo = vonode.Value;
                vo.m_displayScale = scale;
                vo.m_endDisplayScale = scale;
                vo.m_explodeScale = explodeScale;

                // Reset before Grabbed, so recycled cubes drop an earlier collector while whatever
                // Grabbed assigns is kept.
                vo.m_collector = null;

                if (freshlyGrabbedCollector != null) {
                    freshlyGrabbedCollector.Grabbed(vo);
                    freshlyGrabbedCollector = null;
                }

                Vector3 localPos = new Vector3((float)position.r, (float)position.g, (float)position.b);
                localPos += center;
                localPos.y += 0.01f;	// make it jump up a bit so things don't hit the divider
                localPos *= scale;

                vo.transform.localPosition = localPos + basePos;
                vo.transform.localRotation = Quaternion.identity;
                vo.gameObject.SetActive(true);
                vo.m_lifeTimer = fadeTime + UnityEngine.Random.Range(-0.5f, 0.5f);
                vo.m_freezeTimer = 0.002f;
                vo.m_explodeCenter = explodeCenter;
                int colorIndex = position.a;
                vo.SetColors(colors[colorIndex]);
                vo.EnableCollisions(false);
                Vector3 scalev = new Vector3(scale, scale, scale);
                vo.transform.localScale = scalev;
                vo.m_mode = VoxelObject.VoxelMode.kExploding;
            }
        }
    }

    /// <summary>
    /// Explodes existing cubes without drawing from the pool: position, scale and colour stay, null
    /// entries are skipped, and the origin is the board position itself. Update advances only cubes
    /// in the pool's active list.
    /// </summary>
    public void ExplodeVoxels(VoxelObject[] voList, Vector3 boardPos, float fadeTime, float explodeScale, bool triggerCollectors) {
        Vector3 basePos = BoardToWorld(boardPos);
        RalveZo.MapCollector freshlyGrabbedCollector = null;

        if (triggerCollectors) {
            freshlyGrabbedCollector = BridafenGameBoard.s_gameBoard.m_waves.GrabbyShortcut(Fixed2.FromVector2(boardPos));
        }

        for (int i = 0; i < voList.Length; i++) {
            VoxelObject vo = voList[i];
            if (vo == null) continue;

            vo.m_explodeScale = explodeScale;
            vo.m_collector = null;

            if (freshlyGrabbedCollector != null) {
                freshlyGrabbedCollector.Grabbed(vo);
                freshlyGrabbedCollector = null;
            }

            vo.gameObject.SetActive(true);
            vo.m_lifeTimer = fadeTime + UnityEngine.Random.Range(-0.5f, 0.5f);
            vo.m_freezeTimer = 0.002f;
            vo.m_explodeCenter = basePos;
            vo.EnableCollisions(false);
            vo.m_mode = VoxelObject.VoxelMode.kExploding;
        }
    }
}
