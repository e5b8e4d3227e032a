/*
 * Holds a map building's position, type, sound, UI and collision data. Its flag byte packs the
 * level into the low seven bits and an alert request into the top bit. For example, 0x83 means
 * level 3 with an alert pending. With no flag, the level is 0 and there is no alert.
 */
using UnityEngine;

namespace RalveZo
{
	public class Building : DataEditor.EditableDataObject
	{
		public enum BuildingType
		{	
			kBarracks,
			kSocialCamp,
			kRecruiter,
			kEventTower,
			kCastle,
			kSilo,
			kStore,
			kAchievements,
			kCollection,
			kNews,
		}

		public Vector2 m_position;
		public BuildingType m_buildingType;
		public EngineData.QuestFlagData m_buildingFlag;
		public EditorSoundSelect m_onClickSFX;
		public MapRadius m_exclamationPosition;
		public string destroyedAnim;
		public CollisPoly m_collisPoly;
		public BuildingUI m_buildingUI;

		public void ShowBuildingAlert()
		{
			m_buildingUI.ShowBuildingAlert();
			CommonUI.s_commonUI.UpdateAlertsShowing();
		}

		public int GetLevel()
		{
			byte lvl = 0;
			if (m_buildingFlag != null)
			{
				lvl = m_buildingFlag.GetByte();
				lvl &= 0x7f;
			}
			return lvl;
		}

		public bool AlertRequested()
		{
			if (m_buildingFlag != null)
			{
				byte lvl = m_buildingFlag.GetByte();
				return ((lvl & 0x80) == 0x80);
			}

			return false;
		}
	}
}
