/*
 * Declares the SkuERP RaldalinUpOutOrderDal; it adds no members, so its base class supplies
 * everything.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    using System.Data.Common;

    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

    public class RaldalinUpOutOrderDal : InterFace.RaldalinUpOutOrderDal
    {
    }
}
