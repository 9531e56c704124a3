/*
 * Request base type that carries only the integer shop Id.
 */
namespace RALDALIN.Client.Model
{
    public class BaseRequest
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopId { get; set; }
    }
}
