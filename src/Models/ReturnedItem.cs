using System;

namespace RenteRix.Models
{
    /// <summary>
    /// Banh mi a restaurant gave back, credited on its next invoice at the price it was sold for.
    /// </summary>
    public class ReturnedItem
    {
        public int Id { get; set; }
        public int RestaurantId { get; set; }
        public string RestaurantName { get; set; }
        public int BanhMiTypeId { get; set; }
        public string BanhMiTypeName { get; set; }
        public int Quantity { get; set; }
        public DateTime ReturnDate { get; set; }
        public DateTime OriginalDeliveryDate { get; set; }
        public decimal UnitPrice { get; set; }
        public bool AppliedAsCredit { get; set; }
        public DateTime? CreditAppliedDate { get; set; }

        public decimal CreditAmount => Quantity * UnitPrice;
    }
}
