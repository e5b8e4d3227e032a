/*
 * Drives the scripted tutorial as a single scene component. It picks which tutorial entries to
 * show from the saved TutorialStep and from battle win flags, then runs those entries frame by
 * frame. Awake builds the entry list, opens the tutorial window and calls GameStarted. Update
 * waits until the tutorial window and the loaded game board are present, then ticks every active
 * entry and queues the successors of entries that finish. Active entries are held as indices into
 * m_tutorialEntries, and UI click handlers pass through shared InputInterceptor objects so entries
 * can hold back or release the original action. Static wrappers reach the instance through
 * s_tutorialManager, which Shutdown clears so later calls do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalveZo;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Target TutorialStep per stage number, read by QuittingTutorial only for stages 0 to 3; for
	/// example a won stage 3 lifts the step to at least 5.
	/// </summary>
	public static int[] s_desiredSteps = new int[4]
	{
		1,
		2,
		3,
		5
	};

	public bool m_tutorialEntryIsActive;

	/// <summary>
	/// Grows by TickManager.deltaTime on each frame once initialized; nothing in this class resets
	/// it.
	/// </summary>
	public float m_timeIdle;

	public int m_tutorialStepIndex;

	/// <summary>
	/// The one live instance, set in Awake and cleared in Shutdown; every static entry point checks
	/// it for null first.
	/// </summary>
	private static TutorialManager s_tutorialManager;

	public Idolytics m_idolytics;

	private bool m_initialized;

	/// <summary>
	/// Holds positions in m_tutorialEntries, not entry ids, so any removal from that list shifts
	/// what these indices refer to.
	/// </summary>
	public List<int> m_activeEntryIndices = new List<int>();

	public List<TutorialEntry> m_tutorialEntries = new List<TutorialEntry>();

	/// <summary>
	/// One interceptor per input kind, shared by every entry that asked for it; an interceptor
	/// stays here while at least one receiver remains.
	/// </summary>
	private Dictionary<TutorialEntryData.InterceptedInput, InputInterceptor> m_interceptedInputs = new Dictionary<TutorialEntryData.InterceptedInput, InputInterceptor>();

	public bool m_userWonLastBattle;

	/// <summary>
	/// Re-entry guard for CR_HandleDynamicallyTriggeredTutorialEntries, set while its checks run.
	/// </summary>
	public bool m_runningDynamicEntryRoutine;

	public TutorialEntry m_activeEntry;

	/// <summary>
	/// Returns null before Awake and after Shutdown, so callers that dereference the result need
	/// the manager to exist.
	/// </summary>
	public static TutorialManager Singleton()
	{
		return s_tutorialManager;
	}

	private void Awake()
	{
		// Set before the data is built and GameStarted runs, so any Singleton() or static
		// ShowTutorial call made during this setup reaches this instance instead of null.
		s_tutorialManager = this;
		m_idolytics = BridafenGlobalVariables.s_globalVariables.m_idolytics;
		// Fills m_tutorialEntries; GameStarted below depends on it, since ShowTutorial looks
		// entries up by id in this list.
		TutorialData.CreateTutorialData(ref m_tutorialEntries);
		CWindowManager.Singleton.OpenWindow("TutorialWindow");
		GameStarted();
	}

	public void OnApplicationQuit()
	{
		// Raises TutorialStep for a won tutorial stage when the application quits.
		QuittingTutorial();
	}

	public void QuittingTutorial()
	{
		// Acts only when a map spot is current and its easy-win flag is set, and it can only raise
		// the step. Trace: stage 1 won with TutorialStep 1 sets it to s_desiredSteps[1] = 2, while
		// TutorialStep 4 is left alone.
		if (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null && BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_winEasyFlag.GetBool())
		{
			int stageNumber = BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_stageNumber;
			// The stage < 4 test keeps the index inside the four-element s_desiredSteps table;
			// stages 4 and up leave the step unchanged.
			if (stageNumber < 4 && BridafenGlobalVariables.s_globalVariables.TutorialStep < s_desiredSteps[stageNumber])
			{
				BridafenGlobalVariables.s_globalVariables.TutorialStep = (byte)s_desiredSteps[stageNumber];
			}
		}
	}

	public void GameStarted()
	{
		// For steps 0 to 2, a set easy-win flag on that step's tutorial map spot advances the step
		// and shows the next step's first entry instead. Each win branch shows the id that the
		// next case shows by default (35, 70, 700). Step 21 and steps with no case show nothing
		// here.
		switch (BridafenGlobalVariables.s_globalVariables.TutorialStep)
		{
		case 0:
			if (BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot0.m_winEasyFlag.GetBool())
			{
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 1;
				// Example: step 0 with map spot 0 already won becomes step 1 and shows entry 35,
				// the same entry a fresh start at step 1 would show.
				ShowTutorial(35);
			}
			else
			{
				ShowTutorial(0);
			}
			BridafenGameBoard.s_gameBoard.LoadTutorialHeroes();
			break;
		case 1:
			if (BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot1.m_winEasyFlag.GetBool())
			{
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 2;
				ShowTutorial(70);
			}
			else
			{
				ShowTutorial(35);
			}
			BridafenGameBoard.s_gameBoard.LoadTutorialHeroes();
			break;
		case 2:
			if (BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_tutorialMapSpot2.m_winEasyFlag.GetBool())
			{
				BridafenGlobalVariables.s_globalVariables.TutorialStep = 3;
				ShowTutorial(700);
			}
			else
			{
				// Unlike steps 0 and 1, tutorial heroes are loaded here only on the not-yet-won
				// path.
				ShowTutorial(70);
				BridafenGameBoard.s_gameBoard.LoadTutorialHeroes();
			}
			break;
		case 3:
			ShowTutorial(700);
			break;
		case 4:
			ShowTutorial(116);
			break;
		case 5:
			// At 10 or more summoning currency entry 144 is shown, below that entry 150; for
			// example 9 gives 150.
			if (BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_summoningCurrency >= 10)
			{
				ShowTutorial(144);
			}
			else
			{
				ShowTutorial(150);
			}
			break;
		case 10:
			ShowTutorial(301);
			break;
		case 11:
			ShowTutorial(301);
			break;
		case 20:
			// Announcements are turned off before entry 800 starts, as
			// UserForcedBackToTownAfterMission also does when it sets step 20.
			BridafenGameFlow.Singleton.m_allowAnnouncement = false;
			ShowTutorial(800);
			break;
		case 21:
			break;
		}
		// Runs after the switch whatever case was taken, so a step above 20 with the evolution
		// tutorial flag set flags achievement 68 each time this method runs.
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep > 20 && BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.GetBool())
		{
			BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(68);
		}
	}

	/// <summary>
	/// Copies the data fields onto a new runtime entry. Map panning is always off, and the single
	/// m_nextEntryToQueue id, if non-zero, becomes an index into m_tutorialEntries.
	/// </summary>
	public static TutorialEntry CreateEntryFromData(TutorialEntryData entryData)
	{
		TutorialEntry tutorialEntry = new TutorialEntry();
		tutorialEntry.m_id = entryData.m_entryId;
		tutorialEntry.m_promptState = entryData.m_type;
		tutorialEntry.m_anchorAlignment = (UIAnchor.Side)entryData.m_wizardAndSpeechAnchor;
		tutorialEntry.m_panMap = false;
		tutorialEntry.m_pointerPos = entryData.m_pointerOffsets;
		tutorialEntry.m_pointerAngle = entryData.m_pointerAngle;
		tutorialEntry.m_showInstructions = entryData.m_showInstructions;
		tutorialEntry.m_instructionsAnchorAlignment = (UIAnchor.Side)entryData.m_instructionsAnchor;
		tutorialEntry.m_instructionsAnchorPixelOffsets = entryData.m_instructionsBubbleOffsets;
		tutorialEntry.m_canStartQuestFlag = entryData.m_canStartQuestFlag;
		tutorialEntry.m_startWhenTrue = entryData.m_startWhenTrue;
		tutorialEntry.m_onEndQuestFlag = entryData.m_onEndQuestFlag;
		tutorialEntry.m_setToTrue = entryData.m_setToTrue;
		// An id of 0 means no successor. The target is resolved through the live manager's list,
		// so Singleton() must be non-null and the target entry must already be in
		// m_tutorialEntries; if it is not found, an error is logged and no link is added.
		if (entryData.m_nextEntryToQueue != 0)
		{
			int entryIndex = Singleton().FindEntry(entryData.m_nextEntryToQueue);
			if (entryIndex != -1)
			{
				tutorialEntry.m_nextEntriesToQueue.Add(entryIndex);
			}
			else
			{
				Debug.LogError("A tutorial entry pointed at a next entry that is not part of the entries list.");
			}
		}
		tutorialEntry.m_waitBeforeCall = entryData.m_waitBeforeCall;
		tutorialEntry.m_waitRemoveCall = entryData.m_waitRemoveCall;
		tutorialEntry.m_isValidCall = entryData.m_isValidCall;
		tutorialEntry.m_waitBeforeInput = entryData.m_waitBeforeInput;
		tutorialEntry.m_waitRemoveInput = entryData.m_waitRemoveInput;
		tutorialEntry.m_passInputThrough = entryData.m_passInputThrough;
		tutorialEntry.m_enforceInput = entryData.m_enforceInput;
		return tutorialEntry;
	}

	public void AddEntry(TutorialEntry entry)
	{
		m_tutorialEntries.Add(entry);
	}

	/// <summary>
	/// Removing an entry shifts the positions stored in m_activeEntryIndices and in every
	/// m_nextEntriesToQueue.
	/// </summary>
	public void RemoveEntry(TutorialEntry entry)
	{
		m_tutorialEntries.Remove(entry);
	}

	/// <summary>
	/// Returns true when the entry is now a receiver for input. An existing interceptor is reused
	/// and only gains the receiver. A new one is kept only if InterceptInput succeeds; otherwise
	/// nothing is stored and false is returned. Entries with m_enforceInput pull the interceptor
	/// under the tutorial window.
	/// </summary>
	public bool AddInputInterceptor(TutorialEntryData.InterceptedInput input, TutorialEntry entry)
	{
		bool result = false;
		if (m_interceptedInputs.ContainsKey(input))
		{
			m_interceptedInputs[input].m_receivers.Add(entry);
			if (entry.m_enforceInput)
			{
				m_interceptedInputs[input].ParentToTutorialWindow();
			}
			result = true;
		}
		else
		{
			InputInterceptor inputInterceptor = new InputInterceptor();
			if (inputInterceptor.InterceptInput(input))
			{
				inputInterceptor.m_receivers.Add(entry);
				if (entry.m_enforceInput)
				{
					inputInterceptor.ParentToTutorialWindow();
				}
				m_interceptedInputs.Add(input, inputInterceptor);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Undoes AddInputInterceptor for one receiver; an input with no interceptor is ignored.
	/// </summary>
	public void RemoveInputInterceptor(TutorialEntryData.InterceptedInput input, TutorialEntry entry)
	{
		if (m_interceptedInputs.ContainsKey(input))
		{
			InputInterceptor inputInterceptor = m_interceptedInputs[input];
			inputInterceptor.m_receivers.Remove(entry);
			// The interceptor goes back to its original parent only when no remaining receiver
			// still enforces input. Example: with receivers A (enforcing) and B (not), removing A
			// restores the parent but keeps intercepting for B. Removing B afterwards restores the
			// input and drops the dictionary entry.
			if (inputInterceptor.m_pulledForward)
			{
				bool anyEnforcesInput = false;
				for (int i = 0; i < inputInterceptor.m_receivers.Count; i++)
				{
					if (inputInterceptor.m_receivers[i].m_enforceInput)
					{
						anyEnforcesInput = true;
						break;
					}
				}
				if (!anyEnforcesInput)
				{
					inputInterceptor.RestoreOriginalParent();
				}
			}
			if (inputInterceptor.m_receivers.Count == 0)
			{
				inputInterceptor.RestoreInput();
				m_interceptedInputs.Remove(input);
			}
		}
	}

	/// <summary>
	/// Linear search by id that returns the position of the first match, or logs an error and
	/// returns -1; both callers here check for -1 before indexing.
	/// </summary>
	public int FindEntry(int id)
	{
		for (int i = 0; i < m_tutorialEntries.Count; i++)
		{
			if (m_tutorialEntries[i].m_id == id)
			{
				return i;
			}
		}
		Debug.LogError("Requested tutorial entry not found - ID: " + id);
		return -1;
	}

	/// <summary>
	/// Static wrapper that does nothing while no manager exists; Unity's overloaded null test also
	/// treats a destroyed manager as missing.
	/// </summary>
	public static void ShowTutorial(int id)
	{
		if (!(s_tutorialManager == null))
		{
			s_tutorialManager._ShowTutorial(id);
		}
	}

	public static void ShowDelayedTutorial(int id)
	{
		if (!(s_tutorialManager == null))
		{
			s_tutorialManager._ShowDelayedTutorial(id);
		}
	}

	private void _ShowDelayedTutorial(int id)
	{
		StartCoroutine(CR_StartDelayedTutorial(id));
	}

	/// <summary>
	/// Each yield return null waits one frame, so the entry is looked up and started two frames
	/// after the request.
	/// </summary>
	private IEnumerator CR_StartDelayedTutorial(int id)
	{
		yield return null;
		yield return null;
		_ShowTutorial(id);
	}

	/// <summary>
	/// Starts entry id if it exists and its gate allows it: either there is no m_canStartQuestFlag,
	/// or that flag's value equals m_startWhenTrue. A gated-out entry is skipped with no log. Reset
	/// runs before the index is appended, and the index is appended even if it is already active.
	/// </summary>
	private void _ShowTutorial(int id)
	{
		int entryIndex = FindEntry(id);
		if (entryIndex == -1)
		{
			return;
		}
		TutorialEntry tutorialEntry = m_tutorialEntries[entryIndex];
		if (!(tutorialEntry.m_canStartQuestFlag != null) || tutorialEntry.m_canStartQuestFlag.GetBool() == tutorialEntry.m_startWhenTrue)
		{
			tutorialEntry.Reset();
			m_activeEntryIndices.Add(entryIndex);
			// Entry 255 also tears down the tutorial presentation right away. The window aborts,
			// board input and UI unpause are restored, the tutorial camp and spot are cleared, and
			// zooming is re-enabled.
			if (id == 255)
			{
				TutorialWindow.s_tutorialWindow.Abort();
				BridafenGameBoard.s_gameBoard.EnableInput(true);
				BridafenGameBoard.s_gameBoard.UiPause = false;
				Camp.s_tutorialActivatedCamp = null;
				BridafenGameBoard.s_tutoSpot = null;
				LockScreen(locked: false);
			}
		}
	}

	private void Update()
	{
		// Once initialized, each frame ticks every active entry and handles those that report
		// kDead.
		if (m_initialized)
		{
			// Dead indices are gathered first and removed afterwards, so m_activeEntryIndices is
			// not changed while it is being iterated.
			List<int> list = new List<int>();
			m_timeIdle += TickManager.deltaTime;
			for (int i = 0; i < m_activeEntryIndices.Count; i++)
			{
				TutorialEntry tutorialEntry = m_tutorialEntries[m_activeEntryIndices[i]];
				if (tutorialEntry.Update() == TutorialState.kDead)
				{
					list.Add(m_activeEntryIndices[i]);
				}
			}
			if (list.Count <= 0)
			{
				return;
			}
			for (int j = 0; j < list.Count; j++)
			{
				// A successor of the finished entry is queued if it has no validity check or its
				// check passes; a successor that is already active is reset but not added twice.
				m_activeEntryIndices.Remove(list[j]);
				TutorialEntry tutorialEntry2 = m_tutorialEntries[list[j]];
				for (int k = 0; k < tutorialEntry2.m_nextEntriesToQueue.Count; k++)
				{
					TutorialEntry tutorialEntry3 = m_tutorialEntries[tutorialEntry2.m_nextEntriesToQueue[k]];
					if (tutorialEntry3.m_isValidCall == TutorialEntryData.BoolUtilMethod.kNone || tutorialEntry3.CallBoolUtilMethod(tutorialEntry3.m_isValidCall))
					{
						int nextIndex = tutorialEntry2.m_nextEntriesToQueue[k];
						TutorialEntry tutorialEntry4 = m_tutorialEntries[nextIndex];
						tutorialEntry4.Reset();
						if (!m_activeEntryIndices.Contains(nextIndex))
						{
							m_activeEntryIndices.Add(nextIndex);
						}
						continue;
					}
					// An invalid successor is skipped and its own valid descendants are queued
					// instead. All of them are reset, and those already active are dropped from
					// the list before it is appended.
					List<int> nextValidEntryIndicesToQueue = GetNextValidEntryIndicesToQueue(tutorialEntry3);
					for (int l = 0; l < nextValidEntryIndicesToQueue.Count; l++)
					{
						TutorialEntry tutorialEntry5 = m_tutorialEntries[nextValidEntryIndicesToQueue[l]];
						tutorialEntry5.Reset();
						if (m_activeEntryIndices.Contains(nextValidEntryIndicesToQueue[l]))
						{
							// RemoveAt with l-- keeps the loop on the element that slid into slot
							// l.
							nextValidEntryIndicesToQueue.RemoveAt(l);
							l--;
						}
					}
					m_activeEntryIndices.AddRange(nextValidEntryIndicesToQueue);
				}
			}
			return;
		}
		// While not yet initialized, the manager waits until the tutorial window exists and the
		// game board reports kLoadedAndReady and is active in the hierarchy.
		CommonUI commonUI = CWindowManager.Singleton.GetWindow("CommonUI") as CommonUI;
		BridafenGameBoard bridafenGameBoard = CWindowManager.Singleton.GetWindow("GameBoard") as BridafenGameBoard;
		BridafenGameboardUi bridafenGameboardUi = BridafenGameboardUi.Singleton();
		if (m_initialized || !(TutorialWindow.s_tutorialWindow != null))
		{
			return;
		}
		if ((bridafenGameBoard != null || bridafenGameboardUi != null) && bridafenGameBoard != null && bridafenGameBoard.m_gamePortionStatus == GamePortionStatus.kLoadedAndReady && bridafenGameBoard.gameObject.activeInHierarchy)
		{
			UIPanel component = TutorialWindow.s_tutorialWindow.gameObject.GetComponent<UIPanel>();
			if (component != null)
			{
				// Raises the tutorial panel's depth by 800 on the frame initialization completes,
				// placing it above lower-depth panels. Logout clears m_initialized, so the next
				// initialization adds another 800.
				component.depth += 800;
			}
			m_initialized = true;
		}
	}

	/// <summary>
	/// Walks successors depth first: a valid one is taken, and an invalid one is replaced by its
	/// own valid successors. Example: invalid B linking to C (valid) and D (invalid, linking to
	/// valid E) gives [C, E]. A loop made only of invalid entries would recurse without end, so
	/// successor chains must reach valid entries or dead ends.
	/// </summary>
	private List<int> GetNextValidEntryIndicesToQueue(TutorialEntry invalidEntry)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < invalidEntry.m_nextEntriesToQueue.Count; i++)
		{
			TutorialEntry tutorialEntry = m_tutorialEntries[invalidEntry.m_nextEntriesToQueue[i]];
			if (tutorialEntry.m_isValidCall == TutorialEntryData.BoolUtilMethod.kNone || tutorialEntry.CallBoolUtilMethod(tutorialEntry.m_isValidCall))
			{
				list.Add(invalidEntry.m_nextEntriesToQueue[i]);
			}
			else
			{
				list.AddRange(GetNextValidEntryIndicesToQueue(tutorialEntry));
			}
		}
		return list;
	}

	/// <summary>
	/// Passing true disables both pinch and tap zoom; passing false enables them.
	/// </summary>
	public void LockScreen(bool locked)
	{
		PinchZoom.s_pinchZoom.Enable(!locked);
		TapZoom.s_tapZoom.Enable(!locked);
	}

	/// <summary>
	/// Reports the string under the fixed "TutorialData" event and "Events" attribute, through the
	/// analytics object taken from global variables in Awake.
	/// </summary>
	public void TagTutorialEvent(string tutEvent)
	{
		m_idolytics.tagEventWithAttributes("TutorialData", "Events", tutEvent);
	}

	public static void LevelComplete(bool won)
	{
		if (s_tutorialManager != null)
		{
			s_tutorialManager._LevelComplete(won);
		}
	}

	public void _LevelComplete(bool won)
	{
	}

	/// <summary>
	/// Uses &amp;= rather than &amp;&amp; so every receiver's callback runs even after one refuses;
	/// the original action fires only if all accept.
	/// </summary>
	private void RouteInputThroughInterceptor(InputInterceptor interceptor)
	{
		bool allAccept = true;
		for (int i = 0; i < interceptor.m_receivers.Count; i++)
		{
			TutorialEntry tutorialEntry = interceptor.m_receivers[i];
			allAccept &= tutorialEntry.ProcessInputCallback();
		}
		if (allAccept)
		{
			interceptor.TriggerOriginalInput();
		}
	}

	/// <summary>
	/// Each ...Clicked handler below forwards to the shared interceptor for its input when one is
	/// registered; with none registered, the call does nothing here.
	/// </summary>
	public void SelectedHeroClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSelectedHero))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSelectedHero]);
		}
	}

	public void NextWaveButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kNextWaveButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kNextWaveButton]);
		}
	}

	/// <summary>
	/// Beyond routing, this always clears the last-fight result flags, advances TutorialStep by one
	/// and reloads tutorial heroes, whether or not an interceptor exists.
	/// </summary>
	public void ContinueToNextBattleClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kContinueToNextFight))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kContinueToNextFight]);
		}
		BridafenGameboardUi.Singleton().m_wonLastFight = false;
		BridafenGameboardUi.Singleton().m_wonPreviously = false;
		BridafenGameboardUi.Singleton().m_flawlessPreviously = false;
		BridafenGlobalVariables.s_globalVariables.TutorialStep++;
		BridafenGameBoard.s_gameBoard.LoadTutorialHeroes();
		// Reaching step 3 this way sets the social camp to level 1 and removes every camped hero.
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep == 3)
		{
			BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kSocialCamp, 1);
			foreach (CActiveHeroItem campedHero in BridafenGlobalVariables.s_globalVariables.Player.m_campedHeroes)
			{
				campedHero.RemoveHero();
			}
		}
	}

	public void CollectorClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kCollectorClicked))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kCollectorClicked]);
		}
	}

	public void MapButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kMapButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kMapButton]);
		}
	}

	public void NextBattleButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kNextBattleButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kNextBattleButton]);
		}
	}

	public void ResultsContinueButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kResultsContinueButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kResultsContinueButton]);
		}
	}

	public void AwardsContinueButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kAwardsContinueButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kAwardsContinueButton]);
		}
	}

	public void EasyBattleButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kEasyBattleButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kEasyBattleButton]);
		}
	}

	public void DuplicateCampedKnightClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kDuplicateCampedKnight))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kDuplicateCampedKnight]);
		}
	}

	public void DuplicateCampedArcherClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kDuplicateCampedArcher))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kDuplicateCampedArcher]);
		}
	}

	public void BarracksColliderClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kBarracksCollider))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kBarracksCollider]);
		}
	}

	public void SummoningColliderClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSummoningCollider))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSummoningCollider]);
		}
	}

	public void GachaColliderClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kGachaCollider))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kGachaCollider]);
		}
	}

	public void EmpowerOffenseButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kEmpowerOffenseButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kEmpowerOffenseButton]);
		}
	}

	public void SupportCampClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSupportCamp))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSupportCamp]);
		}
	}

	public void SupporteeCampClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSupporteeCamp))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSupporteeCamp]);
		}
	}

	public void TargetSupporteeButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kTargetSupporteeButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kTargetSupporteeButton]);
		}
	}

	public void PlaceHealerButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kPlaceHealerButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kPlaceHealerButton]);
		}
	}

	public void ConfirmPlaceHealerButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kConfirmPlaceHealerButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kConfirmPlaceHealerButton]);
		}
	}

	public void FirstFilledCampDuringCombatClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kFirstFilledCampDuringCombat))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kFirstFilledCampDuringCombat]);
		}
	}

	public void UpgradeIncreasedButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kUpgradeIncreasedButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kUpgradeIncreasedButton]);
		}
	}

	/// <summary>
	/// If the hero modification window is open, it is closed, all active entries are force-closed
	/// and entry 801 starts; with no such window nothing changes.
	/// </summary>
	public void AllowBackFromUpgrade()
	{
		DescriptionWindow descriptionWindow = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
		if (descriptionWindow != null)
		{
			descriptionWindow.CloseWindow();
			Singleton().ClearCurrentTutorialEntries();
			ShowTutorial(801);
		}
	}

	/// <summary>
	/// Same pattern for the fusion window, closed through CloseWindowTutorial, after which entry
	/// 802 starts.
	/// </summary>
	public void AllowBackFromFuse()
	{
		FusionWindow fusionWindow = CWindowManager.Singleton.GetWindow("FusionWindow") as FusionWindow;
		if (fusionWindow != null)
		{
			fusionWindow.CloseWindowTutorial();
			Singleton().ClearCurrentTutorialEntries();
			ShowTutorial(802);
		}
	}

	public void GoToUpgradesButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kGoToUpgradesButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kGoToUpgradesButton]);
		}
	}

	public void UpgradeConfirmedButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kUpgradeConfirmedButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kUpgradeConfirmedButton]);
		}
	}

	public void UncampButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kUncampButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kUncampButton]);
		}
	}

	public void CampButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kCampButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kCampButton]);
		}
	}

	public void ExitUpgradesPageButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kExitUpgradesPageButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kExitUpgradesPageButton]);
		}
	}

	public void BarbarianCardButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kBarbarianCardButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kBarbarianCardButton]);
		}
	}

	public void SocialHeroCardButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSocialHeroCardButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSocialHeroCardButton]);
		}
	}

	public void ExitCharacterInfoButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kExitCharacterInfoButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kExitCharacterInfoButton]);
		}
	}

	public void EvolveButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kEvolveButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kEvolveButton]);
		}
	}

	public void SelectHeroForEvolutionButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kSelectHeroForEvolutionButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kSelectHeroForEvolutionButton]);
		}
	}

	public void ExitBarracksButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kExitBarracksButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kExitBarracksButton]);
		}
	}

	public void ExitSummoningButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kExitSummoningButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kExitSummoningButton]);
		}
	}

	public void PvPButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kPvPCollider))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kPvPCollider]);
		}
	}

	public void PvPFindMatchButtonClicked()
	{
		if (m_interceptedInputs.ContainsKey(TutorialEntryData.InterceptedInput.kPvPFindMatchButton))
		{
			RouteInputThroughInterceptor(m_interceptedInputs[TutorialEntryData.InterceptedInput.kPvPFindMatchButton]);
		}
	}

	/// <summary>
	/// Restarts the current step's battle entries after closing all active ones. Step 0 starts two
	/// entries, 10 and 15, and steps above 4 start none.
	/// </summary>
	public void ResetBattle()
	{
		ClearCurrentTutorialEntries();
		switch (BridafenGlobalVariables.s_globalVariables.TutorialStep)
		{
		case 0:
			ShowTutorial(10);
			ShowTutorial(15);
			break;
		case 1:
			ShowTutorial(35);
			break;
		case 2:
			ShowTutorial(70);
			break;
		case 3:
			ShowTutorial(700);
			break;
		case 4:
			ShowTutorial(132);
			break;
		}
	}

	public void ClearCurrentTutorialEntries()
	{
		// ForceClose runs on every active entry before the list is emptied in one go.
		for (int i = 0; i < m_activeEntryIndices.Count; i++)
		{
			m_tutorialEntries[m_activeEntryIndices[i]].ForceClose();
		}
		m_activeEntryIndices.Clear();
	}

	/// <summary>
	/// Closes every active entry whose id is mid; i-- rechecks the slot after RemoveAt, so repeated
	/// indices for the same entry are all removed.
	/// </summary>
	public void ClearTutorialEntry(int mid)
	{
		for (int i = 0; i < m_activeEntryIndices.Count; i++)
		{
			if (m_tutorialEntries[m_activeEntryIndices[i]].m_id == mid)
			{
				m_tutorialEntries[m_activeEntryIndices[i]].ForceClose();
				m_activeEntryIndices.RemoveAt(i--);
			}
		}
	}

	/// <summary>
	/// Ends the tutorial for good: TutorialStep 255 marks it done, so a second call returns at
	/// once.
	/// </summary>
	public void Shutdown()
	{
		if (BridafenGlobalVariables.s_globalVariables.TutorialStep >= byte.MaxValue)
		{
			return;
		}
		DebugConsole.LogError("Shutting down the tutorial");
		if (BridafenGameboardUi.Singleton() != null)
		{
			BridafenGameboardUi.Singleton().EnableInput(true);
		}
		if (BridafenGameBoard.s_gameBoard != null)
		{
			BridafenGameBoard.s_gameBoard.EnableInput(true);
		}
		if (TickManager.s_tickManager != null)
		{
			BridafenGameBoard.s_gameBoard.UiPause = false;
		}
		// Every listed building gets level 1, and each completion or unlock flag is saved right
		// after it is set.
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kBarracks, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kSocialCamp, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kRecruiter, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kEventTower, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kCastle, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kSilo, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kStore, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kAchievements, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kCollection, 1);
		BridafenGlobalVariables.s_globalVariables.SetBuildingLevel(Building.BuildingType.kNews, 1);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_sellMenuUnlockedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_sellMenuUnlockedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_supportTutorialCompletedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_supportTutorialCompletedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_empoweringTutorialCompletedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_empoweringTutorialCompletedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionUnlockedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_deadHeroTutorialCompletedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_deadHeroTutorialCompletedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.SetBool(v: true);
		BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.SaveData();
		BridafenGlobalVariables.s_globalVariables.UnlockAllCampSpots();
		// Entries are closed before the step becomes 255 and the component is destroyed.
		ClearCurrentTutorialEntries();
		BridafenGlobalVariables.s_globalVariables.TutorialEvoDone = true;
		BridafenGlobalVariables.s_globalVariables.TutorialStep = byte.MaxValue;
		BridafenGlobalVariables.s_globalVariables.m_inTutorial = false;
		// Destroy removes only this component, and Unity defers that to the end of the frame;
		// clearing s_tutorialManager turns the static wrappers into no-ops at once.
		UnityEngine.Object.Destroy(this);
		s_tutorialManager = null;
	}

	/// <summary>
	/// Drops Update back to its waiting state and restores input, unpause and zoom. Unlike
	/// Shutdown, it keeps the step and flags, and the instance stays registered.
	/// </summary>
	public void Logout()
	{
		m_initialized = false;
		BridafenGameboardUi.Singleton().EnableInput(true);
		BridafenGameBoard.s_gameBoard.EnableInput(true);
		BridafenGameBoard.s_gameBoard.UiPause = false;
		LockScreen(locked: false);
		ClearCurrentTutorialEntries();
	}

	/// <summary>
	/// Picks a recovery entry by the stage the player left. Stage 4 with step at most 10 sets step
	/// 10 and shows 301. Stage 5 always shows 400. Stage 7 with step at most 21 sets step 20 and
	/// shows 800. Other stages, or no current spot, change nothing.
	/// </summary>
	public void UserForcedBackToTownAfterMission()
	{
		if (BridafenGameBoard.s_gameBoard.m_currentMapSpot != null)
		{
			switch (BridafenGameBoard.s_gameBoard.m_currentMapSpot.m_stageNumber)
			{
			case 4:
				if (BridafenGlobalVariables.s_globalVariables.TutorialStep <= 10)
				{
					BridafenGlobalVariables.s_globalVariables.TutorialStep = 10;
					ShowTutorial(301);
				}
				break;
			case 5:
				ShowTutorial(400);
				break;
			case 7:
				if (BridafenGlobalVariables.s_globalVariables.TutorialStep <= 21)
				{
					BridafenGameFlow.Singleton.m_allowAnnouncement = false;
					// A step of 21 is lowered to 20 here, matching GameStarted's case 20, which
					// also shows 800.
					BridafenGlobalVariables.s_globalVariables.TutorialStep = 20;
					ShowTutorial(800);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Has no yield return, so when started as a coroutine its whole body runs in the first step. A
	/// call that finds the flag already set clears it and returns without checking; otherwise work
	/// happens only on the world map.
	/// </summary>
	public IEnumerator CR_HandleDynamicallyTriggeredTutorialEntries()
	{
		if (Singleton().m_runningDynamicEntryRoutine)
		{
			m_runningDynamicEntryRoutine = false;
			yield break;
		}
		m_runningDynamicEntryRoutine = true;
		if (BridafenGameBoard.s_gameBoard.m_gamePortion != GamePortion.kOnWorldMap)
		{
			m_runningDynamicEntryRoutine = false;
			yield break;
		}
		// Evolution entry 910 needs all of these: the evolution flag not yet set, step 21 or more,
		// at least 3500 blue cubes, the named easy win flag, and some hero with m_evolvable.
		if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.GetBool() && BridafenGlobalVariables.s_globalVariables.TutorialStep >= 21 && BridafenGlobalVariables.s_globalVariables.Player.GetCurrency(eCurrencyType.kBlueCubes) >= 3500 && BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_10_Easy").GetBool() && BridafenGlobalVariables.s_globalVariables.Player.m_heroes.Exists((CHeroItem a) => a.m_evolvable))
		{
			BridafenGameFlow.Singleton.m_allowAnnouncement = false;
			ShowTutorial(910);
		}
		// PvP entry 1010 needs the PvP flag unset, step 22 or more, the evolution flag set and the
		// named win flag. PvP is switched live first, and the entry starts only if IsPVPRunning
		// then reports true.
		if (!BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_pvpTutorialCompletedFlag.GetBool() && BridafenGlobalVariables.s_globalVariables.TutorialStep >= 22 && BridafenGlobalVariables.s_globalVariables.m_globalPtrData.m_evolutionTutorialCompletedFlag.GetBool() && BridafenGlobalVariables.s_globalVariables.m_globalPtrData.GetQuestFlag("WinFlag_00_11_Easy").GetBool())
		{
			CommonUI.s_commonUI.SetPvPLive();
			if (CommonUI.s_commonUI.IsPVPRunning())
			{
				BridafenGameBoard.s_gameBoard.inPvPTutorial = true;
				ShowTutorial(1010);
			}
		}
		// Cleared on every path that reaches the end of the routine.
		m_runningDynamicEntryRoutine = false;
	}
}
