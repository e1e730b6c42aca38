// Stand-in for the Cocos2D-XNA engine: interval actions (move, jump, rotate, scale, fade, blink, animate) and easing.
using System;

namespace Cocos2D
{
	/// <summary>Implemented by nodes with opacity and colour (targets of the fade actions).</summary>
	internal interface ICCRGBA
	{
		byte Opacity { get; set; }
		CCColor3B Color { get; set; }
	}

	public class CCMoveBy : CCActionInterval
	{
		protected CCPoint m_positionDelta;
		protected CCPoint m_startPosition;

		public CCMoveBy(float duration, CCPoint position) : base(duration)
		{
			m_positionDelta = position;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_startPosition = target.Position;
		}

		public override void Update(float t)
		{
			if (m_pTarget != null)
				m_pTarget.Position = m_startPosition + m_positionDelta * t;
		}

		public override CCFiniteTimeAction Reverse() { return new CCMoveBy(Duration, -m_positionDelta); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCMoveBy(Duration, m_positionDelta) { Tag = Tag }; }
	}

	public class CCMoveTo : CCMoveBy
	{
		private readonly CCPoint MyEndPosition;

		public CCMoveTo(float duration, CCPoint position) : base(duration, position)
		{
			MyEndPosition = position;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_positionDelta = MyEndPosition - target.Position;
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCMoveTo(Duration, MyEndPosition) { Tag = Tag }; }
	}

	public class CCJumpBy : CCActionInterval
	{
		private readonly CCPoint MyDelta;
		private readonly float MyHeight;
		private readonly uint MyJumps;
		private CCPoint MyStartPosition;

		public CCJumpBy(float duration, CCPoint position, float height, uint jumps) : base(duration)
		{
			MyDelta = position;
			MyHeight = height;
			MyJumps = jumps;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyStartPosition = target.Position;
		}

		public override void Update(float t)
		{
			if (m_pTarget == null)
				return;
			float frac = (t * MyJumps) % 1f;
			if (t >= 1)
				frac = 0;
			float y = MyHeight * 4 * frac * (1 - frac) + MyDelta.Y * t;
			m_pTarget.Position = MyStartPosition + new CCPoint(MyDelta.X * t, y);
		}

		public override CCFiniteTimeAction Reverse() { return new CCJumpBy(Duration, -MyDelta, MyHeight, MyJumps); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCJumpBy(Duration, MyDelta, MyHeight, MyJumps) { Tag = Tag }; }
	}

	/// <summary>Turns the target by an angle in degrees (clockwise-positive). Only the X angle drives Rotation.</summary>
	public class CCRotateBy : CCActionInterval
	{
		protected float m_fAngleX;
		protected float m_fAngleY;
		protected float m_fStartAngleX;
		protected float m_fStartAngleY;

		public CCRotateBy(float duration, float deltaAngle) : this(duration, deltaAngle, deltaAngle)
		{
		}

		public CCRotateBy(float duration, float deltaAngleX, float deltaAngleY) : base(duration)
		{
			m_fAngleX = deltaAngleX;
			m_fAngleY = deltaAngleY;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_fStartAngleX = target.Rotation;
			m_fStartAngleY = target.Rotation;
		}

		public override void Update(float t)
		{
			if (m_pTarget != null)
				m_pTarget.Rotation = m_fStartAngleX + m_fAngleX * t;
		}

		public override CCFiniteTimeAction Reverse() { return new CCRotateBy(Duration, -m_fAngleX, -m_fAngleY); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCRotateBy(Duration, m_fAngleX, m_fAngleY) { Tag = Tag }; }
	}

	/// <summary>Turns the target to an absolute angle the short way round.</summary>
	public class CCRotateTo : CCActionInterval
	{
		protected float m_fDstAngleX;
		protected float m_fDstAngleY;
		protected float m_fStartAngleX;
		protected float m_fStartAngleY;
		protected float m_fDiffAngleX;
		protected float m_fDiffAngleY;

		public CCRotateTo(float duration, float deltaAngle) : this(duration, deltaAngle, deltaAngle)
		{
		}

		public CCRotateTo(float duration, float deltaAngleX, float deltaAngleY) : base(duration)
		{
			m_fDstAngleX = deltaAngleX;
			m_fDstAngleY = deltaAngleY;
		}

		private static void Prepare(float current, float destination, out float start, out float diff)
		{
			start = current % 360f;
			diff = destination - start;
			if (diff > 180)
				diff -= 360;
			if (diff < -180)
				diff += 360;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			Prepare(target.Rotation, m_fDstAngleX, out m_fStartAngleX, out m_fDiffAngleX);
			Prepare(target.Rotation, m_fDstAngleY, out m_fStartAngleY, out m_fDiffAngleY);
		}

