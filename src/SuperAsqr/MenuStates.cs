/*
 * Lists the menu states, with Menu_Entry pinned at zero and the other eight following in
 * declaration order.
 */
namespace SuperAsqr
{
    public enum MenuStates
    {
        Menu_Entry = 0,
        Menu_PressA,
        Menu_Regular,
        Menu_TapToCalibrate,
        Menu_TapToCalibrateAndMoveInGame,
        Menu_MultiPlayerConnect,
        Menu_MultiPlayerDisconnect,
        Menu_LocalMultiPlayer,
        Menu_MovingToGameScene
    }
}
