/*
 * Editable data for one tutorial step. It sets how the prompt is shown (type, anchors, offsets,
 * pointer angle), an optional map pan, which entry to queue next, and quest flags to check before
 * starting and to set at the end. BoolUtilMethod and InterceptedInput fields pick the conditions
 * and inputs used for waiting, removal and validity. The class holds data only.
 */
namespace RalveZo
{
	public class TutorialEntryData : DataEditor.EditableDataObject
	{
		public enum PromptState
		{
			kMsg,
			kButton,
			kArrow,
			kFinger,
			kMsgTapToclose,
		}

		/// <summary>
		/// Nine anchor positions: the four corners, the four edge midpoints and the centre.
		/// </summary>
		public enum NGUIAnchorEnum
		{
			kBottomLeft,
			kLeft,
			kTopLeft,
			kTop,
			kTopRight,
			kRight,
			kBottomRight,
			kBottom,
			kCenter,
		}
		
		public enum PauseState
		{
			kUnPaused,
			kAll,
			kAllButAnims,
		}

		public enum PanState
		{
			kLocked,
			kEnabled,
		}

		/// <summary>
		/// Each value names a condition, chosen by m_waitBeforeCall, m_waitRemoveCall and
		/// m_isValidCall. kNone is value 0, so an unset field reads as kNone.
		/// </summary>
		public enum BoolUtilMethod
		{
			kNone,
			kAnyHeroesHaveBeenPlaced,
			kAnyHeroesHaveBeenPlacedOrUnselected,
			kAnyHeroesHaveBeenSelected,
			kAnyHeroesHaveBeenSelectedOrUnselected,
			kNoHeroesHaveBeenPlaced,
			kMaxHeroesHaveBeenPlaced,
			kMaxHeroesHaveBeenPlaced2,
			kShouldPromptPlayerToPlaceSecondHero,
			kHeroesPlacedIdle,
			kAwardWindowOpened,
			kAwardWindowClosed,
			kAwardWindowClosedOutOfBattle,
			kResultsAndAwardWindowClosed,
			kHaveNoHeroesBeenPlacedForTooLong,
			kBattleHasntStarted,
			kCollectorFull,
			kRedCollectorFilled,
			kCollectorFullAndIdle,
			kBattleStillInProgress,
			kWaitingForNextWave,
			kGameIsInBattlePortion,
			kQubeAboutToVanish,
			kVanishingQubeCollected,
			kEndBattleUiIsOpen,
			kSecondHeroHasBeenPlaced,
			kSecondHeroHasBeenPlacedOrUnselected,
			kBattleHasLoaded,
			kHeroAwardWindowOpened,
			kQubeAwardWindowOpened,
			kResultsWindowOpened,
			kVictoryScreenShowing,
			kSummoningCubesShowing,
			kDefeatScreenShowing,
			kEndBattleUiIsClosed,
			kRetryBattleUiIsClosed,
			kBattleStillInProgressAndSecondHeroNotPlaced,
			kShortcutBlocked,
			kGameIsInTownPortion,
			kGameIsInTownIdle,
			kGameIsInWorldMapPortion,
			kViewingCharacterInfoScreen,
			kHeroUncamped,
			kHeroCamped,
			kViewingInventoryScreen,
			kNotViewingInventoryScreen,
			kViewingEvolutionSelectScreen,
			kNotViewingEvolutionSelectScreen,
			kViewingEvolutionScreen,
			kNotViewingEvolutionScreen,
			kViewingEmpoweringMenu,
			kViewingCharacterSelectMenu,
			kSummoningShowing,
			kSummoningShowing2,
			kGachaSucceeded,
			kLevel3Won,
			kViewingPvPWindow,
			kWaitingForWaveStartAndHeroesPlaced,
			kViewingMinionWaveSelection,
			kMinionPlaced,
			kViewingMinionWaveSelectionAndMinionNotYetPlaced,
			kViewingMinionWaveSelectionDuringSecondWave,
			kViewingMinionWaveSelectionAndAllMinionsSet,
		}

		/// <summary>
		/// kNone is value 0, so an unset m_waitBeforeInput or m_waitRemoveInput reads as kNone.
		/// </summary>
		public enum InterceptedInput
		{
			kNone,
			kNextWaveButton,
			kSelectedHero,
			kContinueToNextFight,
			kResultsContinueButton,
			kAwardsContinueButton,
			kCollectorClicked,
			kMapButton,
			kNextBattleButton,
			kEasyBattleButton,
			kDuplicateCampedKnight,
			kUncampButton,
			kEmptyCampButton,
			kBarbarianCardButton,
			kSocialHeroCardButton,
			kCampButton,
			kExitBarracksButton,
			kGoToUpgradesButton,
			kUpgradeIncreasedButton,
			kUpgradeConfirmedButton,
			kExitUpgradesPageButton,
			kExitCharacterInfoButton,
			kEvolveButton,
			kSelectHeroForEvolutionButton,
			kDuplicateCampedArcher,
			kBarracksCollider,
			kFirstFilledCampDuringCombat,
			kEmpowerOffenseButton,
			kSupportCamp,
			kPlaceHealerButton,
			kConfirmPlaceHealerButton,
			kSupporteeCamp,
			kTargetSupporteeButton,
			kSummoningCollider,
			kGachaCollider,
			kExitSummoningButton,
			kPvPCollider,
			kPvPFindMatchButton,
		}

		public int m_entryId;
		
		/// <summary>
		/// Defaults to kMsg, the enum's zero value.
		/// </summary>
		public PromptState m_type;
		
		// Applicable to all types
		public bool m_facingLeft;
		public NGUIAnchorEnum m_wizardAndSpeechAnchor; // bubble tail on kMsg and hand placement on kButton or kArrow or kFinger
		public UnityEngine.Vector2 m_pointerOffsets; // applicable to kButton or kArrow or kFinger
		public float m_pointerAngle;
		
		// Applicable to kMsg or kMsgTapToclose
		public bool m_showInstructions;
		public NGUIAnchorEnum m_instructionsAnchor;
		public UnityEngine.Vector2 m_instructionsBubbleOffsets;
		
		// Applicable to all
		public bool m_panMap;
		public UnityEngine.Vector2 m_panPosition;
		
		//only applicable to the last entry to the queue
		public int m_nextEntryToQueue;
		public EngineData.QuestFlagData m_canStartQuestFlag;
		public bool m_startWhenTrue;
		public EngineData.QuestFlagData m_onEndQuestFlag;
		public bool m_setToTrue;

		/// <summary>
		/// The wait-before, wait-remove and validity checks each pick their own condition, and can
		/// differ.
		/// </summary>
		public BoolUtilMethod m_waitBeforeCall;
		public BoolUtilMethod m_waitRemoveCall;
		public BoolUtilMethod m_isValidCall;

		public InterceptedInput m_waitBeforeInput;
		public InterceptedInput m_waitRemoveInput;
		public bool m_passInputThrough;
		public bool m_enforceInput;

		/// <summary>
		/// Fields keep their defaults: enums at their first value, bools false, numbers zero and
		/// references null.
		/// </summary>
		public TutorialEntryData()
		{
		}
	}
}