		public override void Update(float t)
		{
			if (m_pTarget != null)
				m_pTarget.Rotation = m_fStartAngleX + m_fDiffAngleX * t;
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCRotateTo(Duration, m_fDstAngleX, m_fDstAngleY) { Tag = Tag }; }
	}

	public class CCScaleTo : CCActionInterval
	{
		protected float m_fEndScaleX;
		protected float m_fEndScaleY;
		protected float m_fStartScaleX;
		protected float m_fStartScaleY;
		protected float m_fDeltaX;
		protected float m_fDeltaY;

		public CCScaleTo(float duration, float scale) : this(duration, scale, scale)
		{
		}

		public CCScaleTo(float duration, float scaleX, float scaleY) : base(duration)
		{
			m_fEndScaleX = scaleX;
			m_fEndScaleY = scaleY;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_fStartScaleX = target.ScaleX;
			m_fStartScaleY = target.ScaleY;
			m_fDeltaX = m_fEndScaleX - m_fStartScaleX;
			m_fDeltaY = m_fEndScaleY - m_fStartScaleY;
		}

		public override void Update(float t)
		{
			if (m_pTarget == null)
				return;
			m_pTarget.ScaleX = m_fStartScaleX + m_fDeltaX * t;
			m_pTarget.ScaleY = m_fStartScaleY + m_fDeltaY * t;
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCScaleTo(Duration, m_fEndScaleX, m_fEndScaleY) { Tag = Tag }; }
	}

	/// <summary>Multiplies the target's scale by the given factor.</summary>
	public class CCScaleBy : CCScaleTo
	{
		public CCScaleBy(float duration, float scale) : base(duration, scale, scale)
		{
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_fDeltaX = m_fStartScaleX * m_fEndScaleX - m_fStartScaleX;
			m_fDeltaY = m_fStartScaleY * m_fEndScaleY - m_fStartScaleY;
		}

		public override CCFiniteTimeAction Reverse() { return new CCScaleBy(Duration, 1 / m_fEndScaleX); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCScaleBy(Duration, m_fEndScaleX) { Tag = Tag }; }
	}

	public class CCFadeIn : CCActionInterval
	{
		public CCFadeIn(float duration) : base(duration)
		{
		}

		public override void Update(float t)
		{
			if (m_pTarget is ICCRGBA rgba)
				rgba.Opacity = (byte)Math.Clamp(255 * t, 0, 255);
		}

		public override CCFiniteTimeAction Reverse() { return new CCFadeOut(Duration); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCFadeIn(Duration) { Tag = Tag }; }
	}

	public class CCFadeOut : CCActionInterval
	{
		public CCFadeOut(float duration) : base(duration)
		{
		}

		public override void Update(float t)
		{
			if (m_pTarget is ICCRGBA rgba)
				rgba.Opacity = (byte)Math.Clamp(255 * (1 - t), 0, 255);
		}

		public override CCFiniteTimeAction Reverse() { return new CCFadeIn(Duration); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCFadeOut(Duration) { Tag = Tag }; }
	}

	/// <summary>Fades from the target's current opacity to the given one.</summary>
	public class CCFadeTo : CCActionInterval
	{
		private readonly byte MyToOpacity;
		private byte MyFromOpacity;

		public CCFadeTo(float duration, byte opacity) : base(duration)
		{
			MyToOpacity = opacity;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			if (target is ICCRGBA rgba)
				MyFromOpacity = rgba.Opacity;
		}

