/*
 * One row of the event dungeon table: settings for one level of one event, plus three
 * comma-separated wave index strings that turn into integer lists when assigned. Each string
 * setter keeps the raw text, clears its list, then adds each piece that int.TryParse accepts, so
 * blank or non-numeric pieces are dropped: "1,,x,4" gives [1, 4]. Affinity is not stored; it is
 * resolved again from its string on every read.
 */
using UnityEngine;
using System.Collections.Generic;
public class EventEndlessDungeonLevelInfo : DatabaseObject {
	
	public int m_eventID;
	public int m_level;
	public int m_eventPoints;
	public int m_energy;
	public FixedPoint m_difficulty;
	public FixedPoint m_difficultyPerWave;
	public int m_mapIndex;
	public string m_mapPreview;
	public int m_monsterIndex;
	public int m_hearts;
	public int m_startGold;
	public int m_lootID;
	public int m_lossID;
	public FixedPoint m_vulnerabilityPercentage;
	public FixedPoint m_bonusVuln;
	public FixedPoint m_timeBetweenWaves;
	public FixedPoint m_waveTimeLength;
	public int m_blueCubes;
	public int m_xp;
	public FixedPoint m_chanceAtReward;
	public string m_monsterAffinityStr;
	/// <summary>
	/// Computed on each access, so changing m_monsterAffinityStr changes the result at once.
	/// </summary>
	public eAffinity m_monsterAffinity {
		get {
			return StatData.GetAffinity(m_monsterAffinityStr);
		}
	}
	private string easyWaveIndStr;
	public string m_easyWaveIndStr {
		get { return easyWaveIndStr; }
		
		set{
			easyWaveIndStr = value;
			string[] guff = easyWaveIndStr.Split(',');
			m_easyWaveInds.Clear();
			foreach(string guffGuff in guff){
				int result;
				if(int.TryParse(guffGuff, out result)){
					m_easyWaveInds.Add(result);
				}
			}
		}
	}
	/// <summary>
	/// Initialised with the field, so the setter above can clear it and add to it without a null
	/// check.
	/// </summary>
	public List<int> m_easyWaveInds = new List<int>();
	private string mediumWaveIndStr;
	public string m_mediumWaveIndStr {
		get { return mediumWaveIndStr; }
		set{
			mediumWaveIndStr = value;
			string[] guff = mediumWaveIndStr.Split(',');
			m_mediumWaveInds.Clear();
			foreach(string guffGuff in guff){
				int result;
				if(int.TryParse(guffGuff, out result)){
					m_mediumWaveInds.Add(result);
				}

			}
		}
	}
	public List<int> m_mediumWaveInds = new List<int>();
	private string hardWaveIndStr;
	public string m_hardWaveIndStr {
		get { return hardWaveIndStr; }
		set{
			hardWaveIndStr = value;
			string[] guff = hardWaveIndStr.Split(',');
			m_hardWaveInds.Clear();
			foreach(string guffGuff in guff){
				int result;
				if(int.TryParse(guffGuff, out result)){
					m_hardWaveInds.Add(result);
				}
			}
		}
	}
	public List<int> m_hardWaveInds = new List<int>();
}
