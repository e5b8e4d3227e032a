/*
 * Records one stage on the map, with its per-difficulty win flags, rewards, a packed high-score
 * flag and a stored story-difficulty byte. LevelWon unlocks buildings by stage number and counts
 * first-win achievements for provinces below 4. On a first easy win it also stores the story
 * difficulty, then it sets and saves the win flag and hands off to SaveHighScore. LevelLost calls
 * SaveHighScore directly. The high-score flag keeps no-heart-loss bits for easy, medium and hard
 * in its low three bits and the best score above them. ClearedLevel reads those same bits.
 */
using System;
using System.Linq;
using UnityEngine;

namespace RalveZo
{	
	public class MapSpot : DataEditor.EditableDataObject
	{
		public enum MapSpotType
		{
			kNormal,
			kEvent,
			kTown,
		}
		/// <summary>
		/// These two bounds define the range that the difficulty multiplier is mapped across when
		/// stored as a byte.
		/// </summary>
		public static FixedPoint c_minStoryDifficulty = FixedPoint.Point5;
		public static FixedPoint c_maxStoryDifficulty = FixedPoint.Two;
		public override bool Registerable { get { return true; } }

		public Fixed2 m_position;
		public int m_provinceNumber;
		public int m_stageNumber;
		public int m_mapSpotNum;
		public MapSpotType m_mapSpotType;

		public MapSpot m_nextMapSpot;

		public string m_mapProjectLocation;
		public string m_previewImage;
		public bool m_vSliceMap;

		public EngineData.QuestFlagData m_winEasyFlag;
		public EngineData.QuestFlagData m_winMedFlag;
		public EngineData.QuestFlagData m_winHardFlag;
		public EngineData.QuestFlagData m_highScoreFlag;
		public EngineData.QuestFlagData m_difficultyMultiplierFlag;

		public LevelRewards m_levelRewardEasy;
		public LevelRewards m_levelRewardMed;
		public LevelRewards m_levelRewardHard;

		public Map m_map;
		public UILabel m_mapFlagLabel;

		public BezierPath2D m_connectedCurve;
		public int m_connectedCurveIndex = 0;
		public FixedPoint m_connectedCurveParameter;

		/// <summary>
		/// Indexed by the integer value of the difficulty. SaveHighScore compares against it to
		/// decide whether to report a score.
		/// </summary>
		public int[] m_highScore = new int[3];

		/// <summary>
		/// Each object is toggled only if it is assigned.
		/// </summary>
		public void SetActive(bool active)
		{
			if (m_map != null)
			{
				m_map.gameObject.SetActive(active);
			}
			if (m_mapFlagLabel != null)
			{
				m_mapFlagLabel.gameObject.SetActive(active);
			}
		}

		public int HighScore
		{
			get
			{
				if (m_highScoreFlag != null)
				{
					return m_highScoreFlag.GetVal();
				}
				else
				{
					return 0;
				}
			}
		}

		public FixedPoint GetSavedDifficultyMultiplier()
		{
			// Maps the stored byte linearly across the min–max range: 0 gives the minimum, 255 the
			// maximum, and 128 lands about halfway.
			int val = m_difficultyMultiplierFlag.GetVal();
			FixedPoint temp = (FixedPoint)val;
			temp /= (FixedPoint)255;
			FixedPoint multi = FixedPoint.Lerp(c_minStoryDifficulty, c_maxStoryDifficulty, temp);
			return multi;
		}

		public byte DifficultyToByte(FixedPoint dm)
		{
			// This is the inverse of GetSavedDifficultyMultiplier, scaled to 0–255 and rounded.
			// The clamps below keep multipliers beyond either bound at 0 or 255.
			FixedPoint temp = FixedPoint.InverseLerp(c_minStoryDifficulty, c_maxStoryDifficulty, dm);
			temp *= (FixedPoint)255;
			int val = FixedPoint.RoundToInt(temp);
			if (val > 0xff)
			{
				val = 0xff;
			}

			if (val < 0)
			{
				val = 0;
			}

			return (byte)val;
		}

