/*
 * An instant action that plays a sound effect when started, so sounds can be placed inside action
 * sequences; with PlaySound false it starts silently.
 */
using System;
using Cocos2D;
using CocosDenshion;

namespace SuperAsqr {
	public class CCPlaySound : CCActionInstant {

		public String SoundName {
			get;
			set;
		}

		/// <summary>
		/// If true play the sound else stop the sound.
		/// </summary>
		public bool PlaySound {
			get;
			set;
		}
		public float Volume {
			get;
			set;
		}

		/// <summary>
		/// Volume is left at 0 here, unlike the -1 default of the other constructor.
		/// </summary>
		public CCPlaySound() {
			this.SoundName = "";
			this.PlaySound = true;
		}

		public CCPlaySound( string sound, bool playSound = true, float volume = -1f ) {
			this.SoundName = sound;
			this.PlaySound = playSound;
			// The volume is passed to PlayEffect unchanged, including the -1 default.
			this.Volume = volume;
		}

		protected CCPlaySound( CCPlaySound playSound ) : base( playSound ) {
			this.SoundName = playSound.SoundName;
			this.PlaySound = playSound.PlaySound;
			this.Volume = playSound.Volume;
		}


		protected internal override void StartWithTarget( CCNode target ) {
			base.StartWithTarget( target );

			if( this.PlaySound )
				CCSimpleAudioEngine.SharedEngine.PlayEffect( this.SoundName, false, this.Volume );
		}

		public override CCFiniteTimeAction Reverse() {
			// The reverse flips PlaySound, so reversing a playing action gives a silent one;
			// volume falls back to -1.
			return new CCPlaySound( this.SoundName, !this.PlaySound );
		}

		/// <summary>
		/// Fills the given copy zone when there is one, otherwise builds a new action through the
		/// copy constructor.
		/// </summary>
		public override object Copy( ICCCopyable pZone ) {
			if( pZone != null ) {
				CCPlaySound copy = (CCPlaySound)pZone;
				base.Copy( pZone );
				copy.SoundName = this.SoundName;
				copy.PlaySound = this.PlaySound;
				copy.Volume = this.Volume;
				return copy;
			}
			else
				return new CCPlaySound( this );
		}

	}
}
