/*
 * Declares this MultiERP data access class with no members of its own; every behaviour comes from
 * its InterFace base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinMultiNewOrderItemsSplitDal : InterFace.RaldalinMultiNewOrderItemsSplitDal
    {
    }
}
