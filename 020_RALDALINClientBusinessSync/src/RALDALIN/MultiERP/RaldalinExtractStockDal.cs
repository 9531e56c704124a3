/*
 * Declares this MultiERP data access class with an empty body, so it behaves exactly like its
 * InterFace base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
    }
}
