/*
 * Wraps one Item for display and titles it with the item's Text; a null item gives a null title.
 */
using EASYKASIR.Models;

namespace EASYKASIR.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        public ItemDetailViewModel(Item item = null)
        {
            Title = item?.Text;
            Item = item;
        }
    }
}
