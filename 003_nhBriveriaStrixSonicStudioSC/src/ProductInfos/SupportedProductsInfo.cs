/*
 * Product ID table with five slots: only the first NumSupportedProduct (2) hold IDs, and the rest
 * are "-".
 */
namespace ProductInfos
{
    class SupportedProductsInfo
    {
        public static int NumSupportedProduct = 2;
        public static string[] ProductID = new string[5] {
            "180c", 
            "180d",
            "-",
            "-",
            "-"
        };
    }
}
