/*
 * Stores raw "origin" copies of other bills received for a shop, and reads the latest update time
 * for each bill type. The single-item methods forward to the shop's data-access object from
 * FactoryQCTDB and return its result. The list overloads for move, buy-return and buy bills call
 * the matching single-item store method once per item.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOtherBillOriginDal
    {
        /// <summary>
        /// Marked virtual, so a derived class can replace this lookup.
        /// </summary>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId, EOtherBill billType)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).GetLastUpdateTime(db, shopId, billType);
        }

        public bool SetRaldalinOtherBillOrigin(IDataBase db, RaldalinOtherBillOrigin model)
        {
            // The shop comes from model.ShopId, so model must be non-null and have its shop set.
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(model.ShopId).SetRaldalinOtherBillOrigin(db, model);
        }

        public bool AddMoveBillOrigin(IDataBase db, int shopId, MoveBillIndexResult model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddMoveBillOrigin(db, shopId, model);
        }

        public bool AddMoveBillOrigin(IDataBase db, int shopId, List<MoveBillIndexResult> list)
        {
            // A null or empty list returns false and stores nothing.
            if (list == null || list.Count == 0)
            {
                return false;
            }

            // Per-item results are discarded, so true comes back even if every insert reported
            // false. If an insert throws, the items before it have already been passed to the
            // store. The data-access object is fetched again on each pass.
            foreach (MoveBillIndexResult iitem in list)
            {
                FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddMoveBillOrigin(db, shopId, iitem);
            }

            return true;
        }

        public bool AddBuyReturnOrigin(IDataBase db, int shopId, BuyReturnIndexResult model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddBuyReturnOrigin(db, shopId, model);
        }

        /// <summary>
        /// Same loop pattern as the move-bill list overload: false only for a null or empty list.
        /// </summary>
        public bool AddBuyReturnOrigin(IDataBase db, int shopId, List<BuyReturnIndexResult> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            foreach (BuyReturnIndexResult iitem in list)
            {
                FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddBuyReturnOrigin(db, shopId, iitem);
            }

            return true;
        }

        public bool AddBuyBillOrigin(IDataBase db, int shopId, BuyIndexResult model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddBuyBillOrigin(db, shopId, model);
        }

        /// <summary>
        /// Same loop pattern again for buy bills, with true returned once the loop completes.
        /// </summary>
        public bool AddBuyBillOrigin(IDataBase db, int shopId, List<BuyIndexResult> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            foreach (BuyIndexResult iitem in list)
            {
                FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddBuyBillOrigin(db, shopId, iitem);
            }

            return true;
        }

        public bool AddUtilityBillOrigin(IDataBase db, int shopId, UtilityBillRequest model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddUtilityBillOrigin(db, shopId, model);
        }
        /// <summary>
        /// Takes the same request type as AddUtilityBillOrigin and differs only in the store method
        /// it calls.
        /// </summary>
        public bool AddCashUtilityBillOrigin(IDataBase db, int shopId, UtilityBillRequest model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddCashUtilityBillOrigin(db, shopId, model);
        }

        public bool AddPaymentBillOrigin(IDataBase db, int shopId, PaymentBillListItemResult model)
        {
            return FactoryQCTDB.GetRaldalinOtherBillOriginDal(shopId).AddPaymentBillOrigin(db, shopId, model);
        }
    }
}
