/*
 * Builds a one-map endless-dungeon level from typed-in indices and fixed settings, then selects it
 * under a waves folder named from the typed project number.
 */
using UnityEngine;
using System.Collections.Generic;

public class LiveEventWindow : CWindow
{
    public UIInput m_wavesProject;
    public UIInput m_levelIndex;

    public UIInput m_easyWaveIndex;
    public UIInput m_medWaveIndex;
    public UIInput m_hardWaveIndex;

    public int m_level;
    public int m_monster;
    public int m_easy;
    public int m_med;
    public int m_hard;

    public int m_liveEventNum = 3;

    public void StartEventClicked()
    {
        EventEndlessDungeonLevelInfo level = new EventEndlessDungeonLevelInfo();
        // int.Parse throws if a field is empty or not a number.
        level.m_mapIndex = int.Parse(m_levelIndex.value);
        level.m_monsterIndex = 0;
        // Each difficulty gets a one-wave list taken from its input field.
        level.m_easyWaveInds = new List<int> { int.Parse(m_easyWaveIndex.value) };
        level.m_mediumWaveInds = new List<int> { int.Parse(m_medWaveIndex.value) };
        level.m_hardWaveInds = new List<int> { int.Parse(m_hardWaveIndex.value) };
        level.m_difficulty = FixedPoint.One;
        level.m_difficultyPerWave = FixedPoint.One;
        level.m_startGold = 30;
        level.m_timeBetweenWaves = (FixedPoint)14;
        level.m_waveTimeLength = (FixedPoint)14;
        level.m_vulnerabilityPercentage = FixedPoint.Point5;
        level.m_hearts = 20;
        level.ID = "1";

        // The format pads the integer to at least two digits, e.g. 3 gives the folder
        // "LE_03_Waves" and 12 gives "LE_12_Waves".
        string indexNumFormat = "00.##";
        int wavesNum = int.Parse(m_wavesProject.value);
        string wavesNumStr = wavesNum.ToString(indexNumFormat);
        string wavesFolder = "LE_" + wavesNumStr + "_Waves";
        BridafenGlobalVariables.s_globalVariables.m_endlessDungeon.SelectLevel(wavesFolder, level);
    }

    public override void CloseWindow()
    {
        // Resets the window before the base close.
        Reset();
        base.CloseWindow();
    }
}
