/*
 * Inserts return and exchange inbound orders, with or without items, into the current ledger's
 * database when one is set. Both overloads check db.MultiDb and its DB. If either is null they
 * hand the original db to the base insert; otherwise they hand over the ledger's own connection,
 * so the rows land there.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// 多账套退换入库单数据
    /// </summary>
    public class RaldalinUpInOrderDal : InterFace.RaldalinUpInOrderDal
    {
        public override bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {

                return base.AddRaldalinUpInOrder(db, order);
            }
            return base.AddRaldalinUpInOrder(db.MultiDb.DB, order);
        }

        public override bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItem)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {

                return base.AddRaldalinUpInOrder(db, order, raldalinUpOrderItem);
            }
            return base.AddRaldalinUpInOrder(db.MultiDb.DB, order, raldalinUpOrderItem);
        }
    }
}
