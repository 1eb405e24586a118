namespace RenteRix.Models
{
    /// <summary>
    /// A delivery area that restaurants belong to.
    /// </summary>
    public class Area
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
