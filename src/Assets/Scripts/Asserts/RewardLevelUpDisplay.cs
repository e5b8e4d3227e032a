/*
 * Fills a level-up panel from the player's level-up data: a level title and one label per limit
 * increase, each shown only when its increase is positive. The text is written even for hidden
 * labels. Each visible label adds one to a counter, and the grid then gets a maxPerLine of half
 * that count rounded up before it is repositioned.
 */
using UnityEngine;

public class RewardLevelUpDisplay : MonoBehaviour
{
    public UISprite m_titleSprite;
    public UILabel m_level;
    public UILabel m_heroLimit;
    public UILabel m_minionLimit;
    public UILabel m_cubleLimit;
    public UILabel m_friendLimit;
    public UILabel m_energyLimit;
    public UILabel m_socialLimit;

    public UIGrid m_grid;

	public void LevelUp () {
        int maxPerLine = 0;
        // The format string comes from the language table, and the player's level-up value is
        // inserted into it.
        m_level.text = string.Format(IdolLanguage.Get("rp.code.lvlup"), BridafenGlobalVariables.s_globalVariables.Player.m_levelUp);

        m_heroLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_heroInc > 0);
        m_heroLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_heroInc.ToString() + " " + IdolLanguage.Get("rp.ui.hl");
        // activeSelf reflects the SetActive call just above, so only shown labels are counted.
        if (m_heroLimit.gameObject.activeSelf) maxPerLine++;

        m_minionLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_minionInc > 0);
        m_minionLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_minionInc.ToString() + " Monster Limit";
        if (m_minionLimit.gameObject.activeSelf) maxPerLine++;

        m_cubleLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_cubeInc > 0);
        m_cubleLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_cubeInc.ToString() + " " + IdolLanguage.Get("rp.ui.cl");
        if (m_cubleLimit.gameObject.activeSelf) maxPerLine++;

        m_friendLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_friendInc > 0);
        m_friendLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_friendInc.ToString() + " " + IdolLanguage.Get("rp.ui.al");
        if (m_friendLimit.gameObject.activeSelf) maxPerLine++;

        m_energyLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_energyInc > 0);
        m_energyLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_energyInc.ToString() + " " + IdolLanguage.Get("rp.ui.el");
        if (m_energyLimit.gameObject.activeSelf) maxPerLine++;

        m_socialLimit.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_socialCubeInc > 0);
        m_socialLimit.text = "+" + BridafenGlobalVariables.s_globalVariables.Player.m_socialCubeInc.ToString() + " " + IdolLanguage.Get("rp.ui.scl");
        if (m_socialLimit.gameObject.activeSelf) maxPerLine++;

        // Integer half plus the remainder rounds up: 5 visible labels give 2 + 1 = 3, and 4 give 2
        // + 0 = 2.
        m_grid.maxPerLine = maxPerLine / 2 + (maxPerLine % 2);
        m_grid.Reposition();
	}
}
