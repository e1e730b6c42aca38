/*
 * Shakes a node for a duration by placing it at a fresh random offset from its starting position
 * on every update, then puts it back when the action stops.
 */
using System;
using Cocos2D;

namespace SuperAsqr {

	public class CCShake : CCActionInterval {

		protected float _initial_x;
		protected float _initial_y;
		protected float _strength_x;
		protected float _strength_y;

		public CCShake( float d, float strength ) : this( d, strength, strength ) {
		}

		public CCShake( float duration, float strength_x, float strength_y ) {
			this.InitAction( duration, strength_x, strength_y );
		}

		private void InitAction( float duration, float strength_x, float strength_y ) {
			this.InitWithDuration( duration );

			this._strength_x = strength_x;
			this._strength_y = strength_y;
		}

		private float fgRangeRand( float min, float max ) {
			// Next(32768) yields 0 to 32767, so rnd runs from 0 to 1 inclusive and maps onto [min,
			// max]; with strength 5, rnd 0.5 gives 0.
			float rnd = CCRandom.Next(32768) / 32767f; // RAND_MAX = 32767  
			return ( rnd * ( max - min ) + min );
		}

		public override void Update( float time ) {
			float randx = this.fgRangeRand( -this._strength_x, this._strength_x );
			float randy = this.fgRangeRand( -this._strength_y, this._strength_y );
			// Offsets are taken from the stored start position each time, so the node never
			// drifts.
			this.m_pTarget.Position = new CCPoint( this._initial_x, this._initial_y ) + new CCPoint( randx, randy );

		}

		protected internal override void StartWithTarget( CCNode pTarget ) {
			base.StartWithTarget( pTarget );
			// The start position is captured when the action begins.
			this._initial_x = pTarget.Position.X;
			this._initial_y = pTarget.Position.Y;
		}

		/// <summary>
		/// Restores the captured position so the node ends where it began.
		/// </summary>
		public override void Stop() {
			// Action is done, reset clip position
			this.m_pTarget.Position = new CCPoint( this._initial_x, this._initial_y );

			base.Stop();
		}
	}
}