		public void LevelWon(int startHearts, int heartsLeft, int cubesLeft, CreepWaves.StageDifficulty difficulty, out bool newHighScore, FixedPoint finishedStoryDifficulty )
		{
			//Unlock other buildings at the end of the levels:
			switch (m_stageNumber)
			{
				// Each case only raises a building from level 0 to 1, so existing levels are never
				// lowered. Stages 5, 6 and 10 unlock several buildings or a late one.
				case 2:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kSocialCamp) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kSocialCamp, 1);
					}
					break;
				case 3:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kStore) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kStore, 1);
					}
					break;
				case 4:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kBarracks) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kBarracks, 1);
					}
					break;
				case 5:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kNews) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kNews, 1);
					}
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kAchievements) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kAchievements, 1);
					}
					break;
				case 6:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kCastle) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kCastle, 1);
					}
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kSilo) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kSilo, 1);
					}
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kCollection) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kCollection, 1);
					}
					break;
				case 10:
					if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kEventTower) == 0)
					{
						BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kEventTower, 1);
					}
					break;
				default:
					break;
			}

			//use this to set flags
			EngineData.QuestFlagData winFlag = m_winEasyFlag;
			// Easy is the default, so any difficulty other than medium or hard uses the easy flag.
			if (difficulty == CreepWaves.StageDifficulty.kMed)
			{
				winFlag = m_winMedFlag;
			}
			else if (difficulty == CreepWaves.StageDifficulty.kHard)
			{
				winFlag = m_winHardFlag;
			}

			//increment achievements:
			if (!winFlag.GetBool() && m_provinceNumber < 4 )
			{
				// The achievement id is a base per difficulty plus the province, so a medium win
				// in province 2 increments 62. Because this checks the win flag before it is set
				// below, replays do not count.
				int achievNumToInc = 27;
				if (difficulty == CreepWaves.StageDifficulty.kMed)
				{
					achievNumToInc = 60;
				}
				else if ( difficulty == CreepWaves.StageDifficulty.kHard )
				{
					achievNumToInc = 64;
				}

				//increment province achievement too
				achievNumToInc += m_provinceNumber;
				BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement(achievNumToInc);
			}

			// Only the first easy win, and only when a multiplier flag exists, saves the story
			// difficulty the player finished at.
			if (!winFlag.GetBool() && (int)difficulty == (int)CreepWaves.StageDifficulty.kEasy && m_difficultyMultiplierFlag != null)
			{
				byte newDifMulVal = DifficultyToByte(finishedStoryDifficulty);
				m_difficultyMultiplierFlag.SetByte(newDifMulVal);
			}
			
			//set win flag and save
			winFlag.SetBool(true);
			// The win flag is saved here, and SaveHighScore saves the high-score flag separately.
			winFlag.SaveData();

			//get score
			SaveHighScore(startHearts, heartsLeft, cubesLeft, difficulty, out newHighScore);
		}

		private void SaveHighScore(int startHearts, int heartsLeft, int cubesLeft, CreepWaves.StageDifficulty difficulty, out bool newHighScore)
		{
			// Each heart is worth 10000 and each cube 50, plus the board's monster score, floored
			// at 0. For example, 3 hearts, 4 cubes and 500 monster points give 30700.
			int score = Mathf.Max(0, (50 * 200 * heartsLeft) + (50 * cubesLeft) + BridafenGameBoard.s_gameBoard.m_monsterScore);
			BridafenState.Singleton.m_lastScore = score;

			newHighScore = false;
			BridafenState.Singleton.m_highScore = false;

			int flagValue = m_highScoreFlag.GetInt();
			// Splits the flag into completion bits and the stored best score. For example, 8001
			// holds a best of 1000 with the easy bit set.
			int completed = flagValue & 0x7;
			flagValue = flagValue >> 3;
			LevelRewards lr = null;
			switch (difficulty)
			{
				case CreepWaves.StageDifficulty.kEasy:
					lr = m_levelRewardEasy;
					break;
				case CreepWaves.StageDifficulty.kMed:
					lr = m_levelRewardMed;
					break;
				case CreepWaves.StageDifficulty.kHard:
					lr = m_levelRewardHard;
					break;
			}

			//see if they earned no-heart-loss achievement
			if (startHearts == heartsLeft)
			{
				int achievNumToInc = 0;
				bool firstHearts = false;

				//increment achievements:
				if ((int)difficulty == (int)CreepWaves.StageDifficulty.kEasy)
				{
					// firstHearts is true only the first time this difficulty's bit is set. The id
					// base is 73, 77 or 81 plus the province, so a flawless hard run in province 1
					// increments 82 once, and only in provinces below 4.
					firstHearts = ((completed & 0x1) == 0);
					completed |= 0x1;
					achievNumToInc = 73;
				}
				else if (difficulty == CreepWaves.StageDifficulty.kMed)
				{
					firstHearts = ((completed & 0x2) == 0);
					completed |= 0x2;
					achievNumToInc = 77;
				}
				else if (difficulty == CreepWaves.StageDifficulty.kHard)
				{
					firstHearts = ((completed & 0x4) == 0);
					completed |= 0x4;
					achievNumToInc = 81;
				}

				//increment province achievement too
				achievNumToInc += m_provinceNumber;
				if (firstHearts && m_provinceNumber < 4)
				{
					BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement(achievNumToInc);
				}
			}

			// Reporting uses the in-memory per-difficulty array and the matching reward's ID. It
			// does not update that array.
			if (m_highScore[(int)difficulty] < score )
			{
				BridafenGameFlow.Singleton.HighScore(score, Convert.ToInt32(lr.ID));
				//update the score for other players:
				BridafenGameFlow.Singleton.UpdateLBForPlayer(this, score);
			}

			//local high score for display, set score
			if (score > flagValue)
			{
				newHighScore = true;
				BridafenState.Singleton.m_highScore = true;
			}
			else
			{
				// Keeps the stored best when it is not beaten, so repacking never lowers it.
				score = flagValue;
			}

			// Repacks the score with the completion bits: 30700 with the easy bit gives 245601.
			score = score << 3;
			score = score | completed;
			m_highScoreFlag.SetInt(score);

			//save
			m_highScoreFlag.SaveData();
		}

		/// <summary>
		/// This is true only once a no-heart-loss run has set that difficulty's bit. A missing flag
		/// gives false.
		/// </summary>
		public bool ClearedLevel(CreepWaves.StageDifficulty difficulty)
		{
			if (m_highScoreFlag == null)
			{
				return false;
			}

			int flagValue = m_highScoreFlag.GetInt();

			if ((int)difficulty == (int)CreepWaves.StageDifficulty.kEasy)
			{
				return ((flagValue & 0x1) == 0x1);
			}
			else if (difficulty == CreepWaves.StageDifficulty.kMed)
			{
				return ((flagValue & 0x2) == 0x2);
			}
			else if (difficulty == CreepWaves.StageDifficulty.kHard)
			{
				return ((flagValue & 0x4) == 0x4);
			}

			return false;
		}

		public void LevelLost(int cubesLeft, CreepWaves.StageDifficulty difficulty, out bool newHighScore)
		{
			// Starting hearts of 10 with none left means the no-heart-loss branch cannot fire and
			// hearts add nothing, so the score is cubes plus monster score.
			SaveHighScore(10, 0, cubesLeft, difficulty, out newHighScore);
		}
	}
}
