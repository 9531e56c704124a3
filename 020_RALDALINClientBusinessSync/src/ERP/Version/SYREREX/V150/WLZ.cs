/*
 * Declares WLZ, inheriting all of HH.V133.WLZ with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class WLZ : HH.V133.WLZ
    {

    }
}
