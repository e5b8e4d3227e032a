using RalveZo;
using UnityEngine;
using System.Collections.Generic;

public class TutorialData
{
	/// <summary>
	/// Fills the whole tutorial table by appending to tutorialEntries. Links between entries are
	/// stored as positions in this list, not as m_id values. Each m_nextEntriesToQueue.Add call
	/// receives tutorialEntries.Count - 1, which is the index of the entry just appended.
	/// Inserting, removing or reordering any block shifts every later index, and that silently
	/// retargets links written both before and after it. The stored values are absolute positions,
	/// so any entries the caller already put in the list count too; the index figures in the
	/// comments below assume the list starts empty. Add is called directly on each new entry's
	/// m_nextEntriesToQueue, so TutorialEntry must come with that list already created.
	/// </summary>
	public static void CreateTutorialData( ref List<TutorialEntry> tutorialEntries )
	{
        // One variable is reused for every block. Each block assigns a new TutorialEntry before
        // setting any field, so nothing set for the previous entry carries over.
        TutorialEntry tutorialEntry;

        #region Introduction
        //talk to Siv
        tutorialEntry = new TutorialEntry();

        // m_id values are labels, not positions. They match the index only for the first three
        // entries. From here on the two diverge: m_id 10 is at index 3, and the numbers jump and
        // go out of order further down.
        tutorialEntry.m_id = 0;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;

        // m_id 0 heads the first chain and is never a link target. It sets no wait or validity
        // calls, so whatever TutorialEntry defaults to applies.
        tutorialEntries.Add(tutorialEntry);

        //ice island word bubble
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        // This pattern repeats throughout. Right after an Add, Count - 1 is the new entry's index
        // and Count - 2 is the entry added just before it. Here Count is 2, so index 0 (m_id 0)
        // gets link 1. The link must be written after this entry's Add and before the next Add;
        // otherwise both offsets are off by one.
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //PI HQ word bubble
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 2;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //click on verdane's carousel
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 10;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kHaveNoHeroesBeenPlacedForTooLong;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kViewingCharacterSelectMenu;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        // Vector2.up * 80 is (0, 80), so the instructions are offset 80 on the y axis only.
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * 80;
        // Vector2.one is (1, 1).
        tutorialEntry.m_pointerPos = Vector2.one;
        tutorialEntry.m_pointerAngle = 40;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //drag to put finger
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 11;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelectedOrUnselected;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Center;
        // Vector2.up * -120 is (0, -120). The same offset recurs on many later finger entries and
        // on m_id 35.
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        tutorialEntry.m_pointerPos = new Vector2( 1, -318 );
        tutorialEntry.m_pointerAngle = 115;
        tutorialEntry.m_showInstructions = true;
        // m_id 11, 12, 14 and 13 set m_leaveGamePaused. m_id 10 and the other finger entries in
        // this section leave it at its default.
        tutorialEntry.m_leaveGamePaused = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press Verdane again
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 12;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelected;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenPlacedOrUnselected;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Center;
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        tutorialEntry.m_pointerPos = new Vector2( 1, -318 );
        tutorialEntry.m_pointerAngle = 115;
        tutorialEntry.m_showInstructions = true;
        tutorialEntry.m_leaveGamePaused = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press Verdane
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 14;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelected;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenPlacedOrUnselected;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.Center;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Center;
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        // Compared with ids 11 and 12, this one negates the pointer x (-1 instead of 1), uses a
        // 220 angle and anchors at Center.
        tutorialEntry.m_pointerPos = new Vector2( -1, -318 );
        tutorialEntry.m_pointerAngle = 220;
        tutorialEntry.m_showInstructions = true;
        tutorialEntry.m_leaveGamePaused = true;

        // No link is written here, so m_id 12 at index 5 gets no outgoing link. No later link in
        // this method targets index 6, so m_id 14 has no link in either direction.
        tutorialEntries.Add(tutorialEntry);

        //tap play on report card
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 15;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_waitBeforeInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        // The first of the world-map finger entries here with m_leaveInputBlocked. The chain
        // continues to 121 and 122, which set m_enforceInput and m_passInputThrough only.
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kNoHeroesHaveBeenPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Left;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        // Skips back past ids 10, 11, 12 and 14. After the Add, Count is 8, so index 2 (m_id 2)
        // gets link 7 (m_id 15). m_id 2 now links to both index 3 (m_id 10) and index 7. Adding or
        // removing any block between them changes the offset this line needs.
        tutorialEntries[tutorialEntries.Count - 6].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue. - 6 back

        //drag Verdane again
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 20;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        // m_pointerPos is not set, so the pointer position is whatever TutorialEntry defaults to.
        // Ids 37, 38, 72, 132, 1025 and 1040 do the same.
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kMaxHeroesHaveBeenPlaced2;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleHasntStarted;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        // Count is 9, so index 4 (m_id 11) gets link 8 (m_id 20). m_id 11 therefore links to both
        // index 5 (m_id 12) and index 8.
        tutorialEntries[tutorialEntries.Count - 5].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue. - 5 back

        //click on verdane's carousel again
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 22;
        tutorialEntry.m_pointerAngle = 54;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kShouldPromptPlayerToPlaceSecondHero;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kViewingCharacterSelectMenu;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgressAndSecondHeroNotPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Left;
        tutorialEntry.m_pointerPos = new Vector2( 1, -318 );
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //drag the second character onto the field
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 23;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelectedOrUnselected;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgressAndSecondHeroNotPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Center;
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        tutorialEntry.m_pointerPos = new Vector2( 1, -318 );
        tutorialEntry.m_pointerAngle = 115;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press the second character
        tutorialEntry = new TutorialEntry();

        // m_id 13 sits at index 11, after ids 22 and 23. The chain follows list position, not
        // numeric m_id order, so sorting the list by m_id would retarget every link.
        tutorialEntry.m_id = 13;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAnyHeroesHaveBeenSelected;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kSecondHeroHasBeenPlacedOrUnselected;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgressAndSecondHeroNotPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Center;
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        tutorialEntry.m_pointerPos = new Vector2( 1, -318 );
        tutorialEntry.m_pointerAngle = 115;
        tutorialEntry.m_showInstructions = true;
        tutorialEntry.m_leaveGamePaused = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //report card, when the first battle has been completed
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 24;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kVictoryScreenShowing;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kResultsContinueButton;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        // Count is 13, so index 8 (m_id 20) gets link 12 (m_id 24). m_id 20 now links to index 9
        // (m_id 22) and index 12, while index 11 (m_id 13) is left with no outgoing link.
        tutorialEntries[tutorialEntries.Count - 5].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue body of the message - 5 back

        //story block, after the first battle has been completed
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 25;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kHeroAwardWindowOpened;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kAwardsContinueButton;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kEndBattleUiIsClosed;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //story block, after the second battle has been completed
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 30;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAwardWindowClosed;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kContinueToNextFight;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //finger pointing at the north button on the world map screen
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 35;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInBattlePortion;
        tutorialEntry.m_pointerPos = new Vector2( -77.86846f, -87.01588f ); //-88, -92 is added onto the position. This is added in place of the discrepancy.
        tutorialEntry.m_instructionsAnchorPixelOffsets = Vector2.up * -120;
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //finger pointing at the south button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 36;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_pointerPos = new Vector2( -103f, -46f ); //-88, -92 is added onto the position. This is added in place of the discrepancy.
        tutorialEntry.m_pointerAngle = 270;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //drag Verdane on the field
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 37;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kHeroesPlacedIdle;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleHasntStarted;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press start wave button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 38;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kWaitingForNextWave;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        // Count is 19, so index 16 (m_id 36) gets link 18 (m_id 38), alongside its existing link
        // to index 17 (m_id 37). Index 17 gets no outgoing link of its own.
        tutorialEntries[tutorialEntries.Count - 3].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //squbit arrow over the collector
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 40;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kCollectorFull;
        // Ids 40 and 50 share this pointer position, angle, prompt state, anchor and validity
        // call. They differ only in m_id and m_waitBeforeCall.
        tutorialEntry.m_pointerPos = new Vector2( -77.86845f, -75.24721f );
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        // Count is 20, so index 16 (m_id 36) gets a third link, to index 19 (m_id 40). Index 18
        // (m_id 38) gets no outgoing link.
        tutorialEntries[tutorialEntries.Count - 4].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //squbit arrow over the collector, idle state
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 50;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kCollectorFullAndIdle;
        tutorialEntry.m_pointerPos = new Vector2( -77.86845f, -75.24721f );
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //congratulations battle complete #1
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 60;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kQubeAwardWindowOpened;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kAwardsContinueButton;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press continue on award window
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 65;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAwardWindowClosed;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kContinueToNextFight;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //squbit arrow over the buddy collector
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 70;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInBattlePortion;
        tutorialEntry.m_pointerPos = new Vector2( 223f, 50f );
        tutorialEntry.m_pointerAngle = 90;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //squbit arrow over the buddy collector, idle state #1
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 71;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        // Same pointer position as m_id 70, but with a 140 angle instead of 90 and no
        // m_waitBeforeCall.
        tutorialEntry.m_pointerPos = new Vector2( 223f, 50f );
        tutorialEntry.m_pointerAngle = 140;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //drag verdane
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 72;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kHeroesPlacedIdle;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleHasntStarted;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //blocked shortcut...again
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 80;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_pointerPos = new Vector2( 162f, 116f );
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kShortcutBlocked;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;

        tutorialEntries.Add(tutorialEntry);
        // Count is 27, so index 24 (m_id 71) gets link 26 (m_id 80), alongside its link to index
        // 25 (m_id 72). Index 25 gets no outgoing link.
        tutorialEntries[tutorialEntries.Count - 3].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //report card, when the second battle has been completed
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 90;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kEndBattleUiIsOpen;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kContinueToNextFight;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //finger over the bruno locked hut on the world map
        tutorialEntry = new TutorialEntry();

        // m_id 700 lies at index 28, between ids 90 and 110. It is reached through the link from
        // index 27, not by its numeric value.
        tutorialEntry.m_id = 700;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_pointerPos = new Vector2( 110f, -200f );
        tutorialEntry.m_pointerAngle = 180;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Left;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //arrow over bruno locked hut
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 110;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_pointerPos = new Vector2( 110f, -250f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 220;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Left;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //press play on collectors card
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 116;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //pointer over the practice button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 120;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextBattleButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        // m_leaveInputBlocked is set here but not on m_id 121, which follows in the same chain.
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //pointer over the battle 1 button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 121;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kEasyBattleButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Center;
        tutorialEntry.m_pointerPos = new Vector2( -373f, -45 );
        tutorialEntry.m_pointerAngle = 310;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //poke attack
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 122;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerPos = new Vector2( -179f, -86f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 62;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kSocialHeroCardButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //tell the player to tap the collector
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 132;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kRedCollectorFilled;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //congratulations battle complete
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 134;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kSummoningCubesShowing;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kAwardsContinueButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kGameIsInBattlePortion;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //summon uncommon
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 144;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kLevel3Won;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kSummoningShowing;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kSummoningCollider;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_pointerPos = new Vector2( 220f, 80f );
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.BottomLeft;
        tutorialEntry.m_pointerAngle = 140;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //fake dialog
        tutorialEntry = new TutorialEntry();
        // Sets no m_promptState or m_anchorAlignment, so the TutorialEntry defaults apply. It is
        // one of the entries with m_showStory set to false while m_showInstructions is true; m_id
        // 149 is the other.
        tutorialEntry.m_id = 145;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kLevel3Won;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kSummoningShowing2;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kSummoningCollider;
        // This pointer position is far larger in magnitude than any other entry's. Keep it in step
        // with whatever expects it if the entry is reworked.
        tutorialEntry.m_pointerPos = new Vector2( -2700f, 2200f );
        tutorialEntry.m_showStory = false;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //summon tap
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 146;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerPos = new Vector2( 255f, 19f );
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Left;
        tutorialEntry.m_pointerAngle = 175;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kSummoningShowing;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kGachaSucceeded;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //post greater summon win
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 148;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        // Ids 148 and 150 are kButton entries with nothing but an anchor alignment set. Their wait
        // and remove behaviour is whatever TutorialEntry defaults to.
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //once selection window closed
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 149;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerPos = new Vector2( 29f, -46f ); //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 0;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.TopLeft;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kAwardWindowClosedOutOfBattle;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kExitSummoningButton;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_showInstructions = true;
        tutorialEntry.m_showStory = false;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //post summon win
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 150;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        #endregion

        #region Collection
        ///Campers
        //tap campers button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 301;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kBarracksCollider;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        // The pointer (80, 64) with a 130 angle and a BottomLeft anchored side is shared by ids
        // 301, 800 and 910.
        tutorialEntry.m_pointerPos = new Vector2( 80f, 64f ); //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 130;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.BottomLeft;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        // No link is written, so m_id 150 at index 41 ends its chain and m_id 301 at index 42
        // starts a new one.
        tutorialEntries.Add(tutorialEntry);
        
        //tap campers button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 302;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingInventoryScreen;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kDuplicateCampedKnight;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        // The pointer (-179, -86) with a 62 angle is shared by ids 122, 302, 306, 801 and 900.
        tutorialEntry.m_pointerPos = new Vector2( -179f, -86f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 62;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //More Knight
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 303;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kUncampButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        // Ids 303 and 307 share this pointer, angle and instructions alignment; they differ in the
        // intercepted input.
        tutorialEntry.m_pointerPos = new Vector2( -284f, -338f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Close Knight Screen
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 304;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        // Ids 304, 308 and 905 share this pointer setup: TopLeft anchored side, (24.7, -43), angle
        // 0, waiting on kExitCharacterInfoButton. m_id 905 does not set m_leaveInputBlocked; the
        // other two do.
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.TopLeft;
        tutorialEntry.m_pointerPos = new Vector2( 24.7f, -43 );
        tutorialEntry.m_pointerAngle = 0;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kExitCharacterInfoButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Barbarian
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 306;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerPos = new Vector2( -179f, -86f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 62;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kBarbarianCardButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Camp App
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 307;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kCampButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( -284f, -338f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Close Barbarian Screen
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 308;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.TopLeft;
        tutorialEntry.m_pointerPos = new Vector2( 24.7f, -43 );
        tutorialEntry.m_pointerAngle = 0;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kExitCharacterInfoButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Close Barracks
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 309;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.TopLeft;
        tutorialEntry.m_pointerPos = new Vector2( 24.7f, -43 );
        // Uses the same pointer position as the character-info exit entries but waits on
        // kExitBarracksButton. Unlike ids 301 to 308, it leaves m_leaveInputBlocked at its
        // default.
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kExitBarracksButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        #endregion
        
        #region Evolve
        ///Evolve
        //tap Background Tutorial Overide
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 400;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_pointerPos = new Vector2( 110f, 40f );
        tutorialEntry.m_pointerAngle = 180;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Left;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        // Starts a new chain at index 50. m_id 309 at index 49 gets no link to it, and this entry
        // links only to m_id 401.
        tutorialEntries.Add(tutorialEntry);
        
        //tap Church button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 401;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_pointerPos = new Vector2( 110f, -120f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 180;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Left;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        #endregion
        
        //tap campers button #1
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 800;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kBarracksCollider;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_pointerPos = new Vector2( 80f, 64f ); //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 130;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.BottomLeft;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        // Starts a new chain at index 52. m_id 401 at index 51 is left without an outgoing link.
        tutorialEntries.Add(tutorialEntry);
        
        //tap campers button #2
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 801;
        // Sets only a remove call, with no m_waitBeforeCall. Its pointer values match the other
        // (-179, -86) entries even though the prompt state is kMsg.
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kNotViewingInventoryScreen;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( -179f, -86f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 62;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Evolve
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 802;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        // Ids 802, 803 and 804 set m_passInputThrough and m_leaveInputBlocked without
        // m_enforceInput. The 301 to 309 and 900 to 905 runs set m_enforceInput as well.
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kGoToUpgradesButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( 145f, -340f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomLeft;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Upgrade
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 803;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kUpgradeIncreasedButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( 412f, -80.6f );
        tutorialEntry.m_pointerAngle = 329;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Confirm Upgrade
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 804;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kUpgradeConfirmedButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( -50f, -342f );
        tutorialEntry.m_pointerAngle = 180;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Exit Upgrade Confirm
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 805;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //move map for the PvP lock tutorial
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 701;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        // Sets m_panMap together with m_panPos. It is the only entry in this method that does
        // either.
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_panPos = new Vector2( -828, 67 ); //828 is -2,757,
        tutorialEntry.m_panMap = true;

        // m_id 701 sits at index 58, after the 800-range entries, and has no link in either
        // direction. m_id 805 at index 57 gets no outgoing link either.
        tutorialEntries.Add(tutorialEntry);
        
        //tap campers button #3
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 910;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_pointerPos = new Vector2( 80f, 64f ); //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 130;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.BottomLeft;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kBarracksCollider;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_showInstructions = true;
        // No link to this entry is written, so m_id 910 at index 59 heads the chain that continues
        // with m_id 900 through Count - 2.
        tutorialEntries.Add(tutorialEntry);
        
        //fey tutorial
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 900;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingInventoryScreen;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kDuplicateCampedArcher;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( -179f, -86f );  //position must be adjusted slightly to compensate for a bug in NGUI
        tutorialEntry.m_pointerAngle = 62;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Evolve
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 901;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kEvolveButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( -85f, -340f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Select Hero
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 902;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kSelectHeroForEvolutionButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_pointerPos = new Vector2( -7f, 70f );
        tutorialEntry.m_pointerAngle = 45.7f;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Evolution Before Selection, Button Press (Select Button Only)
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 903;
        // Ids 903 and 904 each pair a viewing call as the wait-before condition with the matching
        // not-viewing call as the remove condition.
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingEvolutionSelectScreen;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kNotViewingEvolutionSelectScreen;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg; // This dialogue box has good coords now that it only is used with TPButtons. used to be generic.
        tutorialEntry.m_pointerPos = new Vector2( -85f, -340f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Evolution Before Evolved Display, Button Press (Status Button Only)
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 904;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingEvolutionScreen;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kNotViewingEvolutionScreen;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg; // This dialogue box has good coords now that it only is used with TPButtons. used to be generic.
        tutorialEntry.m_pointerPos = new Vector2( -85f, -340f );
        tutorialEntry.m_pointerAngle = 178;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_showInstructions = true;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
        
        //Close Knight Screen
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 905;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.TopLeft;
        tutorialEntry.m_pointerPos = new Vector2( 24.7f, -43 );
        tutorialEntry.m_pointerAngle = 0;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kExitCharacterInfoButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //Retry Cancel Button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 1000;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_leaveGamePaused = true;
        // The four retry entries, ids 1000 to 1003 at indices 66 to 69, are appended with no links
        // in either direction. m_id 905 at index 65 also ends its chain here.
        tutorialEntries.Add( tutorialEntry );

        //Closing Retry Text
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 1001;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kRetryBattleUiIsClosed;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomLeft;
        tutorialEntries.Add( tutorialEntry );

        //Retry Button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 1002;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntries.Add( tutorialEntry );

        //Retry Confirmation Button
        tutorialEntry = new TutorialEntry();
        tutorialEntry.m_id = 1003;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kButton;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntries.Add( tutorialEntry );

        //pointer over the PvP lock button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1010;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInWorldMapPortion;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kPvPCollider;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_pointerPos = new Vector2( -220f, 80f );
        tutorialEntry.m_pointerAngle = 203;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.BottomRight;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_showInstructions = true;

        // Starts a new chain at index 70; nothing before it links here. The chain runs through ids
        // 1011, 1020, 1021, 1022 and 1023.
        tutorialEntries.Add(tutorialEntry);

        //pointer over the begin battle button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1011;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingPvPWindow;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_pointerPos = new Vector2( -192f, 124f );
        tutorialEntry.m_pointerAngle = 315;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Bottom;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //pointer over the begin battle button
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1020;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingPvPWindow;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kPvPFindMatchButton;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_leaveInputBlocked = true;
        tutorialEntry.m_pointerPos = new Vector2( 164f, 80f );
        tutorialEntry.m_pointerAngle = 196;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Bottom;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //message while the game is loading
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1021;
        // Ids 1021, 1022, 1023, 1026, 1030, 1031 and 1033 use kMsgTapToclose. Of these, only 1021,
        // 1026 and 1041 set a wait-before call.
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kGameIsInBattlePortion;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //when starting the battle
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1022;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //across the battlefield
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1023;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //opponents base
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1024;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;
        tutorialEntry.m_pointerPos = new Vector2( -29f, 292f );
        tutorialEntry.m_pointerAngle = 54;

        // No link is written for this entry or for m_id 1033 after it, and no later link targets
        // either one. The -4 offset on the 1025 block only works while both stay in these two
        // positions.
        tutorialEntries.Add(tutorialEntry);

        //your base - no prompt on this one
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1033;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        // Like m_id 1024, this entry has no link in either direction within this method.
        tutorialEntries.Add(tutorialEntry);

        //during filling minions
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1025;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kWaitingForWaveStartAndHeroesPlaced; //this is currently hacked in to not play just at the beginning. We could add different waits to show at different spots in the minion cooldown
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        // Steps back over the two entries that have no links, ids 1024 and 1033. Count is 79, so
        // index 75 (m_id 1023) gets link 78 (m_id 1025).
        tutorialEntries[tutorialEntries.Count - 4].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //messages before minion select
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1026;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelection;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Left;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        // Count is 80, so index 75 (m_id 1023) also gets link 79 (m_id 1026). Index 78 (m_id 1025)
        // gets no outgoing link.
        tutorialEntries[tutorialEntries.Count - 5].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //instructions during minion select
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1027;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelection;
        tutorialEntry.m_waitRemoveCall = TutorialEntryData.BoolUtilMethod.kMinionPlaced;
        // The validity call differs from the wait-before call, so this entry has separate
        // conditions for appearing and for staying valid.
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionAndMinionNotYetPlaced;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Bottom;
        tutorialEntry.m_pointerAngle = 130;
        tutorialEntry.m_pointerPos = new Vector2( -401f, -248f );
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //battlefield messages during minion select
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1030;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //when all minions are ready
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1040;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kFinger;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionAndAllMinionsSet;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kNextWaveButton;
        tutorialEntry.m_isValidCall = TutorialEntryData.BoolUtilMethod.kBattleStillInProgress;
        tutorialEntry.m_pointerAngle = 125;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //messages before minion select after wave 2
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1041;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelectionDuringSecondWave;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopRight;
        tutorialEntry.m_instructionsAnchorAlignment = UIAnchor.Side.Left;
        tutorialEntry.m_showInstructions = true;

        tutorialEntries.Add(tutorialEntry);
        // Count is 84, so index 81 (m_id 1030) gets link 83 (m_id 1041), alongside its link to
        // index 82 (m_id 1040). Index 82 gets no outgoing link.
        tutorialEntries[tutorialEntries.Count - 3].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //finger over the last wave minion
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1042;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kViewingMinionWaveSelection;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kArrow;
        // Paired with kBottom as the anchored pointer side. The arrow points at 270 like the
        // collector arrows, but its position is anchored differently.
        tutorialEntry.m_pointerPos = new Vector2( 440f, 300f );
        tutorialEntry.m_pointerAngle = 270;
        tutorialEntry.m_anchoredPointerSide = UIAnchor.Side.Bottom;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        tutorialEntries[tutorialEntries.Count - 2].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue

        //After first pvp battle
        tutorialEntry = new TutorialEntry();

        tutorialEntry.m_id = 1031;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsgTapToclose;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.BottomRight;

        // No link in either direction. The -3 offset on the next block steps over this entry.
        tutorialEntries.Add(tutorialEntry);

        //After first pvp summoning rare
        tutorialEntry = new TutorialEntry();

        // Waits on kVictoryScreenShowing like m_id 24, but anchors TopLeft instead of BottomRight
        // and waits on kAwardsContinueButton for removal.
        tutorialEntry.m_id = 1032;
        tutorialEntry.m_promptState = TutorialEntryData.PromptState.kMsg;
        tutorialEntry.m_waitBeforeCall = TutorialEntryData.BoolUtilMethod.kVictoryScreenShowing;
        tutorialEntry.m_waitRemoveInput = TutorialEntryData.InterceptedInput.kAwardsContinueButton;
        tutorialEntry.m_enforceInput = true;
        tutorialEntry.m_passInputThrough = true;
        tutorialEntry.m_anchorAlignment = UIAnchor.Side.TopLeft;

        tutorialEntries.Add(tutorialEntry);
        // Count is 87, so index 84 (m_id 1042) gets link 86 (m_id 1032). m_id 1031 at index 85 is
        // stepped over and has no link in either direction.
        tutorialEntries[tutorialEntries.Count - 3].m_nextEntriesToQueue.Add( tutorialEntries.Count - 1 ); //add to previous entry the next one to queue
    }
}