		public override void Update(float t)
		{
			if (m_pTarget is ICCRGBA rgba)
				rgba.Opacity = (byte)Math.Clamp(MyFromOpacity + (MyToOpacity - MyFromOpacity) * t, 0, 255);
		}

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCFadeTo(Duration, MyToOpacity) { Tag = Tag }; }
	}

	/// <summary>Toggles visibility the given number of times; restores the original visibility when it ends.</summary>
	public class CCBlink : CCActionInterval
	{
		private readonly uint MyTimes;
		private bool MyOriginalVisible;

		public CCBlink(float duration, uint numOfBlinks) : base(duration)
		{
			MyTimes = numOfBlinks;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			MyOriginalVisible = target.Visible;
		}

		public override void Update(float t)
		{
			if (m_pTarget == null || MyTimes == 0)
				return;
			float slice = 1f / MyTimes;
			float m = t % slice;
			m_pTarget.Visible = t >= 1 ? MyOriginalVisible : m > slice / 2;
		}

		public override void Stop()
		{
			if (m_pTarget != null)
				m_pTarget.Visible = MyOriginalVisible;
			base.Stop();
		}

		public override CCFiniteTimeAction Reverse() { return new CCBlink(Duration, MyTimes); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCBlink(Duration, MyTimes) { Tag = Tag }; }
	}

	/// <summary>Shows the frames of an animation on a sprite, one every DelayPerUnit seconds.</summary>
	public class CCAnimate : CCActionInterval
	{
		private readonly CCAnimation MyAnimation;

		public CCAnimate(CCAnimation animation) : base(animation.DelayPerUnit * animation.Frames.Count)
		{
			MyAnimation = animation;
		}

		public override void Update(float t)
		{
			CCSprite sprite = m_pTarget as CCSprite;
			int count = MyAnimation.Frames.Count;
			if (sprite == null || count == 0)
				return;
			// Each frame gets an equal slice of t here. Cocos2D-XNA's animate splits the time by
			// each frame's delay units and also honours the animation's loop count.
			int index = Math.Clamp((int)(t * count), 0, count - 1);
			if (sprite.DisplayFrame != MyAnimation.Frames[index])
				sprite.DisplayFrame = MyAnimation.Frames[index];
		}

		/// <summary>
		/// CCAnimate does not override Reverse here, so Reverse throws. Cocos2D-XNA's CCAnimate
		/// returns an animate that plays the frames in reverse order.
		/// </summary>
		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCAnimate(MyAnimation) { Tag = Tag }; }
	}

	#region Easing

	/// <summary>Runs an inner action with its time remapped by an easing curve.</summary>
	public abstract class CCActionEase : CCActionInterval
	{
		protected readonly CCActionInterval m_pInner;

		protected CCActionEase(CCActionInterval action) : base(action.Duration)
		{
			m_pInner = action;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			m_pInner.StartWithTarget(target);
		}

		public override void Stop()
		{
			m_pInner.Stop();
			base.Stop();
		}

		public override void Update(float t)
		{
			m_pInner.Update(Ease(t));
		}

		protected abstract float Ease(float t);
	}

	public class CCEaseSineIn : CCActionEase
	{
		public CCEaseSineIn(CCActionInterval action) : base(action)
		{
		}

		protected override float Ease(float t)
		{
			return t >= 1 ? 1 : (float)(1 - Math.Cos(t * Math.PI / 2));
		}

		public override CCFiniteTimeAction Reverse() { return new CCEaseSineOut((CCActionInterval)m_pInner.Reverse()); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCEaseSineIn((CCActionInterval)CopyOf(m_pInner)) { Tag = Tag }; }
	}

	public class CCEaseSineOut : CCActionEase
	{
		public CCEaseSineOut(CCActionInterval action) : base(action)
		{
		}

		protected override float Ease(float t)
		{
			return t >= 1 ? 1 : (float)Math.Sin(t * Math.PI / 2);
		}

		public override CCFiniteTimeAction Reverse() { return new CCEaseSineIn((CCActionInterval)m_pInner.Reverse()); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCEaseSineOut((CCActionInterval)CopyOf(m_pInner)) { Tag = Tag }; }
	}

	public class CCEaseSineInOut : CCActionEase
	{
		public CCEaseSineInOut(CCActionInterval action) : base(action)
		{
		}

		protected override float Ease(float t)
		{
			return t >= 1 ? 1 : (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
		}

		public override CCFiniteTimeAction Reverse() { return new CCEaseSineInOut((CCActionInterval)m_pInner.Reverse()); }

		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCEaseSineInOut((CCActionInterval)CopyOf(m_pInner)) { Tag = Tag }; }
	}

	/// <summary>Overshoots and settles like a spring at the end.</summary>
	public class CCEaseElasticOut : CCActionEase
	{
		private readonly float MyPeriod;

		public CCEaseElasticOut(CCActionInterval action) : base(action)
		{
			MyPeriod = 0.3f;
		}

		protected override float Ease(float t)
		{
			if (t <= 0 || t >= 1)
				return t <= 0 ? 0 : 1;
			double s = MyPeriod / 4;
			return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - s) * Math.PI * 2 / MyPeriod) + 1);
		}

		/// <summary>
		/// CCEaseElasticOut does not override Reverse here, so Reverse throws through the base
		/// class. Cocos2D-XNA's elastic-out ease reverses to an elastic-in ease around the reversed
		/// inner action.
		/// </summary>
		public override object Copy(ICCCopyable zone) { return zone != null ? base.Copy(zone) : new CCEaseElasticOut((CCActionInterval)CopyOf(m_pInner)) { Tag = Tag }; }
	}

	#endregion
}
