namespace RenteRix.Models
{
    /// <summary>
    /// The shop's own details. App loads the shared Instance at start-up and the settings screen
    /// edits and saves it.
    /// </summary>
    public class Company
    {
        public static Company Instance { get; } = new Company();

        public string Name { get; set; }
        public string Address { get; set; }
        public string ABN { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string BankDetails { get; set; }
        public string ThankYouMessage { get; set; }
        public double ShopNameFontSize { get; set; }
    }
}
