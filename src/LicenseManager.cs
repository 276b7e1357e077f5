/*
 * Defines a license manager class whose only member is an empty constructor.
 */
using System.Security.Cryptography;
using BelveNex.Utilities.v11;

namespace BelveNex.SMC.Managers
{
    public class LicenseManager
    {
        public LicenseManager()
        {

        }


    }
}
