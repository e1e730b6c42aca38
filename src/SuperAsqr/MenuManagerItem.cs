namespace SuperAsqr
{
	/// <summary>
	/// A button and its neighbours for pad navigation; any neighbour may be null.
	/// </summary>
	public class MenuManagerItem
	{
		public AsqrMenuItem MenuItem
		{
			get;
			private set;
		}

		public AsqrMenuItem Left
		{
			get;
			private set;
		}

		public AsqrMenuItem Right
		{
			get;
			private set;
		}

		public AsqrMenuItem Up
		{
			get;
			private set;
		}

		public AsqrMenuItem Down
		{
			get;
			private set;
		}

		public MenuManagerItem(AsqrMenuItem menuItem, AsqrMenuItem left, AsqrMenuItem right, AsqrMenuItem up, AsqrMenuItem down)
		{
			MenuItem = menuItem;
			Left = left;
			Right = right;
			Up = up;
			Down = down;
		}
	}
}
