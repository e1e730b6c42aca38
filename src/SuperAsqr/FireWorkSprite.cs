/*
 * A plain sprite that adds only a settable LastShadowPosition point, which the class itself never
 * reads or writes.
 */
using Cocos2D;

namespace SuperAsqr
{
    public class FireWorkSprite : CCSprite
    {
        public CCPoint LastShadowPosition
        {
            get;
            set;
        }

        #region constructors and destructors.
        public FireWorkSprite(CCTexture2D texture, CCRect rect) : base(texture, rect)
        {
        }

        public FireWorkSprite(CCSpriteFrame pSpriteFrame) : base(pSpriteFrame)
        {
        }
        #endregion
    }
}
