// Stand-in for the IPWorks ZIP component (nsoftware.IPWorksZip.Zip): it refuses every runtime licence.
using System.ComponentModel;

namespace nsoftware.IPWorksZip
{
    public class Zip
    {
        public Zip(string RuntimeLicense)
        {
            throw new LicenseException(typeof(Zip), this, "The IPWorks ZIP runtime licence was refused.");
        }

        public string ArchiveFile { get; set; }
        public string ExtractToPath { get; set; }

        public void Scan()
        {
        }

        public void Extract(string Filenames)
        {
        }
    }
}
