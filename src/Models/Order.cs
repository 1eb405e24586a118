using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenteRix.Models
{
    /// <summary>
    /// An order of one restaurant. IsPaid and IsPrinted raise change because the screens flip them
    /// on rows already listed.
    /// </summary>
    public class Order : ObservableObject
    {
        public int Id { get; set; }
        public int RestaurantId { get; set; }
        public string RestaurantName { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalCost { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();

        private bool _isPaid;
        public bool IsPaid
        {
            get => _isPaid;
            set => SetProperty(ref _isPaid, value);
        }

        private bool _isPrinted;
        public bool IsPrinted
        {
            get => _isPrinted;
            set => SetProperty(ref _isPrinted, value);
        }

        public decimal Profit => TotalAmount - TotalCost;
    }
}
