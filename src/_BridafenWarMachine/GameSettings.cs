/*
 * Holds game-wide tuning values loaded as a DatabaseObject: formula strings for the expression
 * evaluator, numeric limits, and comma-separated cost lists that write-only string properties
 * parse into arrays. Init evaluates m_rarityEvoXPFormula for every R and E pair and caches the
 * integers in m_rarityEvoXPTable, so it must run after that formula is set and after the global
 * evaluator exists.
 */
using System.Collections.Generic;

public class GameSettings : DatabaseObject
{
    public string m_shredFormula;
    public string m_shredFormula2 = string.Empty;
    public string m_fuseFormula;
    public string m_fuseInvFormula;
    public string m_rarityEvoXPFormula;
    public string m_levelFormula;
    public string m_levelInvFormula;
    public string m_evolutionCost;
    public string m_statAlterBuffFormula;
    public string m_statAlterDebuffFormula;
    public string m_localyticsApiKey;
    public string m_pvpWaveCosts;
    public float m_SocialBonus;
    
    public int[] m_campCosts;
    public int[] m_upgradeCosts;
    public FixedPoint[] m_upgradeVals;
    public int m_checkinTime;
    public int m_checkFriends;

    public float m_speed1x;
    public FixedPoint m_resistancePercentage = FixedPoint.Point8;
    public FixedPoint m_earlyFactor = FixedPoint.One;
    public float m_speed2x;
    public float m_speed4x;
    public float m_minPVPTime;
    public float m_maxPVPTime;
    public int m_pvpCost;
    public int m_pvpExpand;
    public int m_retryCount;

    public int m_pvpGameLength;
    public int m_pvpHeroPlacementLength;
    public int m_pvpMinionSelectionLength;
    public FixedPoint m_minSpeed;
    public FixedPoint m_maxSpeed;
    public int m_energyRefilRateInSec;
    public int m_pvpEnergyRefilRateInSec;
    public int m_referralBonus;
    
    public int m_numWorlds;
    /// <summary>
    /// Rows are indexed by R-1 (R = 1..6) and columns by E-1 (E = 1..4); Init fills every cell.
    /// </summary>
    public int[,] m_rarityEvoXPTable = new int[6, 4];

    /// <summary>
    /// Write-only; it splits on commas and replaces m_campCosts, e.g. "10,25,50" gives {10, 25,
    /// 50}; a piece that is not an integer, including the empty piece in "10,,50", makes
    /// Convert.ToInt32 throw.
    /// </summary>
    public string m_campCostString
    {
        set
        {
            string[] list = value.Split(',');
            m_campCosts = new int[list.Length];
            for (int i = 0; i < list.Length; ++i)
            {
                m_campCosts[i] = System.Convert.ToInt32(list[i]);
            }
        }
    }

    public string m_upgradeCostsString
    {
        set
        {
            // A null value leaves the previous m_upgradeCosts array in place.
            if (value == null)
                return;

            string[] list = value.Split(',');
            m_upgradeCosts = new int[list.Length];
            for (int i = 0; i < list.Length; ++i)
            {
                m_upgradeCosts[i] = System.Convert.ToInt32(list[i]);
            }
        }
    }

    public string m_upgradeValString
    {
        set
        {
            string[] list = value.Split(',');
            m_upgradeVals = new FixedPoint[list.Length];
            for (int i = 0; i < list.Length; ++i)
            {
                // Each comma-separated piece is parsed by FixedPoint.Parse, so the array length
                // equals the number of pieces.
                m_upgradeVals[i] = FixedPoint.Parse(list[i]);
            }
        }
    }

    public void Init()
    {
        // The evaluator reads variables R and E from this dictionary; both keys are added once and
        // overwritten in the loops, so cell [2,0] holds the formula evaluated with R = 3 and E =
        // 1, converted with ToInt.
        Dictionary<string, Fixed32> dict = new Dictionary<string, Fixed32>();
        dict.Add("R", Fixed32.Zero);
        dict.Add("E", Fixed32.Zero);
        for (int i = 0; i < 6; ++i)
        {
            dict["R"] = (Fixed32)(i + 1);
            for (int e = 0; e < 4; ++e)
            {
                dict["E"] = (Fixed32)(e + 1);
                var r = BridafenGlobalVariables.s_globalVariables.m_evalBig.Execute(m_rarityEvoXPFormula, dict);
                m_rarityEvoXPTable[i, e] = r.ToInt();
            }
        }
    }
}
