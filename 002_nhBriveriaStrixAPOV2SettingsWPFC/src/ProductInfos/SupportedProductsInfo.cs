/*
 * Static count of supported products and a five-slot product ID list padded with "-".
 */
namespace ProductInfos
{
    class SupportedProductsInfo
    {
        public static int NumSupportedProduct = 2;
        public static string[] ProductID = { "180c", "180d", "-", "-", "-"};
    }
}
