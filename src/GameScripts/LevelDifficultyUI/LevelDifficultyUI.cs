/*
 * Fills one level-difficulty button with its lock state, energy cost and a single reward preview.
 * Setup calls Reset, stores the new LevelRewards and sets the button, lock and colour state. It
 * then calls SetupReward, which scans the static reward, hero, gotcha and summon tables on
 * LevelInfoWindow for entries that match the level's first reward ID. Each of the three Get
 * methods filters one of those tables into a new list. SetupReward reads m_levelRewards, so it
 * shows only placeholders unless Setup has stored rewards first.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelDifficultyUI : MonoBehaviour
{
	public UIButton		m_button;
	public GameObject	m_locked;
	public GameObject 	m_unlocked;
	public UILabel		m_energyCost;
	public int			m_difficulty;
	public UISprite		m_rewardSprite;
    public UIWebImage   m_webImage;
    public UILabel      m_rewardName;
    public GameObject   m_earnedReward;
    /// <summary>
    /// Rewards from the last Setup call. Null after Reset, or when Setup was given null, which
    /// makes SetupReward show the '?' placeholder.
    /// </summary>
    public LevelRewards m_levelRewards;

    /// <summary>
    /// locked disables the button and shows the lock overlay, and earnedReward shows the earned
    /// marker, in both branches. Only the rewards branch takes the energy cost from data and picks
    /// the reward tint.
    /// </summary>
    public void Setup( bool locked, LevelRewards levelRewards, bool earnedReward)
    {
        Reset();
        
        m_levelRewards = levelRewards;

        // set up the current reward
        if( m_levelRewards != null )
        {
            m_button.isEnabled = !locked;	
            m_locked.SetActive(locked);

            m_energyCost.text = m_levelRewards.m_energy.ToString(); 
            m_earnedReward.SetActive(earnedReward);

            // Greyed when either flag is set, e.g. locked=false with earnedReward=true is still
            // grey.
            if(locked || earnedReward)
            {
                m_rewardName.color = Color.gray;
                m_rewardSprite.color = Color.grey;
                m_webImage.m_uiTexture.color = Color.gray;
            } else
            {
                m_rewardName.color = Color.white;
                m_rewardSprite.color = Color.white;
                m_webImage.m_uiTexture.color = Color.white;
            }
            
        }
        else
        {
            m_button.isEnabled = !locked;	
            m_locked.SetActive(locked);
            // There is no reward data, so the cost is unknown. Colours are left as they were, and
            // SetupReward greys the name.
            m_energyCost.text = "?";  
            m_earnedReward.SetActive(earnedReward);
        }
        SetupReward();
        // This reads the state set just above, so m_unlocked is always the opposite of locked,
        // e.g. locked=true hides m_unlocked.
        m_unlocked.SetActive(!m_locked.activeSelf);         
    }

    /// <summary>
    /// Chooses one icon and caption for the level's reward. A camp unlock comes first; otherwise
    /// the matching reward descriptors are applied, with hero loot blocking the others.
    /// </summary>
    public void SetupReward()
    {
        if( m_levelRewards != null )
        {
            // A camp unlock replaces any loot preview and uses the localized camp caption.
            if (!string.IsNullOrEmpty(m_levelRewards.m_campUnlocks))
            {
                CUtilFunctions.SetSprite(m_rewardSprite, "player");
                m_webImage.m_uiTexture.mainTexture = null;
                m_webImage.gameObject.SetActive(false);
                m_rewardName.textKey = "ldu.setup.camp";
            } else
            {
                int numHeroLoot = 0;
                int numGotchaLoot = 0;

                // Every descriptor whose ID equals m_reward1 is applied in list order. A later
                // match overwrites the display of an earlier one unless the counters below block
                // it.
                for (int count = 0; count < LevelInfoWindow.s_rewardDescs.Count; count++)
                {
                    RewardDesc rewardDesc = (RewardDesc)LevelInfoWindow.s_rewardDescs[count];
                    if (rewardDesc.m_RewardID == m_levelRewards.m_reward1)
                    {
                        if (rewardDesc.m_RewardType == 'H')
                        {
                            // Only the first hero match looks up its table; once numHeroLoot is
                            // nonzero, later 'H' matches fall to the random placeholder.
                            if (numHeroLoot == 0)
                            {
                                CUtilFunctions.SetSprite(m_rewardSprite, "");
                                List<HeroLoot> heroLootList = GetHeroLoot(rewardDesc.m_TableID);
                                numHeroLoot += heroLootList.Count;
                                // Exactly one hero row lets the preview image and hero name be
                                // shown; missing preview or definition parts fall back to a hidden
                                // image or '?'.
                                if (heroLootList.Count == 1)
                                {
                                    if (heroLootList[0].HeroPreview != null)
                                    {
                                        WebImageManager.Singleton.LoadImage(heroLootList[0].HeroPreview.m_iconName, m_webImage);
                                        m_webImage.gameObject.SetActive(true);
                                    }
                                    else
                                    {
                                        m_webImage.m_uiTexture.mainTexture = null;
                                        m_webImage.gameObject.SetActive(false);
                                    }

                                    if (heroLootList[0].HeroDef != null)
                                    {
                                        m_rewardName.text = heroLootList[0].HeroDef.m_name;
                                    }
                                    else
                                    {
                                        m_rewardName.text = "?";
                                    }
                                } else if (heroLootList.Count == 0)
                                {
                                    // The table had no rows, so numHeroLoot ends at 0 + 0 - 1 =
                                    // -1. Later 'H' matches then take the random branch, and 'G',
                                    // 'C' and 'S' matches skip their display.
                                    numHeroLoot--;
                                    m_webImage.m_uiTexture.mainTexture = null;
                                    m_webImage.gameObject.SetActive(false);
                                    m_rewardName.text = "?";
                                } else
                                {
                                    CUtilFunctions.SetSprite(m_rewardSprite, "player");
                                    m_webImage.m_uiTexture.mainTexture = null;
                                    m_webImage.gameObject.SetActive(false);
                                    m_rewardName.textKey = "ldu.setup.rand";
                                }
                            }
                            else
                            {
                                CUtilFunctions.SetSprite(m_rewardSprite, "player");
                                m_webImage.m_uiTexture.mainTexture = null;
                                m_webImage.gameObject.SetActive(false);
                                m_rewardName.textKey = "ldu.setup.rand";
                            }
                        }
                        else if (rewardDesc.m_RewardType == 'G')
                        {
                            // Counted before the hero check, so a gotcha match blocks a later 'C'
                            // match even when a hero preview is on screen.
                            numGotchaLoot++;
                            if (numHeroLoot == 0)
                            {
                                m_webImage.m_uiTexture.mainTexture = null;
                                m_webImage.gameObject.SetActive(false);
                                List<GotchaLoot> gotchaLootList = GetGotchaLoot(rewardDesc.m_TableID);
                                if (gotchaLootList.Count > 0)
                                {
                                    string ruby_type = string.Empty;
                                    // Display IDs 1 to 7 pick a cube sprite name; any other value
                                    // leaves the name empty.
                                    switch (gotchaLootList[0].m_displayID)
                                    {
                                        case 1:
                                        ruby_type = "CubeCommon";
                                            break;
                                        case 2:
                                        ruby_type = "CubeSocial";
                                            break;
                                        case 3:
                                        ruby_type = "CubeRare";
                                            break;
                                        case 4:
                                        ruby_type = "CubeSkeleton";
                                            break;
                                        case 5:
                                        ruby_type = "CubeGoblins";
                                            break;
                                        case 6:
                                        ruby_type = "CubeUndead";
                                            break;
                                        case 7:
                                        ruby_type = "CubeImperials";
                                            break;
                                    }
                                    CUtilFunctions.SetSprite(m_rewardSprite, ruby_type);
                                    m_rewardName.text = gotchaLootList[0].m_num.ToString();
                                } else
                                {
                                    // No gotcha rows were found, so the count is undone and a
                                    // later 'C' match can still show.
                                    numGotchaLoot--;
                                    CUtilFunctions.SetSprite(m_rewardSprite, "");
                                    m_rewardName.text = "?";
                                }
                            }
                        } 
                        else if (rewardDesc.m_RewardType == 'C')
                        {
                            // Blue cubes show only when no hero or gotcha reward was counted. The
                            // amount comes from m_blueCubes, not from a loot table.
                            if (numHeroLoot == 0 && numGotchaLoot == 0)
                            {
                                        m_webImage.m_uiTexture.mainTexture = null;
                                        m_webImage.gameObject.SetActive(false);
                                        CUtilFunctions.SetSprite(m_rewardSprite, "icon_cube_blue_outline");
                                        m_rewardName.text = m_levelRewards.m_blueCubes.ToString();
                            }
                        }
                        else if (rewardDesc.m_RewardType == 'S')
                        {
                            // Only the hero counter is checked here, so a later summon match
                            // overwrites a gotcha display.
                            if (numHeroLoot == 0)
                            {
                                m_webImage.m_uiTexture.mainTexture = null;
                                m_webImage.gameObject.SetActive(false);
                                List<SummonLoot> summonLootList = GetSummonLoot(rewardDesc.m_TableID);
                                if (summonLootList.Count > 0)
                                {
                                    m_rewardName.text = summonLootList[0].m_num.ToString();
                                }
                                else
                                {
                                    m_rewardName.text = "?";
                                }
                                CUtilFunctions.SetSprite(m_rewardSprite, "icon_cube_summon_outline");
                            }
                        }
                    }
                }
            }
        } else
        {
            // With no rewards at all, the sprite is hidden and the caption becomes a grey '?'.
            m_webImage.m_uiTexture.mainTexture = null;
            m_rewardSprite.gameObject.SetActive(false);
            m_rewardName.text = "?";
            m_rewardName.color = Color.gray;
        }
    }

    /// <summary>
    /// Linear scan of the static hero table that returns a new list, which may be empty.
    /// SetupReward relies on Count 0, 1 or more to pick its branch. An element that isn't a
    /// HeroLoot throws InvalidCastException at the cast.
    /// </summary>
    public List<HeroLoot> GetHeroLoot(int lootID)
    {
        List<HeroLoot> returnList = new List<HeroLoot>();
        for (int count = 0; count < LevelInfoWindow.s_heroLoot.Count; count++)
        {
            HeroLoot heroLoot = (HeroLoot)LevelInfoWindow.s_heroLoot[count];
            if (heroLoot.m_heroLootID == lootID)
            {
                returnList.Add(heroLoot);
            }
        }
        return returnList;
    }
    
    public List<GotchaLoot> GetGotchaLoot(int lootID)
    {
        List<GotchaLoot> returnList = new List<GotchaLoot>();
        for (int count = 0; count < LevelInfoWindow.s_gotchaLoot.Count; count++)
        {
            GotchaLoot gotchaLoot = (GotchaLoot)LevelInfoWindow.s_gotchaLoot[count];
            // IDs are held as strings and compared with the decimal text of lootID, e.g. 12
            // becomes "12", so a stored "012" would not match.
            if (gotchaLoot.ID == lootID.ToString())
            {
                returnList.Add(gotchaLoot);
            }
        }
        return returnList;
    }

    public List<SummonLoot> GetSummonLoot(int id)
    {
        List<SummonLoot> returnList = new List<SummonLoot>();
        for (int count = 0; count < LevelInfoWindow.s_summonLoot.Count; count++)
        {
            SummonLoot summonLoot = (SummonLoot)LevelInfoWindow.s_summonLoot[count];
            // Same string comparison as the gotcha lookup; only the first match's m_num is used by
            // SetupReward.
            if (summonLoot.ID == id.ToString())
            {
                returnList.Add(summonLoot);
            }
        }
        return returnList;
    }

    /// <summary>
    /// Only the rewards reference is cleared. Labels, sprites, colours and active states keep their
    /// values until the next Setup repaints them.
    /// </summary>
    public void Reset()
    {    
        m_levelRewards = null;
    }
}
