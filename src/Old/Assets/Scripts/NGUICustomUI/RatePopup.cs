/*
 * RatePopup asks the player to rate the app. Each button closes the window and stores the choice
 * under the PlayerPrefs key "rateus": 2 after rating now, 1 with the current time after "later", 0
 * for never. CloseWin then calls RateUs on the RewardsPopup window if it exists. Back counts as
 * "later".
 */
using UnityEngine;

public class RatePopup : COverlayWindow 
{
	public void RateNowClicked()
	{
        CloseWin();
        Mobage.SocialService.openCustomerRelationPage("APP_STORE");
        PlayerPrefs.SetInt("rateus", 2);
	}

	public void RateLaterClicked()
	{
        CloseWin();
		PlayerPrefs.SetInt("rateus", 1);
        PlayerPrefs.SetString("rate-time", System.DateTime.Now.ToString());
	}

	public void NeverRateClicked()
    {
        CloseWin();
		PlayerPrefs.SetInt("rateus", 0);
	}

	public void CloseWin()
	{
        RewardPopup rp = (RewardPopup)CWindowManager.Singleton.GetWindow("RewardsPopup");

		CloseWindow();

        if (rp != null)
        {
			rp.RateUs();
        }
    }

    public override void Back()
    {
        RateLaterClicked();
    }
}
