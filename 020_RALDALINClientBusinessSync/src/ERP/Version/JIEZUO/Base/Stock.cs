/*
 * Declares Stock as an IStock with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    public class Stock : IStock
    {
    }
}
