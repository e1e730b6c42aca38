/*
 * Identifies the game menu screens by explicit integer values from zero to nine, with
 * GameMenu_Changing set apart at minus one.
 */
namespace SuperAsqr
{
    public enum GameMenus
    {
        GameMenu_Changing = -1,
        GameMenu_Main = 0,
        GameMenu_GameType = 1,
        GameMenu_Settings = 2,
        GameMenu_MainStore = 3,
        GameMenu_SubStore = 4,
        GameMenu_Level = 5,
        GameMenu_Credits = 6,
        GameMenu_SinglePlayerMode = 7,
        GameMenu_MultiPlayerMode = 8,
        GameMenu_MatchMaking = 9,
    }
}
