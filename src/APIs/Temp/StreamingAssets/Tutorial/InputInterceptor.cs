/*
 * Hands one tutorial-targeted UI control over to the tutorial so that clicking it calls a
 * TutorialManager handler, and later puts it back. InterceptInput asks GetInputObject for the
 * control and an optional TweenPosition. It then disables the control's own message components, or
 * caches and clears its onClick delegates, and installs a delegate aimed at a TutorialManager
 * method chosen by the input. RestoreInput undoes this by the type of the stored control, and
 * TriggerOriginalInput replays the control's usual action. ParentToTutorialWindow and
 * RestoreOriginalParent move the control under the tutorial window and back again. Every step
 * reads and writes the same instance fields, so each restore call depends on the matching earlier
 * call having run on this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputInterceptor
{
	/// <summary>
	/// The input last passed to InterceptInput; it is only stored here.
	/// </summary>
	private RalveZo.TutorialEntryData.InterceptedInput m_input;
	/// <summary>
	/// Slot 0 of GetInputObject's result. RestoreInput, TriggerOriginalInput and
	/// ReparentUIRectAndChildren branch on its runtime type, and it is null when the lookup found
	/// nothing.
	/// </summary>
	private object m_inputObject;
	/// <summary>
	/// Slot 1 of GetInputObject's result. When it is a TweenPosition, InterceptInput shifts its
	/// endpoints and may add a widget and collider. ReparentUIRectAndChildren moves its GameObject
	/// in preference to the input object's.
	/// </summary>
	private UITweener m_inputTweenObject;
	/// <summary>
	/// Set by InterceptInput only when it had to add the component, so that RestoreInput destroys
	/// only a UIWidget or collider this class created.
	/// </summary>
	private bool m_addedWidget = false;
	private bool m_addedCollider = false;
	/// <summary>
	/// True while the control sits under the tutorial window. It stops ParentToTutorialWindow from
	/// reparenting twice and stops RestoreOriginalParent from acting when nothing was moved.
	/// </summary>
	public bool m_pulledForward = false;
	/// <summary>
	/// Parent the control had before the first forward reparent. It is the restore destination and
	/// is also compared with the requested parent to tell a restore from a forward move.
	/// </summary>
	private Transform m_cachedParent = null;
	/// <summary>
	/// Records that AutoSort was switched off on an IMAnimatedSprite during the forward move, so
	/// that RestoreOriginalParent switches it back on only in that case.
	/// </summary>
	private bool m_wasAutosort = false;
	/// <summary>
	/// GameObject that was moved forward; RestoreOriginalParent looks up its IMAnimatedSprite.
	/// </summary>
	private GameObject m_cachedRootGameObject = null;
	/// <summary>
	/// The moved object's own UIPanel depth before it was matched to the tutorial window, written
	/// back on restore.
	/// </summary>
	private int m_cachedRootPanelDepth = 0;
	public List<TutorialEntry> m_receivers = new List<TutorialEntry>();
	
	/// <summary>
	/// Original onClick delegates of the receiving button, appended in InterceptInput. The UIButton
	/// branch of RestoreInput puts them back and empties the list, and TriggerOriginalInput
	/// executes them.
	/// </summary>
	private List<EventDelegate> m_cachedDelegates = new List<EventDelegate>();

	/// <summary>
	/// Returns true only when a UIButton ends up carrying the tutorial delegate. If the lookup
	/// returns null, or an object of a type not handled below, nothing is changed and the result is
	/// false.
	/// </summary>
	public bool InterceptInput(RalveZo.TutorialEntryData.InterceptedInput input)
	{
		bool success = false;
		
		m_input = input;
		m_inputTweenObject = null;
		// Both fields are overwritten on every call. Call RestoreInput before intercepting again,
		// or the previous control's state is lost.
		object[] o = GetInputObject(m_input);
		m_inputObject = o[0];
		m_inputTweenObject = o[1] as UITweener;
		
		{
			object newReceiver = m_inputObject;
			// Message components are disabled rather than removed so that RestoreInput can enable
			// them again. A new UIButton is added to carry the tutorial delegate.
			if (m_inputObject is UIButtonMessage)
			{
				GameObject go = (m_inputObject as UIButtonMessage).gameObject;
				UIButtonMessage[] components = go.GetComponents<UIButtonMessage>();
				foreach (UIButtonMessage component in components)
					component.enabled = false;
				newReceiver = go.AddComponent<UIButton>();
			}
			else if (m_inputObject is MessagePassThru)
			{
				// The pass-through components are disabled in the same way, so their click and
				// press no longer reach the parent until RestoreInput runs.
				GameObject go = (m_inputObject as MessagePassThru).gameObject;
				MessagePassThru[] components = go.GetComponents<MessagePassThru>();
				foreach (MessagePassThru component in components)
					component.enabled = false;
				newReceiver = go.AddComponent<UIButton>();
			}
			else if (m_inputObject is SocialItem)
			{
				GameObject go = (m_inputObject as SocialItem).gameObject;
				CUIEventReceiver[] components = go.GetComponents<CUIEventReceiver>();
				foreach (CUIEventReceiver component in components)
					component.enabled = false;
				newReceiver = go.AddComponent<UIButton>();
			}
			else if (m_inputObject is BuildingUI)
			{
				(m_inputObject as BuildingUI).enabled = false;
				// Here BuildingUI itself is the component that is switched off before the UIButton
				// is added.
				GameObject go = (m_inputObject as BuildingUI).gameObject;
				newReceiver = go.AddComponent<UIButton>();
			}
			
			// When the looked-up object was already a UIButton, newReceiver is that same button;
			// otherwise it is the one just added.
			if (newReceiver is UIButton)
			{
				UIButton buttonReceiver = newReceiver as UIButton;
				// The existing delegates are cached before the clear so that RestoreInput and
				// TriggerOriginalInput can still use them. After the clear, only the tutorial
				// delegate fires.
				m_cachedDelegates.AddRange(buttonReceiver.onClick);
				buttonReceiver.onClick.Clear();
				
				// The delegate is bound by method name on the TutorialManager singleton. Renaming
				// a handler there means changing the matching string below, and an input without a
				// case leaves methodName unset.
				EventDelegate tutorialDelegate = new EventDelegate();
				EventDelegate backDelegate = new EventDelegate();
				tutorialDelegate.target = TutorialManager.Singleton();
				switch (input)
				{
				case RalveZo.TutorialEntryData.InterceptedInput.kSelectedHero:
					tutorialDelegate.methodName = "SelectedHeroClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kNextWaveButton:
					tutorialDelegate.methodName = "NextWaveButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kContinueToNextFight:
					tutorialDelegate.methodName = "ContinueToNextBattleClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kResultsContinueButton:
					tutorialDelegate.methodName = "ResultsContinueButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kAwardsContinueButton:
					tutorialDelegate.methodName = "AwardsContinueButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kCollectorClicked:
					tutorialDelegate.methodName = "CollectorClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kMapButton:
					tutorialDelegate.methodName = "MapButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kNextBattleButton:
					tutorialDelegate.methodName = "NextBattleButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kEasyBattleButton:
					tutorialDelegate.methodName = "EasyBattleButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kDuplicateCampedKnight:
					tutorialDelegate.methodName = "DuplicateCampedKnightClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kDuplicateCampedArcher:
					tutorialDelegate.methodName = "DuplicateCampedArcherClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kBarracksCollider:
					tutorialDelegate.methodName = "BarracksColliderClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kSummoningCollider:
					tutorialDelegate.methodName = "SummoningColliderClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kGachaCollider:
					tutorialDelegate.methodName = "GachaColliderClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kFirstFilledCampDuringCombat:
					tutorialDelegate.methodName = "FirstFilledCampDuringCombatClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kEmpowerOffenseButton:
					tutorialDelegate.methodName = "EmpowerOffenseButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kSupportCamp:
					tutorialDelegate.methodName = "SupportCampClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kSupporteeCamp:
					tutorialDelegate.methodName = "SupporteeCampClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kTargetSupporteeButton:
					tutorialDelegate.methodName = "TargetSupporteeButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kPlaceHealerButton:
					tutorialDelegate.methodName = "PlaceHealerButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kConfirmPlaceHealerButton:
					tutorialDelegate.methodName = "ConfirmPlaceHealerButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kUpgradeIncreasedButton:
					tutorialDelegate.methodName = "UpgradeIncreasedButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kUpgradeConfirmedButton:
					tutorialDelegate.methodName = "UpgradeConfirmedButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kUncampButton:
					tutorialDelegate.methodName = "UncampButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kCampButton:
					tutorialDelegate.methodName = "CampButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kExitCharacterInfoButton:
					tutorialDelegate.methodName = "ExitCharacterInfoButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kEvolveButton:
					tutorialDelegate.methodName = "EvolveButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kSelectHeroForEvolutionButton:
					tutorialDelegate.methodName = "SelectHeroForEvolutionButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kExitBarracksButton:
					tutorialDelegate.methodName = "ExitBarracksButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kGoToUpgradesButton:
					tutorialDelegate.methodName = "GoToUpgradesButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kExitUpgradesPageButton:
					tutorialDelegate.methodName = "ExitUpgradesPageButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kBarbarianCardButton:
					tutorialDelegate.methodName = "BarbarianCardButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kSocialHeroCardButton:
					tutorialDelegate.methodName = "SocialHeroCardButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kExitSummoningButton:
					tutorialDelegate.methodName = "ExitSummoningButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kPvPCollider:
					tutorialDelegate.methodName = "PvPButtonClicked";
					break;
				case RalveZo.TutorialEntryData.InterceptedInput.kPvPFindMatchButton:
					tutorialDelegate.methodName = "PvPFindMatchButtonClicked";
					break;
				}

				// All input objects are UI, if we get an invalid hierarchy tree we want to change that it at runtime.
				if (m_inputTweenObject is TweenPosition)
				{
					// The tween's GameObject is the thing made clickable and pushed forward. It
					// may be an ancestor of the button rather than the button itself.
					TweenPosition theTween = m_inputTweenObject as TweenPosition;
					GameObject target = theTween.gameObject;
					// Bounds are measured in the target's own space, so they are relative to its
					// pivot.
					Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds( target.transform, target.transform );

					// Needed to support UIWidget
					int depth = NGUITools.CalculateNextDepth( target );
					// A collider is added only if none exists, and the flag lets RestoreInput
					// remove only what was added. The depth comes from
					// NGUITools.CalculateNextDepth on the target.
					m_addedCollider = target.collider == null;
					if ( m_addedCollider )
					{
						BoxCollider bc = target.AddComponent<BoxCollider>();
					}
					m_addedWidget = target.GetComponent<UIWidget>() == null;
					if ( m_addedWidget )
					{
						UIWidget finalWidget = target.AddComponent<UIWidget>();
						// Size is the sum of the absolute extents. For example, min.x of -50 and
						// max.x of 70 give a width of 120.
						finalWidget.width = (int)( Mathf.Abs(bounds.min.x) + Mathf.Abs(bounds.max.x) );
						finalWidget.height = (int)( Mathf.Abs(bounds.min.y) + Mathf.Abs(bounds.max.y) );
						finalWidget.depth = depth;
						// ResizeCollider fits the collider to the widget. The next line moves its
						// centre to the content's bounds centre, which need not be at the pivot.
						finalWidget.ResizeCollider();
						
						((BoxCollider)target.collider).center = bounds.center;
					}

					// Calc the local space position of the GO, to get its real x & y.
					Vector3 localDelta = Vector3.zero;
					// Sums the localPosition of every ancestor, ignoring rotation and scale. For
					// example, a parent at (10,0,0) under a grandparent at (0,20,0) gives
					// (10,20,0).
					for( Transform t = target.transform.parent; t != null; t = t.parent )
					{
						localDelta += t.localPosition;
					}
					// Both endpoints move by the same offset. RestoreInput subtracts an offset it
					// recomputes from the parent chain at that time, so the two only cancel if the
					// chain is the same then. Calling RestoreOriginalParent before RestoreInput
					// keeps it the same.
					theTween.to += localDelta;
					theTween.from += localDelta;

					if (newReceiver is UIButton)
					{
						// Includes inactive children, so hidden widgets are also shifted and keep
						// their place when they are shown.
						var widgets = ( newReceiver as MonoBehaviour ).GetComponentsInChildren<UIWidget>( true );
						// Starts high so that the first widget's depth replaces it. With no
						// widgets, both loops do nothing.
						int min = 10000;
						for ( int i = 0; i < widgets.Length; ++i )
						{
							if ( widgets[i].depth < min )
							{
								min = widgets[i].depth;
							}
						}

						// Push the widget forward in the frame above the target, so the other things too
						int depthChange = (depth + 1) - min;
						// Every widget moves by the same amount, so their order is kept. For
						// example, depth 12 and min 5 give a change of 8, so the lowest widget
						// becomes 13, one above depth.
						for ( int i = 0; i < widgets.Length; ++i )
						{
							widgets[i].depth = widgets[i].depth + depthChange;
						}
					}
				}
				
				// Added after the clear, so this is the button's only click delegate.
				buttonReceiver.onClick.Add(tutorialDelegate);
				
				// The back key is routed to the same tutorial delegate. The listener's own
				// delegates are cleared here but not cached; RestoreInput refills it from the
				// button's cached list.
				BackListener backListener = buttonReceiver.gameObject.GetComponent<BackListener>();
				if (backListener != null)
				{
					backListener.onClick.Clear();
					backListener.onClick.Add(tutorialDelegate);
				}
				success = true;
			}
		}

        // Also false when the found object's type had no branch above, or when nothing was found.
        return success;
    }

	/// <summary>
	/// Undoes InterceptInput according to the stored control's type. For UIButtonMessage and
	/// MessagePassThru, restoring also delivers the click the control would have sent.
	/// </summary>
	public void RestoreInput()
	{
		if (m_inputObject is UIButtonMessage)
		{
			GameObject go = (m_inputObject as UIButtonMessage).gameObject;
			UIButtonMessage[] components = go.GetComponents<UIButtonMessage>();
			foreach (UIButtonMessage component in components)
			{
				component.enabled = true;
				// Only click-triggered messages with a function name and target are replayed.
				// DontRequireReceiver keeps a missing handler from logging an error.
				if (component.trigger == UIButtonMessage.Trigger.OnClick && !string.IsNullOrEmpty(component.functionName) && component.target != null)
					component.target.SendMessage(component.functionName, component.gameObject, SendMessageOptions.DontRequireReceiver);
			}

			// GetComponent returns the first UIButton. Object.Destroy takes effect at the end of
			// the frame, so the button still exists for the rest of this frame.
			UIButton trashButton = go.GetComponent<UIButton>();
			if (trashButton != null)
				Object.Destroy(trashButton);
		}
		else if (m_inputObject is MessagePassThru)
		{
			GameObject go = (m_inputObject as MessagePassThru).gameObject;
			MessagePassThru[] components = go.GetComponents<MessagePassThru>();
			foreach (MessagePassThru component in components)
			{
				// The click is forwarded to the parent GameObject, as the pass-through would have
				// done.
				component.enabled = true;
				if (component.Click)
				{
					GameObject receiver = component.transform.parent.gameObject;
					UICamera.Notify(receiver, component.ClickFunc, null);
				}
				if (component.Press)
				{
					GameObject receiver = component.transform.parent.gameObject;
					// The press is sent with false, so the parent receives a release.
					UICamera.Notify(receiver, component.PressFunc, false);
				}
			}

			UIButton trashButton = go.GetComponent<UIButton>();
			if (trashButton != null)
				Object.Destroy(trashButton);
		}
		else if (m_inputObject is SocialItem)
		{
			GameObject go = (m_inputObject as SocialItem).gameObject;
			CUIEventReceiver[] components = go.GetComponents<CUIEventReceiver>();
			foreach (CUIEventReceiver component in components)
				component.enabled = true;

			UIButton trashButton = go.GetComponent<UIButton>();
			if (trashButton != null)
				Object.Destroy(trashButton);
		}
		else if (m_inputObject is BuildingUI)
		{
			(m_inputObject as BuildingUI).enabled = true;
			GameObject go = (m_inputObject as BuildingUI).gameObject;
			UIButton trashButton = go.GetComponent<UIButton>();
			if (trashButton != null)
				Object.Destroy(trashButton);
		}
		else if (m_inputObject is UIButton)
		{
			// A button that already existed keeps its component. Only its delegates are swapped
			// back, and the cache is emptied afterwards.
			UIButton receiver = m_inputObject as UIButton;
			receiver.onClick.Clear();
			receiver.onClick.AddRange(m_cachedDelegates);
			
			BackListener backListener = receiver.gameObject.GetComponent<BackListener>();
			if (backListener != null)
			{
				backListener.onClick.Clear();
				backListener.onClick.AddRange(m_cachedDelegates);
			}	
			
			m_cachedDelegates.Clear();
		}


		// The tween is handled separately from the type branches, because any control type can
		// come with a tweened ancestor.
		if (m_inputTweenObject is TweenPosition)
        {
            TweenPosition theTween = m_inputTweenObject as TweenPosition;
            GameObject target = theTween.gameObject;
            // The flags decide what is destroyed, then are reset so that a later RestoreInput
            // without an intercept destroys nothing.
            if ( m_addedWidget )
                Object.Destroy( target.GetComponent<UIWidget>() );
            if ( m_addedCollider )
                Object.Destroy( target.collider );
            m_addedWidget = false;
            m_addedCollider = false;

            // Calc the local space position of the GO, to get its real x & y.
            Vector3 localDelta = Vector3.zero;
            for( Transform t = target.transform.parent; t != null; t = t.parent )
            {
                localDelta += t.localPosition;
            }
            // Reverses the shift from InterceptInput using the current parent chain, as described
            // there.
            theTween.to -= localDelta;
            theTween.from -= localDelta;
        }
	}

	/// <summary>
	/// Performs the control's usual action while the tutorial delegate stays installed.
	/// </summary>
	public void TriggerOriginalInput()
	{
		// Only if there are scripts, UIButtonMessage will not have event delegates
		if (m_inputObject is UIButtonMessage)
		{
			// UIButtonMessage components never had their message cached as delegates, so the
			// message is sent directly to the target.
			UIButtonMessage buttonMessage = m_inputObject as UIButtonMessage;
			buttonMessage.target.SendMessage(buttonMessage.functionName);
		}
		// Social items won't have any event delegates or scripts, so do nothing
		else if (m_inputObject is SocialItem)
		{
			// Do Nothing
		}
		// Otherwise handle things
		else
		{
			// Every other type runs the cached delegates in the order they were cached, and an
			// empty cache runs nothing.
			for (int i = 0; i < m_cachedDelegates.Count; ++i)
			{
				m_cachedDelegates[i].Execute();
			}
		}
	}
	
	/// <summary>
	/// Slot 0 holds the control to intercept and slot 1 an optional UITweener; either slot stays
	/// null when its window or item is missing. kCollectorClicked and any input without a case
	/// return both nulls. Some cases change UI state while looking up, as noted below.
	/// </summary>
	public static object[] GetInputObject(RalveZo.TutorialEntryData.InterceptedInput input)
	{
		object[] ret = new object[2];
		
		switch (input)
		{
		case RalveZo.TutorialEntryData.InterceptedInput.kSelectedHero:
			// There is no break, so the last active radial item wins. For example, with items 0
			// and 2 active the result is item 2. kPlaceHealerButton and kConfirmPlaceHealerButton
			// use the same rule.
			for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems.Length; ++i)
			{
				RadialItem ri = BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems[i];
				if (ri.gameObject.activeInHierarchy)
					ret[0] = ri.gameObject.GetComponent<UIButton>();
			}
			
			break;
			
		case RalveZo.TutorialEntryData.InterceptedInput.kNextWaveButton:
			BridafenGameboardUi gameboardUI = BridafenGameboardUi.Singleton();
			if (gameboardUI != null)
			{
				bool found = false;
				// The first active early-release entry is used, and its button is on its first
				// child.
				for (int i = 0; i < gameboardUI.m_earlyReleases.Length; ++i)
				{
					if (gameboardUI.m_earlyReleases[i] != null && gameboardUI.m_earlyReleases[i].gameObject.active)
					{
						ret[0] = gameboardUI.m_earlyReleases[i].transform.GetChild(0).GetComponent<UIButton>();
						found = true;
						break;
					}
				}

				if (!found)
				{
					ret[0] = null;
				}
			}
			
			break;
			
		case RalveZo.TutorialEntryData.InterceptedInput.kContinueToNextFight:
			EndBattleUi endBattleUi = CWindowManager.Singleton.GetWindow("EndBattleUi") as EndBattleUi;
			if (endBattleUi != null)
			{
				// Relies on this exact child layout under m_tutorialButtons: first child, its
				// first child, then the node named "ContinueButton".
				ret[0] = endBattleUi.m_tutorialButtons.transform.GetChild(0).GetChild(0).FindChild("ContinueButton").GetComponent<UIButton>();
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kResultsContinueButton:
			BridafenGameboardUi dgui = BridafenGameboardUi.Singleton();
			if (dgui != null)
			{
				ret[0] = dgui.m_continueButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kAwardsContinueButton:
			RewardPopup rewardPopup = CWindowManager.Singleton.GetWindow("RewardsPopup") as RewardPopup;
			if (rewardPopup != null)
			{
				ret[0] = rewardPopup.m_continueButton.GetComponent<UIButton>();
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kCollectorClicked:
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kMapButton:
			CommonUI commonUI = CWindowManager.Singleton.GetWindow("CommonUI") as CommonUI;
			if (commonUI != null)
			{
				ret[0] = commonUI.m_mapButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kNextBattleButton:
			
			// The count check guards index 3. Dragging of that map is switched off so the map
			// cannot be scrolled while the tutorial points at its button.
			if (BridafenGameBoard.s_gameBoard.m_mapSpots.Count >= 4)
			{
				BridafenGameBoard.s_gameBoard.m_mapSpots[3].m_map.GetComponent<SimpleDragPanelContents>().enabled = false;
				ret[0] = BridafenGameBoard.s_gameBoard.m_mapSpots[3].m_map.m_button;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kEasyBattleButton:
			LevelInfoWindow levelInfo = CWindowManager.Singleton.GetWindow("LevelInfoWindow") as LevelInfoWindow;
			if (levelInfo != null)
			{
				// The first TweenPosition among the window's children, including inactive ones,
				// becomes the tween. The first difficulty's button becomes the control.
				TweenPosition[] tweens = levelInfo.GetComponentsInChildren<TweenPosition>(true);
				if (tweens.Length > 0)
					ret[1] = tweens[0];
				ret[0] = levelInfo.m_difficulties[0].m_button;
			}
			
			break;
			
		case RalveZo.TutorialEntryData.InterceptedInput.kUpgradeIncreasedButton:
			FusionWindow fusionWindow = CWindowManager.Singleton.GetWindow("FusionWindow") as FusionWindow;
			if (fusionWindow != null)
			{
				ret[0] = fusionWindow.m_addButton;
			}
			
			break;
			
		case RalveZo.TutorialEntryData.InterceptedInput.kGoToUpgradesButton:
			DescriptionWindow descriptionWindow2 = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
			if (descriptionWindow2 != null)
			{
				ret[0] = descriptionWindow2.m_upgradeButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kUncampButton:
			DescriptionWindow descriptionWindow3 = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
			if (descriptionWindow3 != null)
			{
				ret[1] = descriptionWindow3.m_bottomTween;
				ret[0] = descriptionWindow3.m_uncampButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kCampButton:
			DescriptionWindow descriptionWindow4 = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
			if (descriptionWindow4 != null)
			{
				ret[1] = descriptionWindow4.m_bottomTween;
				ret[0] = descriptionWindow4.m_campButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kUpgradeConfirmedButton:
			FusionWindow fusionWindow2 = CWindowManager.Singleton.GetWindow("FusionWindow") as FusionWindow;
			if (fusionWindow2 != null)
			{
				ret[0] = fusionWindow2.m_confirmButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kExitCharacterInfoButton:
			DescriptionWindow descriptionWindow7 = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
			if (descriptionWindow7 != null)
			{
				ret[1] = descriptionWindow7.m_topLeftTween;
				ret[0] = descriptionWindow7.m_homeButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kEvolveButton:
			{
				DescriptionWindow descriptionWindow = CWindowManager.Singleton.GetWindow("HeroModificationWindow") as DescriptionWindow;
				if (descriptionWindow != null)
				{
					ret[1] = descriptionWindow.m_bottomTween;
					ret[0] = descriptionWindow.m_evolveButton;
				}
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kSelectHeroForEvolutionButton:
			EvolutionWindow evw = CWindowManager.Singleton.GetWindow("EvolutionResultsWindow") as EvolutionWindow;
			if (evw != null)
				ret[0] = evw.m_selectGO.GetComponent<UIButton>();
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kExitBarracksButton:
			InventoryWindow inventoryWindow2 = CWindowManager.Singleton.GetWindow("InventoryWindow") as InventoryWindow;
			if (inventoryWindow2 != null)
			{
				ret[1] = inventoryWindow2.m_topLeftTween;
				ret[0] = inventoryWindow2.m_homeButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kBarbarianCardButton:
			InventoryWindow inventoryWindow = CWindowManager.Singleton.GetWindow("InventoryWindow") as InventoryWindow;
			if (inventoryWindow != null && inventoryWindow.gameObject.activeInHierarchy)
			{
				inventoryWindow.m_filterPopup.ClearFiltersPressed(); // Need the barbarian to be in the list.
				inventoryWindow.Sort(); // Must sort, so the barbarian is at his index.
				// The index is taken only after clearing filters and sorting, so it refers to the
				// unfiltered, sorted list.
				int index = inventoryWindow.m_slideDisplay.GetBarbarianIndex();
				if (index == -1)
					DebugConsole.Log("Error: Could not find barbarian");
				// Get the info for the hero we are going to change to, and set the index.
				// Set the current display, so we aren't animating at all and have everything set correctly.
				inventoryWindow.m_slideDisplay.SetDisplay(index);
				// SetDisplay was called first, so GetDisplayItem returns the item at the chosen
				// index.
				ret[0] = inventoryWindow.m_slideDisplay.GetDisplayItem().gameObject.GetComponent<UIButton>();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kSocialHeroCardButton:
			SocialInventoryWindow socialWindow = CWindowManager.Singleton.GetWindow("SocialWindow") as SocialInventoryWindow;
			if (socialWindow != null && socialWindow.gameObject.activeInHierarchy)
			{
				// The first SocialItem under the slide display supplies the button.
				SocialItem[] items = socialWindow.m_slideDisplay.gameObject.GetComponentsInChildren<SocialItem>();
				if (items.Length > 0)
					ret[0] = items[0].gameObject.GetComponent<UIButton>();
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kExitUpgradesPageButton:
			FusionWindow fusionWindow3 = CWindowManager.Singleton.GetWindow("FusionWindow") as FusionWindow;
			
			if (fusionWindow3 != null)
			{
				ret[0] = fusionWindow3.m_homeButton;
			}
			
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kDuplicateCampedKnight:
			InventoryWindow inventoryWindow4 = CWindowManager.Singleton.GetWindow("InventoryWindow") as InventoryWindow;
			if (inventoryWindow4 != null && inventoryWindow4.gameObject.activeInHierarchy)
			{
				inventoryWindow4.m_filterPopup.ClearFiltersPressed(); // Need the knight to be in the list.
				inventoryWindow4.Sort(); // Must sort, so the knight is at his index.
				int index = inventoryWindow4.m_slideDisplay.GetCampedKnightIndex();
				if (index == -1)
					DebugConsole.Log("Error: Could not find knight");
				// Get the info for the hero we are going to change to, and set the index.
				// Set the current display, so we aren't animating at all and have everything set correctly.
				inventoryWindow4.m_slideDisplay.SetDisplay(index);
				ret[0] = inventoryWindow4.m_slideDisplay.GetDisplayItem().gameObject.GetComponent<UIButton>();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kDuplicateCampedArcher:
			InventoryWindow inventoryWindow5 = CWindowManager.Singleton.GetWindow("InventoryWindow") as InventoryWindow;
			if (inventoryWindow5 != null && inventoryWindow5.gameObject.activeInHierarchy)
			{
				inventoryWindow5.m_filterPopup.ClearFiltersPressed(); // Need the hero to be in the list.
				inventoryWindow5.Sort(); // Must sort, so the hero is at his index.
				// The archer case uses GetEvolvableIndex(0) after the same clear-filters and sort
				// steps.
				int index = inventoryWindow5.m_slideDisplay.GetEvolvableIndex(0);
				if (index == -1)
					DebugConsole.Log("Error: Could not find duplicate questor");
				// Get the info for the hero we are going to change to, and set the index.
				// Set the current display, so we aren't animating at all and have everything set correctly.
				inventoryWindow5.m_slideDisplay.SetDisplay(index);
				ret[0] = inventoryWindow5.m_slideDisplay.GetDisplayItem().gameObject.GetComponent<UIButton>();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kBarracksCollider:
			CommonUI commonUI2 = CWindowManager.Singleton.GetWindow("CommonUI") as CommonUI;
			if (commonUI2 != null)
			{
				ret[0] = commonUI2.GetBarracksButton();
				ret[1] = commonUI2.GetBarracksTweener();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kSummoningCollider:
			CommonUI commonUI3 = CWindowManager.Singleton.GetWindow("CommonUI") as CommonUI;
			if (commonUI3 != null)
			{
				ret[0] = commonUI3.GetRecruiterButton();
				ret[1] = commonUI3.GetRecruiterTweener();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kGachaCollider:
			RecruiterWindow recruiterWindow = CWindowManager.Singleton.GetWindow("RecruiterWindowNew") as RecruiterWindow;
			if (recruiterWindow != null)
			{
				ret[0] = recruiterWindow.GiveMeBasicGachaButton(); 
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kEmpowerOffenseButton:
			// Fixed slots on the sell menu: index 1 here and index 0 for kTargetSupporteeButton,
			// with no length check.
			ret[0] = BridafenGameBoard.s_gameBoard.m_characterSellMenu.m_radialItems[1].GetComponent<UIButton>();
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kSupportCamp:
			// Takes the first spot of Support type and the pass-through on its first child.
			foreach( Spot spot in BridafenGameBoard.s_gameBoard.m_debugContainer.GetComponentsInChildren<Spot>() )
			{
				if( spot.m_spotType == Spot.SpotLocation.Support )
				{
					ret[0] = spot.transform.GetChild(0).GetComponent<MessagePassThru>();
					break;
				}
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kSupporteeCamp:
			foreach( Spot spot in BridafenGameBoard.s_gameBoard.m_debugContainer.GetComponentsInChildren<Spot>() )
			{
				// Takes the first occupied spot that is not a support spot.
				if( spot.m_spotType != Spot.SpotLocation.Support && spot.m_placementSpot.m_occupied )
				{
					ret[0] = spot.transform.GetChild(0).gameObject.GetComponent<MessagePassThru>();
					break;
				}
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kTargetSupporteeButton:
			ret[0] = BridafenGameBoard.s_gameBoard.m_characterSellMenu.m_radialItems[0].GetComponent<UIButton>();
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kPlaceHealerButton:
			for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems.Length; ++i)
			{
				RadialItem ri = BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems[i];
				if (ri.gameObject.activeInHierarchy)
					ret[0] = ri.gameObject.GetComponent<UIButton>();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kConfirmPlaceHealerButton:
			for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems.Length; ++i)
			{
				RadialItem ri = BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_radialItems[i];
				if (ri.gameObject.activeInHierarchy)
					ret[0] = ri.gameObject.GetComponent<UIButton>();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kFirstFilledCampDuringCombat:
			// Only applies when exactly one hero is active; otherwise slot 0 stays null.
			if( BridafenGameBoard.s_gameBoard.m_activeHeroes.Count == 1 )
				ret[0] = BridafenGameBoard.s_gameBoard.m_activeHeroes[0].GetPlacementSpot().m_spot.gameObject.GetComponentInChildren<MessagePassThru>();
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kExitSummoningButton:
			RecruiterWindow recruiterWindow2 = CWindowManager.Singleton.GetWindow("RecruiterWindowNew") as RecruiterWindow;
			if (recruiterWindow2 != null)
			{
				ret[0] = recruiterWindow2.m_backButton; 
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kPvPCollider:
			CommonUI commonUI4 = CWindowManager.Singleton.GetWindow("CommonUI") as CommonUI;
			if (commonUI4 != null)
			{
				ret[0] = commonUI4.GetPvPButton();
				ret[1] = commonUI4.GetPvPTweener();
			}
			break;
		case RalveZo.TutorialEntryData.InterceptedInput.kPvPFindMatchButton:
			PVPWindow pvpWindow = CWindowManager.Singleton.GetWindow("PvPWindow") as PVPWindow;
			if (pvpWindow != null)
			{
				ret[0] = pvpWindow.m_PlayButton;
			}
			break;
		}
		
		return ret;
	}

	/// <summary>
	/// Acts only after a forward move. If the reparent fails, the cached state is kept so a later
	/// call can try again.
	/// </summary>
	public void RestoreOriginalParent()
	{
		if ( m_pulledForward && ReparentUIRectAndChildren( m_cachedParent, true ) )
		{
			// AutoSort is turned back on only if the forward move switched it off.
			if ( m_wasAutosort )
			{
				IMAnimatedSprite anim = m_cachedRootGameObject.GetComponent<IMAnimatedSprite>();
				anim.AutoSort = true;
				m_wasAutosort = false;
			}
			m_cachedParent = null;
			m_cachedRootGameObject = null;
			m_pulledForward = false;
		}
	}

	/// <summary>
	/// Moves the control under the tutorial window, at most once until RestoreOriginalParent runs.
	/// </summary>
	public void ParentToTutorialWindow()
	{
		// Reparent everything to the TutorialWindow and offset them to their original
		// position, so we maintain visual continuity.
		if ( m_pulledForward == false )
		{
			TutorialWindow tutorialWindow = CWindowManager.Singleton.GetWindow( "TutorialWindow" ) as TutorialWindow;
			// The flag is set only when the reparent succeeded, so a missing window or missing
			// UIRect leaves it false.
			if ( tutorialWindow != null && ReparentUIRectAndChildren( tutorialWindow.transform, false ) )
			{
				m_pulledForward = true;
			}
		}
	}

	// Helper to the above two functions
	private bool ReparentUIRectAndChildren(Transform newParent, bool restoring)
	{
		// Shared by both directions. A forward call passes the tutorial window, and a restore
		// passes m_cachedParent with restoring true. The tween's GameObject is moved when there is
		// one, otherwise the input object's GameObject.
		bool result = false;
		if ( m_inputTweenObject != null )
		{
			GameObject go = m_inputTweenObject.gameObject;
			UIRect[] rects = go.GetComponents<UIRect>();
			// At least one UIRect is needed so NGUI can be told of the move; without one, it logs
			// and returns false.
			if ( rects.Length == 0 )
			{
				Debug.LogError( "Trying to reparent an object that has no UIRect to the tutorial window.  Something went wrong adding a widget." );
				return result;
			}

			// A parent different from the cached one means a forward move, so the current parent
			// is captured. On a restore the two are equal and the cache is left alone.
			if ( (Object)newParent != m_cachedParent )
			{
				m_cachedParent = go.transform.parent;
				if ( restoring == false )
				{
					m_cachedRootGameObject = go;
				}
			}

			// Every UIRect shares the GameObject's transform, so the parent is set once in effect.
			// Each rect is then told its parent changed.
			for ( int i = 0; i < rects.Length; ++i )
			{
				rects[i].transform.parent = newParent;
				rects[i].ParentHasChanged();
			}

			// Child panels and widgets, including inactive widgets, are notified as well so that
			// they refresh against the new hierarchy.
			var panels = go.GetComponentsInChildren<UIPanel>();
			for ( int i = 0; i < panels.Length; ++i )
			{
				var panel = panels[i];
				panel.ParentHasChanged();
			}

			// True only when the object named "0SupportTargetButton" is being put back. Its
			// widgets are then disabled rather than shown again.
			bool hideTarget = ((Object)go).name == "0SupportTargetButton" && (Object)newParent == m_cachedParent;

			var widgets = go.GetComponentsInChildren<UIWidget>( true );
			for ( int i = 0; i < widgets.Length; ++i )
			{
				var widget = widgets[i];
				widget.ParentHasChanged();
				if ( hideTarget )
				{
					widget.enabled = false;
				}
			}

			// On a forward move, the panel's depth is saved and set to the tutorial window panel's
			// depth. On a restore, the saved value is written back. For example, 3 becomes 50
			// while moved and 3 again afterwards.
			UIPanel selfPanel = go.GetComponent<UIPanel>();
			if ( selfPanel != null )
			{
				if ( (Object)newParent != m_cachedParent )
				{
					m_cachedRootPanelDepth = selfPanel.depth;
					UIPanel newParentPanel = TutorialWindow.s_tutorialWindow.gameObject.GetComponent<UIPanel>();
					if ( newParentPanel != null )
					{
						selfPanel.depth = newParentPanel.depth;
					}
				}
				else
				{
					selfPanel.depth = m_cachedRootPanelDepth;
				}
				selfPanel.ParentHasChanged();
			}

			// Success means the move was done; it does not depend on whether a panel was found.
			result = true;
		}
		else if ( m_inputObject is MonoBehaviour )
		{
			// Without a tween, the input object's own GameObject is moved, provided it is a
			// MonoBehaviour.
			GameObject go = ( m_inputObject as MonoBehaviour ).gameObject;
			UIRect[] rects = go.GetComponents<UIRect>();
			if ( rects.Length == 0 )
			{
				Debug.LogError( "Trying to reparent an object that has no UIRect to the tutorial window." );
				return result;
			}

			if ( (Object)newParent != m_cachedParent )
			{
				m_cachedParent = go.transform.parent;
				if ( restoring == false )
				{
					m_cachedRootGameObject = go;

					// The object tutorial things will highlight is usually the script containing.  Normally,
					// we want to place things in that store, but store items are still unique delicate-flakes.
					// Force them to not change automatically.
					IMAnimatedSprite anim = go.GetComponent<IMAnimatedSprite>();
					// AutoSort is switched off for the time the object is moved, and m_wasAutosort
					// records that it was on so RestoreOriginalParent can turn it back on.
					if ( anim != null )
					{
						if ( anim.AutoSort == true )
						{
							m_wasAutosort = true;
							anim.AutoSort = false;
						}
					}
				}
			}

			for ( int i = 0; i < rects.Length; ++i )
			{
				rects[i].transform.parent = newParent;
				rects[i].ParentHasChanged();
			}

			var panels = go.GetComponentsInChildren<UIPanel>();
			for ( int i = 0; i < panels.Length; ++i )
			{
				var panel = panels[i];
				panel.ParentHasChanged();
			}

			// Same rule as above: only a restore of "0SupportTargetButton" disables its widgets.
			bool hideTarget = ((Object)go).name == "0SupportTargetButton" && (Object)newParent == m_cachedParent;

			var widgets = go.GetComponentsInChildren<UIWidget>( true );
			for ( int i = 0; i < widgets.Length; ++i )
			{
				var widget = widgets[i];
				widget.ParentHasChanged();
				if ( hideTarget )
				{
					widget.enabled = false;
				}
			}

			UIPanel selfPanel = go.GetComponent<UIPanel>();
			if ( selfPanel != null )
			{
				// Same depth save-and-restore as the tween branch, keyed on the same parent
				// comparison.
				if ( (Object)newParent != m_cachedParent )
				{
					m_cachedRootPanelDepth = selfPanel.depth;
					UIPanel newParentPanel = TutorialWindow.s_tutorialWindow.gameObject.GetComponent<UIPanel>();
					if ( newParentPanel != null )
					{
						selfPanel.depth = newParentPanel.depth;
					}
				}
				else
				{
					selfPanel.depth = m_cachedRootPanelDepth;
				}
				selfPanel.ParentHasChanged();
			}

			result = true;
		}

		// False when neither a tween nor a MonoBehaviour input was stored, or when the object had
		// no UIRect.
		return result;
	}
}
