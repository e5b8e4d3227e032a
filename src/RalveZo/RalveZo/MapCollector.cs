using System.Collections.Generic;
using UnityEngine;

namespace RalveZo
{
	// A collector on a battle map: a piece of each creep killed inside its radius flies into it. Once it holds
	// m_voxelsNeeded pieces it is primed, and a tap on it sets off its event (opens a shortcut, fires a trap...);
	// then it empties and collects again.
	public class MapCollector : MapEvent
	{
		public enum SwitchState
		{
			kCollecting,
			kPrimed,
		}

		private const float c_objSortFudge = -20.0f;
		private const float c_voxelEndScale = 0.5f;

		public MapRadius m_collectionRadius;
		public int m_voxelsNeeded = 10;
		public MapEvent m_mapEvent;
		public EngineData.SpriteAnimData m_collectorAnim;
		public EditorSoundSelect m_primedSound;
		public EditorSoundSelect m_useSound;

		private SwitchState m_state = SwitchState.kCollecting;
		private int m_voxelsIncoming;
		private List<VoxelObject> m_voxels = new List<VoxelObject>();
		private GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;

		public SwitchState State
		{
			get { return m_state; }
		}

		public bool NeedsVoxels()
		{
			return m_state == SwitchState.kCollecting && m_voxels.Count + m_voxelsIncoming < m_voxelsNeeded;
		}

		// A piece starts flying to the collector.
		public void Grabbed(VoxelObject vo)
		{
			vo.m_collector = this;
			vo.m_endPos = VoxelManager.BoardToWorld(m_collectionRadius.m_position.ToVector3());
			vo.m_endRot = Quaternion.identity;
			vo.m_endDisplayScale = vo.m_displayScale * c_voxelEndScale;
			m_voxelsIncoming++;
		}

		// A piece got there.
		public void PieceArrived(VoxelObject vo)
		{
			m_voxelsIncoming = Mathf.Max(0, m_voxelsIncoming - 1);
			m_voxels.Add(vo);
			if (m_state == SwitchState.kCollecting && m_voxels.Count >= m_voxelsNeeded)
			{
				m_state = SwitchState.kPrimed;
				if (m_mapEvent != null)
				{
					m_mapEvent.Prime();
				}
				if (m_attachedSprite != null && m_collectorAnim != null)
				{
					m_attachedSprite.PlayAnim(m_collectorAnim, FixedPoint.One);
				}
				if (m_primedSound != null)
				{
					m_primedSound.Play();
				}
			}
		}

		public override void InitDisplay(Transform parent, int index)
		{
			if (m_initialized)
			{
				return;
			}
			m_initialized = true;

			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_collectionRadius.m_position, -1);
			m_attachedObject = new GameObject();
			m_attachedObject.name = "Collector_" + index;
			CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
			pos.z = 900;
			m_attachedObject.transform.localPosition = pos;
			m_attachedObject.AddComponent<MapCollectorButton>().m_collector = this;
			if (m_collectorAnim != null)
			{
				m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
				m_attachedSprite.PlayAnim(m_collectorAnim, FixedPoint.Zero);
				m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y) + c_objSortFudge;
				m_attachedSprite.Depth = -1;
			}
			if (m_mapEvent != null)
			{
				m_mapEvent.InitDisplay(parent, index);
			}
		}

		public override bool CanToggle()
		{
			return m_state == SwitchState.kPrimed && (m_mapEvent == null || m_mapEvent.CanToggle());
		}

		// The player used the full collector.
		public override void Toggle()
		{
			if (!CanToggle())
			{
				return;
			}
			if (m_useSound != null)
			{
				m_useSound.Play();
			}
			if (m_mapEvent != null)
			{
				m_mapEvent.Toggle();
			}
			Empty();
		}

		public override void Unload()
		{
			if (m_mapEvent != null)
			{
				m_mapEvent.Unload();
			}
			if (m_attachedObject != null)
			{
				Object.Destroy(m_attachedObject);
			}
			m_voxels.Clear();
		}

		public override void Reset(bool coolDown = false)
		{
			if (m_mapEvent != null)
			{
				m_mapEvent.Reset(coolDown);
			}
			if (!coolDown)
			{
				m_voxelsIncoming = 0;
				Empty();
			}
		}

		// The collected pieces vanish (the voxel manager frees the dead ones) and collecting starts again.
		private void Empty()
		{
			for (int i = 0; i < m_voxels.Count; i++)
			{
				if (m_voxels[i] != null && m_voxels[i].m_collector == this)
				{
					m_voxels[i].m_mode = VoxelObject.VoxelMode.kDead;
					m_voxels[i].m_collector = null;
				}
			}
			m_voxels.Clear();
			m_state = SwitchState.kCollecting;
			if (m_attachedSprite != null && m_collectorAnim != null)
			{
				m_attachedSprite.SetFrame(0);
			}
		}
	}

	// The collector's object on the board: a tap on it uses the collector.
	public class MapCollectorButton : MonoBehaviour
	{
		public MapCollector m_collector;

		void OnClick()
		{
			if (m_collector != null && BridafenGameBoard.s_gameBoard.m_inputEnabled)
			{
				m_collector.Toggle();
			}
		}
	}
}
