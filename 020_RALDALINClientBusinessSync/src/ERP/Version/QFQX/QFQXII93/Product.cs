/*
 * Loads extra attributes for a set of ERP product IDs. It runs one query over ptype that joins the
 * area and quality-check names, takes batch details from the soonest-expiring stock in storages
 * mapped to the shop, and builds a comma list of business scopes. Each result row becomes an
 * ERPCustomField, and all of the row's columns are kept in its OtherColumn dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Product : QF.QFIII92.Product
    {
        #region 返回商品自定义字段信息(传入商品ID列表)
        /// <summary>
        /// 返回商品自定义字段信息(传入商品ID列表)    
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productIdList"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db
            , List<string> productIdList, int shopId)
        {

            // A null or empty ID list returns null rather than an empty list.
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }
            // Each ID is converted to an integer with a fallback of 0, and duplicates are removed,
            // so ["12","12"] yields a single 12 in the IN list.
            var ids = productIdList.Select(i => i.ToInt32IfNullOrEmpty(0)).ToList().Distinct();
            //将商品ID转换为int类型并拼接成字符串,防止sql注入
            string ptypeids = string.Join(",", ids);
            db.AddInParam("ProductIds", ptypeids);


            // The three GoodsStocks subqueries each take the row with the earliest ValidityPeriod
            // in the shop's mapped storages; style 23 gives yyyy-mm-dd. BusinessScope joins the
            // distinct scope names with FOR XML PATH, and STUFF removes the leading comma.
            // LicenseHolderName and Indications are always empty strings.
            string sql = $@"select 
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
                                '' as LicenseHolderName,
                                '' as Indications,
                                p.Name,
                                (select  top 1 CONVERT(varchar(100),OutFactoryDate, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec 
                                and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={shopId})
                                order by ValidityPeriod ASC ) as OutFactoryDate,
                                (select  top 1 JobNumber  from [dbo].[GoodsStocks] a Where PRec=p.rec
                                and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={shopId})
                                order by ValidityPeriod ASC ) as JobNumber,
                                (select  top 1 CONVERT(varchar(100),ValidityPeriod, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec
                                and  a.krec in (select ErpStorageID from RaldalinStorageRelations where shopID={shopId})
                                order by ValidityPeriod ASC ) as ValidityPeriod,
                                stuff((select distinct ','+b.FullName from PtypeWorkRange a
									inner join lbtype b on a.PtypeClassID=b.Rec where  a.PRec=p.rec for xml path('')),1,1,'') as BusinessScope
                            from ptype p
                            left JOIN cstype c on c.Rec=p.Area
                            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                            where p.Rec in({ptypeids});";

            var tb = db.GetDataTable(sql);
            Dictionary<string, object> dic = new Dictionary<string, object>();
            var oList = new List<ERPCustomField>();
            // Each row is read twice: once into a dictionary of every column and once into the
            // typed entity. The dictionary is what carries the columns the entity does not map.
            foreach (DataRow dr in tb.Rows)
            {
                dic = dr.ToDictionary(false, false);
                var erpCustomField = (dr.ToEntity<ERPCustomField>());
                erpCustomField.OtherColumn = dic;
                oList.Add(erpCustomField);
            }
            return oList;
        }
        #endregion


    }
}
