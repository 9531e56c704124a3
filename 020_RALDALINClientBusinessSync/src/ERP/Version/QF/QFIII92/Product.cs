/*
 * Reads extended ERP product data for a list of product IDs with one SQL query against ptype. Each
 * row is returned twice over: as a typed ERPCustomField and as a dictionary stored in its
 * OtherColumn. Batch dates and the job number come from stock rows in warehouses mapped to the
 * shop. Business scope is returned as a comma-separated list of class names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.Product
    {
        #region 自定义字段操作

        /// <summary>
        /// 获取扩展信息，查询结果的所有列同时作为其他属性返回
        /// </summary>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            // A null or empty list gives null, not an empty list.
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }

            // Duplicate IDs are removed, so "5","5" becomes a single 5. The numbers are joined
            // with commas into the IN list.
            var productIds = productIdList.Select(i => i.ToInt32IfNullOrEmpty(0)).ToList().Distinct();
            string strProductIds = string.Join(",", productIds);
            // Each of the three batch subqueries takes the top stock row ordered by ValidityPeriod
            // ascending, that is the earliest expiry, in the shop's mapped warehouses. They run
            // separately, so with equal expiries they may read different rows. Style 23 formats
            // dates as yyyy-mm-dd. stuff over for xml path('') builds a list such as ",A,B" and
            // removes the first comma. shopId fills slots {0} to {2}.
            var sqlOrder = string.Format(@"select 
                                p.Rec as ErpProductId,
                                p.E_Name,
                                p.ChymistryName,
                                p.[Standard],
                                p.[Type],
                                p.PermitNo,
                                p.PermitNoPeriod,
                                p.D_Std,
                                p.TypeStatus,
                                p.UsefulLifeMonth,
                                p.UsefulLifeDay,
                                p.ProArea,
                                c.fullname as Factory,
                                k.name as GSPAttr,
                                p.Conserve,
                                p.StorageCondition,
                                p.UseWay,
                                p.UseNum,
                                p.Ingredient,
                                isnull((select FullName from cstype where rec=p.LicenseHolder),'') as LicenseHolderName,
                                p.Indications,
                                p.Name,
                                (select  top 1 CONVERT(varchar(100),OutFactoryDate, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec
                                     and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={0})
                                 order by ValidityPeriod ASC ) as OutFactoryDate,
                                (select  top 1 JobNumber  from [dbo].[GoodsStocks] a Where PRec=p.rec
                                    and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={1})
                                order by ValidityPeriod ASC ) as JobNumber,
                                (select  top 1 CONVERT(varchar(100),ValidityPeriod, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec 
                                and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={2})
                                order by ValidityPeriod ASC ) as ValidityPeriod,
                                stuff((select distinct ','+b.FullName from PtypeWorkRange a
                                        inner join lbtype b on a.PtypeClassID=b.Rec where  a.PRec=p.rec for xml path('')),1,1,'') as BusinessScope
                            from ptype p
                            left JOIN cstype c on c.Rec=p.Area
                            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                            where p.Rec in({3});", shopId, shopId, shopId, strProductIds);
            var firstLevel = db.GetDataTable(sqlOrder);

            var one = new Dictionary<string, object>();
            var list = new List<ERPCustomField>();
            foreach (DataRow row in firstLevel.Rows)
            {
                // The row is turned into a dictionary that sits on OtherColumn beside the
                // properties that ToEntity maps.
                one = row.ToDictionary(false, false);
                var temp = row.ToEntity<ERPCustomField>();
                temp.OtherColumn = one;
                list.Add(temp);
            }

            // Only IDs found in ptype produce rows, so the list can be shorter than the input, and
            // it is empty when none match.
            return list;
        }


        #endregion
    }
}
