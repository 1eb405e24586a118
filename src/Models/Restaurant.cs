namespace RenteRix.Models
{
    /// <summary>
    /// A customer. AreaName is filled from the Areas table by the queries that join it.
    /// </summary>
    public class Restaurant
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int? AreaId { get; set; }
        public string AreaName { get; set; }
        public bool IsLongOrderRestaurant { get; set; }
        public bool AllowsReturns { get; set; }
    }
}
