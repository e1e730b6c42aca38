/*
 * Carries collision flags and the minimum translation vector that separates overlapping sprites.
 */
using Cocos2D;

namespace SuperAsqr
{
    public struct SpriteCollisionResult
    {
        public bool WillCollide;
        public bool Collided;
        public CCPoint MinimumTranslationVector;
    }
}
