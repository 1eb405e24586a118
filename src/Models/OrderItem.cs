/*
 * Holds one priced line of an order or template; Quantity raises change for itself and for
 * SubTotal and SubTotalCost, so bound totals refresh when a screen edits the count.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenteRix.Models
{
    /// <summary>
    /// One line of an order or a template. DeliveryDate is null on lines loaded from a template.
    /// </summary>
    public class OrderItem : ObservableObject
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public int BanhMiTypeId { get; set; }
        public string BanhMiTypeName { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitCostPrice { get; set; }
        public DateTime? DeliveryDate { get; set; }

        private int _quantity;
        public int Quantity
        {
            get => _quantity;
            set
            {
                // SetProperty returns false when the value is unchanged, so the two derived
                // notifications fire only on a real change.
                if (SetProperty(ref _quantity, value))
                {
                    OnPropertyChanged(nameof(SubTotal));
                    OnPropertyChanged(nameof(SubTotalCost));
                }
            }
        }

        public decimal SubTotal => Quantity * UnitPrice;
        public decimal SubTotalCost => Quantity * UnitCostPrice;
    }
}
