/*
 * Pairs a rectangle with four flags, one for each scroll direction.
 */
using Cocos2D;

namespace SuperAsqr
{
    public struct ScrollZone
    {
        public CCRect Zone;

        public bool Up;
        public bool Down;
        public bool Left;
        public bool Right;
    }
}
