/*
 * Shows one event loot tier. Assigning lootData fills the tier label, a remaining-stock bar
 * coloured from red through yellow to green, and a prize description looked up by reward type, and
 * greys the row when no stock remains. For hero rewards it also fills a hero card through
 * SetupHero, which sets stats, tooltips and the rarity and evolution markers, then calls
 * UpdateIcons for class-based art. Assigning null leaves the display as it was.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class EventTierUI : MonoBehaviour 
{
	public UILabel m_tier;
	public UILabel m_reward;
	public UILabel m_remainingText;
	public UISprite m_background;
	public HealthBar m_progressBar;
	public GameObject m_gone;
	public GameObject m_border;

	public UILabel m_name;
	public UISprite[] m_evolutionOn;
	public UISprite m_affinity;
	public UISprite[] m_upgradeLevel;
	public UISprite[] m_rarity;
	public HeroIcon m_heroIcon;
	public int m_heroIconDepth = -1;
	public UILabel m_hp;
	public UILabel m_dps;
	public UISprite m_attackSecondary;
	public UISprite[] m_DPSIcons;
	public StatusEffectTooltip[] m_statTooltips;
	public UIPanel m_panel;
	public UISprite m_cardBackground;
	public UISprite m_cardOverlay;
	public UISprite m_cardInset;
	public UISprite m_classBackground;
	public UISprite[] m_coloredSprites;


	private EventLoot m_loot;
	private HeroData m_hero;

	public EventLoot lootData
	{
		get
		{
			return m_loot;
		}
		set
		{
			m_loot = value;
			if(m_loot != null){
				m_tier.text = string.Format(IdolLanguage.Get("evw.ui.tier"),m_loot.m_tier);
				
				float percent = 0;
				if(m_loot.m_total != 0)
				{
					// Fraction still available: with a total of 10 and 3 taken it is 0.7. A total
					// of 0 gives 0, which avoids dividing by zero.
					percent = (float)(m_loot.m_total - m_loot.m_current)/(float)m_loot.m_total;
				}
				m_progressBar.SetHealth(percent);
				
				UISprite progBarSprite = m_progressBar.gameObject.GetComponent<UISprite>();
				if(progBarSprite != null){
					// Color.Lerp clamps t to 0–1. At 0.7, t = (0.7 - 0.5) × 2.2 = 0.44 between
					// yellow and green. At 0.25, t = 0.25 × 2.2 - 0.1 = 0.45 between red and
					// yellow. At 0.5 the colour is pure yellow.
					if(percent > 0.5f)
					{
						progBarSprite.color = Color.Lerp(Color.yellow, Color.green, (percent-0.5f)*2.2f);
					}else
					{
						progBarSprite.color = Color.Lerp(Color.red, Color.yellow, (percent)*2.2f - 0.1f);
					}
					progBarSprite.MarkAsChanged();
				}

				RewardDesc rewardDesc = (RewardDesc)StaticDatatableManager.Singleton.
					GetTableObjPtrByField("RewardDesc", typeof(RewardDesc), "m_RewardID", m_loot.m_rewardID);

				string lootDesc = string.Empty;
				// Type codes: 'C' uses the cube loot minimum, 'S' the summon count, 'H' the hero
				// loot rows and 'E' the energy amount. Any other code leaves lootDesc empty.
				if(rewardDesc.m_RewardType == 'C') {
					CubeLoot cubeLoot = (CubeLoot)StaticDatatableManager.Singleton.GeTableObjPtr("CubeLootTable", rewardDesc.m_TableID.ToString());
					if(cubeLoot != null)
					{
						lootDesc = string.Format(IdolLanguage.Get("evw.ui.tier.prize.blue"), cubeLoot.m_min);
					}
				} else if(rewardDesc.m_RewardType == 'S') {
					SummonLoot summonLoot = (SummonLoot)StaticDatatableManager.Singleton.GeTableObjPtr("SummonLootTable", rewardDesc.m_TableID.ToString());
					if(summonLoot != null)
					{
						lootDesc = string.Format(IdolLanguage.Get("evw.ui.tier.prize.summon"), summonLoot.m_num);
					}
				} else if(rewardDesc.m_RewardType == 'H') {
					List<DatabaseObject> heroRewards = StaticDatatableManager.Singleton.GetTable("HeroLootTable");
					if(heroRewards != null)
					{
						// Reads m_heroLootID by reflection and compares it with boxed Equals,
						// which matches only when both values have the same type and value.
						FieldInfo fi = typeof(HeroLoot).GetField("m_heroLootID");
						if(fi != null) {
							List<DatabaseObject> validHeroRewards = new List<DatabaseObject>();
							for(int i = 0; i < heroRewards.Count; ++i)
							{
								if(fi.GetValue(heroRewards[i]).Equals(rewardDesc.m_TableID))
								{
									validHeroRewards.Add(heroRewards[i]);
								}
							}
							// Several matches give the random-hero text and one match names the
							// hero. Either way, the first match fills the hero card.
							if(validHeroRewards.Count > 1)
							{
								lootDesc = IdolLanguage.Get("evw.ui.tier.prize.randHero");
							}else if(validHeroRewards.Count == 1)
							{
								HeroLoot heroReward = (HeroLoot)validHeroRewards[0];
								
								if(heroReward != null)
								{
									lootDesc = string.Format(IdolLanguage.Get("evw.ui.tier.prize.hero"), heroReward.HeroDef.m_name);
								}
							}
							if(validHeroRewards.Count > 0)
							{
								m_hero = ((HeroLoot)validHeroRewards[0]).HeroDef;
								SetupHero();
							}

						}
					}
				} else if(rewardDesc.m_RewardType == 'E') {
					lootDesc = string.Format(IdolLanguage.Get("evw.ui.tier.prize.energy"),rewardDesc.m_num);
				}

				m_reward.text = IdolLanguage.Get("evw.ui.tier") + " " + m_loot.m_tier;
					// Remaining stock is clamped at 0 for display: a total of 5 with 7 taken shows
					// "0".
					m_remainingText.text = Mathf.Max(m_loot.m_total - m_loot.m_current,0) + " " + IdolLanguage.Get("evw.ui.remaining");
					// If stock remains, the row is bright with a gradient; otherwise it turns grey
					// and the "gone" marker shows.
					if(m_loot.m_total - m_loot.m_current > 0)
					{
						m_gone.SetActive(false);
						m_reward.color = Color.white;
						m_reward.applyGradient = true;
						m_remainingText.color = Color.white;
					}else
					{
						m_gone.SetActive(true);
						m_reward.color = Color.grey;
						m_reward.applyGradient = false;
						m_remainingText.color = Color.grey;
					}
			}else
			{
				
			}
		}
	}

	public void SetupHero()
	{
		if(m_name != null)
		{
			m_name.text = m_hero.m_name;
		}
		
		CUtilFunctions.SetSprite(m_affinity, m_hero.GetAffinitySpriteName(), true);
		
		int i;
		int charType = m_hero.m_charType;
		Fixed32 att = m_hero.m_baseAttack + m_hero.m_baseAttackDiff;
		FixedPoint attSpeed = m_hero.m_baseAttSpeed + m_hero.m_baseAttSpeedDiff;
		Fixed32 hp = m_hero.m_baseHealth + m_hero.m_baseHealthDiff;
		// DPS uses only the base attack and base speed, without the diff values.
		Fixed32 dps = CalcDPS(m_hero.m_baseAttack, m_hero.m_baseAttSpeed);
		
		if(m_dps != null)
		{
			m_dps.text = dps.ToInt().ToString("0");
		}
		if(m_hp != null)
		{
			m_hp.text = m_hero.m_baseHealth.ToInt().ToString();
		}
		
		if(m_upgradeLevel.Length > 0)
		{
			int index = Fixed32.RoundToInt((m_hero.m_baseAttack - m_hero.m_baseAttack)/(Fixed32)(m_hero.m_baseAttackDiff/(FixedPoint)m_upgradeLevel.Length));
			for(i = 0; i < m_upgradeLevel.Length; ++i)
			{
				m_upgradeLevel[i].gameObject.SetActive(i < index);
			}
		}

		// Cleared first so slots left unused below do not keep an earlier hero's effects.
		foreach(StatusEffectTooltip tooltip in m_statTooltips)
		{
			tooltip.ClearTooltip();
		}
		
		i = 0;
		// Walks the hero's linked list of status effects and fills tooltip slots in order. It
		// skips kNone effects and stops filling once the slots run out.
		for(StatusEffectData statusEffect = m_hero.statusEffect ; (statusEffect != null) ; 
		    statusEffect = statusEffect.m_nextStatusEffect)
		{
			if(statusEffect.statusType != StatusType.kNone && m_statTooltips != null && i < m_statTooltips.Length && m_statTooltips[i] != null)
			{
				Fixed32 statSource = m_hero.m_baseAttack;
				// For heroes that target friends, the first effect sets the secondary and DPS
				// icons, and a stat-altering effect shows base attack as a percent. The tooltip
				// value is negated, so an attack of 20 gives -20.
				if(m_hero.m_targetType == TargetType.kFriendArea || m_hero.m_targetType == TargetType.kFriends)
				{
					if(i == 0)
					{
						if(m_attackSecondary != null)
						{
							CUtilFunctions.SetSprite(m_attackSecondary,statusEffect.UiSecondaryIcon(),true);
						}
						foreach(UISprite dpsIcon in m_DPSIcons)
						{
							CUtilFunctions.SetSprite(dpsIcon,statusEffect.UiIconString(),true);
						}

						if(statusEffect.statusType == StatusType.kStatAltering)
						{
							if(m_dps != null)
							{
								m_dps.text = m_hero.m_baseAttack.ToFloat().ToString("0.#") + "%";
							}
						}
					}
					statSource = -statSource;
				}
				m_statTooltips[i].value = statSource;
				m_statTooltips[i].status = statusEffect;
				i++;
			}
		}
		
		for(i = 0; i < m_coloredSprites.Length; ++i)
		{
			// m_charType counts from 1, so type 1 uses colour entry 0.
			m_coloredSprites[i].color = HeroDisplay.s_heroColors[m_hero.m_charType - 1];
		}
		
		// Example: rarity 3 with five pips turns on the first three; the loop below turns off the
		// other two.
		for(i = 0; i < m_hero.m_rarity && i < m_rarity.Length; ++i)
		{
			m_rarity[i].gameObject.SetActive(true);
		}
		
		for(; i < m_rarity.Length; ++i)
		{
			m_rarity[i].gameObject.SetActive(false);
		}
		
		if(m_evolutionOn.Length > 0)
		{
			// The first m_evolution markers are turned on and the rest turned off.
			for(i = 0; i < m_hero.m_evolution; ++i)
			{
				m_evolutionOn[i].gameObject.SetActive(true);
			}
			
			for(; i < m_evolutionOn.Length; ++i)
			{
				m_evolutionOn[i].gameObject.SetActive(false);
			}
		}


		m_heroIcon.DefID = m_hero.key;
		m_heroIcon.Depth = m_heroIconDepth;

		UpdateIcons();

		if(m_panel != null)
		{
			m_panel.Refresh();
		}
	}

	protected virtual void UpdateIcons()
	{
		// This runs after SetupHero has set the icons, so for non-healers it hides the secondary
		// icon and overrides the DPS icons with the standard hit icon.
		if(m_hero.m_charType != (int)eCharType.kHealer)
		{
			if(m_attackSecondary != null)
			{
				m_attackSecondary.gameObject.SetActive(false);
			}
			foreach(UISprite icon in m_DPSIcons)
			{
				CUtilFunctions.SetSprite(icon,"icon_hit_sec",true);
			}
		}
		if(m_cardInset != null)
		{
			// The class index is clamped to 3, so character types 4 and above share the last inset
			// and background.
			m_cardInset.spriteName = HeroDisplay.s_cardInsets[Mathf.Min(m_hero.m_charType - 1, 3)];
		}
		if(m_cardOverlay != null)
		{
			// Rarity 1 uses overlay entry 0 but keeps it hidden; the overlay shows only from
			// rarity 2.
			m_cardOverlay.spriteName = HeroDisplay.s_cardRarityOverlays[m_hero.m_rarity-1];
			m_cardOverlay.gameObject.SetActive(m_hero.m_rarity > 1);
		}
		if(m_classBackground != null)
		{
			m_classBackground.spriteName = HeroDisplay.s_heroLargBackgrounds[Mathf.Min(m_hero.m_charType - 1, 3)];
		}
	}
	
	private Fixed32 CalcDPS(Fixed32 att, FixedPoint speed)
	{
		// Scales attack by a value interpolated between the game settings' min and max speed, with
		// t equal to speed times one thousandth. A speed of 500 gives t = 0.5, the midpoint.
		return att*Fixed32.Lerp((Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_minSpeed, 
		                        (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_maxSpeed, 
		                        (Fixed32)(speed*FixedPoint.FromThousandths(1)));
	}
}
