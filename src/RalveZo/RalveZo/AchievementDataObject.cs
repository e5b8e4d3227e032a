/*
 * Tracks a player's progress toward one achievement. A quest-flag counter is compared with the
 * target count in the achievement's table entry to give a count, a percentage and the steps
 * remaining. Increment advances the counter and never stores a value above the target. When the
 * counter reaches the target, Increment sets Flag. The first time Flag is set, it shows the popup
 * if one exists and then records the achievement on the player.
 */
using System;
using System.Security.Cryptography;

namespace RalveZo {
	//This class represents the AchievementData that the player has earned.
	public class AchievementDataObject : DataEditor.EditableDataObject {

		public AchievementData m_achievementTableEntry;
		public EngineData.QuestFlagData m_achievementCounter;

		public int Count
		{
			get 
			{
				if (m_achievementCounter == null)
				{
					return 0;
				}
				return m_achievementCounter.GetVal();
			}
		}
		public float PercentComplete 
		{
			get
			{
				if (Flag)
				{
					return 100.0f;
				}

				if (m_achievementCounter == null )
				{
					return 0;
				}
				// For example, a counter of 3 against a target of 12 gives 25.
				return ((float)m_achievementCounter.GetVal() / (float)m_achievementTableEntry.m_counter) * 100.0f;
			}
		}

		public int Progress
		{
			get
			{ 
				if (Flag)
				{
					return 0;
				}

				if (m_achievementCounter == null)
				{
					// A missing counter or zero progress returns a large sentinel, and a finished
					// achievement returns 0. Otherwise the result is the target minus progress: a
					// target of 10 with a counter of 3 gives 7.
					return 10000000;
				}

				int progress = m_achievementCounter.GetVal();

				if (progress == 0)
				{
					return 10000000;
				}
				
				return (m_achievementTableEntry.m_counter-progress);
			}
		}

		//returns true if acheivement done
		public bool Increment()
		{
			//Increment counter
			int counter = m_achievementCounter.GetVal();
			// Counts past the target are not stored, and only the exact step that reaches the
			// target enters the completion branch.
			counter++;
			if (counter <= m_achievementTableEntry.m_counter)
			{
				m_achievementCounter.SetVal(counter);
			}

			//if done, set flag
			if (counter == m_achievementTableEntry.m_counter)
			{
				// This is true only when the achievement was not already recorded, so
				// re-completing returns false.
				bool result = !Flag;
				Flag = true;
				return result;
			}

			return false;
		}

		public bool Flag 
		{
			get
			{
				int id = Convert.ToInt32(m_achievementTableEntry.ID);
				return BridafenGlobalVariables.s_globalVariables.Player.GetAchievement(id);
			}
			set
			{
				int id = Convert.ToInt32(m_achievementTableEntry.ID);
				
				if (!BridafenGlobalVariables.s_globalVariables.Player.GetAchievement(id))
				{
					if( AchievementPopup.s_achievementPopup != null )
					{
						AchievementPopup.s_achievementPopup.PopupAchievement(this);
					}
			
					BridafenGlobalVariables.s_globalVariables.Player.SetAchievement(id);
				}
			}
		}
	}
}
