/*
 * An action that turns a node to a target angle while carrying it around a fixed point by the same
 * amount, so it orbits and spins together.
 */
using System;

using Cocos2D;

namespace SuperAsqr
{
	public class CCRotateAroundTo : CCRotateTo
	{
		private CCPoint rotationPoint_;
		private CCPoint startPosition_;

		public CCRotateAroundTo(float t, float angle, CCPoint rotationPoint) : base(t, angle, angle)
		{
			rotationPoint_ = rotationPoint;
		}
		
		protected internal override void StartWithTarget(CCNode target)
		{
			// The base call comes first because it sets the start angle and angle difference that
			// Update reads.
			base.StartWithTarget(target);
			startPosition_ = target.Position;
		}
		
		public override void Update(float time)
		{
			// Rotates the offset from the pivot by the negated fraction of the angle difference;
			// e.g. pivot (50,50), start (150,50), difference 180, time 0.5 gives (50,-50).
			double newPosX = Math.Cos(CCMathHelper.ToRadians(-m_fDiffAngleX*time)) * (startPosition_.X - rotationPoint_.X) - Math.Sin(CCMathHelper.ToRadians(-m_fDiffAngleX*time)) * (startPosition_.Y - rotationPoint_.Y) + rotationPoint_.X;
			double newPosY = Math.Sin(CCMathHelper.ToRadians(-m_fDiffAngleX*time)) * (startPosition_.X - rotationPoint_.X) + Math.Cos(CCMathHelper.ToRadians(-m_fDiffAngleX*time)) * (startPosition_.Y - rotationPoint_.Y) + rotationPoint_.Y;
			m_pTarget.Position = new CCPoint((float)newPosX, (float)newPosY);
			m_pTarget.Rotation = m_fStartAngleX + m_fDiffAngleX * time;
		}
	}
}
