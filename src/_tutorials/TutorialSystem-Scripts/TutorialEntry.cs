/*
 * Runs one tutorial step as a state machine: each Update call repeats ProcessCurrentState until a
 * pass makes no state change, moving the entry from kNeedsInitialization through waiting, ready
 * and displaying to kWaitingForClose and finally kDead. Start and end conditions each come from
 * one of three sources, tried in a fixed priority: a BoolUtilMethod predicate dispatched through
 * CallBoolUtilMethod, an intercepted input reported through ProcessInputCallback, or the window's
 * accept click. The entry shares state with the TutorialManager singleton (the active-entry flag
 * and reference, input interceptors, idle timer) and with the TutorialWindow singleton, which
 * Display fills and positions and which is closed before OnEnd runs. Per-id branches in
 * Initialize, Display and OnEnd move the pointer, disable and later re-enable UI behaviours,
 * reroute back buttons and write saved progress flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalveZo;

public class TutorialEntry 
{
	public delegate bool TutorialBoolDelegate();
	public delegate void TutorialDelegate();

	/// <summary>
	/// Display builds its table key as "Tut_" + m_id, and every per-id branch in Initialize,
	/// Display, OnEnd and ProcessCurrentState keys off this value, so it must be set before the
	/// first Update.
	/// </summary>
	public int m_id = -1; //not assigned
	public TutorialEntryData.PauseState m_pauseState;
	
	/// <summary>
	/// Display reads this three ways: kArrow and kFinger get a positioned pointer, kButton and
	/// kArrow block hit tests, and kButton, kArrow and kMsgTapToclose allow the quad tap.
	/// </summary>
	public TutorialEntryData.PromptState m_promptState = TutorialEntryData.PromptState.kArrow;
	/// <summary>
	/// Only kLocked matters here: Display passes whether this equals kLocked to
	/// TutorialManager.LockScreen.
	/// </summary>
	public TutorialEntryData.PanState m_panState;
	public Vector2 m_panPos = Vector2.zero;
	public Vector2 m_windowPos = Vector2.zero;
	/// <summary>
	/// Display may overwrite this per id before handing it to the window; for entries 120, 211 and
	/// 212 it is refreshed again on every displaying pass.
	/// </summary>
	public Vector2 m_pointerPos = Vector2.zero;
	public float m_pointerAngle = 0.0f;
	public bool m_panMap = false;
	public List<int> m_nextEntriesToQueue = new List<int>();
	
	public bool m_enableInputWhileWaiting = false;
	/// <summary>
	/// When not kNone, entering kWaitingToDisplay registers an interceptor for this input and
	/// CanStart waits for it, unless m_waitBeforeCall is also set, which takes priority.
	/// </summary>
	public TutorialEntryData.InterceptedInput m_waitBeforeInput = TutorialEntryData.InterceptedInput.kNone;
	public TutorialEntryData.BoolUtilMethod m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kNone;
	public TutorialWindow.TutorialOpenedDelegate m_callBefore = null;		// method called when the window is opened
	/// <summary>
	/// CanEnd tries this predicate first; m_waitRemoveInput is only consulted when this is kNone,
	/// and the window's accept click only when both are kNone.
	/// </summary>
	public TutorialEntryData.BoolUtilMethod m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kNone;
	/// <summary>
	/// The interceptor for this input is registered lazily during kDisplaying, once the tutorial
	/// window's root object is active, and removed by ChangeState when the entry leaves
	/// kDisplaying.
	/// </summary>
	public TutorialEntryData.InterceptedInput m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNone;

	/// <summary>
	/// Checked after every Update loop; once it returns false the entry is torn down from whatever
	/// live state it is in. Initialize sets it to kBattleStillInProgress for entry 814.
	/// </summary>
	public TutorialEntryData.BoolUtilMethod m_isValidCall = TutorialEntryData.BoolUtilMethod.kNone;
	public TutorialState m_state = TutorialState.kNeedsInitialization;
	
	
	/// <summary>
	/// Returned by ProcessInputCallback to the caller that delivered the intercepted input.
	/// </summary>
	public bool m_passInputThrough = false;
	public bool m_enforceInput = false; 	// enables touch blocker while open regardless of m_promptState
	/// <summary>
	/// Set by ProcessInputCallback and cleared by every ChangeState and by Reset, so an input only
	/// satisfies the condition of the state it arrived in.
	/// </summary>
	private bool m_inputReceived = false;
	
	public UIAnchor.Side m_anchorAlignment = UIAnchor.Side.Right;
	public bool m_darken = false;

	public bool m_showStory = true;
	public bool m_showInstructions = false;
	
	public UIAnchor.Side m_anchoredPointerSide = UIAnchor.Side.Center;
	
	public Vector2 m_instructionsAnchorPixelOffsets = Vector2.zero;
	public UIAnchor.Side m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
	
	/// <summary>
	/// Records whether an interceptor is registered, so ChangeState knows to remove it when leaving
	/// kWaitingToDisplay or kDisplaying; in kDisplaying it also stops repeated registration.
	/// </summary>
	private bool m_inputHasBeenIntercepted = false;
	/// <summary>
	/// Set by ChangeState and cleared at the start of each ProcessCurrentState pass; Update keeps
	/// looping while it is true.
	/// </summary>
	private bool m_stateChangedThisFrame = false;
	
	
	/// <summary>
	/// Copied onto the tutorial window at the end of Display; Display forces it true for entries
	/// 810 and 814.
	/// </summary>
	public bool m_leaveInputBlocked = false;
	/// <summary>
	/// When true, OnEnd leaves the board's UiPause as it is instead of clearing it.
	/// </summary>
	public bool m_leaveGamePaused = false;
	
	public EngineData.QuestFlagData m_canStartQuestFlag = null;
	public bool m_startWhenTrue = false;
	/// <summary>
	/// If set, OnEnd writes m_setToTrue into this flag and saves it as its last step.
	/// </summary>
	public EngineData.QuestFlagData m_onEndQuestFlag = null;
	public bool m_setToTrue = false;

	/// <summary>
	/// Every behaviour Initialize disables is added here, and OnEnd re-enables and clears the whole
	/// list, so a control disabled for an entry must go in this list to be restored.
	/// </summary>
	private List<MonoBehaviour> m_disabledBehaviours = new List<MonoBehaviour>();

	/// <summary>
	/// Resource paths requested by PreloadStoreImages, which only entry 1 triggers from Display.
	/// </summary>
	private string[] images = new string[] { "recruiterImages/trooper", "recruiterImages/champion", "recruiterImages/socialPack", "recruiterImages/socialElitePack", "recruiterImages/PremiumPack" };

    /// <summary>
    /// Returns the state reached after all immediate transitions. For example, a new entry whose
    /// start condition already holds goes kNeedsInitialization to kWaitingToDisplay to
    /// kReadyToDisplay to kDisplaying in one call, because each ChangeState sets
    /// m_stateChangedThisFrame and the loop runs again; the loop stops on a pass with no change,
    /// such as kWaitingToDisplay while CanStart is false, kDisplaying while CanEnd is false, or
    /// kDead.
    /// </summary>
    public TutorialState Update()
	{
		// this is annoying, 
		// changes to the state can be made by the user,
		// or by an automatic change with no target to perform the update method
		// for this reason, all classes calling on this must do a while loop	
		do
		{
			ProcessCurrentState();

		}while(m_stateChangedThisFrame);
		
		// An invalid entry that is displaying closes the window and moves to kWaitingForClose, so
		// its OnEnd runs on the next Update call; in any other live state OnEnd runs here and the
		// entry dies at once. kWaitingForClose and kDead are skipped because OnEnd is then pending
		// or done.
		if(m_isValidCall != TutorialEntryData.BoolUtilMethod.kNone && !CallBoolUtilMethod(m_isValidCall))
		{
			if( m_state == TutorialState.kDisplaying )
			{
                // Display copies m_leaveInputBlocked onto the window, and it is true for 814, so
                // the window flag is cleared here before closing.
                if( m_id == 814 )
                    TutorialWindow.s_tutorialWindow.m_leaveInputBlocked = false;
				
				TutorialWindow.s_tutorialWindow.CloseWindow();
				ChangeState(TutorialState.kWaitingForClose);
			}
			else if( m_state != TutorialState.kWaitingForClose && m_state != TutorialState.kDead )
			{
				OnEnd();
				ChangeState(TutorialState.kDead);
			}
		}
		
		return m_state;
	}
	
	/// <summary>
	/// True only while displaying, and never for entry 814, which also never sets UiPause in its
	/// displaying pass.
	/// </summary>
	public bool CurrentStateIsPaused()
	{
		if( m_state == TutorialState.kDisplaying && m_id != 814 )
			return true;
		else
			return false;
	}
	
	private void ProcessCurrentState()
	{
		// Cleared before the switch so that only a ChangeState made during this pass makes Update
		// loop again.
		m_stateChangedThisFrame = false;
		
		switch(m_state)
		{
		case TutorialState.kNeedsInitialization:
		
			Initialize(); // this is useful because ID is not assigned in the constructed
		
			// Entering kWaitingToDisplay through ChangeState registers the m_waitBeforeInput
			// interceptor, which CanStart then waits on.
			ChangeState(TutorialState.kWaitingToDisplay);


			break;
		case TutorialState.kWaitingToDisplay:						
			if( CanStart() )
			{
				ChangeState(TutorialState.kReadyToDisplay);
				DebugConsole.Log("Starting Tutorial Entry: " + m_id);
			}
			
			break;
		
		
		case TutorialState.kReadyToDisplay:
			// Display marks this entry as the manager's active one, which makes every other
			// entry's CanStart return false until this entry's OnEnd clears it.
			Display();
			ChangeState(TutorialState.kDisplaying);
			break;
		
		case TutorialState.kDisplaying:			
            // UiPause is set again on every displaying pass, except for 814, matching
            // CurrentStateIsPaused.
            if( m_id != 814 )
			    BridafenGameBoard.s_gameBoard.UiPause = true;
			
			// Entry 120 re-reads the next-battle button's raw local position on every pass and
			// moves the pointer there; if the first returned object is not a MonoBehaviour the
			// previous m_pointerPos is reused.
			if(m_id == 120)
			{
				object obj = InputInterceptor.GetInputObject(TutorialEntryData.InterceptedInput.kNextBattleButton)[0];
				
				if(obj is MonoBehaviour)
				{
					Transform t = (obj as MonoBehaviour).transform;
					m_pointerPos = new Vector2(t.localPosition.x, t.localPosition.y);
				}
				
				TutorialWindow.s_tutorialWindow.PositionPointer(m_pointerPos, m_anchoredPointerSide );
			}	
			else if(m_id == 211 || m_id == 212)
			{
				object obj = InputInterceptor.GetInputObject(TutorialEntryData.InterceptedInput.kEmpowerOffenseButton)[0];
				
				if(obj is MonoBehaviour)
				{
					Transform t = (obj as MonoBehaviour).transform;
					m_pointerPos = new Vector2(t.localPosition.x, t.localPosition.y);
				}
				
				TutorialWindow.s_tutorialWindow.PositionPointer(m_pointerPos, m_anchoredPointerSide );
			}
			
			// Registration waits until the window root is active in the hierarchy, and the flag
			// takes AddInputInterceptor's result, so a failed add is tried again on the next pass.
			if(m_waitRemoveInput != TutorialEntryData.InterceptedInput.kNone && !m_inputHasBeenIntercepted && TutorialWindow.s_tutorialWindow.m_rootObject.activeInHierarchy)
			{		
				m_inputHasBeenIntercepted = TutorialManager.Singleton().AddInputInterceptor(m_waitRemoveInput, this);
			}
			
			// After closing, the state change makes the Update loop run again, so the
			// kWaitingForClose case runs OnEnd and moves to kDead within this same Update call.
			if(CanEnd())
			{	
				TutorialWindow.s_tutorialWindow.CloseWindow();
				ChangeState(TutorialState.kWaitingForClose);
			}
			
			break;
		case TutorialState.kWaitingForClose:
		
			OnEnd();
			ChangeState(TutorialState.kDead);
			break;
		
		}
	}

	/// <summary>
	/// Runs the leave actions of the current state, then switches state, clears m_inputReceived and
	/// flags the change, then runs the enter actions of the new state. Leaving kWaitingToDisplay
	/// removes the before-input interceptor and leaving kDisplaying removes the remove-input
	/// interceptor.
	/// </summary>
	private void ChangeState(TutorialState newState)
	{
		//clean up anything in the current state
		switch(m_state)
		{
		case TutorialState.kWaitingToDisplay:
			//remove intercept if it was added
			if(m_waitBeforeInput != TutorialEntryData.InterceptedInput.kNone && m_inputHasBeenIntercepted)
			{
				TutorialManager.Singleton().RemoveInputInterceptor(m_waitBeforeInput, this);
				m_inputHasBeenIntercepted = false;
			}
		break;
		case TutorialState.kDisplaying:
			if(m_waitRemoveInput != TutorialEntryData.InterceptedInput.kNone && m_inputHasBeenIntercepted)
			{
				TutorialManager.Singleton().RemoveInputInterceptor(m_waitRemoveInput, this);
			}
		break;
		}
		
		//set new state
		m_state = newState;
		// Cleared on every transition so the tap that ended the wait cannot also satisfy CanEnd
		// once the entry is displaying.
		m_inputReceived = false;
		m_stateChangedThisFrame = true;

		switch (m_state)
		{
			case TutorialState.kWaitingToDisplay:
				// The flag is set without checking AddInputInterceptor's result, so the removal on
				// leaving kWaitingToDisplay always runs for this input.
				if (m_waitBeforeInput != TutorialEntryData.InterceptedInput.kNone)
				{
					TutorialManager.Singleton().AddInputInterceptor(m_waitBeforeInput, this);
					m_inputHasBeenIntercepted = true;
				}
			break;
		}
	}
	
	/// <summary>
	/// A set m_waitBeforeCall decides alone, even when m_waitBeforeInput is also set; with only an
	/// input, the entry waits for m_inputReceived; with neither, it may start at once. Lost
	/// connectivity or another active entry then forces false.
	/// </summary>
	private bool CanStart()
	{
		bool canStart = true;
		
		if(m_waitBeforeCall != TutorialEntryData.BoolUtilMethod.kNone)
		{
			canStart = CallBoolUtilMethod(m_waitBeforeCall);
		}
		else if(m_waitBeforeInput != TutorialEntryData.InterceptedInput.kNone)
		{
			canStart = m_inputReceived;
		}
		
		// if we lose our connection
		// dont start the apropriate displays
		if (!WWWManager.isConnected)
			canStart = false;
		
		// Only one entry displays at a time: the flag is set by Display and cleared by OnEnd.
		return !TutorialManager.Singleton().m_tutorialEntryIsActive && canStart;
	}
	
	
	
	/// <summary>
	/// Restores input on the gameboard UI and board when they exist, clears UiPause unless
	/// m_leaveGamePaused is set, runs per-id follow-up work, then re-enables disabled behaviours
	/// and writes the end quest flag.
	/// </summary>
	private void OnEnd()
	{
		//this should always be unpaused				
		if (BridafenGameboardUi.Singleton() != null)
		{
			BridafenGameboardUi.Singleton().EnableInput(true);
		}
		
		if(BridafenGameBoard.s_gameBoard != null)
		{
			BridafenGameBoard.s_gameBoard.EnableInput(true);
		}
		
		if(!m_leaveGamePaused)
		{
			BridafenGameBoard.s_gameBoard.UiPause = false;
		}
		m_inputHasBeenIntercepted = true;
		
		//inactivte tutorial
		if( m_state != TutorialState.kWaitingToDisplay )
		{
			// Skipped for an entry still in kWaitingToDisplay, since such an entry never ran
			// Display and the active entry belongs to another one.
			TutorialManager.Singleton().m_tutorialEntryIsActive = false;
			
			TutorialManager.Singleton().m_activeEntry = null;
		}
		
		// Per-id end actions: reshowing an earlier entry when the player has not done the step,
		// writing the saved TutorialStep, and restoring buttons rerouted in Initialize.
		switch(m_id)
		{
		// Entry 10 (and 813 below) stops the ping-pong scale tweens Display started on every melee
		// and ranged spot and snaps each spot back to unit scale.
		case 10: //this is a bit of a system hack, but it fIXes the battle
			CreepWaves waves = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
		
			TweenScale tween = null;
			for(int i = 0; i < waves.m_meleeSpots.Count; ++i)
			{
				tween = waves.m_meleeSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
				if(tween != null)
				{
					tween.enabled = false;
				}
				
				waves.m_meleeSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
			}
			
			for(int i = 0; i < waves.m_rangedSpots.Count; ++i)
			{
				tween = waves.m_rangedSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
				if(tween != null)
				{
					tween.enabled = false;
				}
				waves.m_rangedSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
			}
			
		break;
		
		// Entries 11, 12, 14 and 23 reshow an earlier entry (10 or 22) through
		// TutorialManager.ShowTutorial when their hero condition still fails.
		case 11:
			if(!TutorialUtilities.AnyHeroesHaveBeenSelected())
			{
				TutorialManager.ShowTutorial(10);
			}
		break;
		
			case 12://summon first hero
			 	if(!TutorialUtilities.AnyHeroesHaveBeenPlaced())
			 	{
			 		TutorialManager.ShowTutorial(10);
			 	}
			break;
			
			// Entry 13 reshows entry 22 when the second hero is missing; otherwise it clears
			// UiPause directly, whatever m_leaveGamePaused says.
			case 13://summon second hero
			 	if(!TutorialUtilities.SecondHeroHasBeenPlaced())
			 	{
			 		TutorialManager.ShowTutorial(22);
			 	}
			 	else
			 	{
					BridafenGameBoard.s_gameBoard.UiPause = false;
				}
			break;
			
			case 14:
			 	if(!TutorialUtilities.AnyHeroesHaveBeenPlaced())
			 	{
			 		TutorialManager.ShowTutorial(10);
			 	}
			break;
			
			case 15: //idle progression
			 	// Entry 15 sets the manager's idle timer to 5.0, whereas Initialize of every entry
			 	// resets it to 0.
			 	TutorialManager.Singleton().m_timeIdle = 5.0f;
			break;
			
			case 23:
			 	if(!TutorialUtilities.AnyHeroesHaveBeenSelected())
			 	{
			 		TutorialManager.ShowTutorial(22);
			 	}
			break;
			
			case 120:
			
			// Re-enables dragging on the fourth map spot only when at least four spots exist.
			if(BridafenGameBoard.s_gameBoard.m_mapSpots.Count >= 4)
				((MonoBehaviour)BridafenGameBoard.s_gameBoard.m_mapSpots[3].m_map.GetComponent<SimpleDragPanelContents>()).enabled = true;
			
			break;
			
			// Entries 122, 134, 149, 303, 307, 804 and 816 each write a fixed TutorialStep value
			// into the global variables.
			case 122:
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 4;
			break;
			
			case 134:
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 5;
			break;
			
			case 149: //return to normal UI
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 6;
				
				// Entry 149 also asks the recruiter window, if it is open, to restore itself after
				// the tutorial.
				RecruiterWindow rw =  CWindowManager.Singleton.GetWindow( "RecruiterWindowNew" ) as RecruiterWindow;
		        if( rw != null )
		        {
					rw.RestoreAfterTutorial();
		        }
			break;
			
			case 303:
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 11;
			break;
			
			case 307:
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 12;
				BridafenGlobalVariables.s_globalVariables.Player.SaveHeroDecks(); //recruiter disables the buttons and causes a SAVE_PLAYER message to be timed out
			break;
			
			case 601:
				BridafenGameFlow.Singleton.m_allowAnnouncement = true;
			break;
			
			// Entry 802 undoes Initialize's reroute: the home button's click list is cleared and
			// set back to the window's own CloseWindow.
			case 802:
				//restore back functunality
				DescriptionWindow upgradeWindow = CWindowManager.Singleton.GetWindow( "HeroModificationWindow" ) as DescriptionWindow;
		        if( upgradeWindow != null )
		        {
					EventDelegate del = new EventDelegate();
					del.target = upgradeWindow;
					del.methodName = "CloseWindow";
					
					upgradeWindow.m_homeButton.onClick.Clear();
					upgradeWindow.m_homeButton.onClick.Add(del);
		        }
			break;
			
			// Entries 803 and 804 restore the fusion window's home button to CloseWindow, undoing
			// the AllowBackFromFuse reroute from Initialize.
			case 803:
				
				//restore back functunality
				FusionWindow fuseWindow = CWindowManager.Singleton.GetWindow( "FusionWindow" ) as FusionWindow;
		        if( fuseWindow != null )
		        {
					EventDelegate del = new EventDelegate();
					del.target = fuseWindow;
					del.methodName = "CloseWindow";
					
					fuseWindow.m_homeButton.onClick.Clear();
					fuseWindow.m_homeButton.onClick.Add(del);
		        }
			break;
			
			case 804:
				
				BridafenGameFlow.Singleton.m_allowAnnouncement = true;
				
				//restore back functunality
				FusionWindow fuseWindow2 = CWindowManager.Singleton.GetWindow( "FusionWindow" ) as FusionWindow;
		        if( fuseWindow2 != null )
		        {
					EventDelegate del = new EventDelegate();
					del.target = fuseWindow2;
					del.methodName = "CloseWindow";
					
					fuseWindow2.m_homeButton.onClick.Clear();
					fuseWindow2.m_homeButton.onClick.Add(del);
		        }
		        
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 21; //fusion
			break;
			
			// Entry 813 resets every melee and ranged spot, including ranged spots Display left
			// untweened because they were occupied.
			case 813:
				CreepWaves waves813 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				
				TweenScale tween813 = null;
				for(int i = 0; i < waves813.m_meleeSpots.Count; ++i)
				{
					tween813 = waves813.m_meleeSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
					if(tween813 != null)
					{
						tween813.enabled = false;
					}
					
					waves813.m_meleeSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
				}
				
				for(int i = 0; i < waves813.m_rangedSpots.Count; ++i)
				{
					tween813 = waves813.m_rangedSpots[i].m_spot.gameObject.GetComponent<TweenScale>();
					if(tween813 != null)
					{
						tween813.enabled = false;
					}
					waves813.m_rangedSpots[i].m_spot.gameObject.transform.localScale = Vector3.one;
				}
			break;
			
			case 816:
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 22;//prevent the shutdown tutorial from resetting
			break;
			
			// Entry 904 allows announcements again, sets and saves the
			// evolution-tutorial-completed flag and flags an achievement on the player.
			case 904:
				BridafenGameFlow.Singleton.m_allowAnnouncement = true;
				BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.SetBool(true);
				BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.SaveData();

                //earned the evolving achievement
                BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(68);
			break;
		}
		
		//put things back
		if(m_disabledBehaviours.Count > 0)
		{
			// Re-enables each behaviour disabled for this entry, then clears the list so a rerun
			// after Reset does not hold duplicates.
			for(int i = 0; i < m_disabledBehaviours.Count; ++i)
			{
				m_disabledBehaviours[i].enabled = true;
			}
			m_disabledBehaviours.Clear();
		}
		
		// Runs for every entry with a flag assigned, after the per-id work.
		if(m_onEndQuestFlag != null)
		{
			m_onEndQuestFlag.SetBool(m_setToTrue);
			m_onEndQuestFlag.SaveData();
		}
	}
	
	/// <summary>
	/// Requests every path in images from WebImageManager with both callbacks null.
	/// </summary>
	private void PreloadStoreImages()
	{
		for(int i = 0; i < images.Length; ++i)
		{
			WebImageManager.Singleton.LoadImage(images[i],null, null);
		}
	}

	/// <summary>
	/// Loads the TutorialDesc row from the "Tutorial" table, locks the screen when the pan state is
	/// kLocked and tags the event. It then works out per-id pointer and instruction placement,
	/// opens and lays out the window, sets the overlays, and marks this entry active. The per-id
	/// switch must run before OpenTutorialWithPointer, which reads m_pointerPos.
	/// </summary>
	private void Display()
	{
		TutorialDesc desc = (TutorialDesc)StaticDatatableManager.Singleton.GeTableObjPtr("Tutorial", "Tut_" + m_id.ToString());

		TutorialManager.Singleton().LockScreen( m_panState == TutorialEntryData.PanState.kLocked);
		TutorialManager.Singleton().TagTutorialEvent(desc.ID);


		// Entering entry 10 clears entry 15 from the manager.
		if( m_id == 10 )
		{
			TutorialManager.Singleton().ClearTutorialEntry(15);
		}

		switch (m_id)
		{
			case 1: //recruiter intro
			//preload store images
			PreloadStoreImages();
			break;
			
			// Entry 22 tweens every spot between its scale and 1.25 in x and y (z kept at 1) over
			// 0.25 seconds in ping-pong, then aims the pointer at a free spot.
			case 22://place heros
			
				CreepWaves waves = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				
				Vector3 bigScale =  Vector3.one * 1.25f;
				bigScale.z = 1.0f;
				for(int i = 0; i < waves.m_meleeSpots.Count; ++i)
				{
					TweenScale ts = TweenScale.Begin( waves.m_meleeSpots[i].m_spot.gameObject, 0.25f, bigScale);
					ts.style = TweenScale.Style.PingPong;
				}
				
				for(int i = 0; i < waves.m_rangedSpots.Count; ++i)
	 			{
					TweenScale ts = TweenScale.Begin( waves.m_rangedSpots[i].m_spot.gameObject, 0.25f, bigScale);
					ts.style = TweenScale.Style.PingPong;
				}
				
				// Pointer math: local position times the board's x scale, then minus 15 on both
				// axes; a spot at (100, 40) with board scale 0.8 gives (80, 32) and then (65, 17).
				if(waves.m_rangedSpots.Count > 0 && waves.m_rangedSpots[0].m_occupied == null)
				{
				    m_pointerPos = (Vector2)waves.m_rangedSpots[0].m_spot.transform.localPosition;
				    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
				    
					m_pointerPos.x += -15.0f;
				    m_pointerPos.y += -15.0f;
				}
				else if(waves.m_meleeSpots.Count > 0)
				{
					// With no break, the last unoccupied melee spot wins; if every melee spot is
					// occupied, m_pointerPos keeps its previous value.
					for(int i = 0; i < waves.m_meleeSpots.Count; ++i)
	 				{
						if(waves.m_meleeSpots[i].m_occupied == null)
						{
							m_pointerPos = (Vector2)waves.m_meleeSpots[i].m_spot.transform.localPosition;
						    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
						    
							m_pointerPos.x += -15.0f;
						    m_pointerPos.y += -15.0f;
						}
					}
				}
			break;
			
			case 10:
				CreepWaves waves10 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				Vector3 bigScale10 =  Vector3.one * 1.25f;
				bigScale10.z = 1.0f;
				
				for(int i = 0; i < waves10.m_meleeSpots.Count; ++i)
				{
					TweenScale ts = TweenScale.Begin( waves10.m_meleeSpots[i].m_spot.gameObject, 0.25f, bigScale10);
					ts.style = TweenScale.Style.PingPong;
				}
				
				for(int i = 0; i < waves10.m_rangedSpots.Count; ++i)
	 			{
					TweenScale ts = TweenScale.Begin( waves10.m_rangedSpots[i].m_spot.gameObject, 0.25f, bigScale10);
					ts.style = TweenScale.Style.PingPong;
				}
				
				// Entry 10 aims at the first ranged spot whether or not it is occupied, using the
				// same scale-and-offset math as entry 22.
				if(waves10.m_rangedSpots.Count > 0)
				{
					m_pointerPos = (Vector2)waves10.m_rangedSpots[0].m_spot.transform.localPosition;
				    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
				    
					m_pointerPos.x += -15.0f;
				    m_pointerPos.y += -15.0f;
				}
				

			break;
			
			case 11://character select center  menu
			case 23:
				CharacterSelectMenu f = BridafenGameBoard.s_gameBoard.m_charSelectMenu;
				
				// Entries 11 and 23 point 20 units left of the last displayed radial item, so
				// m_currentDisplayNum must be at least 1; the pointer's y is left as it was, and
				// the instructions are offset horizontally by the item's x.
				m_pointerPos.x = f.m_radialItems[f.m_currentDisplayNum-1].transform.localPosition.x - 20.0f;
				m_instructionsAnchorPixelOffsets = Vector2.right * f.m_radialItems[f.m_currentDisplayNum-1].transform.localPosition.x;
				
				break;

			case 12:
			case 13:
			case 14:
					
				CharacterSelectMenu g = BridafenGameBoard.s_gameBoard.m_charSelectMenu;
	
				// Entries 12 to 14 use the first checked item among the displayed ones; if none is
				// checked, the pointer and offsets keep their previous values.
				for(int i = 0; i < g.m_currentDisplayNum; ++i)
				{
					if(((CharacterRadialItem)g.m_radialItems[i]).IsChecked)
					{
						m_pointerPos.x = g.m_radialItems[i].transform.localPosition.x - 20.0f;
						m_instructionsAnchorPixelOffsets = Vector2.right * g.m_radialItems[i].transform.localPosition.x;
						break;
					}
				}
			break;
			
			case 20: //point to the purse
				// Entries 20, 37, 38, 72, 1025 and 1040 point at the first early-release element's
				// local position, with no board scaling.
				m_pointerPos = (Vector2)BridafenGameboardUi.Singleton().m_earlyReleases[0].transform.localPosition;
			break;
			
			//grab the quantom collector position
			case 35:
				// Entries 35, 40, 50 and 70 use the first collector's radius position, shifted up
				// by 10, 20, 20 and 0 before scaling; a collector at (50, 30) with board scale 0.5
				// gives (25, 20) for entry 35.
				List<RalveZo.MapCollector> collector35 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_collectors;
				m_pointerPos = collector35[0].m_collectionRadius.m_position.ToVector2();
				m_pointerPos.y += 10; //fix the "+y" creep offset on the tutorial
				m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
			break;
			
			case 36:
				CreepWaves waves36 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				if(waves36.m_rangedSpots.Count > 0)
				{
					m_pointerPos = (Vector2)waves36.m_rangedSpots[0].m_spot.transform.localPosition;
				    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
				}
			break;
			
			case 37:
				m_pointerPos = (Vector2)BridafenGameboardUi.Singleton().m_earlyReleases[0].transform.localPosition;
			break;
			
			case 38:
				m_pointerPos = (Vector2)BridafenGameboardUi.Singleton().m_earlyReleases[0].transform.localPosition;
			break;
			
			case 40:
				List<RalveZo.MapCollector> collector40 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_collectors;
				m_pointerPos = collector40[0].m_collectionRadius.m_position.ToVector2();
				m_pointerPos.y += 20; //fix the "+y" creep offset on the tutorial
				m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
			break;
			
			case 50:
				List<RalveZo.MapCollector> collector50 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_collectors;
				m_pointerPos = collector50[0].m_collectionRadius.m_position.ToVector2();
				m_pointerPos.y += 20; //fix the "+y" creep offset on the tutorial
				m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
			break;
			
			case 70: //tell them about dmg/creep heatlh ratios
				List<RalveZo.MapCollector> collector70 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_collectors;
				m_pointerPos = collector70[0].m_collectionRadius.m_position.ToVector2();
				m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
			break;
		
			case 71: //tell the colllector the quantum has filled
				CreepWaves waves71 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				// Entry 71 aims at the second melee spot, so the list needs at least two entries;
				// only a null list is checked.
				if(waves71.m_meleeSpots != null)
				{
					m_pointerPos = (Vector2)waves71.m_meleeSpots[1].m_spot.transform.localPosition;
				    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
				}
			break;
		
			case 72: //point to the work order
				m_pointerPos = (Vector2)BridafenGameboardUi.Singleton().m_earlyReleases[0].transform.localPosition;
			break;
		
			//point to the bridge for the bridge tutorial
			case 80:
				// Entry 80 expects the first shortcut to be a MapToggledShortcut and points at its
				// bridge position scaled by the board.
				List<RalveZo.MapShortcut> shortcutList80 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_shortCuts;
				RalveZo.MapToggledShortcut toggle80  = shortcutList80[0] as RalveZo.MapToggledShortcut;
				m_pointerPos = toggle80.m_bridgePosition.m_position.ToVector2();
				m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
			break;
			
			case 120:
				object obj = InputInterceptor.GetInputObject(TutorialEntryData.InterceptedInput.kNextBattleButton)[0];
				
				if(obj is MonoBehaviour)
				{
					Transform t = (obj as MonoBehaviour).transform;
					// Here each axis is multiplied by the button's own scale and the board's
					// scale: local (200, -100), button scale 1 and board scale 0.5 give (100,
					// -50). The displaying pass later replaces this with the raw local position.
					m_pointerPos = new Vector2(t.localPosition.x*t.localScale.x*BridafenGameBoard.s_gameBoard.transform.localScale.x, t.localPosition.y*t.localScale.y*BridafenGameBoard.s_gameBoard.transform.localScale.y);
				}
			break;
			
			
			
			//point to the damage zones on all levels
			case 132:
				List<RalveZo.MapShortcut> shortcutList = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves.m_shortCuts;
				// Entry 132 points at the danger zone of the first usable shortcut; with none
				// usable, the pointer is unchanged.
				for(int i = 0; i < shortcutList.Count; ++i)
				{
					if(shortcutList[i].usable)
					{
					    m_pointerPos = shortcutList[i].m_dangerZone.m_position.ToVector2();
						m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
						break;
					}
				}
			break;
			
			case 211:
			case 212:
				// Entries 211 and 212 point at the empower-offense button's unscaled local
				// position and anchor the instructions at the bottom.
				object obj2 = InputInterceptor.GetInputObject(TutorialEntryData.InterceptedInput.kEmpowerOffenseButton)[0];
				
				if(obj2 is MonoBehaviour)
				{
					Transform t = (obj2 as MonoBehaviour).transform;
					m_pointerPos = new Vector2(t.localPosition.x, t.localPosition.y);
				}
				
				m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
				
				break;
			
			case 302:
				break;
			
			case 810:
			case 814:
				// Entries 810 and 814 keep input blocked after close and point at the first
				// Support spot under the board's debug container.
				m_leaveInputBlocked = true;
				foreach(Spot el in BridafenGameBoard.s_gameBoard.m_debugContainer.GetComponentsInChildren<Spot>())
				{
					if(el.m_spotType == Spot.SpotLocation.Support)
					{
						m_pointerPos = (Vector2)el.transform.localPosition;
					    m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
						break;
					}
				}
			break;
			
			case 811:
			case 812:
				// Entries 811 and 812 only move the instructions anchor to the right.
				m_instructionsAnchorAlignment = UIAnchor.Side.Right;
			break;
			
			case 813:
				m_instructionsAnchorAlignment = UIAnchor.Side.TopRight;
				CreepWaves waves813 = BridafenGameBoard.s_gameBoard.m_mapData.m_activeWaves;
				Vector3 bigScale813 =  Vector3.one * 1.25f;
				bigScale813.z = 1.0f;
				
				for(int i = 0; i < waves813.m_meleeSpots.Count; ++i)
				{
					TweenScale ts = TweenScale.Begin( waves813.m_meleeSpots[i].m_spot.gameObject, 0.25f, bigScale813);
					ts.style = TweenScale.Style.PingPong;
				}
				
				for(int i = 0; i < waves813.m_rangedSpots.Count; ++i)
	 			{
	 				if(waves813.m_rangedSpots[i].m_occupied == null)//don't pingpong the minon spot in the next tut, it'll get overridden when we select the minion spot
					{
						TweenScale ts = TweenScale.Begin( waves813.m_rangedSpots[i].m_spot.gameObject, 0.25f, bigScale813);
						ts.style = TweenScale.Style.PingPong;
					}
				}
			break;
			
			case 815:
				// Entry 815 points at the target-supportee button, scaled by the board's x scale.
				object obj815 = InputInterceptor.GetInputObject(TutorialEntryData.InterceptedInput.kTargetSupporteeButton)[0];
				
				if(obj815 is MonoBehaviour)
				{
					m_pointerPos = (Vector2)(obj815 as MonoBehaviour).transform.localPosition;
					m_pointerPos *= BridafenGameBoard.s_gameBoard.transform.localScale.x;
				}
			break;
	
			case 1025: //warp drive bridge
			case 1040: //awesomeness bridge
				m_pointerPos = (Vector2)BridafenGameboardUi.Singleton().m_earlyReleases[0].transform.localPosition;
			break;
		}
		
		//put the window together ~!
		TutorialWindow.s_tutorialWindow.OpenTutorialWithPointer(desc, m_panPos, m_pointerPos, m_pointerAngle, m_callBefore, m_panMap, m_promptState, m_anchoredPointerSide);
		// The wizard and speech bubble are shown unless the body text equals "unused" ignoring
		// case; the instructions are keyed on the story text in the same way.
		TutorialWindow.s_tutorialWindow.PositionWizard(m_anchorAlignment, !desc.m_EnglishBody.ToLower().Equals("unused"));
		TutorialWindow.s_tutorialWindow.PositionSpeechBubble( m_anchorAlignment, desc.m_speechTextWidth, !desc.m_EnglishBody.ToLower().Equals("unused"));
		
		TutorialWindow.s_tutorialWindow.PositionInstructions(!desc.m_EnglishStory.ToLower().Equals("unused"), m_instructionsAnchorPixelOffsets, m_instructionsAnchorAlignment, desc.m_instructionsTextWidth);
		
		if(m_promptState == TutorialEntryData.PromptState.kArrow || m_promptState == TutorialEntryData.PromptState.kFinger)
		{	
			TutorialWindow.s_tutorialWindow.PositionPointer(m_pointerPos, m_anchoredPointerSide );
		}
		
		// For example, kFinger without m_enforceInput neither blocks hit tests nor allows the quad
		// tap, while kArrow does both.
		bool blockHitTest = m_enforceInput 
						 || m_promptState == TutorialEntryData.PromptState.kButton 
			             || m_promptState == TutorialEntryData.PromptState.kArrow;
			             

		bool allowQuadTap = m_promptState == TutorialEntryData.PromptState.kButton || m_promptState == TutorialEntryData.PromptState.kArrow || m_promptState == TutorialEntryData.PromptState.kMsgTapToclose;
		
		TutorialWindow.s_tutorialWindow.SetupOverlays(blockHitTest == true, m_darken == true, allowQuadTap == true);
		
		//need  to do this manually as the widget has no callback
		TutorialWindow.s_tutorialWindow.m_leaveInputBlocked = m_leaveInputBlocked;
		
		// Set last, after the window is built; from here every other entry's CanStart returns
		// false until OnEnd clears these.
		TutorialManager.Singleton().m_tutorialEntryIsActive = true;
		TutorialManager.Singleton().m_activeEntry = this;
	}
	
	/// <summary>
	/// Called with an input this entry intercepts; it records the input for the current state's
	/// CanStart or CanEnd and tells the caller whether to pass the input on.
	/// </summary>
	public bool ProcessInputCallback()
	{
		m_inputReceived = true;
		
		return m_passInputThrough;
	}
	
	/// <summary>
	/// Priority is predicate, then intercepted input, then the window's accept click; with
	/// m_waitRemoveCall set, an intercepted m_waitRemoveInput never ends the entry.
	/// </summary>
	private bool CanEnd()
	{
		bool ret = false;
		
		if(m_waitRemoveCall != TutorialEntryData.BoolUtilMethod.kNone)
		{
			ret = CallBoolUtilMethod(m_waitRemoveCall);
		}
		else if(m_waitRemoveInput != TutorialEntryData.InterceptedInput.kNone)
		{
			ret = m_inputReceived;
		}
		else
		{
			ret = TutorialWindow.s_tutorialWindow.m_acceptClicked;
		}
		
		return ret;
	}

	/// <summary>
	/// Runs once, from the kNeedsInitialization pass of the first Update after construction or
	/// Reset. It resets the idle timer, writes unlock flags, sets instruction offsets, and disables
	/// or reroutes controls that OnEnd later restores.
	/// </summary>
	private void Initialize()
	{
		//reset the idle timer
		TutorialManager.Singleton().m_timeIdle = 0.0f;
		
		//auto set the selected hero during the result window tutorial
		if(m_id == 305)
		{
			// If FindHeroByDef returns a hero, it becomes the current selected hero; otherwise the
			// selection is left as it was.
			CHeroItem mastercutor = BridafenGlobalVariables.s_globalVariables.Player.FindHeroByDef(5);
			if(mastercutor != null)
			{
				BridafenState.Singleton.m_currentSelectedHero = mastercutor;
			}
		}
		
		
		if(m_id == 210)
		{
			BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_sellMenuUnlockedFlag.SetBool(true);
			BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_sellMenuUnlockedFlag.SaveData();
			
			// Offsets set here reach PositionInstructions in Display: (0, -60) for 210, (75, -60)
			// for 810 and (0, 90) for 814 to 816.
			m_instructionsAnchorPixelOffsets = Vector2.up * -60.0f;
		}
		
		//battle tutorial confirmation
		if(m_id == 810)
		{
			m_instructionsAnchorPixelOffsets = Vector2.up * -60.0f + Vector2.right * 75.0f;
		}
		
		if(m_id == 814 || m_id == 815 || m_id == 816)
		{
			m_instructionsAnchorPixelOffsets = Vector2.up * (90.0f);
		}
		
		if(m_id == 900)
		{
			
			BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.SetBool(true);
			BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.SaveData();

		}
		
		if(m_id == 814)
		{
			// This makes Update tear down entry 814 as soon as the battle is no longer in
			// progress, whatever its stage.
			m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
		}
		
		switch (m_id)
		{
			// Entry 146 passes m_disabledBehaviours to the recruiter window; whatever it adds
			// there is re-enabled by OnEnd.
			case 146:
			//add buttons to the deactivation list
			
			RecruiterWindow rw = CWindowManager.Singleton.GetWindow("RecruiterWindowNew") as RecruiterWindow;
			if( rw != null )
			{
				rw.AddDisabledTurialButtons(m_disabledBehaviours);
			}
			
			break;
			
			// Entries 801 and 903 disable the inventory window's home button and filter popup and
			// record both for OnEnd.
			case 801:
			case 903:
				//disable armory back button
				InventoryWindow iw = CWindowManager.Singleton.GetWindow( "InventoryWindow" ) as InventoryWindow;
		        if( iw != null )
		        {
		        	iw.m_homeButton.enabled = false;
		        	m_disabledBehaviours.Add(iw.m_homeButton);
		        	
		        	iw.m_filterPopup.enabled = false;
		        	m_disabledBehaviours.Add(iw.m_filterPopup);
		        }
			
			break;	
			
			
			// Entry 802 writes TutorialStep, disables the camp, uncamp, evolve and sell buttons,
			// and routes the home button to TutorialManager.AllowBackFromUpgrade.
			case 802:
			
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 20;
				//disable upgrade back button
				DescriptionWindow upgradeWindow = CWindowManager.Singleton.GetWindow( "HeroModificationWindow" ) as DescriptionWindow;
		        if( upgradeWindow != null )
		        {
		        	upgradeWindow.m_campButton.enabled = false;
		        	m_disabledBehaviours.Add(upgradeWindow.m_campButton);
		        	
		        	upgradeWindow.m_uncampButton.enabled = false;
		        	m_disabledBehaviours.Add(upgradeWindow.m_uncampButton);
		        	
		        	upgradeWindow.m_evolveButton.enabled = false;
		        	m_disabledBehaviours.Add(upgradeWindow.m_evolveButton);
		        	
		        	upgradeWindow.m_sellButton.enabled = false;
		        	m_disabledBehaviours.Add(upgradeWindow.m_sellButton);
		        	
		        	
				    EventDelegate del = new EventDelegate();
						del.target = TutorialManager.Singleton();
						del.methodName = "AllowBackFromUpgrade";
				    upgradeWindow.m_homeButton.onClick.Clear();
				    upgradeWindow.m_homeButton.onClick.Add(del);
				    
		        }
			break;
			
			// Entries 803 and 804 route the fusion home button to
			// TutorialManager.AllowBackFromFuse; 804 also disables add, sub and undo.
			case 803:
				//reroute fuse back button
				FusionWindow fuseWindow = CWindowManager.Singleton.GetWindow( "FusionWindow" ) as FusionWindow;
		        if( fuseWindow != null )
		        {
					EventDelegate del = new EventDelegate();
						del.target = TutorialManager.Singleton();
						del.methodName = "AllowBackFromFuse";
				    fuseWindow.m_homeButton.onClick.Clear();
				    fuseWindow.m_homeButton.onClick.Add(del);
		        }
			break;
			
			case 804:
				//reroute fuse back button, and disable other stuff
				FusionWindow fuseWindow2 = CWindowManager.Singleton.GetWindow( "FusionWindow" ) as FusionWindow;
		        if( fuseWindow2 != null )
		        {
		        	fuseWindow2.m_addButton.enabled = false;
		        	m_disabledBehaviours.Add(fuseWindow2.m_addButton);
		        	
		        	fuseWindow2.m_subButton.enabled = false;
		        	m_disabledBehaviours.Add(fuseWindow2.m_subButton);
		        	
		        	fuseWindow2.m_undoButton.enabled = false;
		        	m_disabledBehaviours.Add(fuseWindow2.m_undoButton);
				   	
					EventDelegate del = new EventDelegate();
						del.target = TutorialManager.Singleton();
						del.methodName = "AllowBackFromFuse";
				    fuseWindow2.m_homeButton.onClick.Clear();
				    fuseWindow2.m_homeButton.onClick.Add(del);
		        }
			break;
			
			// The battle entries 810 and 813 to 816 disable the gameboard help and pause buttons
			// while they run.
			case 810:
			case 813:
			case 814:
			case 815:
			case 816:
			////disable help and pause buttons
			{
				BridafenGameboardUi foo = BridafenGameboardUi.Singleton();
				if(foo != null)
				{
					foo.m_helpButton.enabled = false;
					m_disabledBehaviours.Add(foo.m_helpButton);

					foo.m_pauseButton.enabled = false;
					m_disabledBehaviours.Add(foo.m_pauseButton);
				}
			}
			break;
			
			// Entry 904 disables the evolution results window's home and pick-new-hero buttons.
			case 904: //disbale the back button
				EvolutionWindow popup = CWindowManager.Singleton.GetWindow( "EvolutionResultsWindow" ) as EvolutionWindow;	
				if(popup != null)
				{
					popup.m_homeButton.enabled = false;
		        	m_disabledBehaviours.Add(popup.m_homeButton);
		        	
		        	popup.m_pickNewHeroButton.enabled = false;
		        	m_disabledBehaviours.Add(popup.m_pickNewHeroButton);
		        }
		    break;
		}
	}


	/// <summary>
	/// Ends the entry from any state: the window is closed only when it may be open, then OnEnd
	/// runs and ChangeState removes the interceptor of the state being left.
	/// </summary>
	public void ForceClose()
	{
		if( m_state == TutorialState.kDisplaying || m_state == TutorialState.kWaitingForClose )
			TutorialWindow.s_tutorialWindow.CloseWindow();		
			
		OnEnd();
		
		ChangeState(TutorialState.kDead);
	}
	
	/// <summary>
	/// Sets the fields directly instead of through ChangeState, so no leave or enter actions run;
	/// the next Update runs Initialize again.
	/// </summary>
	public void Reset()
	{
		m_state = TutorialState.kNeedsInitialization;
		m_inputHasBeenIntercepted = false;
		m_inputReceived = false;
	}
	
	/// <summary>
	/// Maps each enum value to its TutorialUtilities predicate; kNone and any value without a case
	/// return false.
	/// </summary>
	public bool CallBoolUtilMethod(TutorialEntryData.BoolUtilMethod method)
	{
		bool ret = false;
		
		switch(method)
		{
			case TutorialEntryData.BoolUtilMethod.kNone: break;
			case TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenPlaced: 						ret = TutorialUtilities.AnyHeroesHaveBeenPlaced(); break;
			case TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenPlacedOrUnselected:				ret = TutorialUtilities.AnyHeroesHaveBeenPlacedOrUnselected();break;
			case TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelected: 						ret = TutorialUtilities.AnyHeroesHaveBeenSelected();break;
			case TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelectedOrUnselected: 			ret = TutorialUtilities.AnyHeroesHaveBeenSelectedOrUnselected();break;
			case TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced: 							ret = TutorialUtilities.NoHeroesHaveBeenPlaced();break;
			case TutorialEntryData.BoolUtilMethod.kMaxHeroesHaveBeenPlaced: 						ret = TutorialUtilities.MaxHeroesHaveBeenPlaced();break; 
			case TutorialEntryData.BoolUtilMethod.kMaxHeroesHaveBeenPlaced2:  						ret = TutorialUtilities.MaxHeroesHaveBeenPlaced2();break; 
			case TutorialEntryData.BoolUtilMethod.kHeroesPlacedIdle:  								ret = TutorialUtilities.HeroesHaveBeenPlacedIdle();break; 
			case TutorialEntryData.BoolUtilMethod.kShouldPromptPlayerToPlaceSecondHero:  			ret = TutorialUtilities.ShouldPromptPlayerToPlaceSecondHero();break; 
			case TutorialEntryData.BoolUtilMethod.kAwardWindowOpened:								ret = TutorialUtilities.AwardWindowOpened();break;
			case TutorialEntryData.BoolUtilMethod.kAwardWindowClosed:								ret = TutorialUtilities.AwardWindowClosed();break;  
			case TutorialEntryData.BoolUtilMethod.kAwardWindowClosedOutOfBattle:					ret = TutorialUtilities.AwardWindowClosedOutOfBattle();break;  
			case TutorialEntryData.BoolUtilMethod.kResultsAndAwardWindowClosed:						ret = TutorialUtilities.ResultsAndAwardWindowClosed();break;
			case TutorialEntryData.BoolUtilMethod.kHaveNoHeroesBeenPlacedForTooLong:				ret = TutorialUtilities.HaveNoHeroesBeenPlacedForTooLong();break; 
			case TutorialEntryData.BoolUtilMethod.kBattleHasntStarted:	     						ret = TutorialUtilities.BattleHasntStarted();break; 
			case TutorialEntryData.BoolUtilMethod.kCollectorFull:	     							ret = TutorialUtilities.CollectorFull();break; 
			case TutorialEntryData.BoolUtilMethod.kRedCollectorFilled:   							ret = TutorialUtilities.RedCollectorFilled();break; 
			case TutorialEntryData.BoolUtilMethod.kCollectorFullAndIdle:   							ret = TutorialUtilities.CollectorFullAndIdle();break; 	
			case TutorialEntryData.BoolUtilMethod.kBattleStillInProgress:   						ret = TutorialUtilities.BattleStillInProgress();break;
			case TutorialEntryData.BoolUtilMethod.kWaitingForNextWave:   							ret = TutorialUtilities.WaitingForNextWave();break; 
			case TutorialEntryData.BoolUtilMethod.kWaitingForWaveStartAndHeroesPlaced:   			ret = TutorialUtilities.WaitingForWaveStartAndHeroesPlaced();break; 
			

			case TutorialEntryData.BoolUtilMethod.kGameIsInBattlePortion:	    					ret = TutorialUtilities.GameIsInBattlePortion();break;
			case TutorialEntryData.BoolUtilMethod.kEndBattleUiIsOpen: 	    						ret = TutorialUtilities.EndBattleUiIsOpen();break; 
			case TutorialEntryData.BoolUtilMethod.kSecondHeroHasBeenPlaced:  						ret = TutorialUtilities.SecondHeroHasBeenPlaced();break; 
			case TutorialEntryData.BoolUtilMethod.kSecondHeroHasBeenPlacedOrUnselected:   			ret = TutorialUtilities.SecondHeroHasBeenPlacedOrUnselected();break; 
			case TutorialEntryData.BoolUtilMethod.kBattleHasLoaded:			    					ret = TutorialUtilities.BattleHasLoaded();break; 
			case TutorialEntryData.BoolUtilMethod.kHeroAwardWindowOpened: 	    					ret = TutorialUtilities.HeroAwardWindowOpened();break;
			case TutorialEntryData.BoolUtilMethod.kQubeAwardWindowOpened:	    					ret = TutorialUtilities.QubeAwardWindowOpened();break;
			case TutorialEntryData.BoolUtilMethod.kResultsWindowOpened:	    						ret = TutorialUtilities.ResultsWindowOpened();break;
			case TutorialEntryData.BoolUtilMethod.kVictoryScreenShowing:							ret = TutorialUtilities.VictoryScreenShowing();break;
			case TutorialEntryData.BoolUtilMethod.kSummoningCubesShowing:	    					ret = TutorialUtilities.SummoningCubesShowing();break;
			case TutorialEntryData.BoolUtilMethod.kDefeatScreenShowing:   	    					ret = TutorialUtilities.DefeatScreenShowing();break;
			case TutorialEntryData.BoolUtilMethod.kEndBattleUiIsClosed:	    						ret = TutorialUtilities.EndBattleUiIsClosed();break; 
			case TutorialEntryData.BoolUtilMethod.kRetryBattleUiIsClosed:	    					ret = TutorialUtilities.RetryBattleUiIsClosed();break; 
			
			case TutorialEntryData.BoolUtilMethod.kBattleStillInProgressAndSecondHeroNotPlaced:    	ret = TutorialUtilities.BattleStillInProgressAndSecondHeroNotPlaced();break; 
			case TutorialEntryData.BoolUtilMethod.kShortcutBlocked:    								ret = TutorialUtilities.ShortcutBlocked();break; 
			
			case TutorialEntryData.BoolUtilMethod.kGameIsInTownPortion:		    					ret = TutorialUtilities.GameIsInTownPortion();break;
			case TutorialEntryData.BoolUtilMethod.kGameIsInTownIdle:	    						ret = TutorialUtilities.GameIsInTownIdle();break;
			// kLevel3Won passes the arguments 0 and 3 to LevelWon.
			case TutorialEntryData.BoolUtilMethod.kLevel3Won:	    								ret = TutorialUtilities.LevelWon(0,3);break;
			case TutorialEntryData.BoolUtilMethod.kSummoningShowing:	    						ret = TutorialUtilities.GameIsInRecruiterPortion();break;
			case TutorialEntryData.BoolUtilMethod.kSummoningShowing2:	    						ret = TutorialUtilities.GameIsInRecruiterPortion2();break;
			case TutorialEntryData.BoolUtilMethod.kGachaSucceeded:	    							ret = TutorialUtilities.TutorialGachaRecieved();break;
			case TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion:		    				ret = TutorialUtilities.GameIsInWorldMapPortion();break;
			
			case TutorialEntryData.BoolUtilMethod.kViewingCharacterInfoScreen:						ret = TutorialUtilities.ViewingCharacterInfoScreen();break;
			case TutorialEntryData.BoolUtilMethod.kHeroUncamped:									ret = TutorialUtilities.HeroUncamped();break;
			case TutorialEntryData.BoolUtilMethod.kHeroCamped:										ret = TutorialUtilities.HeroCamped();break;
			case TutorialEntryData.BoolUtilMethod.kViewingInventoryScreen:							ret = TutorialUtilities.ViewingInventoryScreen();break;
			case TutorialEntryData.BoolUtilMethod.kNotViewingInventoryScreen:						ret = TutorialUtilities.NotViewingInventoryScreen();break;
			
			case TutorialEntryData.BoolUtilMethod.kViewingEvolutionSelectScreen:					ret = TutorialUtilities.ViewingEvolutionSelectScreen();break;
			case TutorialEntryData.BoolUtilMethod.kNotViewingEvolutionSelectScreen:					ret = TutorialUtilities.NotViewingEvolutionSelectScreen();break;
			case TutorialEntryData.BoolUtilMethod.kViewingEvolutionScreen:							ret = TutorialUtilities.ViewingEvolutionScreen();break;
			case TutorialEntryData.BoolUtilMethod.kNotViewingEvolutionScreen:						ret = TutorialUtilities.NotViewingEvolutionScreen();break;
			
			case TutorialEntryData.BoolUtilMethod.kViewingEmpoweringMenu:							ret = TutorialUtilities.ViewingEmpoweringMenu();break;
			case TutorialEntryData.BoolUtilMethod.kViewingCharacterSelectMenu:						ret = TutorialUtilities.ViewingCharacterSelectMenu();break;
			case TutorialEntryData.BoolUtilMethod.kViewingPvPWindow:								ret = TutorialUtilities.ViewingPvPWindow();break;

			case TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelection:						ret = TutorialUtilities.ViewingMinionWaveSelection();break;
			case TutorialEntryData.BoolUtilMethod.kMinionPlaced:									ret = TutorialUtilities.MinionPlaced();break;
			// This combination is computed here from two separate predicates, not by a single
			// utility call.
			case TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionAndMinionNotYetPlaced:	ret = TutorialUtilities.ViewingMinionWaveSelection() && !TutorialUtilities.MinionPlaced();break;
			case TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionDuringSecondWave:		ret = TutorialUtilities.ViewingMinionWaveSelectionSecondWave();break;
			case TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionAndAllMinionsSet:		ret = TutorialUtilities.ViewingMinionWaveSelectionAndAllMinionsSet();break;
			
		}
		return ret;
	}
}
