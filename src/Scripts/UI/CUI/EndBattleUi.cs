/*
 * Runs the end-of-battle overlay. When it opens, it scales in, then chooses buttons, labels and
 * layout from the tutorial, multiplayer, live-event and win state, and may apply tutorial building
 * unlocks. Each button leads to a board load, a replay or the social window. Replay goes through a
 * popup whose energy text refreshes every frame while it is visible, and that falls back to the
 * store when energy is short. Leaving goes through ResumeClicked, which scales the window down and
 * closes it from the tween's finish callback; Close also disconnects Photon in multiplayer.
 */
using UnityEngine;
using RalveZo;

public class EndBattleUi : COverlayWindow
{
    public GameObject m_nonTutorialButtons;
    public GameObject m_tutorialButtons;
    public UILabel m_tutorialButtonLabel;
    public GameObject m_replayPopup;
    public UILabel m_energyCost;
    public GameObject m_nextButton;
    public GameObject m_mapButton;
    public UILabel m_replayButtonName;
    public UITable m_buttonTable;
    public UISprite m_background;
    /// <summary>
    /// Two layout pairs: the next-button layout uses s_nextPosition with s_nextHeight, the
    /// map-button layout uses s_mapPosition with s_mapHeight. OnOpen applies one pair.
    /// </summary>
    private static Vector3 s_nextPosition = new Vector3(-196f, 112f, 0f);
    private static Vector3 s_mapPosition = new Vector3(-196f, 98f, 0f);
    private static int s_nextHeight = 300;
    private static int s_mapHeight = 269;

    /// <summary>
    /// Polling keeps the popup's cost text and button label in step with CurrentEnergy while it
    /// stays open.
    /// </summary>
    public void Update()
    {
        if (this.m_replayPopup.activeSelf)
        {
            this.RefreshReplayEnergy();
        }
    }

