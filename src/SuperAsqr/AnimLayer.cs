/*
 * Builds a slowly moving decorated background: CreateRandomAnimation throws away any earlier
 * sprite batch, resets the layer's actions and transform, then picks one of four motions at random
 * (spin, spin with pulsing scale, eased drift back and forth, or pulsing scale alone). Each motion
 * first calls DecorateBackground with a rectangle large enough to cover the screen under that
 * motion; it tiles faint, enlarged decoration sprites into the batch and may give them a staggered
 * repeating effect. Init must run first so the screen size is known.
 */
using Cocos2D;

namespace SuperAsqr
{
	public class AnimLayer : CCLayer
	{
		CCSize MyScreenSize;

		CCSpriteBatchNode MyBatchNode;

		public override bool Init()
		{
			MyScreenSize = CCDirector.SharedDirector.WinSize;
			return true;
		}

		public void CreateRandomAnimation()
		{
			// Tearing down the previous batch lets this be called again without stacking a second
			// set of sprites.
			if( MyBatchNode != null )
			{
				MyBatchNode.RemoveAllChildrenWithCleanup( true );
				MyBatchNode.RemoveFromParentAndCleanup( true );
				MyBatchNode = null;
			}

			MyBatchNode = new CCSpriteBatchNode("SpriteSheet.png");
			this.AddChild(MyBatchNode);

			// Resetting actions and transform stops the settings of a previous mode from leaking
			// into the new one.
			StopAllActions();
			Scale = 1;
			this.AnchorPoint = new CCPoint( 0.5f, 0.5f );
			this.Rotation = 0;
			this.Position = new CCPoint() { X = 0, Y = 0 };

			switch ( CCRandom.Next(4) )
			{
				case 0:
					// With the anchor at the corner the layer spins around its origin, so the
					// tiled square reaches 1.5 times the screen dimension on every side of that
					// pivot.
					AnchorPoint = new CCPoint( 0, 0 );
					if( General.IsMobile )
						DecorateBackground( new CCRect( -MyScreenSize.Height * 1.5f, -MyScreenSize.Height * 1.5f, MyScreenSize.Height * 3, MyScreenSize.Height * 3 ) );
					else
						DecorateBackground( new CCRect( -MyScreenSize.Width * 1.5f, -MyScreenSize.Width * 1.5f, MyScreenSize.Width*3, MyScreenSize.Width*3 ) );

					// One full turn every 25 seconds; Next(100) > 50 is true for 49 of 100 values,
					// so the direction is close to a coin flip.
					this.RunAction( new CCRepeatForever( new CCRotateBy( 25f, ( CCRandom.Next( 100 ) > 50 ? 360 : -360 ) ) ) );
					break;

				case 1:
					AnchorPoint = new CCPoint( 0.5f, 0.5f );
					Scale = 0.75f;
					if( General.IsMobile )
						DecorateBackground( new CCRect( -MyScreenSize.Height / 2, -MyScreenSize.Height / 2, MyScreenSize.Height * 2, MyScreenSize.Height * 2 ) );
					else
						DecorateBackground( new CCRect( -MyScreenSize.Width / 2, -MyScreenSize.Width / 2, MyScreenSize.Width * 2, MyScreenSize.Width * 2 ) );

					CCRotateBy rot = new CCRotateBy( 25f, ( CCRandom.Next( 100 ) > 50 ? 360 : -360 ) );
					CCScaleTo scaleUp = new CCScaleTo( 10f, 1.25f );
					CCScaleTo scaleDown = new CCScaleTo( 10f, 0.75f );
					// The spawn runs the 25-second turn and the 20-second grow/shrink cycle
					// together, each repeat lasting as long as the longer one.
					this.RunAction( new CCRepeatForever( new CCSpawn( rot, new CCSequence( scaleUp, scaleDown ) ) ) );

					break;

				case 2:
					// Each axis is chosen independently, and the rectangle is widened by half a
					// screen on both sides only along moving axes, e.g. width 1080 with moveInX
					// gives x from -540 and width 2160.
					bool moveInX = CCRandom.Next(100) > 50;
					bool moveInY = CCRandom.Next(100) > 50;
					float shiftX = ( CCRandom.Next( 100 ) > 50 ) ? MyScreenSize.Width / 2 : -MyScreenSize.Width / 2;
					float shiftY = ( CCRandom.Next( 100 ) > 50 ) ? MyScreenSize.Height / 2 : -MyScreenSize.Height / 2;
					DecorateBackground( new CCRect( moveInX? -MyScreenSize.Width/2: 0, moveInY? -MyScreenSize.Height/2: 0, moveInX? MyScreenSize.Width*2: MyScreenSize.Width, moveInY? MyScreenSize.Height*2: MyScreenSize.Height ) );

					// CCMoveBy is relative, so moveBack exactly undoes moveOut and the layer
					// oscillates without drifting.
					CCEaseSineInOut moveOut = new CCEaseSineInOut( new CCMoveBy(10f, new CCPoint( moveInX ? shiftX : 0, moveInY ? shiftY : 0) ) );
					CCEaseSineInOut moveBack = new CCEaseSineInOut( new CCMoveBy(10f, new CCPoint( moveInX ? -shiftX : 0, moveInY ? -shiftY : 0 ) ) );
					this.RunAction( new CCRepeatForever( new CCSequence( moveOut, moveBack ) ) );
					break;

				case 3:
					AnchorPoint = new CCPoint( 0.5f, 0.5f );
					Scale = 0.75f;
					if( General.IsMobile )
						DecorateBackground( new CCRect( -MyScreenSize.Height / 2, -MyScreenSize.Height / 2, MyScreenSize.Height * 2, MyScreenSize.Height * 2 ) );
					else
						DecorateBackground( new CCRect( -MyScreenSize.Width / 2, -MyScreenSize.Width / 2, MyScreenSize.Width * 2, MyScreenSize.Width * 2 ) );

					// Pulses between 0.75 and 1.25 scale over 20 seconds, with no rotation.
					this.RunAction( new CCRepeatForever( new CCSequence( new CCScaleTo( 10f, 1.25f ), new CCScaleTo( 10f, 0.75f ) ) ) );

					break;
			}
		}

