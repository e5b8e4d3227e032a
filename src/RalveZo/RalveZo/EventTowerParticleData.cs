/*
 * Holds three map effect positions as one editable data record.
 */
using UnityEngine;

namespace RalveZo{
	public class EventTowerParticleData : DataEditor.EditableDataObject
	{
		public MapEffectPosition m_mapEffectPos_0;
		public MapEffectPosition m_mapEffectPos_1;
		public MapEffectPosition m_mapEffectPos_2;
	}
}
