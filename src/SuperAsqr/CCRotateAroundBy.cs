/*
 * An action that turns a node by an angle while moving it along a circle around a fixed point, so
 * it orbits and spins together.
 */
using System;

using Cocos2D;

namespace SuperAsqr
{
	public class CCRotateAroundBy : CCRotateBy
	{
		private CCPoint rotationPoint_;
		private CCPoint startPosition_;
		public CCRotateAroundBy(float t, float angle, CCPoint rotationPoint) : base(t, angle, angle)
		{
			rotationPoint_ = rotationPoint;
		}

		protected internal override void StartWithTarget(CCNode target)
		{
			base.StartWithTarget(target);
			// The start position is stored so each Update rotates from it rather than from the
			// last frame's position.
			startPosition_ = target.Position;
		}

		public override void Update(float time)
		{
			// Rotates the offset from the pivot by -angle*time degrees, which is clockwise; e.g.
			// pivot (0,0), start (100,0), angle 90, time 1 gives (0,-100).
			double newPosX = Math.Cos(CCMathHelper.ToRadians(-m_fAngleX*time)) * (startPosition_.X - rotationPoint_.X) - Math.Sin(CCMathHelper.ToRadians(-m_fAngleX*time)) * (startPosition_.Y - rotationPoint_.Y) + rotationPoint_.X;
			double newPosY = Math.Sin(CCMathHelper.ToRadians(-m_fAngleX*time)) * (startPosition_.X - rotationPoint_.X) + Math.Cos(CCMathHelper.ToRadians(-m_fAngleX*time)) * (startPosition_.Y - rotationPoint_.Y) + rotationPoint_.Y;
			m_pTarget.Position = new CCPoint((float)newPosX, (float)newPosY);
			// The node's own rotation follows the same fraction of the angle.
			m_pTarget.Rotation = m_fStartAngleX + m_fAngleX * time;
		}
	}
}
