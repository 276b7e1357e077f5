/*
 * Bundles a package construct with its XML text, conversion result, parent folder ID and folder
 * contents type, all passed in through the constructor.
 */
using BelveNex.Importing;
using BelveNex.Constructs.v11;

namespace BelveNex.SMC.Managers
{
    internal class ImportConstruct
    {
        public string ParentFolderID { get; private set; }
        /// <summary>
        /// Unlike the other properties, XML can be replaced after construction.
        /// </summary>
        public string XML { get; set; }
        public AML3ConversionResult ConvertTaskResult { get; private set; }
        public ConstructType FolderContentsType { get; private set; }
        public PackageConstruct1100 Package { get; private set; }

        public ImportConstruct(PackageConstruct1100 thePackage, string xml, AML3ConversionResult result, string folderID, ConstructType folderContentsType)
        {
            Package = thePackage;
            XML = xml;
            ConvertTaskResult = result;
            ParentFolderID = folderID;
            FolderContentsType = folderContentsType;
        }
    }
}
