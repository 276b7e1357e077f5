using BelveNex.Constructs.v11;

namespace BelveNex.BPAServer.Migration.v11
{
    /// <summary>
    /// Reads package XML (the form PackageConstruct1100.SerializeToXml writes).
    /// </summary>
    public class ImportManager
    {
        /// <summary>Throws InvalidOperationException when the text is not package XML.</summary>
        public PackageConstruct1100 ConvertXmlToPackage(string xml)
        {
            return ConstructXml.FromXml<PackageConstruct1100>(xml);
        }
    }
}
