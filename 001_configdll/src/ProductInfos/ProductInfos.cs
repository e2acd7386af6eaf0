/*
 * Holds the product identity, company, version, trademark and vendor strings as compile-time
 * constants. The major, minor and patch parts are repeated inside the combined version strings,
 * and the combined strings are not built from those parts.
 */
using System.Windows.Interop;

namespace ProductInfos
{
    static class ProductAssemblyInfos
    {
		public const string g_sAssemblyProduct             =     "nhBriveriaStrix";
		public const string g_sAssemblyDisplayProductName  =    "BriveriaStrix";
		public const string g_sAssemblyTechno              =        "Nahimic";
		public const string g_sAssemblyProductType         =            "APO";
		public const string g_sAssemblyCompany             = "ObroDorcomputer.Inc";
		public const string g_sAssemblyWebSite             =       "www.briveria.example";
		public const string g_sAssemblyVersionMajor        =              "1";
		public const string g_sAssemblyVersionMinor        =              "1";
		public const string g_sAssemblyVersionPatch        =             "22";
		/// <summary>
		/// Because these are const, their values are copied into any assembly that reads them when
		/// it is compiled. Changing one means rebuilding those callers.
		/// </summary>
		public const string g_sAssemblyVersion             =          "1.1.22";
		public const string g_sAssemblyShortVersion        =          "1.1.22";
		public const string g_sAssemblyTrademark           =        "Nahimic";
		public const string g_sAssemblyCopyright           = "Copyright ObroDorcomputer.Inc© 2015-2017";
		/// <summary>
		/// This keeps the three-part version and adds a fourth build part.
		/// </summary>
		public const string g_sAssemblyFileVersion         =     "1.1.22.65475";
		/// <summary>
		/// This value is g_sAssemblyCompany and g_sAssemblyProduct joined by a dot, but it is
		/// written out by hand. Changing either of those does not update it.
		/// </summary>
		public const string g_sAssemblyAppUserModelID      =     "ObroDorcomputer.Inc.nhBriveriaStrix";
		public const string g_sAWSSequenceID               =              "<AWS_SEQUENCE_ID>";
		public const string g_sAWSProgKey                  =              "<AWS_PROG_KEY>";
		public const string g_sAssemblyVendorID            =                   "0b05";

    }
}
