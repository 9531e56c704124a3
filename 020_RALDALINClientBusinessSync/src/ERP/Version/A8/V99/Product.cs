/*
 * Maps store SKU units and product lookups onto the ERP product tables, extending V989.Product.
 * GetErpUnitsId resolves each unit name to a PType_Units id and inserts any unit that is missing.
 * AddGp_InsertUnitConvertSet relies on those ErpUnitId values to build the unit-conversion rows
 * and to rewrite the auxiliary sale-unit row. The lookup methods each return the first leaf,
 * non-deleted ptype row matched by barcode, user code, name or typeId. Parameters are staged on
 * the shared db object with AddInParam just before the call that uses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public  class Product : V989.Product
    {
    
        #region 获取ERP单位信息
        /// <summary>
        /// Sets ErpUnitId on each unit in place and returns the same list. A unit whose name
        /// matches a PType_Units FullName takes that row's UnitsId, and every other unit is
        /// inserted. shopId is used only in the generated UserCode.
        /// </summary>
        protected virtual List<Unit> GetErpUnitsId(IDataBase db, List<Unit> list,int shopId)
        {
            var names = list.Select(p => p.name).ToArray();

            var sql = "select * from PType_Units where FullName in(" + names.ToJoinSqlString() + ")";
         
            var dt = db.GetDataTable(sql);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (var unit in list)
                {
                    // The name goes into a DataTable filter expression, so single quotes are
                    // doubled, and a null name is matched as an empty string.
                    var row = dt.Select("FullName='" + (unit.name ?? "").Replace("'", "''") + "'").FirstOrDefault();
                    if (row != null)
                    {
                        unit.ErpUnitId = row["UnitsId"].ToString();
                    }
                }
            }

            // Only units that still have no id after the lookup are inserted. They are sorted by
            // rate ascending, so for rates 12 and 1 the rate-1 unit is inserted first.
            var list1 = list.Where(p => string.IsNullOrWhiteSpace(p.ErpUnitId)).ToList();
            list1 = list1.OrderBy(x=>x.rate.ToDecimalIfNull()).ToList();
            if (list1 != null && list1.Count > 0)
            {
                //单位表新增数据
                foreach (var u in list1)
                {
                    // select @@IDENTITY returns the new row's identity, which is read back as the
                    // unit's ErpUnitId.
                    sql = @"INSERT INTO [PType_Units] ([UserCode],[FullName],[Comment],[IsWdDownLoad]) VALUES (@UserCode,@FullName,'线上自动下载单位',0);select @@IDENTITY;";

                    // The UserCode is "EC", then the shop id, an underscore and the PinyinHelper
                    // output for the name. For shop 3 this gives "EC3_" followed by that output.
                    db.AddInParam("UserCode", string.Format("EC{0}_{1}", shopId, PinyinHelper.GetPinYinString(u.name)));
                    db.AddInParam("FullName", u.name);

                    u.ErpUnitId = db.ExecSQLReturnObj(sql).ToStringIfNull();
                }
                
            }

            return list;
        }
        #endregion

        #region  商品多单位
        /// <summary>
        /// Builds one Type_UnitConvertSet row per SKU unit, in ascending rate order, and passes
        /// them to Gp_InsertUnitConvertSet. The units must already carry ErpUnitId, for example
        /// from GetErpUnitsId. Returns the procedure's result.
        /// </summary>
        protected virtual bool AddGp_InsertUnitConvertSet(IDataBase db, RaldalinConfig cfg, Sku sku, string ptypeId)
        {
            var ret = false;
            var dtSet = ProductA8Helper.Instance.GetType_UnitConvertSet();
            foreach (var unit in sku.units.OrderBy(x => x.rate.ToDecimalIfNull()).ToList())
            {
                var dr = dtSet.NewRow();

                dr["UnitsId"] = unit.ErpUnitId;
                dr["oldunitsid"] = unit.ErpUnitId;

                dr["RateType"] = 0;
                dr["Rate"] = unit.rate;

                // A rate of 1 marks the default (base) unit.
                dr["IsDefaultUnit"] = unit.rate.ToDecimalIfNull(0) == 1 ? 1 : 0;
                dr["EntryCode"] = unit.barCode;
                dr["IsUse"] = 1;

                dr["PreBuyPrice1"] = 0;
                dr["PreBuyPrice2"] = 0;
                dr["PreBuyPrice3"] = 0;
                dr["PreBuyPrice4"] = 0;
                dr["PreBuyPrice5"] = 0;
                dr["PreSalePrice1"] = 0;
                dr["PreSalePrice2"] = 0;
                dr["PreSalePrice3"] = 0;
                dr["PreSalePrice4"] = 0;
                dr["PreSalePrice5"] = 0;
                dr["PreSalePrice6"] = 0;
                dr["PreSalePrice7"] = 0;
                dr["PreSalePrice8"] = 0;
                dr["PreSalePrice9"] = 0;
                dr["PreSalePrice10"] = 0;
                var salePrice = sku.price.ToDecimalIfNull();
                var mktPrice = sku.mktPrice.ToDecimalIfNull();
                var cost = sku.cost.ToDecimalIfNull();
                // Non-base units scale the SKU prices by their rate. With a base price of 2.5 and
                // a rate of 12, the sale price becomes 30 unless unit.price is set. Market price
                // and cost are always multiplied, because unit.price overrides only the sale
                // price.
                if (unit.rate.ToDecimalIfNull() != 1)
                {
                    ////辅助单位售价，成本，吊牌价
                    salePrice = !string.IsNullOrWhiteSpace(unit.price) ? unit.price.ToDecimalIfNull(1) : salePrice * unit.rate.ToDecimalIfNull(1);
                    mktPrice *= unit.rate.ToDecimalIfNull(1);
                    cost *= unit.rate.ToDecimalIfNull(1);
                }
                dr["RetailPrice"] = salePrice;//零售价
                dr["TopSalePrice"] = 0;//最高售价
                dr["LowSalePrice"] = 0;//最低售价
                dr["TopBuyPrice"] = 0;//最高进价

                // The same prices are also written into the columns that PriceTypeTest gives for
                // the configured price types. If two types name the same column, the later
                // assignment wins.
                if (cfg.isSyncProductBasePrice)
                {
                    dr[PriceTypeTest[cfg.PriceType]] = salePrice;//PriceType:售价
                    dr[PriceTypeTest[cfg.MktPriceType]] = mktPrice;//吊牌价
                    dr[PriceTypeTest[cfg.CostPriceType]] = cost;
                }
                dtSet.Rows.Add(dr);
            }
            // A base unit with rate 1 is required; if none exists, nothing is written and false
            // is returned.
            var baseRate = sku.units.Find(i => i.rate.ToDecimalIfNull() == 1);
            if (dtSet.Rows.Count > 0 && baseRate != null)
            {
                db.AddInParam("ptypeid", ptypeId);
                db.AddInParam("items", SqlDbType.Structured, "Type_UnitConvertSet", dtSet);
                ret = db.ExecProc("Gp_InsertUnitConvertSet");
                if (ret)
                {
                    // The auxiliary row holds up to three sale units: the base unit, the first
                    // unit with a rate above 1, and the first unit whose rate is above 1 and
                    // differs from that one. These are taken in sku.units order. For example,
                    // rates 1, 6, 6, 24 fill the slots 1, 6, 24.
                    var field1 = sku.units.Find(i => i.rate.ToDecimalIfNull() > 1);
                    Unit field2 = null;
                    if (field1 != null)
                    {
                        field2 = sku.units.Find(i => i.rate.ToDecimalIfNull() > 1 && i.rate.ToDecimalIfNull() != field1.rate.ToDecimalIfNull());
                    }
                    string val = null;
                    db.AddInParam("PtypeID", ptypeId);
                    db.AddInParam("SaleUnitID1", baseRate.ErpUnitId);
                    db.AddInParam("SaleUnitRate1", baseRate.rate.ToDecimalIfNull());
                    if (field2 != null)
                    {
                        val = "(@PtypeID,@SaleUnitID1,@SaleUnitRate1,@SaleUnitID2,@SaleUnitRate2,@SaleUnitID3,@SaleUnitRate3)";
                        db.AddInParam("SaleUnitID2", field1.ErpUnitId);
                        db.AddInParam("SaleUnitRate2", field1.rate.ToDecimalIfNull());
                        db.AddInParam("SaleUnitID3", field2.ErpUnitId);
                        db.AddInParam("SaleUnitRate3", field2.rate.ToDecimalIfNull());
                    }
                    else if (field1 != null)
                    {
                        val = "(@PtypeID,@SaleUnitID1,@SaleUnitRate1,@SaleUnitID2,@SaleUnitRate2,null,null)";
                        db.AddInParam("SaleUnitID2", field1.ErpUnitId);
                        db.AddInParam("SaleUnitRate2", field1.rate.ToDecimalIfNull());
                    }
                    else
                    {
                        val = "(@PtypeID,@SaleUnitID1,@SaleUnitRate1,null,null,null,null)";
                    }

                    var insertSql = @"insert into PType_AuxiliaryUnits_Ext(
                                                        PtypeID,SaleUnitID1,SaleUnitRate1,SaleUnitID2,SaleUnitRate2,SaleUnitID3,SaleUnitRate3
                                                   ) values " + val;

                    // The product's existing row is deleted in the same batch, so one row per
                    // PtypeID remains afterwards.
                    db.ExecSQL("delete from PType_AuxiliaryUnits_Ext where PtypeID = @PtypeID;" + insertSql);
                }
            }
            return ret;
        }
        /// <summary>
        /// Looks up a leaf (soncount=0), non-deleted product by typeId. The column aliases match
        /// the PtypeInfo fields used by ToEntity.
        /// </summary>
        protected virtual PtypeInfo GetErpPtypeByTypeId(IDataBase db,string typeId)
        {

            var sql = @"select top 1 Pid as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where deleted=0 and soncount=0 and typeId=@typeId";
           
            db.AddInParam("typeId", typeId);

            var item = db.GetDataRow(sql).ToEntity<PtypeInfo>();

            return item;
        }
        #endregion
        /// <summary>
        /// Reads the ProductParentID entry from config.ExtInfo and falls back to "00000" when the
        /// entry is missing or empty.
        /// </summary>
        protected string getInsertProductParentId(RaldalinConfig config)
        {
            var insertParentId = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ProductParentID.ToString())?.KeyValue;
            if (string.IsNullOrEmpty(insertParentId))
            {
                insertParentId = "00000";
            }
            return insertParentId;
        }

        /// <summary>
        /// Matches the barcode against the product's own EntryCode or an in-use unit EntryCode.
        /// Because of the inner join, a product with no in-use PType_Units_Ext row is not found,
        /// even when its own EntryCode matches.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopBarcode(IDataBase db, RaldalinConfig cfg, string barcode)
        {
            var sql = "\tselect top 1 p.Pid as prec,p.UserCode as pusercode,p.FullName as  pfullname,p.typeId as ptypeid,p.soncount from ptype p inner join PType_Units_Ext pu\ton pu.PtypeID=p.typeId and pu.IsUse=1 where  p.soncount=0 and p.deleted=0  and  (p.EntryCode=@Barcode or pu.EntryCode=@Barcode)";
            
            db.AddInParam("Barcode", barcode);
            var item = db.GetDataRow(sql).ToEntity<PtypeInfo>();

            return item;
        }
        /// <summary>
        /// Matches the SKU number exactly against the product UserCode.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopSkuNo(IDataBase db, RaldalinConfig cfg, string skuNo)
        {
            var sql = @"select top 1 Pid as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where  deleted=0 and soncount=0 and UserCode=@pusercode";
            
            db.AddInParam("pusercode", skuNo);
            var item = db.GetDataRow(sql).ToEntity<PtypeInfo>();
            return item;
        }
        /// <summary>
        /// Matches the SKU name exactly against the product FullName.
        /// </summary>
        protected override PtypeInfo GetErpPtypeByEcshopName(IDataBase db, RaldalinConfig cfg, string skuName)
        {
            var sql = @"select  top 1 Pid as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where deleted=0 and soncount=0 and FullName=@pfullname";
            
            db.AddInParam("pfullname", skuName);
            var item = db.GetDataRow(sql).ToEntity<PtypeInfo>();
            return item;
        }
    }
}
