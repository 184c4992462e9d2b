public enum FullScreenMenus
{
	none,
    mainBase, //has no function, only contains other menus
    main,
    levelSelect,
    multiplayerSetup,
    options,
    pauseMenu,
    practice,
	scoreboard,
    endgame,
    levelDetail,
    exitGame,
    advancedOptions,
    credits,
    keyBindings,
    practiceSelect,
	megaMultiplayerSetup,
	megaTeamSetup,
}
