/*
 * Declares a class implementing IWmsBillCode with an empty body.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class WmsBillCode : IWmsBillCode
    {
    }
}
