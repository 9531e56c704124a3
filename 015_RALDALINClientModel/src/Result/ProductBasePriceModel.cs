/*
 * Holds two integer tallies, success and fail.
 */
namespace RALDALIN.Client.Model.Result
{
    public class ProductBasePriceModel
    {
        public int success { get; set; }

        public int fail { get; set; }
    }
}
