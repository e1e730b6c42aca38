/*
 * Bundles a hidden enemy's start and end points, visibility offset, fade delay and a list of
 * HeroSprite objects; copies of the struct share that one list.
 */
using System.Collections.Generic;
using Cocos2D;

namespace SuperAsqr
{
    public struct HiddenEnemy
    {
        public CCPoint EnemyRangeStart;
        public CCPoint EnemyRangeEnd;
        public CCPoint EnemyVisibilityDiff;
        public float FadeDelay;
        public List<HeroSprite> ActiveHeros;
    }
}
