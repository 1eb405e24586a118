namespace RenteRix.Models
{
    /// <summary>
    /// A product with the price a restaurant pays and the shop's cost to make it.
    /// </summary>
    public class BanhMiType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal SellingPrice { get; set; }
        public decimal CostPrice { get; set; }
    }
}
