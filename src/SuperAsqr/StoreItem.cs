/*
 * Holds one store entry: display text, an icon name, an integer value, an optional id and an item
 * type.
 */
namespace SuperAsqr
{
    public class StoreItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Value { get; set; }
        public string Icon { get; set; }
        public string Id { get; set; }
        public StoreItemType ItemType { get; set; }
        /// <summary>
        /// By default a store item is a game item with an empty id.
        /// </summary>
        public StoreItem(string name, string description, int value, string icon, StoreItemType itemType = StoreItemType.GameItem, string id = "")
        {
            this.Name = name;
            this.Description = description;
            this.Value = value;
            this.Icon = icon;
            this.ItemType = itemType;
            this.Id = id;
        }
    }
}
