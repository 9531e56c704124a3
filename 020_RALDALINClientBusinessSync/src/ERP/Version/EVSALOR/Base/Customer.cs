/*
 * Maintains the IsEcDelete flag on one shop's rows in the RaldalinCustomerRelations table of the
 * raldalin_sys_data database. GetAllEcShopStoreId reads the distinct EcShopStoreID values stored
 * for a shop. ResetAllIsEcDeleteRaldalinCustomerRelation clears every set flag.
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId runs that same reset itself before flagging
 * the given stores, so after a call that reaches the update only those stores stay flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR.Base
{
    public class Customer:ERP.Interface.ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string selStr = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};"
                  , "raldalin_sys_data.."
                  , shopId);
            return db.GetDataTable(selStr).ToIntList();
        }
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
           string updStr = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;"
                , "raldalin_sys_data.."
                , shopId);
            return db.ExecSQL(updStr);
        }
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false without touching the table.
            if (!(storeIdList != null && storeIdList.Any()))
            {
                return false;
            }
            bool updateBool = false;
            // Zero IDs are removed from the caller's own list object before de-duplication; if
            // nothing remains, the method returns false and not even the reset runs.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            // The reset runs first and its result is ignored; the returned value comes only from
            // the flagging statements.
            string updStr1 = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;"
                   , "raldalin_sys_data.."
                    , shopId);
                //把所有的IsEcDelete还原成0
                db.ExecSQL(updStr1);

                //判断传入的ID列表：storeIdList个数 < 一次 SQL查询处理的最大个数（100）
                if (storeIdList.Count < 100)
                {
                    // Exactly 100 IDs take the batched path, which then builds a single statement.
                    string updStr2 = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});"
                        , "raldalin_sys_data.."
                        , shopId, storeIdList.ToJoinString<int>(','));
                    updateBool = db.ExecSQL(updStr2);
                }
                else
                {
                    // Larger lists are cut into pages of 100, each page becoming its own UPDATE
                    // appended to one script run in a single ExecSQL call: 250 IDs give statements
                    // of 100, 100 and 50, and the empty fourth page ends the loop.
                    StringBuilder regexStr = new StringBuilder(1000);
                    int currentPage = 1;
                    int pageSize = 100;
                    while (true)
                    {
                        var onlyOneIdList = storeIdList.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

                        if (onlyOneIdList == null || !onlyOneIdList.Any())
                        {
                            break;
                        }
                        regexStr.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});"
                       , "raldalin_sys_data.."
                       , shopId, onlyOneIdList.ToJoinString<int>(',')));
                        currentPage = currentPage + 1;
                    }
                    updateBool = db.ExecSQL(regexStr.ToString());
                }
            
            return updateBool;
        }
    }
}
