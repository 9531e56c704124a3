namespace RALDALIN.SDK.FxS3.Model
{
    /// <summary>
    /// Content of the FxApi.AllocateToken call. The call is authorised by the app id and secret
    /// alone, so the content carries no fields ("{}" where the V2 protocol sends content).
    /// </summary>
    public class GetTokenParam
    {
    }
}
