namespace EASYKASIR.Models
{
    /// <summary>
    /// Pages reachable from the home menu.
    /// </summary>
    public enum MenuItemType
    {
        Penjualan,
        Cart
    }
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
