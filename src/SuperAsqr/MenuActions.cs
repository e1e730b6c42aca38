/*
 * Names the actions a menu can take, with MenuAction_None as the zero default.
 */
using Cocos2D;

namespace SuperAsqr
{
    public enum MenuActions
    {
        MenuAction_None,
        MenuAction_SetCurrent,
        MenuAction_ShowNext
    }
}