		/// <summary>
		/// Fills rect with rows 336 units apart; sprites in a row are 672 apart and every other row
		/// starts 336 further right, giving a checkerboard.
		/// </summary>
		private void DecorateBackground(CCRect rect)
		{
			float spacing = 168 * 2;
			float initY = rect.Origin.Y;
			float initX = rect.Origin.X;
			bool rowShifter = false;
			// 0 means no effect, 1 and 2 rotate by +90 or -90 degrees, 3 shrinks to nothing and
			// grows back.
			int effectIndex = CCRandom.Next( 4 );
			float timeShifter = 0;

			for (; initY < rect.Origin.Y + rect.Size.Height; initY += spacing)
			{
				for (; initX < rect.Origin.X + rect.Size.Width; initX += spacing * 2)
				{
					CCSprite sprite = new CCSprite(CCSpriteFrameCache.SharedSpriteFrameCache.SpriteFrameByName("Background_Decoration.png"));
					sprite.Scale = 7;
					sprite.Opacity = 12;
					sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
					// Adding half the spacing centres each sprite in its cell.
					sprite.Position = new CCPoint(initX + spacing/2, initY + spacing/2);
					MyBatchNode.AddChild(sprite);

					if( effectIndex > 0 )
					{
						CCDelayTime effectDelay = new CCDelayTime( timeShifter );
						CCDelayTime effectWaitTime = new CCDelayTime( 10 );

						CCActionInterval effect = null;
						switch( effectIndex )
						{
							case 1:
							case 2:
								effect = new CCEaseSineInOut(new CCRotateBy(0.5f, effectIndex == 1 ? 90 : -90));
								break;
							case 3:
								// Grows back to sprite.Scale, which is 7 at this point.
								effect = new CCSequence( new CCEaseSineIn( new CCScaleTo( 0.25f, 0.0f ) ), new CCEaseSineOut( new CCScaleTo( 0.25f, sprite.Scale ) ) );
								break;
						}

						// Each cycle waits 10 seconds then plays the effect, repeated 100000
						// times.
						CCRepeat effectRepeat = new CCRepeat( new CCSequence( effectWaitTime, effect ), 100000 );

						sprite.RunAction( new CCSequence( effectDelay, effectRepeat ) );
					}
					
				}

				// Rows alternate between starting at the rectangle's left edge and one spacing in
				// from it.
				rowShifter = !rowShifter;
				if( !rowShifter )
					initX = rect.Origin.X;
				else
					initX = rect.Origin.X + spacing;

				// Each row's effects start 0.1 seconds after the row before, so they sweep across
				// the screen.
				timeShifter += 0.1f;
            }
		}

	}
}
