/*
 * Result codes for bill edits: zero means success, negatives name the failing step.
 */
namespace RALDALIN.SDK.SymeVia.Result
{
    public enum EHHMarsBillEditResultCode
    {
        Success = 0,//成功

        AutoPassFailed = -999,

        AddFailed = -1,//新增失败

        UpdateFailed = -2,//修改失败

        CancelFailed = -3//-取消失败
    }
}
