// Which part of the game the board shows.
public enum GamePortion
{
	kInTown,
	kOnWorldMap,
	kInBattle,
}

// Whether that part has finished loading.
public enum GamePortionStatus
{
	kLoading,
	kLoadedAndReady,
}

// How the world map places itself (and what it opens) when it is shown.
public enum eWorldMapPositioning
{
	kNone,
	kCenterFarthest,
	kCenterCurrent,
	kPlayNext,
	kOpenNext,
	kPlayAndOpenNext,
	kActivePath,
	kMiddle,
}
