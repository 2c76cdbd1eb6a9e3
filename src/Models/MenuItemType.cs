/*
 * Three menu choices, with underlying values 0, 1 and 2 in declared order.
 */
namespace EASYKASIR.Models
{
    public enum MenuItemType
    {
        Penjualan,
        Keranjang,
        LogOut
    }
}
