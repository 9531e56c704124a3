/*
 * Carries only a message string, with no state or identifier fields.
 */
namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 添加会员卡API调用返回对象
    /// </summary>
    public class AddVipCardResult
    {
        public string message { get; set; }
    }
}
