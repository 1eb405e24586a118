// Stand-in, not EPPlus code: EPPlus 4.5.3.3, the only EPPlus served here, has no licence setting.
// This adds the LicenseContext enum and a static ExcelPackage.LicenseContext property so that
// ReportsViewModel's licence line compiles; the value is only kept, nothing reads it.
namespace OfficeOpenXml
{
    public enum LicenseContext
    {
        NonCommercial
    }

    public static class ExcelPackageLicenseExtensions
    {
        private static LicenseContext? _licenseContext;

        extension(ExcelPackage)
        {
            public static LicenseContext? LicenseContext
            {
                get => _licenseContext;
                set => _licenseContext = value;
            }
        }
    }
}
