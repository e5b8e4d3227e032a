// Where a tutorial entry is in its life (TutorialEntry.Update returns it; the manager drops the dead ones).
public enum TutorialState
{
	kNeedsInitialization,
	kWaitingToDisplay,
	kReadyToDisplay,
	kDisplaying,
	kWaitingForClose,
	kDead,
}

// Tutorial entries by name: their ids in TutorialData, for TutorialManager.ShowTutorial.
public enum eTutorial
{
	Support_01 = 1002,
	GamePlay_PlaceHeroes_03 = 1033,
}

// The player's tutorial steps (BridafenGlobalVariables.TutorialStep) by name.
public enum eTutorialStep
{
	P3ClickPinToOpenPinWindow = 3,
	DINNER_WITH_MADA = 10,
	FIGHT_WATER_DRAGON = 20,
	START_FOURTH_BATTLE = 22,
}
