/*
 * Keeps an opponent's heroes and minions and mirrors them into two fixed ten-slot camp arrays
 * whose slots are marked non-local, and derives the opponent's PVP level and leftover stars from
 * the PVPRankTable. The other types are mostly table rows deriving from DatabaseObject: an
 * inventory wrapper whose setters snapshot the old state and queue pending saves, lazily cached
 * hero loot lookups, a recruiter row filled from store item JSON, and date-gated news.
 * CStaticDataCache is a singleton that must be built through Create. It starts two preview project
 * loads and fires its callback once both have finished, after which its Find methods can be used.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Load must run after m_heroes, and optionally m_minions, are assigned; the find methods scan
/// m_heroes in list order.
/// </summary>
public class COpponent
{
    public String m_displayName = "Opponent";
    public String m_fbid = string.Empty;
    /// <summary>
    /// Compared against each rank row's m_stars threshold by PVPLevel and PVPStars.
    /// </summary>
    public int m_pvpPoints = 25;

    public int HeroCount { get { return m_heroes.Count; } }
    public int MinionCount { get { return m_minions.Count; } }

    public String m_picPath = string.Empty;
    /// <summary>
    /// Both camp arrays are sized once at ten; Load copies list entry i into slot i, and the
    /// setters ignore any index outside 0 to 9.
    /// </summary>
    static int c_campedHeroesCount = 10;
    static int s_campedMinionCount = 10;
    public CActiveHeroItem[] m_campedHeroes = new CActiveHeroItem[c_campedHeroesCount];
    public CActiveMinionItem[] m_campedMinions = new CActiveMinionItem[s_campedMinionCount];

    /// <summary>
    /// Counts only slots that exist and still hold a hero; slots nulled by ClearHeroes are skipped.
    /// </summary>
    public int NumCampedHeroes
    {
        get
        {
            int n = 0;
            for (int i = 0; i < m_campedHeroes.Length; i++)
            {
                if (m_campedHeroes[i] != null && m_campedHeroes[i].Hero != null)
                {
                    n++;
                }
            }
            return n;
        }
    }

    /// <summary>
    /// Walks the rank table in stored order, keeps the smallest m_level among rows whose threshold
    /// is at or below the points, and stops at the first row above them. With rows (level 1, 0),
    /// (level 2, 20), (level 3, 40) and 25 points: row one sets 1, row two qualifies but 2 is not
    /// smaller, row three breaks, so the result is 1. If the table is empty or its first row is
    /// above the points, Int32.MaxValue is returned.
    /// </summary>
    public int PVPLevel
    {
        get
        {
            int minLevel = Int32.MaxValue;
            foreach (DatabaseObject db in StaticDatatableManager.Singleton.GetTable("PVPRankTable"))
            {
                PVPRank rankData = db as PVPRank;
                if (m_pvpPoints >= rankData.m_stars)
                {
                    if (minLevel > rankData.m_level)
                    {
                        minLevel = rankData.m_level;
                    }
                }
                else if (m_pvpPoints < rankData.m_stars)
                {
                    break;
                }
            }
            return minLevel;
        }
    }

    /// <summary>
    /// Same walk as PVPLevel, but returns the points left over the threshold of the row that set
    /// the minimum level. With the rows above and 25 points that is 25 - 0 = 25; when no row
    /// qualifies it returns 0.
    /// </summary>
    public int PVPStars
    {
        get
        {
            int minLevel = Int32.MaxValue;
            int stars = 0;
            foreach (DatabaseObject db in StaticDatatableManager.Singleton.GetTable("PVPRankTable"))
            {
                PVPRank rankData = db as PVPRank;
                if (m_pvpPoints >= rankData.m_stars)
                {
                    if (minLevel > rankData.m_level)
                    {
                        minLevel = rankData.m_level;
                        stars = m_pvpPoints - rankData.m_stars;
                    }
                }
                else if (m_pvpPoints < rankData.m_stars)
                {
                    break;
                }
            }
            return stars;
        }
    }

    /// <summary>
    /// An out-of-range index is ignored without error; an empty slot gets a new holder before the
    /// hero is attached.
    /// </summary>
    public void SetHero(CHeroItem hero, int index)
    {
        if (index >= 0 && index < m_campedHeroes.Length)
        {
            if (m_campedHeroes[index] == null)
            {
                m_campedHeroes[index] = new CActiveHeroItem();
            }
            m_campedHeroes[index].Hero = hero;
            m_campedHeroes[index].m_isLocal = false;
        }
    }

    /// <summary>
    /// Leaves the slot holder in place, unlike ClearHeroes, which also sets the slot to null.
    /// </summary>
    public void RemoveHero(int index)
    {
        if (index >= 0 && index < m_campedHeroes.Length && m_campedHeroes[index] != null)
        {
            m_campedHeroes[index].RemoveHero();
        }
    }

    public void ClearHeroes()
    {
        for (int i = 0; i < m_campedHeroes.Length; i++)
        {
            if (m_campedHeroes[i] != null)
            {
                m_campedHeroes[i].RemoveHero();
                m_campedHeroes[i] = null;
            }
        }
    }
    
    public void SetMinion(CMinionItem minion, int index)
    {
        if (index >= 0 && index < m_campedMinions.Length)
        {
            if (m_campedMinions[index] == null)
            {
                m_campedMinions[index] = new CActiveMinionItem();
            }
            m_campedMinions[index].MinionItem = minion;
            m_campedMinions[index].m_isLocal = false;
        }
    }
    
    public void RemoveMinion(int index)
    {
        if (index >= 0 && index < m_campedMinions.Length && m_campedMinions[index] != null)
        {
            m_campedMinions[index].RemoveMinion();
        }
    }
    
    /// <summary>
    /// Slot holders are kept after RemoveMinion, so SetMinion later reuses them instead of
    /// allocating.
    /// </summary>
    public void ClearMinions()
    {
        for (int i = 0; i < m_campedMinions.Length; i++)
        {
            if (m_campedMinions[i] != null)
            {     
                m_campedMinions[i].RemoveMinion();            
            }
        }
    }

    /// <summary>
    /// Not initialised here; Load and every find method read m_heroes.Count directly, so it must be
    /// set first. m_minions may stay null and is skipped.
    /// </summary>
    public List<CHeroItem> m_heroes;
    public List<CMinionItem> m_minions;

    public List<BridafenHero> m_deadHeroes = new List<BridafenHero>();

    public CPlayerData m_playerDBData;

    /// <summary>
    /// Fills camp slots from the lists, clears m_evolvable on every entry before any SetupData call
    /// runs, then hands the lists to the game flow's bundle checks.
    /// </summary>
    public void Load()
    {
        // Load in the camped heroes so we can see them
        for (int i = 0; i < m_heroes.Count; i++)
        {
            if (m_campedHeroes[i] == null)
            {
                m_campedHeroes[i] = new CActiveHeroItem();
            }
            m_campedHeroes[i].Hero = m_heroes[i];
            m_campedHeroes[i].m_isLocal = false;
        }
        // Each loop finishes over the whole list before the next starts, so SetupData never sees
        // an entry whose flag is still set.
        for (int i = 0; i < m_heroes.Count; i++)
        {
            m_heroes[i].m_evolvable = false;
        }
        for (int i = 0; i < m_heroes.Count; i++)
        {
            m_heroes[i].SetupData();
        }

        for (int i = 0; m_minions != null && i < m_minions.Count; i++)
        {
            if (m_campedMinions[i] == null)
            {
                m_campedMinions[i] = new CActiveMinionItem();
            }
            m_campedMinions[i].MinionItem = m_minions[i];
            m_campedMinions[i].m_isLocal = false;
        }
        if (m_minions != null)
        {
            for (int i = 0; i < m_minions.Count; i++)
            {
                m_minions[i].m_evolvable = false;
            }
            for (int i = 0; i < m_minions.Count; i++)
            {
                m_minions[i].SetupData();
            }
        }

        BridafenGameFlow.Singleton.CheckHeroBundles(m_heroes);
        if (m_minions != null)
        {
            BridafenGameFlow.Singleton.CheckMinionBundles(m_minions);
        }
    }

    /// <summary>
    /// Returns -1 when no hero has the ID.
    /// </summary>
    public int FindHeroDefIdByID(int id)
    {
        CHeroItem item = FindHeroByID(id);
        if(item == null)
        {
            return -1;
        }
        return item.m_defID;
    }

    /// <summary>
    /// Reads each hero's m_data, so SetupData or loading must have filled it; returns the first
    /// match or null.
    /// </summary>
    public CHeroItem FindHeroByType(int charType)
    {
        for (int i = 0; i < m_heroes.Count; i++)
        {
            if (m_heroes[i].m_data.m_charType == charType)
            {
                return m_heroes[i];
            }
        }
        return null;
    }

    public CHeroItem FindHeroByDef(int def)
    {
        for (int i = 0; i < m_heroes.Count; i++)
        {
            if (m_heroes[i].m_defID == def)
            {
                return m_heroes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches the def and requires Camped to equal the argument, so passing false finds a copy of
    /// that def that is not camped.
    /// </summary>
    public CHeroItem FindCampedHeroByDef(int def, bool camped)
    {
        for (int i = 0; i < m_heroes.Count; i++)
        {
            if (m_heroes[i].m_defID == def && m_heroes[i].Camped == camped)
            {
                return m_heroes[i];
            }
        }
        return null;
    }

    public CHeroItem FindHeroByID(int id)
    {
        for (int i = 0; i < m_heroes.Count; i++)
        {
            if (m_heroes[i].m_id == id)
            {
                return m_heroes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Accumulates only after the board reports creeps started; with a tick delta of 0.05 and a
    /// multiplier of 2, each call adds 0.1.
    /// </summary>
    public FixedPoint m_minionTimer = FixedPoint.zero;
    public void UpdateMinionTime()
    {
        if (BridafenGameBoard.s_gameBoard.m_creepsStarted)
        {
            m_minionTimer += TickManager.deltaTimeFP * BridafenGameBoard.s_gameBoard.m_minionTimeMultiplier;
        }
    }
}
/////////////////////////////////////////////////////////////////////////////
public class PVPData : DatabaseObject
{
    public int m_playerID;
    public int m_games;
    public int m_points;
    public int m_cheats;
    public int m_dc;
    public int m_winStreak;
}
/////////////////////////////////////////////////////////////////////////////
public class PVPRank : DatabaseObject
{
    /// <summary>
    /// Rank number and the point threshold that PVPLevel and PVPStars compare m_pvpPoints against.
    /// </summary>
    public int m_level;
    public int m_stars;
}
/////////////////////////////////////////////////////////////////////////////
public class CPlayerItem : BasePlayerItem
{    
    /// <summary>
    /// Backs every property below; it must be assigned before any of them is read or written.
    /// </summary>
    public CInvItem m_invItem;
    public override int m_id { get { return m_invItem.m_id; } set { m_invItem.m_id = value; } }

    /// <summary>
    /// The first real change takes a snapshot into m_restoreValues through the copy constructor,
    /// then writes the value and queues a pending save keyed by the member name. Setting the same
    /// value does nothing.
    /// </summary>
    public override int m_itemID { get { return m_invItem.m_itemID; } set { if (m_invItem.m_itemID != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_itemID = value; AddPendingSave(GetMemberName(() => m_itemID), m_invItem.m_itemID); } } }
    public override int m_itemType { get { return m_invItem.m_itemType; } set { m_invItem.m_itemType = value; } }
    public override int m_count { get { return m_invItem.m_count; } set { if (m_invItem.m_count != value) { if (m_restoreValues == null) { Debug.Log(" CREATING RESTORE STATE");  m_restoreValues = new CPlayerItem(this); } m_invItem.m_count = value; AddPendingSave(GetMemberName(() => m_count), m_invItem.m_count); } } }
    /// <summary>
    /// The snapshot is taken for any item type, but a pending save is queued only when the item
    /// type is SHIPSYSTEM; m_row, m_col and the stored amounts follow the same rule.
    /// </summary>
    public CStaticDataCache.eShipSystemTypes m_system { get { return m_invItem.m_system; } set { if (m_invItem.m_system != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_system = value; if (m_invItem.m_itemType == (int)eInventoryItemType.SHIPSYSTEM) { AddPendingSave(GetMemberName(() => m_system), (int)m_invItem.m_system); } } } }
    public int m_row { get { return m_invItem.m_row; } set { if (m_invItem.m_row != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_row = value; if (m_invItem.m_itemType == (int)eInventoryItemType.SHIPSYSTEM) { AddPendingSave(GetMemberName(() => m_row), m_invItem.m_row); } } } }
    public int m_col { get { return m_invItem.m_col; } set { if (m_invItem.m_col != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_col = value; if (m_invItem.m_itemType == (int)eInventoryItemType.SHIPSYSTEM) { AddPendingSave(GetMemberName(() => m_col), m_invItem.m_col); } } } }

    /// <summary>
    /// Timestamp setters snapshot the old state but never queue a pending save.
    /// </summary>
    public System.DateTime m_timeStartedSlotting { get { return m_invItem.m_timeStartedSlotting; } set { if (m_invItem.m_timeStartedSlotting != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_timeStartedSlotting = value; } } }
    public System.DateTime m_timeStartedUpgrading { get { return m_invItem.m_timeStartedUpgrading; } set { if (m_invItem.m_timeStartedUpgrading != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_timeStartedUpgrading = value; } } }
    public System.DateTime m_timeLastCollected { get { return m_invItem.m_timeLastCollected; } set { if (m_invItem.m_timeLastCollected != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_timeLastCollected = value; } } }
    public int m_amount1Stored { get { return m_invItem.m_amount1Stored; } set { if (m_invItem.m_amount1Stored != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_amount1Stored = value; if (m_invItem.m_itemType == (int)eInventoryItemType.SHIPSYSTEM) { AddPendingSave(GetMemberName(() => m_amount1Stored), m_invItem.m_amount1Stored); } } } }
    public int m_amount2Stored { get { return m_invItem.m_amount2Stored; } set { if (m_invItem.m_amount2Stored != value) { if (m_restoreValues == null) { m_restoreValues = new CPlayerItem(this); } m_invItem.m_amount2Stored = value; if (m_invItem.m_itemType == (int)eInventoryItemType.SHIPSYSTEM) { AddPendingSave(GetMemberName(() => m_amount2Stored), m_invItem.m_amount2Stored); } } } }

    /// <summary>
    /// The getter resolves the definition from the item type and ID on each read, while the setter
    /// stores through the base class.
    /// </summary>
    public override CommonStatic.CInventoryItemDef ItemDef { get { return CStaticDataCache.GetInventoryItemDef((eInventoryItemType)m_itemType, m_itemID); } set { base.ItemDef = value; } }

    public CPlayerItem() { }

    /// <summary>
    /// m_restoreValues is given a plain object first, so the setters called below find it non-null
    /// and do not build another CPlayerItem copy from inside this one, which would nest without
    /// end. The fresh CInvItem gives the setters the defaults to compare against.
    /// </summary>
    public CPlayerItem(CPlayerItem other)
    {                
        m_restoreValues = new PersistentDataObject();

        m_invItem = new CInvItem();

        m_id = other.m_id;        
        m_itemID = other.m_itemID;
        m_itemType = other.m_itemType;
        m_count = other.m_count;
        m_system = other.m_system;
        m_row = other.m_row;
        m_col = other.m_col;

        m_timeStartedSlotting = other.m_timeStartedSlotting;
        m_timeStartedUpgrading = other.m_timeStartedUpgrading;
    }

    public override void RestoreOldState() { }    

    public void SaveNewItem()
    {
    }
}
/////////////////////////////////////////////////////////////////////////////
public class CRewardMsgItem : PersistentDataObject
{
    public string m_title;
    public string m_description;
    public DateTime m_time;
    public int m_length;
    public int m_rewardID;
    public int m_num;

}
/////////////////////////////////////////////////////////////////////////////
public class CLevelData : DatabaseObject
{
    public int m_level;
    public int m_xp;
    public int m_numHeroes;
    public int m_numCubes;
    public int m_numFriends;
    public int m_rewardID;
    public int m_energy;
    public int m_numSocialCubes;
}
/////////////////////////////////////////////////////////////////////////////
public class CTipsData :  DatabaseObject
{
	public string m_text;
}
/////////////////////////////////////////////////////////////////////////////
public class CSkuData : DatabaseObject
{
    public string m_sku;
}
/////////////////////////////////////////////////////////////////////////////
public class HeroLoot : DatabaseObject
{
    public int m_heroLootID;
    public int m_heroKey;

    //cache
    private HeroData m_heroDef;
    private RalveZo.HeroPreview m_heropreview;

    /// <summary>
    /// Scans the HeroDefs table on first use without breaking, so the last row with a matching key
    /// wins. If none matches, the field stays null and the scan repeats on every read.
    /// </summary>
    public HeroData HeroDef
    {
        get
        {
            if (m_heroDef == null)
            {
                List<DatabaseObject> heroList = StaticDatatableManager.Singleton.GetTable("HeroDefs");
                for (int i = 0; i < heroList.Count; ++i) 
                {
                    HeroData heroData = heroList[i] as HeroData;
                    if (heroData.key == m_heroKey)
                        m_heroDef = heroData;
                }
            }
            return m_heroDef;
        }
    }

    /// <summary>
    /// Needs CStaticDataCache to have loaded its hero previews; a null result is not cached and is
    /// looked up again on the next read.
    /// </summary>
    public RalveZo.HeroPreview HeroPreview
    {
        get
        {
            if (m_heropreview == null)
            {
                m_heropreview = CStaticDataCache.Singleton.FindPreviewData(m_heroKey);
            }
            return m_heropreview;
        }
    }
}
/////////////////////////////////////////////////////////////////////////////
public class GotchaLoot : DatabaseObject
{
    public int m_type;
    public int m_num;
    public int m_displayID;
}
/////////////////////////////////////////////////////////////////////////////
public class CubeLoot: DatabaseObject
{
    public int m_min;
    public int m_max;
}
/////////////////////////////////////////////////////////////////////////////
public class SummonLoot : DatabaseObject
{
    public int m_num;
}
/////////////////////////////////////////////////////////////////////////////
public class RecruiterLoot : DatabaseObject
{
    public string m_title;
    public string m_description;
    public string m_imageName;
    public int   m_cost;
    /// <summary>
    /// Explicit values start at 2; their meaning is not defined here.
    /// </summary>
    public enum RecruiterCostType
    {
        kSocialCube = 2,
        kSummonCube = 3,
        kGoldCube = 4,
    }
    public RecruiterCostType m_costType;
    public int m_minRarity;
    public int m_maxRarity;

    
    private Mobage.ItemData m_itemData;
    /// <summary>
    /// Setting this parses the item's longDescription as a JSON object with keys desc, minR and
    /// maxR, then overwrites title, description, image, cost and the rarity range. The cost type is
    /// set to kGoldCube whatever the item holds.
    /// </summary>
    public Mobage.ItemData itemData { 
        get
        {
            return m_itemData;
        }
        set 
        { 
            m_itemData = value;
            System.Collections.Hashtable table = MiniJSON.jsonDecode(m_itemData.longDescription) as System.Collections.Hashtable;
            string desc = table["desc"].ToString();
            int minRarity = Convert.ToInt32(table["minR"]);
            int maxRarity = Convert.ToInt32(table["maxR"]);

            m_title = m_itemData.name;
            m_description = desc;
            m_imageName = m_itemData.imageUrl;
            m_cost = m_itemData.price;
            m_costType = RecruiterCostType.kGoldCube;
            m_minRarity = minRarity;
            m_maxRarity = maxRarity;
        } 
    }    
}

/////////////////////////////////////////////////////////////////////////////
public class CNewsItem : DatabaseObject
{
    public string m_title;
    public string m_description;
    public string m_imageURL;
    public string m_imageName;
    public System.DateTime m_startDate;
    public System.DateTime m_endDate;

    /// <summary>
    /// A start date of MinValue means always visible, and the end date is then ignored. Otherwise
    /// the item shows only while start &lt;= UtcNow &lt; end; for example, a start one hour ago and
    /// an end tomorrow is visible, but an end equal to now is not. DateTime.Compare checks ticks
    /// only, so both dates are treated as UTC.
    /// </summary>
    public bool Visible()
    {
        if (m_startDate != System.DateTime.MinValue)
        {
            if (System.DateTime.Compare(m_startDate, System.DateTime.UtcNow) > 0)
            {
                return false;
            }
            else if (System.DateTime.Compare(m_endDate, System.DateTime.UtcNow) <= 0)
            {
                return false;
            }
        }

        return true;
    }

    // Checks to see if the news item has been viewed on the launcher.
    // If not, show an indicator on our side
    public bool HasBeenViewed()
    {
        // True only when the player's stored news timestamp is strictly later than this item's
        // start date; equal times count as not viewed.
        return DateTime.Compare(BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_news, m_startDate) > 0;
    }
}
/////////////////////////////////////////////////////////////////////////////
public class CStaticDataCache : DataEditor.EditableDataObject, IManagedSingleton
{
    private static String SERIALIZE_FILE = "/staticDataCache.txt";
    /// <summary>
    /// Set by Create or LoadFile and cleared by Shutdown when the singleton manager shuts it down.
    /// </summary>
    static CStaticDataCache s_instance;

    void IManagedSingleton.Shutdown()
    {
        s_instance = null;
    }

    public delegate void LoadedCallback();
    LoadedCallback m_loadedCB;
    public bool m_dataCached = false;
    /// <summary>
    /// Each of the two load callbacks increments this; whichever finishes second sets m_dataCached
    /// and fires m_loadedCB, so the order in which the projects finish does not matter.
    /// </summary>
    public int m_dataCount = 0;
    public List<RalveZo.HeroPreview> m_previewHeroes;
    public List<RalveZo.MinionPreview> m_previewMinions;
    private DataEditor.Ptr<DataEditor.ProjectObject> m_previewProject = new DataEditor.Ptr<DataEditor.ProjectObject>();
    private DataEditor.Ptr<DataEditor.ProjectObject> m_minionPreviewProject = new DataEditor.Ptr<DataEditor.ProjectObject>();

    /// <summary>
    /// The instance is assigned before the loads begin, so callbacks and Singleton reads made
    /// during loading see it; registration follows.
    /// </summary>
    public static void Create(LoadedCallback cb)
    {
        s_instance = new CStaticDataCache();
        s_instance.m_loadedCB = cb;
        s_instance.LoadStaticData();
        SingletonManager.RegisterSingleton(s_instance);
    }

    public static CStaticDataCache Singleton
    {
        get { return s_instance; }
    }

    private void LoadStaticData()
    {
        CreateLists();
    }

    private void CreateLists()
    {
        CAssetManager.Singleton.LoadProject("Preview", DataLoadedCallback, ref m_previewProject, BridafenGlobalVariables.s_globalVariables.transform, null);
        CAssetManager.Singleton.LoadProject("MinionPreviews", MinionDataLoadedCallback, ref m_minionPreviewProject, BridafenGlobalVariables.s_globalVariables.transform, null);
    }

    /// <summary>
    /// Takes the preview list from the stored project pointer rather than the po argument.
    /// </summary>
    private void DataLoadedCallback(DataEditor.ProjectObject po, object param)
    {
        m_previewHeroes = m_previewProject.m_ptr.GetChildrenOfType<RalveZo.HeroPreview>();
        ++m_dataCount;
        if (m_dataCount == 2)
        {
            m_dataCached = true;
            if (m_loadedCB != null) m_loadedCB();
        }
    }

    private void MinionDataLoadedCallback(DataEditor.ProjectObject po, object param)
    {
        m_previewMinions = m_minionPreviewProject.m_ptr.GetChildrenOfType<RalveZo.MinionPreview>();
        ++m_dataCount;
        if (m_dataCount == 2)
        {
            m_dataCached = true;
            if (m_loadedCB != null) m_loadedCB();
        }
    }

    /// <summary>
    /// Throws if the hero preview project has not loaded yet, because m_previewHeroes is still
    /// null; returns the first preview whose hero key matches, or null.
    /// </summary>
    public RalveZo.HeroPreview FindPreviewData(int def)
    {
        for (int i = 0; i < m_previewHeroes.Count; ++i)
        {
            if (def == m_previewHeroes[i].m_heroData.key)
                return m_previewHeroes[i];
        }

        return null;
    }

    /// <summary>
    /// Entries without minion data are logged and skipped, so one bad node does not stop the
    /// search.
    /// </summary>
    public RalveZo.MinionPreview FindMinionPreviewData(int def)
    {
        for (int i = 0; i < m_previewMinions.Count; ++i)
        {
            if (m_previewMinions[i].m_minionData == null)
            {
                DebugConsole.LogError(m_previewMinions[i].m_nodeName+" Missing its data");
            }
            else if(def == m_previewMinions[i].m_minionData.key)
            return m_previewMinions[i];
        }

        return null;
    }

    public static CommonStatic.CInventoryItemDef GetInventoryItemDef(eInventoryItemType itemType, int itemID)
    {
        return null;
    }
    
    /// <summary>
    /// Enumerable.Cast throws InvalidCastException at construction if any row in the table is not a
    /// T.
    /// </summary>
    List<T> CreateDataList<T>()
    {
        List<DatabaseObject> headerTable = StaticDatatableManager.Singleton.GetTableList(typeof(T));
        return new List<T>(headerTable.Cast<T>());       
    }
    /// <summary>
    /// Serialises the current singleton through the factory and writes it under the persistent data
    /// path; the iOS no-backup flag is set both before writing and after closing.
    /// </summary>
    public static void WriteOutStaticData()
    {
        string jsonObject = EditableDataObjectFactory.SaveProject(Singleton);
        Debug.Log("Writing out json " + Application.persistentDataPath + SERIALIZE_FILE);
        System.IO.TextWriter   tw = System.IO.File.CreateText(Application.persistentDataPath + SERIALIZE_FILE);
        UnityEngine.iPhone.SetNoBackupFlag(Application.persistentDataPath + SERIALIZE_FILE);
        tw.Write(jsonObject);
        tw.Close();
        UnityEngine.iPhone.SetNoBackupFlag(Application.persistentDataPath + SERIALIZE_FILE);
    }

    /// <summary>
    /// Replaces s_instance with the deserialised object without registering it or setting a loaded
    /// callback; the file must exist, or OpenText throws.
    /// </summary>
    public static void LoadFile()
    {
        Debug.Log("Reading in json " + Application.persistentDataPath + SERIALIZE_FILE);
        System.IO.TextReader tr = System.IO.File.OpenText(Application.persistentDataPath + SERIALIZE_FILE);        
        string jsonObject = tr.ReadToEnd();
        tr.Close();
        s_instance = ((CStaticDataCache)EditableDataObjectFactory.LoadData(jsonObject));
    }

    /// <summary>
    /// kBridge is 1 explicitly, so the unnumbered members count on from there: kShields is 2,
    /// kMaxSystems 7 and kNone 8.
    /// </summary>
    public enum eShipSystemTypes
    {
        kWeapons = 0,
        kBridge = 1,
        kShields,
        kLaserDefense,
        kAMMDefense,
        kECMDefense,
        kEngineering,
        kMaxSystems,
        kNone
    };
}
