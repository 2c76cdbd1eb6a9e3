namespace EASYKASIR.Models
{
    /// <summary>
    /// Entry of the template data store, addressed by a string id.
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
