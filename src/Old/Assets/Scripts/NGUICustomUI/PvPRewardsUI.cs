/*
 * PvPRewardsUI animates a player's PvP star and rank change after a match. DisplayPreServer has to
 * run before the player's data is updated, because it records the old stars and rank and draws
 * that state. DisplayPostServer reads the new values and works out the net star change, counting
 * each rank as four stars. It tweens the stars between the old and new counts and records which
 * star tween to wait for. The RewardsPopup continue button appears at once, when the matching
 * StarNTweenFinished callback arrives, or when a three-second CTimer runs out in Update, whichever
 * comes first.
 */
using UnityEngine;

public class PvPRewardsUI : MonoBehaviour 
{
    public CTweenResetter[] m_stars;
    public UILabel m_rank;
    public UILabel m_starDiff;
    public UILabel m_rankDiff;
    public UILabel m_winstreak;

    private int m_starsPreServer;
    /// <summary>
    /// Starts at 25 so a DisplayPostServer call without a prior DisplayPreServer compares against
    /// rank 25.
    /// </summary>
    private int m_rankPreServer = 25;

    private int m_waitingOnStar;

    private const int c_starsPerRank = 4;

    private CTimer m_continueWait = new CTimer();

    public void DisplayPreServer()
    {
        m_starsPreServer = BridafenGlobalVariables.s_globalVariables.Player.PVPStars;
        m_rankPreServer = BridafenGlobalVariables.s_globalVariables.Player.PVPLevel;

        for (int i = 0; i < m_stars.Length; i++)
        {
            if(m_stars[i].m_tween != null)
            {
                m_stars[i].m_tween.enabled = false;
            }
            m_stars[i].enabled = false;
            // Star i is visible only if the player had more than i stars; 2 stars shows indices 0
            // and 1.
            m_stars[i].gameObject.SetActive(m_starsPreServer > i);
            m_stars[i].transform.localScale = Vector3.one;
        }

        m_rank.text = "Rank " + m_rankPreServer;

        m_starDiff.text = string.Empty;
        m_rankDiff.text = string.Empty;
    }

    public void DisplayPostServer()
    {
        m_waitingOnStar = BridafenGlobalVariables.s_globalVariables.Player.PVPStars;
        int currentRank = BridafenGlobalVariables.s_globalVariables.Player.PVPLevel;

        // Positive when the rank number fell, which is shown as a gain: rank 25 to 24 gives +1.
        int rankDiff = m_rankPreServer - currentRank;
        // Example: 3 stars at rank 25 before and 0 stars at rank 24 after gives (0 - 3) + 1 * 4 =
        // +1.
        int numStars = (m_waitingOnStar - m_starsPreServer) + (rankDiff * c_starsPerRank);

        if (numStars < 0)
        {
            m_starDiff.text = numStars.ToString();

            for (int i = 0; i < m_stars.Length; i++)
            {
                // Only stars whose index lies from the old count up to the new count tween, in
                // reverse here because the net change is negative.
                m_stars[i].enabled = m_starsPreServer <= i && m_waitingOnStar > i;
                if (m_stars[i].enabled && m_stars[i].m_tween != null)
                {
                    m_stars[i].m_tween.SetDirection(false);
                }
                m_stars[i].gameObject.SetActive(m_waitingOnStar > i);
            }
        }
        else
        {
            m_starDiff.text = "+" + numStars;
            
            for (int i = 0; i < m_stars.Length; i++)
            {
                // Same star range as the loss branch, but the tweens play forward.
                m_stars[i].enabled = m_starsPreServer <= i && m_waitingOnStar > i;
                if (m_stars[i].enabled && m_stars[i].m_tween != null)
                {
                    m_stars[i].m_tween.SetDirection(true);
                }
                m_stars[i].gameObject.SetActive(m_waitingOnStar > i);
            }
        }

        m_winstreak.text = "Winstreak  " + BridafenGlobalVariables.s_globalVariables.Player.m_pvpData.m_winStreak;
        // The win streak label shows only for streaks of two or more.
        m_winstreak.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_pvpData.m_winStreak > 1);

        m_rank.text = "Rank " + currentRank;

        if (rankDiff > 0)
        {
            m_rankDiff.text = "+" + rankDiff.ToString();
        }
        else if (rankDiff < 0)
        {
            m_rankDiff.text = rankDiff.ToString();
        }

        // With no net change or at rank 1 there is no star tween to wait for.
        if (numStars == 0 || currentRank == 1)
        {
            m_waitingOnStar = 0;
        }

        if (m_waitingOnStar == 0)
        {
            RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
            rp.m_continueButton.SetActive(true);
        }
        else
        {
            // A three-second fallback; a matching StarNTweenFinished call stops it earlier.
            m_continueWait.Reset();
            m_continueWait.Init(3f);
            m_continueWait.Start();
        }
    }

    public void Update()
    {
        // Ticks only while the fallback timer runs and shows the continue button once when it
        // elapses.
        if (m_continueWait.Running)
        {
            m_continueWait.Update(Time.deltaTime);
            if (m_continueWait.IsElapsed)
            {
                m_continueWait.Stop();

                RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
                rp.m_continueButton.SetActive(true);
            }
        }
    }

    public void RankTweenFinished()
    {

    }

    public void RankDiffTweenFinished()
    {

    }

    public void StarDiffTweenFinished()
    {
        
    }

    public void Star1TweenFinished()
    {
        // The Running check means only the first of the timer or the tween shows the button.
        if (m_waitingOnStar == 1 && m_continueWait.Running)
        {
            m_continueWait.Stop();

            RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
            rp.m_continueButton.SetActive(true);
        }
    }

    public void Star2TweenFinished()
    {
        if (m_waitingOnStar == 2 && m_continueWait.Running)
        {
            m_continueWait.Stop();

            RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
            rp.m_continueButton.SetActive(true);
        }
    }

    public void Star3TweenFinished()
    {
        // Star 3 also covers waits for more than three stars.
        if (m_waitingOnStar >= 3 && m_continueWait.Running)
        {
            m_continueWait.Stop();

            RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");
            rp.m_continueButton.SetActive(true);
        }
    }
}
