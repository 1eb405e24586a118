using System.Collections.Generic;

namespace RenteRix.Models
{
    /// <summary>
    /// A named set of lines a restaurant orders often.
    /// </summary>
    public class OrderTemplate
    {
        public int Id { get; set; }
        public int RestaurantId { get; set; }
        public string RestaurantName { get; set; }
        public string TemplateName { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
    }
}
