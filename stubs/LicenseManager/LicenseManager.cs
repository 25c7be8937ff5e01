// Stand-in for the maker's licence manager (ZenteDor.LicenseManager), which cannot be had.
// It validates no licence: every check is refused and the description says why.
using System;

namespace ZenteDor.LicenseManager
{
    public class LicenseManager
    {
        private string description = "";

        public bool ValidateLicence(string productCode, string productName, string keyFile, DateTime now, bool checkExpiry)
        {
            description = "sustituto sin el gestor de licencias del fabricante, no valida ninguna licencia (" + productCode + " " + productName + ", " + keyFile + ")";
            return false;
        }

        public string getDescription()
        {
            return description;
        }

        public string getCompany()
        {
            return "";
        }

        public int getLicenseQuantity()
        {
            return 0;
        }
    }
}
