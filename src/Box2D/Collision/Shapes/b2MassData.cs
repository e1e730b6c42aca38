using Box2D.Common;

namespace Box2D.Collision.Shapes
{
	public struct b2MassData
	{
		/// <summary>
		/// Never assigned here, so it keeps the default struct value: zero mass, center and
		/// inertia.
		/// </summary>
		public static b2MassData Default;

		/// <summary>
		/// The mass of the shape, usually in kilograms.
		/// </summary>
		public float mass;

		/// <summary>
		/// The position of the shape's centroid relative to the shape's origin.
		/// </summary>
		public b2Vec2 center;

		/// <summary>
		/// The rotational inertia of the shape.
		/// </summary>
		public float I;
	}
}