    /// <summary>
    /// The hero cap is checked before the minion cap. When over a cap only the dialog shows and the
    /// popup stays closed. Example: 31 minions with a cap of 30 formats the message with 1.
    /// </summary>
    public void ReplayClicked()
    {
        if (BridafenGlobalVariables.s_globalVariables.Player.HeroCount > BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes)
        {
            int i = BridafenGlobalVariables.s_globalVariables.Player.HeroCount - BridafenGlobalVariables.s_globalVariables.Player.MaxHeroes;
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title2"), string.Format(IdolLanguage.Get("gb.start.msg2"), new object[] { i }), "OK");
        }
        else if (BridafenGlobalVariables.s_globalVariables.Player.MinionCount > BridafenGlobalVariables.s_globalVariables.Player.MaxMinions)
        {
            int j = BridafenGlobalVariables.s_globalVariables.Player.MinionCount - BridafenGlobalVariables.s_globalVariables.Player.MaxMinions;
            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("gb.start.title3"), string.Format(IdolLanguage.Get("gb.start.msg3"), new object[] { j }), "OK");
        }
        else
        {
            this.m_replayPopup.SetActive(true);
            this.RefreshReplayEnergy();
        }
    }

    /// <summary>
    /// Reads the cost from the current wave group's level reward. With enough energy it shows the
    /// cost and the replay key; otherwise it shows the no-energy text and the store key, matching
    /// the branch ReplayConfirmed takes.
    /// </summary>
    public void RefreshReplayEnergy()
    {
        int energy = BridafenGameBoard.s_gameBoard.m_waves.m_levelReward.m_energy;
        if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy >= energy)
        {
            this.m_energyCost.text = string.Format(IdolLanguage.Get("ebui.ui.energy"), new object[] { energy });
            this.m_replayButtonName.textKey = "ebui.ui.replay";
        }
        else
        {
            this.m_energyCost.text = string.Format(IdolLanguage.Get("ebui.ui.noenergy"), new object[] { energy });
            this.m_replayButtonName.textKey = "ebui.replay.store";
        }
    }

    public void ReplayCanceled()
    {
        this.m_replayPopup.SetActive(false);
    }

    /// <summary>
    /// Always tells the social window not to load the board, unlike EndlessDungeon.SelectSocial,
    /// which does so only on a replay.
    /// </summary>
    public void SelectSocial()
    {
        SocialInventoryWindow window = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
        window.m_socialState = SocialInventoryWindow.SocialWindowState.kUse;
        window.m_loadBoard = false;
        CWindowManager.Singleton.OpenWindow("SocialWindow");
    }

    /// <summary>
    /// Energy is checked again at confirm time. With enough, a first win on level ID 0 with the
    /// next button visible switches positioning to play-next, then the popup and this window close
    /// before the social window opens. Otherwise the store opens on energy and this window stays.
    /// </summary>
    public void ReplayConfirmed()
    {
        if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy >= BridafenGameBoard.s_gameBoard.m_waves.m_levelReward.m_energy)
        {
            if (this.m_nextButton.activeSelf && !BridafenGameboardUi.Singleton().m_wonPreviously && (BridafenGameBoard.s_gameBoard.m_levelID == 0))
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kPlayNext;
            }
            this.m_replayPopup.SetActive(false);
            this.CloseWindow();
            this.SelectSocial();
        }
        else
        {
            StoreWindow window = (StoreWindow)CWindowManager.Singleton.GetWindow("StoreWindow");
            window.DisplayItems = true;
            window.m_itemToOpenTo = "energy";
            CWindowManager.Singleton.OpenWindow("StoreWindow");
        }
    }

    /// <summary>
    /// Either centering mode becomes center-current; other modes are kept. A live event or a
    /// missing map spot overrides this with center-farthest. The board name comes from the saved
    /// WorldMap preference: 0, which is also what GetInt returns when nothing is saved, loads
    /// WorldMap, while 2 loads WorldMap2.
    /// </summary>
    public void MapClicked()
    {
        if ((BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterFarthest) || (BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterCurrent))
        {
            BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterCurrent;
        }
        if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent || (BridafenGameBoard.s_gameBoard.m_currentMapSpot == null))
        {
            BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterFarthest;
        }
        int index = PlayerPrefs.GetInt("WorldMap");
        if (index == 0)
        {
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        }
        else
        {
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap" + index.ToString());
        }
        this.ResumeClicked();
    }

    /// <summary>
    /// Unlike MapClicked, a centering mode can become play-next here, using the same next-button,
    /// first-win and level ID 0 test as ReplayConfirmed. The plain WorldMap board always loads,
    /// whatever the saved preference.
    /// </summary>
    public void TownClicked()
    {
        if ((BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterFarthest) || (BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterCurrent))
        {
            if (this.m_nextButton.activeSelf && !BridafenGameboardUi.Singleton().m_wonPreviously && (BridafenGameBoard.s_gameBoard.m_levelID == 0))
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kPlayNext;
            }
            else
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterCurrent;
            }
        }
        if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent || (BridafenGameBoard.s_gameBoard.m_currentMapSpot == null))
        {
            BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterFarthest;
        }
        BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        this.ResumeClicked();
    }

    /// <summary>
    /// From a centering mode, a first win on level ID 0 picks play-and-open-next; anything else
    /// picks open-next. The live-event override and the board choice work as in MapClicked.
    /// </summary>
    public void NextClicked()
    {
        if ((BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterFarthest) || (BridafenGameBoard.s_gameBoard.m_positioningMode == eWorldMapPositioning.kCenterCurrent))
        {
            if (!BridafenGameboardUi.Singleton().m_wonPreviously && (BridafenGameBoard.s_gameBoard.m_levelID == 0))
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kPlayAndOpenNext;
            }
            else
            {
                BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kOpenNext;
            }
        }
        if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent || (BridafenGameBoard.s_gameBoard.m_currentMapSpot == null))
        {
            BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kCenterFarthest;
        }
        int index = PlayerPrefs.GetInt("WorldMap");
        if (index == 0)
        {
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        }
        else
        {
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap" + index.ToString());
        }
        this.ResumeClicked();
    }

    /// <summary>
    /// Multiplayer creates a new opponent and returns to the world map. A won tutorial battle
    /// branches on TutorialStep; a lost one resets and restarts the battle, then hides this window.
    /// Only the lost-battle branch calls ResumeClicked.
    /// </summary>
    public void TutorialButtonClicked()
    {
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            BridafenGlobalVariables.s_globalVariables.CreateOpponent();
            BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
        }
        else if (TutorialManager.Singleton().m_userWonLastBattle)
        {
            switch (BridafenGlobalVariables.s_globalVariables.TutorialStep)
            {
                // Steps 0 and 1 load fixed tutorial maps and set the matching map spot. Step 2
                // loads the world map with positioning untouched. Steps 4 and 0xff do the same as
                // every other step, loading the world map in play-next mode.
                case 0:
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("Map_00_01");
                    BridafenGameBoard.s_gameBoard.m_currentMapSpot = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot1;
                    break;

                case 1:
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("Map_00_02");
                    BridafenGameBoard.s_gameBoard.m_currentMapSpot = BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot2;
                    break;

                case 2:
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
                    break;

                case 4:
                case 0xff:
                    BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kPlayNext;
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
                    break;

                default:
                    BridafenGameBoard.s_gameBoard.m_positioningMode = eWorldMapPositioning.kPlayNext;
                    BridafenGameBoard.s_gameBoard.LoadNewBoard("WorldMap");
                    break;
            }
        }
        else
        {
            TutorialManager.Singleton().ResetBattle();
            BridafenGameBoard.s_gameBoard.StartBattle(-1);
            this.ResumeClicked();
        }
    }

    /// <summary>
    /// Shrinks to near-zero scale over half a second with ease-in. The tween calls PauseVanished by
    /// name on this object, so renaming that method stops the window from closing.
    /// </summary>
    public void ResumeClicked()
    {
        TweenScale component = TweenScale.Begin(base.gameObject, 0.5f, (Vector3.one * 0.0001f));
        component.eventReceiver = base.gameObject;
        component.callWhenFinished = "PauseVanished";
        component.method = UITweener.Method.EaseIn;
    }

    private void PauseVanished()
    {
        this.CloseWindow();
    }

    /// <summary>
    /// Hides any leftover replay popup, then grows from near-zero scale to full size over half a
    /// second. The tween's start value is set to the same tiny scale.
    /// </summary>
    public override void OnOpen()
    {
        base.OnOpen();
        this.m_replayPopup.SetActive(false);
        base.transform.localScale = Vector3.one * 0.0001f;
        TweenScale component = TweenScale.Begin(base.gameObject, 0.5f, Vector3.one);
        component.value = Vector3.one * 0.0001f;
        bool backToTown = false;
		
        // Tutorial unlocks apply only in the tutorial, after a first win, on a province 0 spot,
        // with level ID 0.
        if (BridafenGlobalVariables.s_globalVariables.m_inTutorial && ((TutorialManager.Singleton().m_userWonLastBattle && !BridafenGameboardUi.Singleton().m_wonPreviously)  && 
			(BridafenGameBoard.s_gameBoard.m_currentMapSpot != null) && (BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_provinceNumber == 0)) && (BridafenGameBoard.s_gameBoard.m_levelID == 0))
		{
            // Stages 3 to 6 unlock their buildings and force a return to town. Stage 7 forces it
            // only while TutorialStep is below 0x15. Stage 10 unlocks the event tower and forces
            // the return until the evolution tutorial flag is set. Stage 11 always forces it, and
            // stage 12 raises TutorialStep to at least 40.
            switch (BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_stageNumber)
            {
                case 3:
                    // Levels are set only when still 0, so a building above level 1 is never
                    // lowered.
                    if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kStore) == 0)
                    {
                        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kStore, 1);
                    }
                    backToTown = true;
                    break;

                case 4:
                    if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kBarracks) == 0)
                    {
                        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kBarracks, 1);
                    }
                    backToTown = true;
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
                    backToTown = true;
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
                    backToTown = true;
                    break;

                case 7:
                    if (BridafenGlobalVariables.s_globalVariables.TutorialStep < 0x15)
                    {
                        backToTown = true;
                    }
                    break;

                case 8:
                    break;

                case 10:
                    if (BridafenGlobalVariables.s_globalVariables.GetBuildingLevel(Building.BuildingType.kEventTower) == 0)
                    {
                        BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kEventTower, 1);
                    }
                    if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.GetBool())
                    {
                        backToTown = true;
                    }
                    break;

                case 11:
                    backToTown = true;
                    break;

                case 12:
                    if (BridafenGlobalVariables.s_globalVariables.TutorialStep < 40)
                    {
                        BridafenGlobalVariables.s_globalVariables.TutorialStep = 40;
                    }
                    break;

                default:
                    break;
            }
        }
        if (backToTown)
        {
            TutorialManager.Singleton().UserForcedBackToTownAfterMission();
        }
        // Tutorial buttons show in multiplayer, or in the tutorial when TutorialStep is below 4 or
        // a return to town was forced. Example: tutorial step 10 with backToTown false shows the
        // normal buttons.
        bool showTutorialButtons = (BridafenGlobalVariables.s_globalVariables.m_inTutorial && ((BridafenGlobalVariables.s_globalVariables.TutorialStep < 4) || backToTown)) || (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer);
        this.m_nonTutorialButtons.SetActive(!showTutorialButtons);
        this.m_tutorialButtons.SetActive(showTutorialButtons);
        // After a win or outside the tutorial, the tutorial button gets ebui.ui.map when returning
        // to town and ebui.ui.tutorial otherwise. After a tutorial loss with tutorial buttons
        // shown, it gets the retry key, and outside the PvP tutorial tutorial 0x3e9 is shown.
        if (!BridafenGlobalVariables.s_globalVariables.m_inTutorial || TutorialManager.Singleton().m_userWonLastBattle)
        {
            if (BridafenGlobalVariables.s_globalVariables.m_inTutorial)
            {
                this.m_tutorialButtonLabel.textKey = backToTown ? "ebui.ui.map" : "ebui.ui.tutorial";
            }
            else
            {
                this.m_tutorialButtonLabel.textKey = "ebui.ui.tutorial";
            }
        }
        else if (showTutorialButtons)
        {
            this.m_tutorialButtonLabel.textKey = "ebui.open.retry";
            if ((TutorialManager.Singleton() != null) && !BridafenGameBoard.s_gameBoard.inPvPTutorial)
            {
                TutorialManager.ShowTutorial(0x3e9);
            }
        }
        // Live events stop here, so the next/map layout and the referral window below are skipped.
        if (BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
        {
            return;
        }
        if (!showTutorialButtons)
        {
            // Next shows only after a win on a spot whose next spot exists and differs from
            // itself. Casting to object forces a reference comparison even if the type overloads
            // ==.
            bool show = BridafenGameboardUi.Singleton().m_wonLastFight && BridafenGameBoard.s_gameBoard.m_currentMapSpot != null && BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_nextMapSpot != null && !((object)BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_nextMapSpot == (object)BridafenGameBoard.s_gameBoard.m_currentMapSpot);
            this.m_nextButton.SetActive(show);
            this.m_mapButton.SetActive(!show);
            this.m_buttonTable.Reposition();
            if (show)
            {
                this.m_buttonTable.transform.localPosition = s_nextPosition;
                this.m_background.height = s_nextHeight;
            }
            else
            {
                this.m_buttonTable.transform.localPosition = s_mapPosition;
                this.m_background.height = s_mapHeight;
            }
        }
        // After a first win on province 0, stage 7 with level ID 0, the referral social window
        // opens when m_fbInvites holds at least one entry.
        if ((((!BridafenGameboardUi.Singleton().m_wonPreviously && BridafenGameboardUi.Singleton().m_wonLastFight) && (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null) && 
			(BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_provinceNumber == 0)) && (BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_stageNumber == 7)) && ((BridafenGameBoard.s_gameBoard.m_levelID == 0) && (BridafenGlobalVariables.s_globalVariables.Player.m_fbInvites.Count > 0)))
        {
            SocialInventoryWindow window = (SocialInventoryWindow)CWindowManager.Singleton.GetWindow("SocialWindow");
            window.m_socialState = SocialInventoryWindow.SocialWindowState.kReferral;
            CWindowManager.Singleton.OpenWindow("SocialWindow");
        }
    }

    /// <summary>
    /// Only closes the replay popup; with the popup hidden, Back leaves the window open.
    /// </summary>
    public override void Back()
    {
        if (this.m_replayPopup.activeSelf)
        {
            this.ReplayCanceled();
        }
    }

    public override void Close()
    {
        base.Close();
        // Multiplayer battles drop the Photon connection after the base close runs.
        if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
        {
            PhotonNetwork.Disconnect();
        }
    }
}
