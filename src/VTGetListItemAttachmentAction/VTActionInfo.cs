/*
 * Holds three strings, NWA, AdapterType and AdapterAssembly, exactly as passed to the constructor.
 * There are no checks, so null or empty values are kept as given.
 */
namespace VTGetListItemAttachmentAction
{
    public class VTActionInfo
    {
        #region Properties

        public string NWA
        {
            get;
            set;
        }

        public string AdapterType
        {
            get;
            set;
        }

        public string AdapterAssembly
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public VTActionInfo(string _nwa, string _adapterType, string _adapterAssembly)
        {
            this.NWA = _nwa;
            this.AdapterType = _adapterType;
            this.AdapterAssembly = _adapterAssembly;
        }

        #endregion
    }
}
