// Stand-in for Box2D's Box2D.Common.b2Vec2, the vector type of src/Box2D's b2MassData.
namespace Box2D.Common
{
	public struct b2Vec2
	{
		public float x;
		public float y;
	}
}
