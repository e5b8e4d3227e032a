/*
 * Holds a camp spot's map position, ownership, number, type, its quest flags for ownership and
 * placed hero, and the linked Camp. PostLoad adds nothing beyond the base behaviour.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace RalveZo
{
	public class CampSpot : DataEditor.EditableDataObject
	{
		public enum CampType
		{
			kBattle,
			kSocialCamp,
			kRecruiter,
			kEventTower,
		}

		public Vector2 m_position;
		public bool m_playerOwned;

		public int m_campNum;
		public CampType m_campType;

		public EngineData.QuestFlagData m_playerOwnsFlag;
		public EngineData.QuestFlagData m_placedHeroIdFlag;
		public Camp m_camp;

		public override void PostLoad(Transform parent)
		{
			base.PostLoad(parent);
		}
	}
}
