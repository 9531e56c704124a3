/*
 * Writes bills coming from the warehouse side into the ERP database. Sales bills (ERP vchtype 11)
 * and sales-return bills (vchtype 45) are built as a SymeViaBillAddParam header with a list of
 * detail objects and saved through the client from SymeViaSDKHelper; any failed response becomes
 * an exception. Other header and detail writes call the stored procedures Z_Insertdlyndx and
 * Z_InsertBakdly directly. The header insert returns the new vchcode, which the detail methods
 * take as indexId. Detail methods pack each column into one string joined by detailSplitCode and
 * map the returned row ids back to serial numbers and custom fields by row position. Every step
 * shares one IDataBase whose parameter list is filled by AddInParam and used by the next procedure
 * call, so call order and ClearParam placement matter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V130;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.SymeVia.Result;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SymeVia.H3V166
{
    /// <summary>
    /// Overrides bill-saving members of the HH.V163 WMS class. GetUnit, GetErpConfig, GetRowValue,
    /// CopyDataRow and the table-name constants such as indexTableName and detailTableName are all
    /// used here but come from that base chain.
    /// </summary>
    public class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V163.WMS
    {

        #region 单据保存

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override void SetAddData(IDataBase db, AddDataParam addDataParam, DataSet addDataSet)
        {
            base.SetAddData(db, addDataParam, addDataSet);
        }

        /// <summary>
        /// Copies the bill's account rows whose atypeid is not '0000100001' from bakDly into
        /// returnTable. It then flags addDataParam when the Tax_total of the '0000100001' rows
        /// differs from taxedMoney. For 退货入库 and 拣货出库 all copied rows collapse into one row. For
        /// 销售出库 and 销售退货单 each row is copied separately. Any other order type copies nothing but
        /// still runs the total check. The edits are made on the source rows, so bakDly is changed
        /// as well as returnTable.
        /// </summary>
        public override void SetAddAtypeBakdly(IDataBase db, DataTable bakDly, DataTable returnTable, int erpVchType, AddDataParam addDataParam, decimal taxedMoney)
        {
            // DataTable filter expression. Rows equal to '0000100001' are summed further down.
            // Every other row is a candidate for copying.
            DataRow[] dataRows = bakDly.Select("atypeid<>'0000100001'");
            // With no non-'0000100001' rows the method ends here. Both the copy and the tax-total
            // check are skipped, because the check below also needs at least one such row.
            if (dataRows == null || dataRows.Count() == 0) return;

            string atpyeId = "";
            // Only these four order types copy rows. Any other UpOderType skips straight to the
            // total comparison.
            if (addDataParam.UpOderType == EnumUpOrderType.退货入库 || addDataParam.UpOderType == EnumUpOrderType.拣货出库
                || addDataParam.UpOderType == EnumUpOrderType.销售出库 || addDataParam.UpOderType == EnumUpOrderType.销售退货单)
            {
                // Only the two merging types get a replacement account id. For 销售出库 and 销售退货单,
                // atpyeId stays empty and is never read.
                if (addDataParam.UpOderType == EnumUpOrderType.退货入库)
                    atpyeId = "0000100009";
                else if (addDataParam.UpOderType == EnumUpOrderType.拣货出库)
                    atpyeId = "0000200005";

                // Merging branch. Exactly one row is added to returnTable however many source rows
                // there are.
                if (addDataParam.UpOderType == EnumUpOrderType.退货入库 || addDataParam.UpOderType == EnumUpOrderType.拣货出库)
                {
                    // Row 0 of the selection is overwritten in place and then copied. Its atypeId,
                    // vchtype and total end up holding the merged values in bakDly too. Example:
                    // two rows with total 30 and 70 leave row 0 with total 100, and one row with
                    // total 100 is added to returnTable.
                    var item = dataRows[0];
                    //改成一个银行付款信息放到erp
                    DataRow newRow = returnTable.NewRow();
                    item["atypeId"] = atpyeId;
                    item["vchtype"] = erpVchType;
                    // Field<decimal> needs every selected total to be a non-null decimal cell. A
                    // DBNull total throws here instead of being treated as zero.
                    item["total"] = dataRows.Sum(p => p.Field<decimal>("total"));
                    // CopyDataRow runs after the three assignments, so the new row carries the
                    // merged account, type and total rather than the row's original values.
                    CopyDataRow(item, newRow);
                    returnTable.Rows.Add(newRow);
                }
                else
                {
                    // Per-row branch. Each row keeps its own atypeid and total. Only vchtype is
                    // rewritten, again on the source row in bakDly, before being copied into a
                    // fresh row of returnTable.
                    foreach (var item in dataRows)
                    {
                        DataRow newRow = returnTable.NewRow();
                        item["vchtype"] = erpVchType;
                        CopyDataRow(item, newRow);
                        returnTable.Rows.Add(newRow);
                    }

                }


            }

            // Sums Tax_total over the '0000100001' rows through ToDecimalIfNull. This figure is
            // what the bill's rows add up to now, compared against the taxedMoney value the caller
            // passes in.
            decimal taxtoTal1 = bakDly.Select("atypeid='0000100001'").Sum(p => p["Tax_total"].ToDecimalIfNull());

            // A mismatch does not throw. Example: rows summing to 100 against taxedMoney 98.5 set
            // IsUpdateProuct to true and a message on addDataParam, leaving the caller to act on
            // those flags. Equal values leave both untouched.
            if (!taxtoTal1.Equals(taxedMoney) && dataRows != null && dataRows.Count() > 0)
            {
                addDataParam.IsUpdateProuct = true;
                addDataParam.Message = "单据有收款信息且商品信息有修改";
            }
        }

        /// <summary>
        /// Reads an existing ERP bill by number into a DataSet and renames its tables with the
        /// shared constants. The tables are the header with warehouse, partner and employee columns
        /// joined in, the detail lines with product and unit data, one header custom-field row,
        /// serial numbers, and detail custom fields. erpVchType is returned as the header's
        /// Vchtype, or an empty string when no header row exists.
        /// </summary>
        public override DataSet GetErpBillInfo(IDataBase db, string erpBillBumber, EnumUpOrderType upOderType, out string erpVchType)
        {
            string dlyndxName = "Dlyndx";
            string bakdlyName = "BakDly";
            // These two order types read the DlyNdxOrder/BakDlyOrder pair instead of
            // Dlyndx/BakDly. The table names are spliced into the SQL text, while the bill number
            // stays a bound parameter.
            if (upOderType == EnumUpOrderType.退货入库 || upOderType == EnumUpOrderType.拣货出库)
            {
                dlyndxName = "DlyNdxOrder";
                bakdlyName = "BakDlyOrder";
            }

            // One batch with five SELECTs; the renaming below depends on this order. The detail
            // query recomputes PJobManCode: 1 when the product's PJobManCode is 1 or its costmode
            // is neither 0 nor 4, else 0. Example: costmode 2 with PJobManCode 0 gives 1, and
            // costmode 4 with PJobManCode 0 gives 0. NOLOCK hints read without taking shared
            // locks.
            string dataSql = $@"select top 1 s.Krec as Krec,s.kusercode,s2.Krec as Krec2,s2.kusercode as  kusercode2,b.btypeid as BtypeID,b.BUserCode as BUserCode,b.bfullname as BFullName,e.etypeid as EtypeID,e.EUserCode as EUserCode,e.EFullName as EFullName,e.Department as DtypeId,a.Comment as Remark,a.* from {dlyndxName} a WITH(NOLOCK) 
                                    left join Stock s WITH(NOLOCK) on s.ktypeid=a.ktypeid 
                                    left join Stock s2 WITH(NOLOCK) on s2.ktypeid=a.ktypeid2
                                    left join btype b WITH(NOLOCK) on b.btypeid=a.btypeid
                                    left join Employee e WITH(NOLOCK) on e.etypeid=a.etypeid
                                    where a.Number=@ERPBillNo ;

                                    SELECT case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as PJobManCode,p.CostMode,p.SNManCode,p.pusercode,p.pfullName,pu.Unit1 as SaleUnitName,s.kusercode,s2.kusercode as kusercode2,a.*
                                    FROM {bakdlyName} a WITH(NOLOCK) 
	                                inner join {dlyndxName} b WITH(NOLOCK) on a.Vchcode=b.Vchcode
                                    left join ptype p WITH(NOLOCK) on a.ptypeid=p.ptypeid
                                    left join xw_PtypeUnit pu WITH(NOLOCK) ON pu.PTypeId=p.ptypeid and pu.Ordid=a.unit
                                    left join Stock s WITH(NOLOCK) on s.ktypeid=a.ktypeid 
                                    left join Stock s2 WITH(NOLOCK) on s2.ktypeid=a.ktypeid2
	                                where b.Number=@ERPBillNo
	                                order by a.DlyOrder asc;

                                   select top 1 a.* from Xw_ndxVsf a WITH(NOLOCK) inner join {dlyndxName} b WITH(NOLOCK) on a.Vchcode=b.Vchcode and a.vchType=b.vchType where b.Number=@ERPBillNo; 

                                   select a.* from B_Snbakdly a WITH(NOLOCK) inner join {dlyndxName} b WITH(NOLOCK) on a.Vchcode=b.Vchcode where b.Number=@ERPBillNo;
                                   
                                   select a.* from Xw_DetailDsf a WITH(NOLOCK) inner join {dlyndxName} b WITH(NOLOCK) on a.Vchcode=b.Vchcode and a.VchType=b.VchType where b.Number=@ERPBillNo";

            // Clears parameters left on the shared db object by an earlier call, so only ERPBillNo
            // is sent with this batch.
            db.ClearParam();
            db.AddInParam("ERPBillNo", erpBillBumber);
            var dataSet = db.GetDataSet(dataSql);
            // The out parameter has to be assigned on every path. It stays empty when no header
            // row comes back.
            erpVchType = "";
            // Tables are renamed only when a header row exists. Otherwise the DataSet keeps its
            // default table names, and a lookup by indexTableName on it finds nothing.
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
            {
                erpVchType = dataSet.Tables[0].Rows[0]["Vchtype"].ToString();
                dataSet.Tables[0].TableName = WMS.indexTableName;
                // The detail table is renamed even when it has no rows, so callers can always find
                // detailTableName once a header was found.
                dataSet.Tables[1].TableName = WMS.detailTableName;
                // Tables 2 to 4 are renamed only when they hold rows. An empty one keeps its
                // default name, so looking it up by the constant returns null; AddErpBilDetails
                // and AddBakDly rely on that null check.
                if (dataSet.Tables[2] != null && dataSet.Tables[2].Rows.Count > 0)
                {
                    dataSet.Tables[2].TableName = WMS.customFieldsTableName;
                }
                if (dataSet.Tables[3] != null && dataSet.Tables[3].Rows.Count > 0)
                {
                    dataSet.Tables[3].TableName = WMS.snNoTableName;
                }

                if (dataSet.Tables[4] != null && dataSet.Tables[4].Rows.Count > 0)
                {
                    dataSet.Tables[4].TableName = WMS.detailCustomFieldsTableName;
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Dispatches on the numeric ErpVchType. 11 goes to the SDK sales-bill save and 45 to the
        /// SDK return-bill save. Every other value goes to the base implementation, which handles
        /// it with its own logic.
        /// </summary>
        public override void AddErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            int vchType = addDataParam.ErpVchType.ToInt();
            if (vchType == 11)
            {
                AddErpMasrSalesBil(db, addDataParam, addDataSet, erpData);
            }
            else if (vchType == 45)
            {
                SaleOrderReturnCallBack(db, addDataParam, addDataSet, erpData);
            }
            else
            {
                base.AddErpBill(db, addDataParam, addDataSet, erpData);
            }
        }

        /// <summary>
        /// Saves a prepared sales bill through the SDK. It builds the header from the index table
        /// and the lines from the detail table, decides automatic posting, then calls SaveSaleBill.
        /// A failed save throws WMSException with the response message or a default. A save whose
        /// result Code is -999 throws WMSException carrying StopCallBack.
        /// </summary>
        public virtual void AddErpMasrSalesBil(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            // Read once and passed to both builders, so header and line dates come from the same
            // source: the bill rows when true, the callback billDate when false.
            var isBillDate = IsBillDate(addDataParam.ParamCallBack.RaldalinConfig.ExtInfo);
            var addParam = AddErpBil(db, addDataParam, addDataSet.Tables[WMS.indexTableName], isBillDate);
            // The lines need the header built first, because each line copies DeptID from it.
            addParam.details = AddErpBilDetails(db, addParam, addDataParam, addDataSet, isBillDate);

            int vchType = addDataParam.ErpVchType.ToInt();
            // For 拣货出库 the posting rule is looked up as vchtype 8 instead of the bill's own type.
            // Only this lookup changes; the saved VchType stays ErpVchType.
            if (addDataParam.UpOderType == EnumUpOrderType.拣货出库)
            {
                vchType = 8;
            }
            // IsAutoPass comes from the callback draft flag, the shop, the looked-up type and the
            // in/out direction cast to int.
            addParam.IsAutoPass = IsBackToPass(db, addDataParam.ParamCallBack.isDraft, addDataParam.ShopId, vchType, (int)addDataParam.OrderInOrOut);

            var se = new SymeViaSDKHelper().GetSymeViaSDK(db, addDataParam.ParamCallBack.RaldalinConfig);
            var response = se.SaveSaleBill(addParam);
            // Four failure shapes are treated alike: null response, success false, null data, or a
            // data list whose first entry is missing. The response message is used when present.
            if (response == null || response.success == false || response.data == null || response.data.FirstOrDefault() == null)
            {
                throw new WMSException(response?.message ?? "保存销售单失败");
            }

            var result = response.data.FirstOrDefault();
            // The call can succeed overall while its first result entry reports failure. Only that
            // first entry is examined.
            if (result.Success == false)
            {
                throw new WMSException(result?.Message ?? "保存销售单失败");
            }

            // Result code -999 is handled separately from a failed save. The message is prefixed
            // accordingly and StopCallBack is passed as the exception's code.
            if (result.Code == -999)
            {
                throw new WMSException(StopCallBack, "单据保存成功，过账失败:" + result?.Message);
            }
        }

        /// <summary>
        /// Maps row 0 of the header table onto an SDK header object. Number and VchType come from
        /// addDataParam, not the row. Optional columns are read through GetRowValue with a fallback
        /// value. Direct indexers need the column to exist and throw otherwise. Several fields are
        /// fixed literals: zctypeid, ifcheck, checke and accounte are empty, szPostNo is "00000",
        /// redword is "F", and attachment and bill type are 0.
        /// </summary>
        private SymeViaBillAddParam AddErpBil(IDataBase db, AddDataParam addDataParam, DataTable dlyNdx, bool isBillDate)
        {
            SymeViaBillAddParam paramAddErp = new SymeViaBillAddParam();
            // Only the first header row is read. An empty table throws here.
            var item = dlyNdx.Rows[0];
            if (addDataParam.UpOderType == EnumUpOrderType.退货入库 || addDataParam.UpOderType == EnumUpOrderType.拣货出库)
            {
                // Bills read from the order tables (see GetErpBillInfo) are sent with Vchcode 0.
                // Other order types reuse the row's vchcode.
                paramAddErp.Vchcode = 0;
            }
            else
            {
                paramAddErp.Vchcode = item["vchcode"].ToInt32IfNull();
            }
            // With isBillDate the row's own Date is used. Otherwise the callback billDate is
            // parsed and reformatted as yyyy-MM-dd.
            paramAddErp.Date = isBillDate ? item["Date"].ToDateStr() : addDataParam.ParamCallBack.billDate.ToDateTimeStr().ToString("yyyy-MM-dd");
            paramAddErp.Number = addDataParam.NewErpNumber;
            paramAddErp.VchType = addDataParam.ErpVchType;
            paramAddErp.Summary = item["Summary"].ToString();
            paramAddErp.Comment = item["Comment"].ToString();
            paramAddErp.BTypeId = item["btypeid"].ToStringIfNull("");
            // gatherbtypeid and Atypeid go through GetRowValue with an empty-string fallback,
            // since the row may not carry those columns.
            paramAddErp.gatherbtypeid = GetRowValue(item, "gatherbtypeid", "").ToString();
            paramAddErp.zctypeid = "";
            paramAddErp.ETypeId = item["etypeid"].ToString();
            paramAddErp.KTypeId = item["ktypeid"].ToString();
            paramAddErp.KTypeId2 = item["ktypeid2"].ToString();
            paramAddErp.Atypeid = GetRowValue(item, "Atypeid", "").ToString();
            paramAddErp.ifcheck = "";
            paramAddErp.checke = "";
            paramAddErp.Period = item["Period"].ToString();
            paramAddErp.accounte = "";
            paramAddErp.inputno = item["inputno"].ToString();             //制单人
            paramAddErp.szPostNo = "00000";
            // Saved as draft 1 regardless of the row; whether the bill gets posted is decided by
            // IsAutoPass, which the caller sets afterwards.
            paramAddErp.draft = 1;                                        //默认草稿 
            paramAddErp.redword = "F";
            paramAddErp.nAttach = 0;
            paramAddErp.nBillType = 0;
            // GatheringDate is taken from the row only when the table has that column. Otherwise
            // the callback billDate is used in yyyy-MM-dd form.
            if (dlyNdx.Columns.Contains("GatheringDate"))
            {
                paramAddErp.szGatheringDate = item["GatheringDate"].ToString();
            }
            else
            {
                paramAddErp.szGatheringDate = addDataParam.ParamCallBack.billDate.ToDateTimeStr().ToString("yyyy-MM-dd");      //收款日期
            }

            paramAddErp.DeptID = item["DeptID"].ToString();
            paramAddErp.PRTypeid = "";                  //项目阶段
            paramAddErp.VchtypeState = item["VchtypeState"].ToInt32IfNull();                           //订单状态
            paramAddErp.VIPCardID = GetRowValue(item, "VIPCardID", 0).ToInt32IfNull();                   //会员卡
            // VIP discount falls back to 100 here when the column is absent, while VIPCardID and
            // SaveCardID fall back to 0.
            paramAddErp.VIPDisCount = GetRowValue(item, "VIPDisCount", 100).ToInt32IfNull();            //会员折扣（明细整单折扣）
            paramAddErp.DefDiscount = item["DefDiscount"].ToInt32IfNull();                               //整单折扣
            paramAddErp.nTotal = item["Total"].ToDecimalIfNull();                                       //含税金额
            paramAddErp.SaveCardID = GetRowValue(item, "SaveCardID", 0).ToInt32IfNull();
            // A new GUID on every call, so two saves of the same bill send different guid values.
            paramAddErp.guid = Guid.NewGuid().ToString();
            paramAddErp.fctypeid = item["fctypeid"].ToString();
            paramAddErp.fcrate = item["fcrate"].ToDecimalIfNull();
            paramAddErp.iseo = GetRowValue(item, "iseo", 0).ToInt32IfNull();
            // ordertype and orderclass fall back to 1 when absent, and iseo to 0.
            paramAddErp.ordertype = GetRowValue(item, "ordertype", 1).ToInt32IfNull();
            paramAddErp.orderclass = GetRowValue(item, "orderclass", 1).ToInt32IfNull();

            paramAddErp.eoorderno = GetRowValue(item, "eoorderno", "").ToString();
            // When GetRowValue yields null, the null-conditional keeps eocreatedatetime null
            // instead of calling ToString on it.
            paramAddErp.eocreatedatetime = GetRowValue(item, "eocreatedatetime", null)?.ToString();
            return paramAddErp;
        }

        /// <summary>
        /// Converts every row of addDataSet's detail table into one SDK detail line, in table
        /// order. szrowid, colrowno and ndlyorder all number the lines from 0. Quantities, prices,
        /// totals and tax are copied straight from the row. goodsorderid, date, PjobManCode and the
        /// optional custom-field id are derived. Custom fields come from addDataParam.ErpDataSet,
        /// not addDataSet, and are matched on DlyOrder.
        /// </summary>
        private List<SymeViaBillAddParamDetail> AddErpBilDetails(IDataBase db, SymeViaBillAddParam orderIndex, AddDataParam addDataParam, DataSet addDataSet, bool isBillDate)
        {
            List<SymeViaBillAddParamDetail> paramAddErpDetails = new List<SymeViaBillAddParamDetail>();
            var order = addDataSet.Tables[WMS.indexTableName];
            var detailOrder = addDataSet.Tables[WMS.detailTableName];
            // The DataSet indexer returns null when ErpDataSet has no table with this name. The
            // loop checks for null before filtering.
            DataTable detailCustomFieldsTable = addDataParam.ErpDataSet.Tables[WMS.detailCustomFieldsTableName];
            var paramCallBack = addDataParam.ParamCallBack;
            // The loop index is the line id. Example: the fourth row gets szrowid 3, colrowno 3
            // and ndlyorder "3".
            for (int i = 0, len = detailOrder.Rows.Count; i < len; i++)
            {
                var detailItem = detailOrder.Rows[i];
                SymeViaBillAddParamDetail paramAddErpDetail = new SymeViaBillAddParamDetail();
                paramAddErpDetail.szrowid = i;//第i行
                paramAddErpDetail.colrowno = i;

                paramAddErpDetail.AtypeId = detailItem["atypeid"].ToString();            //费用类型
                paramAddErpDetail.BTypeId = detailItem["btypeid"].ToString();        //往来单位
                paramAddErpDetail.ETypeId = detailItem["etypeid"].ToString();                    //业务员
                paramAddErpDetail.KtypeId = detailItem["ktypeid"].ToString();         //主仓库
                paramAddErpDetail.KtypeId2 = "";                                //调入仓库
                paramAddErpDetail.kwtypeid = "";
                paramAddErpDetail.PtypeId = detailItem["PtypeId"].ToString();           //商品内部编码
                paramAddErpDetail.qty = detailItem["Qty"].ToDecimalIfNull();                 //单据数量
                paramAddErpDetail.discount = detailItem["discount"].ToDecimalIfNull();           //折扣（明细整单折扣）
                paramAddErpDetail.discountprice = detailItem["DiscountPrice"].ToDecimalIfNull();              //折后单价
                paramAddErpDetail.blockno = detailItem["Blockno"].ToString();                 //批号
                paramAddErpDetail.prodate = detailItem["Prodate"].ToString();
                paramAddErpDetail.UsefulEndDate = detailItem["UsefulEndDate"].ToString();
                paramAddErpDetail.GoodsBatchID = detailItem["GoodsBatchID"].ToString();        //批次GUID
                // An empty goodsorderID cell is sent as "0" rather than an empty string.
                paramAddErpDetail.goodsorderid = detailItem["goodsorderID"].ToString().IsNullOrEmpty() ? "0" : detailItem["goodsorderID"].ToString(); //采购单子ID
                paramAddErpDetail.price = detailItem["Price"].ToDecimalIfNull();             //单价
                paramAddErpDetail.total = detailItem["total"].ToDecimalIfNull();               //金额
                paramAddErpDetail.taxprice = detailItem["TaxPrice"].ToDecimalIfNull();    //含税单价
                paramAddErpDetail.taxtotal = detailItem["TaxTotal"].ToDecimalIfNull();    //含税金额
                paramAddErpDetail.tax = detailItem["tax"].ToDecimalIfNull();              //税率
                // Follows the header's isBillDate rule. Here the callback billDate goes through
                // ToDateStr, not the yyyy-MM-dd reformat used for the header date.
                paramAddErpDetail.date = isBillDate ? detailItem["date"].ToDateStr() : addDataParam.ParamCallBack.billDate.ToDateStr();    //明细日期
                paramAddErpDetail.usedtype = detailItem["usedtype"].ToString();  //业务成本类型
                paramAddErpDetail.period = detailItem["period"].ToString();    //期间
                paramAddErpDetail.tax_total = detailItem["Tax_total"].ToDecimalIfNull(); //税额
                paramAddErpDetail.discounttotal = detailItem["discounttotal"].ToDecimalIfNull(); //整单折扣金额
                paramAddErpDetail.dassqty = detailItem["AssQty"].ToDecimalIfNull(); //辅助数量
                paramAddErpDetail.dassprice = detailItem["AssPrice"].ToDecimalIfNull(); //辅助单价
                paramAddErpDetail.dassdiscountprice = detailItem["AssDiscountPrice"].ToDecimalIfNull(); //辅助折后单价
                paramAddErpDetail.dasstaxprice = detailItem["AssTaxPrice"].ToDecimalIfNull(); //辅助含税价
                paramAddErpDetail.dunitrate = detailItem["UnitRate"].ToDecimalIfNull(); //转换率
                paramAddErpDetail.ncostmode = detailItem["CostMode"].ToString();    //成本方式
                paramAddErpDetail.unit = detailItem["unit"].ToString();        //行单位ID
                paramAddErpDetail.OrderDlyCode = detailItem["OrderDlyCode"].ToString(); //订单(体)[关联其他销售订单行ID]（明细关联行）
                paramAddErpDetail.OrderCode = detailItem["OrderCode"].ToString(); //订单(体)[关联其他销售订单单据ID]（明细关联行）

                paramAddErpDetail.OrderVchtype = detailItem["OrderVchtype"].ToString(); //订单(体)[关联其他销售订单单据类型]（明细关联行）
                paramAddErpDetail.dInvoceTotal = "0";
                // Every line takes DeptID from the header object built by AddErpBil, which is why
                // the header must exist before this method runs.
                paramAddErpDetail.DeptID = orderIndex.DeptID;                                   //项目
                paramAddErpDetail.RetailPrice = 0;
                paramAddErpDetail.nPstatus = detailItem["PStutas"].ToInt32IfNull();       //商品状态 t===> 1  f ==> 0
                paramAddErpDetail.pgManCode = "0";
                // The row's PJobManCode is passed through only when CostMode is 0 or 4; any other
                // cost mode sends "0". Example: CostMode 4 with PJobManCode 1 sends "1", and
                // CostMode 2 sends "0" whatever PJobManCode holds.
                paramAddErpDetail.PjobManCode = detailItem["CostMode"].ToInt32IfNull() == 0 || detailItem["CostMode"].ToInt32IfNull() == 4 ? detailItem["PJobManCode"].ToString() : "0";                               //计划批次
                paramAddErpDetail.ndlyorder = i.ToString();                     //明细行
                paramAddErpDetail.szUbarcode = "";
                // The exchange rate is fixed at 1 on every line, while fctotal is still read from
                // the row.
                paramAddErpDetail.fcrate = 1;//外币汇率
                paramAddErpDetail.fctotal = detailItem["fctotal"].ToDecimalIfNull();//外币金额
                paramAddErpDetail.Comment = detailItem["Comment"].ToString();                    //备注
                // Lines are matched to custom-field rows by DlyOrder. The filter is built by
                // concatenation, so DlyOrder must hold a plain number for the expression to parse.
                if (detailCustomFieldsTable != null && detailCustomFieldsTable.Rows.Count > 0)
                {
                    DataRow customFieldsItem = detailCustomFieldsTable.Select("DlyOrder=" + detailItem["DlyOrder"]?.ToString()).FirstOrDefault();
                    if (customFieldsItem != null)
                    {
                        // Only the first matching row's Xw_Dsf20 is used, as marsDetialId. Lines
                        // with no match leave the field unset.
                        paramAddErpDetail.marsDetialId = customFieldsItem["Xw_Dsf20"].ToString();//辅助表对应id
                    }
                }
                paramAddErpDetails.Add(paramAddErpDetail);
            }

            return paramAddErpDetails;
        }

        /// <summary>
        /// Saves a prepared return bill through the SDK. It follows the AddErpMasrSalesBil flow
        /// with three differences: the posting lookup always uses ErpVchType, the call is
        /// SaveReturnBill, and a failed save throws BusinessException with code -1. A saved bill
        /// whose result Code is -999 still throws WMSException with StopCallBack.
        /// </summary>
        public virtual void SaleOrderReturnCallBack(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            var isBillDate = IsBillDate(addDataParam.ParamCallBack.RaldalinConfig.ExtInfo);
            var addParam = AddErpBil(db, addDataParam, addDataSet.Tables[indexTableName], isBillDate);
            addParam.details = AddErpBilDetails(db, addParam, addDataParam, addDataSet, isBillDate);
            // No substitution of the vchtype here, unlike the sales path: the bill's own
            // ErpVchType decides automatic posting.
            addParam.IsAutoPass = IsBackToPass(db, addDataParam.ParamCallBack.isDraft, addDataParam.ShopId, addDataParam.ErpVchType.ToInt(), (int)addDataParam.OrderInOrOut);
            var se = new SymeViaSDKHelper().GetSymeViaSDK(db, addDataParam.ParamCallBack.RaldalinConfig);
            var response = se.SaveReturnBill(addParam);
            if (response == null || response.success == false || response.data == null || response.data.FirstOrDefault() == null)
            {
                throw new BusinessException(response?.message ?? "保存退货单失败", -1);
            }

            var result = response.data.FirstOrDefault();
            if (result.Success == false)
            {
                throw new BusinessException(result?.Message ?? "保存退货单失败", -1);
            }

            if (result.Code == -999)
            {
                throw new WMSException(StopCallBack, "单据保存成功，过账失败:" + result?.Message);
            }
        }

        /// <summary>
        /// Inserts a bill header through Z_Insertdlyndx from row 0 of dlyNdx and returns the new
        /// header id. It never calls ClearParam, so the caller has to start from an empty parameter
        /// list; every name added must match a parameter of the procedure. The date always comes
        /// from the callback billDate, with no isBillDate check. Number and VchType come from the
        /// arguments.
        /// </summary>
        public override int AddDlyNdx(IDataBase db, string number, AddDataParam addDataParam, DataTable dlyNdx)
        {
            // Only the first row is used. An empty table throws here.
            var item = dlyNdx.Rows[0];
            db.AddInParam("Date", addDataParam.ParamCallBack.billDate.ToDateStr());
            db.AddInParam("Number", number);
            db.AddInParam("VchType", addDataParam.ErpVchType);
            db.AddInParam("summary", item["Summary"]);
            db.AddInParam("Comment", item["Comment"]);
            db.AddInParam("btypeid", item["btypeid"].ToStringIfNull(""));
            db.AddInParam("gatherbtypeid", GetRowValue(item, "gatherbtypeid", ""));
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", item["etypeid"]);
            db.AddInParam("ktypeid", item["ktypeid"]);
            db.AddInParam("ktypeid2", item["ktypeid2"]);
            db.AddInParam("Atypeid", GetRowValue(item, "Atypeid", ""));
            db.AddInParam("ifcheck", item["ifcheck"]);
            db.AddInParam("checke", "");
            db.AddInParam("Period", item["Period"]);
            db.AddInParam("accounte", item["accounte"]);
            db.AddInParam("inputno", item["inputno"]);              //制单人
            db.AddInParam("inputno1", item["inputno1"]);            //审核人
            // The row's PostNo column is sent under the name szPostNo, with "00000" when the
            // column is absent.
            db.AddInParam("szPostNo", GetRowValue(item, "PostNo", "00000"));
            db.AddInParam("draft", 1);                              //默认草稿 
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", item["Attach"]);
            db.AddInParam("nBillType", item["BillType"]);
            // Same GatheringDate rule as AddErpBil: use the column when it exists, else the
            // callback billDate.
            if (dlyNdx.Columns.Contains("GatheringDate"))
            {
                db.AddInParam("szGatheringDate", item["GatheringDate"]);
            }
            else
            {
                db.AddInParam("szGatheringDate", addDataParam.ParamCallBack.billDate.ToDateTimeStr().ToString("yyyy-MM-dd"));      //收款日期
            }

            // The row's DeptID is sent under the procedure's szProjectid name.
            db.AddInParam("szProjectid", item["DeptID"]);
            db.AddInParam("PRTypeid", "");                         //项目阶段
            db.AddInParam("VchtypeState", item["VchtypeState"]);       //订单状态
            db.AddInParam("VIPCardID", GetRowValue(item, "VIPCardID", 0));               //会员卡
            // The fallback here is 0, where AddErpBil uses 100 for the same VIP discount field.
            db.AddInParam("VIPDisCount", GetRowValue(item, "VIPDisCount", 0));           //会员折扣（明细整单折扣）
            db.AddInParam("DefDiscount", item["DefDiscount"]);                          //整单折扣
            db.AddInParam("nTotal", item["Total"]);                     //含税金额
            db.AddInParam("nInvoceTag", item["InvoceTag"]);
            db.AddInParam("nlsRetail", GetRowValue(item, "lsRetail", 0));
            db.AddInParam("nlsfull", GetRowValue(item, "lsfull", 0));
            db.AddInParam("nFromOrderCode", GetRowValue(item, "FromOrderCode", 0));
            // FeeType -1 and chkPBomItem 1 are fixed. The other two header inserts in this class,
            // AddReportInfo and AddInfo, send the same two values.
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", GetRowValue(item, "FeeTotal", 0));
            db.AddInParam("FeeBtypeid", GetRowValue(item, "FeeBtypeid", ""));
            db.AddInParam("SaveCardID", GetRowValue(item, "SaveCardID", 0));
            // A fresh GUID per insert, so repeating the call never reuses one.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", GetRowValue(item, "IsPOS", 0));
            db.AddInParam("savemenid", GetRowValue(item, "savemenid", 0));
            db.AddInParam("mdtypeid", GetRowValue(item, "mdtypeid", 0));
            db.AddInParam("isAccept", GetRowValue(item, "isAccept", 0));
            db.AddInParam("DataSource", GetRowValue(item, "DataSource", ""));
            db.AddInParam("MenID", GetRowValue(item, "MenID", 0));
            db.AddInParam("noinvoice", GetRowValue(item, "noinvoice", 0));
            db.AddInParam("fctypeid", item["fctypeid"]);
            db.AddInParam("fcrate", item["fcrate"]);
            db.AddInParam("isFcAuto", GetRowValue(item, "isFcAuto", 0));
            db.AddInParam("wtypeid", GetRowValue(item, "wtypeid", ""));
            db.AddInParam("wgtypeid", GetRowValue(item, "wgtypeid", ""));
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", GetRowValue(item, "bomptypeid", ""));
            db.AddInParam("iseo", GetRowValue(item, "iseo", 0));
            db.AddInParam("ordertype", GetRowValue(item, "ordertype", 1));
            db.AddInParam("orderclass", GetRowValue(item, "orderclass", 1));

            db.AddInParam("eoorderno", GetRowValue(item, "eoorderno", ""));
            // Falls back to a null value when the row has no eocreatedatetime column.
            db.AddInParam("eocreatedatetime", GetRowValue(item, "eocreatedatetime", null));

            // The return parameter is registered before ExecProc so that GetReturnValue can read
            // the procedure's return value afterwards.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            // The return value is read as a string and converted to the int header id that the
            // detail methods take as indexId.
            return db.GetReturnValue<string>().ToInt32IfNull();
        }
        /// <summary>
        /// Writes every line of addDataSet's detail table with one Z_InsertBakdly call. Each column
        /// is one string with detailSplitCode before every row's value, so N rows give N segments
        /// in row order. It returns a message when the callback has no details or the PtypeId
        /// string is too long. It throws WMSException on a negative return value. Otherwise it
        /// links serial numbers and custom fields to the new line ids, rewrites the header totals,
        /// and returns empty.
        /// </summary>
        public override string AddBakDly(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet)
        {
            var paramCallBack = addDataParam.ParamCallBack;
            var detail = paramCallBack.detail;
            var shopId = addDataParam.ShopId;
            // The guard checks the callback's detail list, although the lines written come from
            // addDataSet. A callback with no details returns the message before any parameter is
            // added.
            if (detail == null || detail.Count < 1)
            {
                return "单据无明细信息！";
            }
            int vchType = addDataParam.ErpVchType.ToInt();
            var order = addDataSet.Tables[indexTableName];
            var detailOrder = addDataSet.Tables[detailTableName];
            // Null when ErpDataSet has no detail custom-field table. This is checked before each
            // lookup in the loop.
            DataTable detailCustomFieldsTable = addDataParam.ErpDataSet.Tables[detailCustomFieldsTableName];
            bool isBillDate = IsBillDate(paramCallBack.RaldalinConfig.ExtInfo);
            //初始化参数
            string szRowId = "";
            // Every accumulator starts empty and gains detailSplitCode plus a value per row.
            // Example: rows with PtypeId A and B give detailSplitCode+A+detailSplitCode+B, a
            // leading separator and no trailing one.
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string PtypeId = "";
            string Qty = "";
            string discount = "";
            string DiscountPrice = "";
            string CostTotal = "";
            string CostPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string Price = "";
            string total = "";
            string Prodate = "";
            string TaxPrice = "";
            string TaxTotal = "";
            string Tax_total = "";
            string Comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string SideQty = "";
            string pgManCode = "";
            string SnManCode = "";
            string KwManCode = "";
            string PjobManCode = "";
            string pgholqty = "";
            string dpgholInqty = "";
            string ndlyorder = "";
            string OrderuniqueID = "";
            string UsefulEndDate = "";
            string upNumber = "";
            string GoodsBatchID = "";
            string szUbarcode = "";
            string AcceptQty = "";
            string AcceptPgHolQty = "";
            string AcceptPhHolInQty = "";
            string AcceptSideQty = "";
            string uniqueID = "";
            string AssAcceptQty = "";
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = "";
            string otherTotal = "";
            string backqty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";
            string iseo = "";
            // Running sum over the rows, written into the header's Total and fctotal at the end
            // for every vchtype except 16.
            decimal DefDValAmount = 0; //整单折扣额
            // Row position, starting at 0. It keys both dictionaries below and must line up with
            // the row order of the table the procedure returns.
            int rowNo = 0;
            // Serial-number records wait here, keyed by row position, until the insert returns the
            // new line ids.
            Dictionary<int, GoodsSerialNoQuery> dicSerialNo = new Dictionary<int, GoodsSerialNoQuery>();
            Dictionary<int, DataRow> dicDetailCustomFields = new Dictionary<int, DataRow>();
            // Select() with no filter returns all rows in table order. That order defines the row
            // numbers sent in szRowId and ColRowNo.
            foreach (var item in detailOrder.Select())
            {
                Blockno = Blockno + detailSplitCode + item["Blockno"].ToString();
                Prodate = Prodate + detailSplitCode + item["Prodate"].ToString();
                UsefulEndDate = UsefulEndDate + detailSplitCode + item["UsefulEndDate"].ToString();
                GoodsBatchID = GoodsBatchID + detailSplitCode + item["GoodsBatchID"].ToString();
                // An empty goodsorderID is sent as 0, matching AddErpBilDetails.
                goodsorderID = goodsorderID + detailSplitCode + (item["goodsorderID"].ToString().IsNullOrEmpty() ? "0" : item["goodsorderID"].ToString());
                //明细ID
                szRowId = szRowId + detailSplitCode + rowNo.ToString();
                //明细行号
                ColRowNo = ColRowNo + detailSplitCode + rowNo.ToString();
                atypeid = atypeid + detailSplitCode + item["atypeid"].ToString();              //费用类型
                btypeid = btypeid + detailSplitCode + item["btypeid"].ToString();        //往来单位
                etypeid = etypeid + detailSplitCode + item["etypeid"].ToString();                    //业务员
                ktypeid = ktypeid + detailSplitCode + item["ktypeid"].ToString();         //主仓库
                ktypeid2 = ktypeid2 + detailSplitCode + item["ktypeid2"].ToString();                                //调入仓库
                kwtypeid = kwtypeid + detailSplitCode + item["kwtypeid"].ToString();
                PtypeId = PtypeId + detailSplitCode + item["PtypeId"].ToString();           //商品内部编码
                // Cells are concatenated as objects. A DBNull cell adds an empty segment, so every
                // column string still has exactly one segment per row.
                Qty = Qty + detailSplitCode + item["Qty"];                 //单据数量
                discount = discount + detailSplitCode + item["discount"];           //折扣（明细整单折扣）
                CostTotal = CostTotal + detailSplitCode + item["CostTotal"]?.ToString();
                CostPrice = CostPrice + detailSplitCode + item["CostPrice"]?.ToString();
                DiscountPrice = DiscountPrice + detailSplitCode + item["DiscountPrice"]?.ToString();              //折后单价
                Price = Price + detailSplitCode + item["Price"]?.ToString();             //单价
                total = total + detailSplitCode + item["total"]?.ToString();               //金额
                Comment = Comment + detailSplitCode + item["Comment"]?.ToString(); //备注
                // Each row sends its own date only when isBillDate is true. Otherwise every row
                // gets the same callback billDate.
                date = date + detailSplitCode + (isBillDate ? item["date"] : paramCallBack.billDate.ToDateStr());    //明细日期
                usedtype = usedtype + detailSplitCode + item["usedtype"]?.ToString();  //业务成本类型
                period = period + detailSplitCode + item["period"]?.ToString();    //期间

                TaxTotal = TaxTotal + detailSplitCode + item["TaxTotal"]?.ToString();    //含税金额
                Tax_total = Tax_total + detailSplitCode + item["Tax_total"]?.ToString(); //税额
                tax = tax + detailSplitCode + item["tax"]?.ToString();              //税率
                TaxPrice = TaxPrice + detailSplitCode + item["TaxPrice"]?.ToString();    //含税单价
                dAssTaxPrice = dAssTaxPrice + detailSplitCode + item["AssTaxPrice"]?.ToString(); //辅助含税价
                discounttotal = discounttotal + detailSplitCode + item["discounttotal"]?.ToString(); //整单折扣金额

                dAssQty = dAssQty + detailSplitCode + item["AssQty"]?.ToString(); //辅助数量
                dAssPrice = dAssPrice + detailSplitCode + item["AssPrice"]?.ToString(); //辅助单价
                dAssDiscountPrice = dAssDiscountPrice + detailSplitCode + item["AssDiscountPrice"]?.ToString(); //辅助折后单价

                dUnitRate = dUnitRate + detailSplitCode + item["UnitRate"]?.ToString(); //转换率
                nCostMode = nCostMode + detailSplitCode + item["CostMode"]?.ToString();    //成本方式
                unit = unit + detailSplitCode + item["unit"]?.ToString();        //行单位ID

                nOrderDlyCode = nOrderDlyCode + detailSplitCode + item["OrderDlyCode"]?.ToString(); //订单(体)[关联其他销售订单行ID]（明细关联行）
                nOrderCode = nOrderCode + detailSplitCode + item["OrderCode"]?.ToString(); //订单(体)[关联其他销售订单单据ID]（明细关联行）
                nOrderVchtype = nOrderVchtype + detailSplitCode + item["OrderVchtype"]?.ToString(); //订单(体)[关联其他销售订单单据类型]（明细关联行）
                // dInvoceTotal, RetailPrice, nHandInputZero, ndlyorder and the Accept columns
                // append the same fixed literal for every row instead of a value from the row.
                dInvoceTotal = dInvoceTotal + "ǒǜ0";
                szProjectid = szProjectid + detailSplitCode + item["Projectid"]?.ToString();
                RetailPrice = RetailPrice + "ǒǜ0";
                nHandInputZero = nHandInputZero + "ǒǜ0";
                nPstatus = nPstatus + detailSplitCode + item["PStutas"]?.ToString();       //商品状态 t===> 1  f ==> 0
                nVipCardID = nVipCardID + detailSplitCode + item["VipCardID"].ToString();               //会员卡
                nPromoVchCode = nPromoVchCode + detailSplitCode + item["PromoVchCode"].ToString();
                dFeeTotal = dFeeTotal + detailSplitCode + item["FeeTotal"].ToString();
                dstuffTotal = dstuffTotal + detailSplitCode + item["stuffTotal"].ToString();
                dMenTotal = dMenTotal + detailSplitCode + item["MenTotal"].ToString();
                dProdureTotal = dProdureTotal + detailSplitCode + item["ProdureTotal"].ToString();
                dInPrice = dInPrice + detailSplitCode + item["InPrice"].ToString();
                dInTotal = dInTotal + detailSplitCode + item["InTotal"].ToString();
                // SideQty, pgManCode, SnManCode and KwManCode send 0 for every row, whatever the
                // source row holds.
                SideQty = SideQty + detailSplitCode + 0.ToString();
                pgManCode = pgManCode + detailSplitCode + 0.ToString();
                SnManCode = SnManCode + detailSplitCode + 0.ToString();
                KwManCode = KwManCode + detailSplitCode + 0.ToString();
                // PjobManCode is 0 unless CostMode is 0 or 4, in which case the row's PJobManCode
                // goes through. Example: CostMode 1 gives 0, and CostMode 0 with PJobManCode 1
                // gives 1.
                PjobManCode = PjobManCode + detailSplitCode + ((item["CostMode"].ToInt32IfNull() != 0 && item["CostMode"].ToInt32IfNull() != 4) ? 0 : item["PJobManCode"]);
                pgholqty = pgholqty + detailSplitCode + item["pgholqty"].ToString();
                dpgholInqty = dpgholInqty + detailSplitCode + item["pgholInqty"].ToString();
                ndlyorder = ndlyorder + "ǒǜ0";           //明细行
                // When the column is absent, GetRowValue supplies a fixed GUID string so the
                // segment is never empty.
                OrderuniqueID = OrderuniqueID + detailSplitCode + (GetRowValue(item, "OrderuniqueID", "00000000-0000-0000-0000-000000000000"))?.ToString();
                upNumber = upNumber + detailSplitCode + (GetRowValue(item, "upNumber", 0))?.ToString();
                // szUbarcode gets only the separator, so each row sends an empty barcode segment.
                szUbarcode = szUbarcode + detailSplitCode;
                AcceptQty = AcceptQty + "ǒǜ0";
                AcceptPgHolQty = AcceptPgHolQty + "ǒǜ0";
                AcceptPhHolInQty = AcceptPhHolInQty + "ǒǜ0";
                AcceptSideQty = AcceptSideQty + "ǒǜ0";
                uniqueID = uniqueID + detailSplitCode + (GetRowValue(item, "uniqueID", "00000000-0000-0000-0000-000000000000"))?.ToString();
                AssAcceptQty = AssAcceptQty + "ǒǜ0";

                sltypeid = sltypeid + detailSplitCode + item["sltypeid"].ToString();
                sltypeid2 = sltypeid2 + detailSplitCode + item["sltypeid2"].ToString();

                // prodPrice, otherTotal and backqty fall back to 0 when the detail table lacks
                // those columns.
                prodPrice = prodPrice + detailSplitCode + (GetRowValue(item, "prodPrice", 0))?.ToString();
                otherTotal = otherTotal + detailSplitCode + (GetRowValue(item, "otherTotal", 0))?.ToString();
                backqty = backqty + detailSplitCode + (GetRowValue(item, "backqty", 0))?.ToString();
                fctypeid = fctypeid + detailSplitCode + item["fctypeid"].ToString();
                fcrate = fcrate + detailSplitCode + item["fcrate"].ToString();
                fctotal = fctotal + detailSplitCode + item["fctotal"]?.ToString();
                ProTaxRate = ProTaxRate + detailSplitCode + (GetRowValue(item, "ProTaxRate", 0))?.ToString();
                ProTaxAmount = ProTaxAmount + detailSplitCode + 0.ToString();
                ProInTaxPrice = ProInTaxPrice + detailSplitCode + 0.ToString();
                ProInTaxTotal = ProInTaxTotal + detailSplitCode + 0.ToString();
                iseo = iseo + detailSplitCode + (GetRowValue(item, "isEo", 0))?.ToString();


                // The row amount is picked in this order: Tax_total if non-zero, else
                // discounttotal if non-zero, else Total. Example: Tax_total 0, discounttotal 88
                // and Total 100 add 88; Tax_total 113 adds 113 whatever the others hold.
                DefDValAmount += item["Tax_total"].ToDecimalIfNull() == 0 ? (item["discounttotal"].ToDecimalIfNull() == 0 ? item["Total"].ToDecimalIfNull() : item["discounttotal"].ToDecimalIfNull()) : item["Tax_total"].ToDecimalIfNull();
                //有序列号
                if (item.Table.Columns.Contains("SnNo") && !item["SnNo"].ToString().IsNullOrEmpty())
                {
                    // Only rows whose table has an SnNo column with a non-empty value get serial
                    // records. SnNo is split on commas and prepared against indexId, and the line
                    // id is filled in after the insert.
                    GoodsSerialNoQuery goodsSerialNo = SetSnBakdly(item["PtypeId"].ToString(), item["KtypeId"].ToString(), item["Btypeid"].ToString(), indexId, 0, 0, paramCallBack.billDate, item["SnNo"].ToString().Split(',').ToList());
                    // rowNo is unique per row, so Add never meets a duplicate key; each row stores
                    // at most one record.
                    dicSerialNo.Add(rowNo, goodsSerialNo);
                }
                //这里要进行关联
                if (detailCustomFieldsTable != null && detailCustomFieldsTable.Rows.Count > 0)
                {
                    // Same DlyOrder match as AddErpBilDetails. Only the first matching
                    // custom-field row is kept.
                    DataRow detailCustomFieldsRow = detailCustomFieldsTable.Select("DlyOrder=" + item["DlyOrder"]?.ToString()).FirstOrDefault();
                    if (detailCustomFieldsRow != null)
                    {
                        // The stored DataRow belongs to ErpDataSet's table, so the DlyOrder
                        // rewrite after the insert changes that table as well.
                        dicDetailCustomFields.Add(rowNo, detailCustomFieldsRow);
                    }

                }
                rowNo++;
            }

            // Added without ClearParam, continuing whatever parameter list db already holds.
            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);                          //必填主建
            db.AddInParam("ColRowNo", ColRowNo);                        //明细行->明细表行
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // A PtypeId string longer than 7500 characters returns a message instead of calling
            // the procedure. The length counts one separator per row as well as the ids.
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);
            db.AddInParam("CostTotal", CostTotal);
            db.AddInParam("CostPrice", CostPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", Price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Comment", Comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            // vchtype is one value for the whole call, not a per-row list.
            db.AddInParam("vchtype", vchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal); //原价折扣金额

            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", RetailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);               //会员卡
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", SideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", SnManCode);
            db.AddInParam("KwManCode", KwManCode);
            db.AddInParam("PjobManCode", PjobManCode);
            db.AddInParam("pgholqty", pgholqty);
            db.AddInParam("dpgholInqty", dpgholInqty);
            db.AddInParam("ndlyorder", ndlyorder);           //明细行
            db.AddInParam("OrderuniqueID", OrderuniqueID);

            db.AddInParam("UsefulEndDate", UsefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", GoodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", AcceptQty);
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);
            db.AddInParam("AcceptSideQty", AcceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", AssAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backqty);
            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            db.AddInParam("isEo", iseo);

            db.AddReturnParam();
            // Row i, column 0, of the returned table is taken as the new id of detail row i. The
            // return value is read only after this call.
            var newRows = db.GetDataTableByProc("Z_InsertBakdly");
            // A negative return value throws. Zero or positive counts as success.
            if (db.GetReturnValue<int>() < 0)
            {
                throw new WMSException(-2, "单据明细保存失败");
            }

            //商品批次添加
            if (newRows != null && newRows.Rows.Count > 0)
            {
                //序列号单据
                if (dicSerialNo != null && dicSerialNo.Count > 0)
                {
                    // Each pending serial record gets BillDetialId from newRows at its row
                    // position, then all are saved in one AddSnBakdly call. Example: records on
                    // rows 0 and 2 take newRows.Rows[0][0] and newRows.Rows[2][0].
                    List<GoodsSerialNoQuery> goodsSerialNo = new List<GoodsSerialNoQuery>();
                    foreach (var item in dicSerialNo)
                    {
                        // Throws if newRows has fewer rows than the highest stored position, so
                        // the procedure has to return one row per detail line.
                        dicSerialNo[item.Key].BillDetialId = newRows.Rows[item.Key][0].ToString();
                        goodsSerialNo.Add(dicSerialNo[item.Key]);
                    }
                    AddSnBakdly(db, goodsSerialNo);
                }

                //辅助表数据
                if (dicDetailCustomFields != null && dicDetailCustomFields.Count > 0)
                {
                    List<DataRow> customFieldsRows = new List<DataRow>();
                    foreach (var item in dicDetailCustomFields)
                    {
                        // The custom-field row's DlyOrder is overwritten with the new line id, so
                        // AddDetailDsf stores it against the inserted line rather than the source
                        // line number.
                        dicDetailCustomFields[item.Key]["DlyOrder"] = newRows.Rows[item.Key][0].ToString();
                        customFieldsRows.Add(dicDetailCustomFields[item.Key]);
                    }

                    AddDetailDsf(db, customFieldsRows);
                }
            }

            // When dates come from billDate, the header update also resets Date to billDate. The
            // fragment ends with a comma so it can sit directly before Total=.
            string taxTotalString = "";
            if (isBillDate == false)
            {
                taxTotalString = "Date='" + paramCallBack.billDate.ToDateStr() + "',";
            }
            // The detail parameters are still on db. Clearing them leaves only the two text
            // parameters used by the update.
            db.ClearParam();
            db.AddInParam("BillSummary", order.Rows[0]["Summary"].ToString());
            db.AddInParam("BillComment", order.Rows[0]["Comment"].ToString());
            // For ErpVchType 16 the header Total and fctotal become the sum of this bill's BakDly
            // totals with usedtype 2. With no such rows the joined subquery is empty and the
            // header is left untouched.
            if (addDataParam.ErpVchType.ToInt() == 16)
            {

                db.ExecSQL($"update Dlyndx  set {taxTotalString}Total=b.total,fctotal=b.total,summary=@BillSummary,Comment=@BillComment from Dlyndx a,(select vchcode, sum(total) as total from BakDly where vchcode={indexId} and usedtype=2 group by vchcode) b where a.Vchcode=b.Vchcode and a.Vchcode={indexId};");
            }
            else
            {
                // Other types write DefDValAmount into Total and fctotal. indexId and the decimal
                // are formatted into the SQL text, while summary and comment go through
                // parameters.
                db.ExecSQL($"update Dlyndx set {taxTotalString}Total={DefDValAmount},fctotal={DefDValAmount},summary=@BillSummary,Comment=@BillComment where vchcode={indexId};");
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates an ERP sales bill (type 11) directly from a callback through the SDK. The number
        /// is the callback's ERPBillNo, or GetBillNumber's result from the WMS number when that is
        /// empty. If GetOrderInfo already finds a header for that number and type, it throws with
        /// StopCallBack and the number. On success it records the WMS and ERP numbers on
        /// raldalinUpOrder and returns the ERP number.
        /// </summary>
        public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {

            string erpNumber = param.ERPBillNo;
            if (erpNumber.IsNullOrEmpty())
            {
                erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);
            }


            DataSet dataSet = GetOrderInfo(db, erpNumber, 11);
            // Any header row found for the number counts as already generated. The exception
            // carries the existing ERP number.
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }


            // ParamConfig carries shop, storage, employee and user numbers so GetErpConfig can
            // resolve ERP ids. The result on param.raldalinConfigErp is read by AddErpInfo and
            // AddErpDetail.
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;
            paramRaldalinConfig.storageNo = param.storageNo;
            paramRaldalinConfig.empNo = param.empNo;
            paramRaldalinConfig.userNo = param.userNo;
            param.raldalinConfigErp = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);

            string period = GetPeriod(db);

            try
            {
                // The gathering date is derived from the resolved BTypeId and billDate, so
                // GetErpConfig has to run first.
                string gatheringDate = HHOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BTypeId, param.billDate);
                SymeViaBillAddParam paramAddErp = AddErpInfo(db, param, erpNumber, ((int)EnumUpOrderType.销售出库).ToString(), gatheringDate, period);
                // Lines come from the callback details, with batch splitting and pricing done by
                // AddErpDetail.
                paramAddErp.details = AddErpDetail(db, shopId, param, (int)EnumUpOrderType.销售出库);

                // The bill is posted automatically only when isDraft is exactly "2". Any other
                // value, null included, leaves it unposted.
                paramAddErp.IsAutoPass = param.isDraft == "2";

                var se = new SymeViaSDKHelper().GetSymeViaSDK(db, param.RaldalinConfig);
                var response = se.SaveSaleBill(paramAddErp);

                // Same failure test as AddErpMasrSalesBil. No -999 check is made on this path.
                if (response == null || response.success == false || response.data == null || response.data.FirstOrDefault() == null)
                {
                    throw new WMSException(response?.message ?? "保存销售单失败");
                }

                var result = response.data.FirstOrDefault();
                if (result.Success == false)
                {
                    throw new WMSException(result?.Message ?? "保存销售单失败");
                }
            }
            catch (WMSException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only after a successful save.
            raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
            raldalinUpOrder.CallBackErpNewOrderNo = erpNumber;
            return erpNumber;
        }

        /// <summary>
        /// Creates an ERP sales-return bill (type 45) through the SDK. The number always comes from
        /// GetBillNumber, and an existing bill with it throws with StopCallBack. When the callback
        /// names an original ERP bill, that bill's warehouse, employee, department and partner
        /// override the configured ones, and its detail rows drive pricing and batches. Without
        /// one, lines are built from the callback like a sale. Save failures throw WMSException
        /// with code -2.
        /// </summary>
        public override string AddSalesReturnCallBack(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {

            string erpNumber = GetBillNumber(db, shopId, param.WMSBillNo);

            #region 是否已生成单据，已生成单据不能重复生成

            // Duplicate check on the generated number with type 45, done before any lookup of the
            // original bill.
            DataSet dataSet = GetOrderInfo(db, erpNumber, 45);
            if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + erpNumber, erpNumber);
            }

            #endregion

            EtypeInfo etypeInfo = null;
            BtypeInfo btypeInfo = null;
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;
            paramRaldalinConfig.storageNo = param.storageNo;
            paramRaldalinConfig.empNo = param.empNo;
            paramRaldalinConfig.userNo = param.userNo;

            // A non-empty ERPBillNo marks a return against a known sales bill.
            if (!param.ERPBillNo.IsNullOrEmpty())
            {
                //1.获取erp原订单信息
                string erpVchType = ((int)EnumUpOrderType.销售出库).ToString();
                // The out argument overwrites the initial erpVchType value. GetOrderInfo reads the
                // original bill from param.
                dataSet = GetOrderInfo(db, param, out erpVchType);
                // At least two tables and a header row are required, because table 1 later
                // supplies the detail rows.
                if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2 || dataSet.Tables[0].Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到销售单相关信息！");
                }

                DataTable dataTable = dataSet.Tables[0];
                if (dataTable == null || dataTable.Rows.Count <= 0)
                {
                    throw new WMSException(-2, "未找到销售单相关信息！");
                }
                //2.原销售单的仓库
                paramRaldalinConfig.erpBillKtypeId = dataTable.Rows[0]["ktypeid"].ToString();
                //3.原销售单的职员与往来单位
                etypeInfo = new EtypeInfo();
                // Employee, employee names and department come from the header row's joined
                // columns, the same columns as in GetErpBillInfo's header query.
                etypeInfo.EtypeID = dataTable.Rows[0]["EtypeID"].ToString();
                etypeInfo.EUserCode = dataTable.Rows[0]["EUserCode"].ToString();
                etypeInfo.EFullName = dataTable.Rows[0]["EFullName"].ToString();
                etypeInfo.DtypeID = dataTable.Rows[0]["DtypeId"].ToString();

                btypeInfo = new BtypeInfo();
                btypeInfo.BtypeID = dataTable.Rows[0]["BtypeID"].ToString();
                btypeInfo.BUserCode = dataTable.Rows[0]["BUserCode"].ToString();
                btypeInfo.BFullName = dataTable.Rows[0]["BFullName"].ToString();
            }
            // Blanking empNo or userNo when the original bill supplies the id keeps GetErpConfig
            // from resolving it from the callback. The id is set directly below instead.
            if (etypeInfo != null && !etypeInfo.EtypeID.IsNullOrEmpty()) paramRaldalinConfig.empNo = "";
            if (btypeInfo != null && !btypeInfo.BtypeID.IsNullOrEmpty()) paramRaldalinConfig.userNo = "";
            param.raldalinConfigErp = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);
            // Applied after GetErpConfig, so the original bill's employee, department and partner
            // win over anything the config resolved.
            if (etypeInfo != null && !etypeInfo.EtypeID.IsNullOrEmpty())
            {
                param.raldalinConfigErp.ETypeId = etypeInfo.EtypeID;
                param.raldalinConfigErp.DTypeId = etypeInfo.DtypeID;
                param.raldalinConfigErp.EtypeInfo = etypeInfo;
            }
            if (btypeInfo != null && !btypeInfo.BtypeID.IsNullOrEmpty())
            {
                param.raldalinConfigErp.BTypeId = btypeInfo.BtypeID;
                param.raldalinConfigErp.BtypeInfo = btypeInfo;
            }

            // Checked on both paths. A return with no resolvable partner fails before any save,
            // and the message quotes the callback's userNo.
            if (param.raldalinConfigErp.BTypeId.IsNullOrEmpty())
            {
                throw new WMSException(-2, "传入的往来单位编号[" + param.userNo + "]错误！");
            }


            string period = GetPeriod(db);

            SymeViaBillAddParam paramAddErp = new SymeViaBillAddParam();
            // Without an original bill the header uses today's date as gathering date and the sale
            // builders. With one, the header total and lines come from table 1 of the original
            // bill.
            if (param.ERPBillNo.IsNullOrEmpty())
            {

                paramAddErp = AddErpInfo(db, param, erpNumber, ((int)EnumUpOrderType.销售退货单).ToString(), DateTime.Now.ToString("yyyy-MM-dd"), period);
                paramAddErp.details = AddErpDetail(db, shopId, param, (int)EnumUpOrderType.销售退货单);
            }
            else
            {
                bool isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                AddDataParam addDataParam = new AddDataParam();
                paramAddErp = AddReturnErpInfo(db, param, dataSet, erpNumber, period);
                paramAddErp.details = AddReturnErpDetail(db, shopId, param, dataSet.Tables[1]);
            }


            // Same posting rule as AddSaleBill: automatic only for isDraft "2".
            paramAddErp.IsAutoPass = param.isDraft == "2";

            var se = new SymeViaSDKHelper().GetSymeViaSDK(db, param.RaldalinConfig);
            var response = se.SaveReturnBill(paramAddErp);

            // Same four-way failure test as the other SDK saves, here with code -2.
            if (response == null || response.success == false || response.data == null || response.data.FirstOrDefault() == null)
            {
                throw new WMSException(-2, response?.message ?? "辉煌玛氏专版保存退货单失败");
            }

            var result = response.data.FirstOrDefault();
            if (result.Success == false)
            {
                throw new WMSException(-2, result?.Message ?? "辉煌玛氏专版保存退货单失败");
            }

            return erpNumber;
        }

        /// <summary>
        /// Builds an SDK header from the callback and the resolved ERP config rather than from a
        /// bill row. It sets Vchcode 0, the given VchType, draft 1 and VchtypeState 2. Currency id
        /// is "00001" at rate 1, and every total, discount and card field is 0. Summary and Comment
        /// come from GetSummaryOrComment, which gets the config's SummaryOrComment and the remark
        /// prefixed with the WMS number. Its result must contain both keys, or the indexer throws.
        /// </summary>
        private SymeViaBillAddParam AddErpInfo(IDataBase db, ParamAddCallBack param, string erpNumber, string vchType, string gatheringDate, string period)
        {
            SymeViaBillAddParam orderIndex_Add = new SymeViaBillAddParam();
            orderIndex_Add.Vchcode = 0;
            orderIndex_Add.Date = param.billDate.ToDateStr();
            orderIndex_Add.Number = erpNumber;
            orderIndex_Add.VchType = vchType;
            //备注
            string remarkInfo = "第三方添加 单号:" + param.WMSBillNo + " ";
            var commentOrSummaryDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, remarkInfo + param.remark);
            orderIndex_Add.Summary = commentOrSummaryDic["Summary"];
            orderIndex_Add.Comment = commentOrSummaryDic["Comment"];
            orderIndex_Add.BTypeId = param.raldalinConfigErp.BTypeId ?? "";
            // Uses BtypeID2 when non-null, else the main BTypeId. BtypeInfo itself must be set, or
            // this line throws.
            orderIndex_Add.gatherbtypeid = param.raldalinConfigErp.BtypeInfo.BtypeID2 ?? param.raldalinConfigErp.BTypeId;
            orderIndex_Add.zctypeid = "";
            orderIndex_Add.ETypeId = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;
            orderIndex_Add.KTypeId = param.raldalinConfigErp.KTypeId;
            orderIndex_Add.KTypeId2 = "";
            orderIndex_Add.Atypeid = "";
            orderIndex_Add.ifcheck = "";
            orderIndex_Add.checke = "";
            orderIndex_Add.Period = period;
            orderIndex_Add.accounte = "";
            // inputno carries the same employee id as ETypeId, empty when none is resolved.
            orderIndex_Add.inputno = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;
            orderIndex_Add.szPostNo = "00000";
            orderIndex_Add.draft = 1;
            orderIndex_Add.redword = "F";
            orderIndex_Add.nAttach = 0;
            orderIndex_Add.nBillType = 0;
            orderIndex_Add.szGatheringDate = gatheringDate;
            // DeptID is the employee's DtypeID, empty when null. EtypeInfo must be set.
            orderIndex_Add.DeptID = param.raldalinConfigErp.EtypeInfo.DtypeID ?? "";
            orderIndex_Add.PRTypeid = "";
            orderIndex_Add.VchtypeState = 2;
            orderIndex_Add.VIPCardID = 0;
            orderIndex_Add.VIPDisCount = 0;
            orderIndex_Add.DefDiscount = 0;
            // nTotal stays 0 here. AddReturnErpInfo is the builder that computes a header total.
            orderIndex_Add.nTotal = 0;
            orderIndex_Add.SaveCardID = 0;
            orderIndex_Add.guid = Guid.NewGuid().ToString();
            orderIndex_Add.fctypeid = "00001";
            orderIndex_Add.fcrate = 1;

            return orderIndex_Add;
        }

        /// <summary>
        /// Turns callback lines into SDK detail lines. A batch-managed product is split into one
        /// line per batch from GetGoodsBatchInfoList, and any other product becomes one line.
        /// Relations are fetched once for all SKUs and units once for all ERP ids. Prices come from
        /// a fresh HHOrderTaxHelper per output line. Row numbers run across all output lines: two
        /// callback lines where the first splits into three batches give rows 0 to 3.
        /// </summary>
        private List<SymeViaBillAddParamDetail> AddErpDetail(IDataBase db, int shopId, ParamAddCallBack param, int vchType)
        {
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            var detail = param.detail;
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;
            var stockBll = SyncFactory.GetStock(shopId.ToString());
            var productBll = SyncFactory.GetProduct(shopId.ToString());
            List<string> erpProduct = detail.Select(p => p.skuNo).ToList();
            var productRelations = productBll.GetErpProductByEcNo(db, shopId, erpProduct);

            // No relation at all throws here. A single SKU without a relation throws inside the
            // loop.
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到商品对应关系");
            }

            List<string> ptypeIdList = productRelations.Select(p => p.ERPType).ToList();
            DataTable productUnitInfo = productBll.GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());
            // jobNumberData only provides the row shape for the batch lookup. Its rows are created
            // with NewRow and never added to the table.
            DataTable jobNumberData = new DataTable();
            jobNumberData.Columns.Add("PJobManCode");
            jobNumberData.Columns.Add("PtypeId");
            jobNumberData.Columns.Add("ktypeid");

            List<SymeViaBillAddParamDetail> paramAddErpDetails = new List<SymeViaBillAddParamDetail>();
            List<GoodsBatchQuery> goodsBatchQuery = null;
            int rowindex = 0;


            foreach (var item in detail)
            {
                var productInfo = productRelations.Where(p => p.ErpProductNo == item.skuNo).FirstOrDefault();
                if (productInfo == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }

                // a is the copy handed to GetUnit and the batch lookup. Later quantity rewrites go
                // to item, not to a.
                var a = item.Copy<ParamCallBackDetail>();
                //获取商品计价单位
                DataRow unit = GetUnit(productInfo.ERPType, productUnitInfo, new List<ParamCallBackDetail>() { a });

                // A line stored somewhere other than the bill's storageNo resolves its own
                // warehouse and overwrites param.raldalinConfigErp.KTypeId. That value stays on
                // param for the following lines and for the caller.
                if (param.storageNo != item.storageNo)
                {
                    paramRaldalinConfig.shopId = shopId;
                    paramRaldalinConfig.storageNo = item.storageNo;
                    var raldalinConfig = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = raldalinConfig.KTypeId;
                }

                goodsBatchQuery = new List<GoodsBatchQuery>();
                // Batch-managed products take their batches from stock. If the callback has no
                // orderTypeCode, one is derived from vchType and stored on param, so later lines
                // reuse it.
                if (productInfo.IsJobNumber == 1)
                {
                    DataRow dr = jobNumberData.NewRow();
                    dr["PJobManCode"] = 1;
                    dr["PtypeId"] = productInfo.ERPType;
                    dr["ktypeid"] = param.raldalinConfigErp.KTypeId;
                    if (param.orderTypeCode.IsNullOrEmpty())
                    {
                        param.orderTypeCode = HHOrderIndexHelper.UpOrderCode(vchType.ToString());
                    }
                    goodsBatchQuery = GetGoodsBatchInfoList(db, shopId, dr, param.orderTypeCode, vchType, a);
                }
                else
                {
                    // Non-batch products get a single batch built from the callback's batch
                    // number, dates and quantity, with empty order and batch ids.
                    goodsBatchQuery = new List<GoodsBatchQuery>() {
                        new GoodsBatchQuery()
                        {
                            JobNumber=item.batchNumber,
                            OutFactoryDate=item.manufactureDate,
                            UsefulEndDate=item.validityDate,
                            GoodsOrderID="",
                            GoodsBatchID="",
                            ptypeId=productInfo.ERPType,
                            ktypeId=param.raldalinConfigErp.KTypeId,
                            qty=a.qty.ToDecimalIfNull()
                        }
                    };
                }
                foreach (var goodsBatch in goodsBatchQuery)
                {
                    SymeViaBillAddParamDetail details = new SymeViaBillAddParamDetail();
                    // When a batch quantity differs from the line's, the line is rewritten to that
                    // quantity in base units (assQty equal to qty, unit rate 1) and its unit is
                    // looked up again. Example: a line of 10 split into batches of 6 and 4 sends
                    // qty 6, then 4. The rewrite changes item, so the next batch compares with the
                    // previous batch's quantity.
                    if (productInfo.IsJobNumber == 1 && goodsBatch.qty != item.qty.ToDecimalIfNull())
                    {
                        item.qty = goodsBatch.qty.ToString();
                        item.assQty = goodsBatch.qty.ToString();
                        item.assUnit = item.unit;
                        item.unitRate = "1";
                        unit = GetUnit(productInfo.ERPType, productUnitInfo, new List<ParamCallBackDetail>() { item });
                    }

                    // A batch without an order id sends "-9999". For 销售出库 the line remark also
                    // gets the batch number and a no-stock note in front. The remark grows on
                    // item, so later batches of the same line carry the earlier prefixes too.
                    if (!goodsBatch.GoodsOrderID.IsNullOrEmpty())
                    {
                        details.goodsorderid = goodsBatch.GoodsOrderID;
                    }
                    else
                    {
                        details.goodsorderid = ("-9999");
                        if (vchType == (int)EnumUpOrderType.销售出库)
                        {
                            item.remark = goodsBatch.JobNumber + "批次信息没有库存。" + item.remark;
                        }



                    }
                    details.blockno = goodsBatch.JobNumber;
                    details.prodate = goodsBatch.OutFactoryDate;
                    details.UsefulEndDate = goodsBatch.UsefulEndDate;
                    details.GoodsBatchID = goodsBatch.GoodsBatchID.IsNullOrEmpty() ? "" : goodsBatch.GoodsBatchID;

                    details.szrowid = rowindex;//第i行
                    details.colrowno = rowindex;

                    // Every line is written with the same fixed account id.
                    details.AtypeId = "0000100001";            //费用类型
                    details.BTypeId = param.raldalinConfigErp.BTypeId;        //往来单位
                    details.ETypeId = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;                    //业务员
                    details.KtypeId = param.raldalinConfigErp.KTypeId;         //主仓库
                    details.KtypeId2 = "";                                //调入仓库
                    details.kwtypeid = "";
                    details.PtypeId = productInfo.ERPType;           //商品内部编码
                    details.qty = item.qty.ToDecimalIfNull();                 //单据数量
                    // A new price helper for each output line. SetHelper fills it from item, so it
                    // sees any quantity rewrite made just above.
                    var orderPriceHelper = new HHOrderTaxHelper(db, shopId);
                    HH.V130.WMS.SetHelper(item, orderPriceHelper);
                    details.discount = item.discount.ToDecimalIfNull();           //折扣

                    details.discountprice = orderPriceHelper.disPrice;              //折后单价
                    details.price = orderPriceHelper.Price.ToDecimalIfNull();                       //单价
                    details.total = orderPriceHelper.Money.ToDecimalIfNull();               //金额
                    details.taxprice = orderPriceHelper.TaxedPrice.ToDecimalIfNull();    //含税单价
                    details.taxtotal = orderPriceHelper.TaxMoney.ToDecimalIfNull();    //含税金额
                    details.tax = orderPriceHelper.tax.ToDecimalIfNull();              //税率
                    details.date = param.billDate.ToDateStr();    //明细日期
                    details.usedtype = "1";  //业务成本类型
                    details.period = "0";    //期间
                    details.tax_total = orderPriceHelper.TaxedMoney.ToDecimalIfNull(); //税额
                    details.discounttotal = orderPriceHelper.disMoney.ToDecimalIfNull(); //整单折扣金额
                    details.dassqty = orderPriceHelper.MQty.ToDecimalIfNull(); //辅助数量
                    details.dassprice = orderPriceHelper.MPrice.ToDecimalIfNull(); //辅助单价
                    details.dassdiscountprice = orderPriceHelper.MdisPrice.ToDecimalIfNull(); //辅助折后单价
                    details.dasstaxprice = orderPriceHelper.MTaxedPrice.ToDecimalIfNull(); //辅助含税价
                    // Unit rate and unit id come from the unit row found by GetUnit, not from the
                    // price helper.
                    details.dunitrate = unit["URate"].ToDecimalIfNull(); //转换率
                    details.ncostmode = productInfo.CostMode.ToString();    //成本方式
                    details.unit = unit["Ordid"].ToString();        //行单位ID
                    details.OrderCode = "0"; //订单(体)[关联其他销售订单单据ID]（明细关联行）
                    details.OrderVchtype = "0"; //订单(体)[关联其他销售订单单据类型]（明细关联行）
                    details.dInvoceTotal = "0";
                    details.DeptID = param.raldalinConfigErp.EtypeInfo.DtypeID; //项目
                    details.RetailPrice = 0;
                    details.nPstatus = GoodsIsGift(item.goodsStatus) ? 1 : 0; //商品状态 t===> 1  f ==> 0
                    details.pgManCode = "0";
                    // The product's IsJobNumber is passed only for CostMode 0 or 4, else 0.
                    details.PjobManCode = ((productInfo.CostMode == 0 || productInfo.CostMode == 4) ? productInfo.IsJobNumber : 0).ToString();                               //计划批次
                    details.ndlyorder = rowindex.ToString();            //明细行
                    details.szUbarcode = "";
                    details.fcrate = 1;
                    details.fctotal = orderPriceHelper.Money.ToDecimalIfNull();
                    // The remark, including any no-stock prefix, goes through
                    // SubOrderCommentLength with a limit of 255.
                    details.Comment = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
                    paramAddErpDetails.Add(details);
                    rowindex++;
                }
            }
            return paramAddErpDetails;
        }

        /// <summary>
        /// Header for a return against an original sales bill. It follows AddErpInfo except for
        /// four fields: VIPDisCount is 100, DeptID comes from DTypeId, gatherbtypeid is BtypeID2
        /// with no fallback, and the gathering date is billDate. nTotal is the sum over callback
        /// lines of qty times the TaxPrice of the matching original line.
        /// </summary>
        private SymeViaBillAddParam AddReturnErpInfo(IDataBase db, ParamAddCallBack param, DataSet dataSet, string erpNumber, string Period)
        {
            SymeViaBillAddParam orderIndex_Add = new SymeViaBillAddParam();
            orderIndex_Add.Vchcode = 0;
            orderIndex_Add.Date = param.billDate.ToDateStr();
            orderIndex_Add.Number = erpNumber;
            orderIndex_Add.VchType = ((int)EnumUpOrderType.销售退货单).ToString();
            //备注
            string remarkInfo = "第三方添加 单号:" + param.WMSBillNo + " ";
            var commentOrSummaryDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, remarkInfo + param.remark);
            orderIndex_Add.Summary = commentOrSummaryDic["Summary"].ToString();
            orderIndex_Add.Comment = commentOrSummaryDic["Comment"].ToString();
            orderIndex_Add.BTypeId = param.raldalinConfigErp.BTypeId;
            orderIndex_Add.gatherbtypeid = param.raldalinConfigErp.BtypeInfo.BtypeID2;
            orderIndex_Add.zctypeid = "";
            orderIndex_Add.ETypeId = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;
            orderIndex_Add.KTypeId = param.raldalinConfigErp.KTypeId;
            orderIndex_Add.KTypeId2 = "";
            orderIndex_Add.Atypeid = "";
            orderIndex_Add.ifcheck = "";
            orderIndex_Add.checke = "";
            orderIndex_Add.Period = Period;
            orderIndex_Add.accounte = "";
            orderIndex_Add.inputno = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;
            orderIndex_Add.szPostNo = "00000";
            orderIndex_Add.draft = 1;
            orderIndex_Add.redword = "F";
            orderIndex_Add.nAttach = 0;
            orderIndex_Add.nBillType = 0;
            orderIndex_Add.szGatheringDate = param.billDate.ToDateTimeStr().ToString("yyyy-MM-dd");      //收款日期
            orderIndex_Add.DeptID = param.raldalinConfigErp.DTypeId;
            orderIndex_Add.PRTypeid = "";
            orderIndex_Add.VchtypeState = 2;
            orderIndex_Add.VIPCardID = 0;
            orderIndex_Add.VIPDisCount =100;
            orderIndex_Add.DefDiscount = 0;

            decimal taxTotalAmount = 0;
            var detailOrder = dataSet.Tables[1];
            DataRow[] dataDetailInfo = null;
            DataRow dataDetail = null;
            // Example: returning 2 of one SKU whose original TaxPrice is 12.5 and 1 of another at
            // 40 gives nTotal 65.
            foreach (var item in param.detail)
            {
                // Original lines are matched on pusercode equal to the callback SKU. No match
                // throws with the SKU in the message.
                dataDetailInfo = detailOrder.Select("pusercode='" + item.skuNo + "'");
                if (dataDetailInfo == null || dataDetailInfo.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + item.skuNo);
                }
                // Among several matches, the one whose SaleUnitName equals the callback's assUnit
                // is preferred. Otherwise the first match is used.
                dataDetail = dataDetailInfo.Where(p => p["SaleUnitName"].ToString() == item.assUnit).FirstOrDefault();
                if (dataDetail == null) dataDetail = dataDetailInfo[0];
                taxTotalAmount += item.qty.ToDecimalIfNull() * dataDetail["TaxPrice"].ToDecimalIfNull();
            }

            orderIndex_Add.nTotal = taxTotalAmount;
            orderIndex_Add.SaveCardID = 0;
            orderIndex_Add.guid = Guid.NewGuid().ToString();
            orderIndex_Add.fctypeid = "00001";
            orderIndex_Add.fcrate = 1;

            return orderIndex_Add;
        }

        /// <summary>
        /// Builds return lines by matching callback lines to the original bill's detail rows,
        /// exactly one output line per callback line. Each line first looks for a row with the same
        /// DlyOrder (erpdetailId) and SKU, then for any row with the SKU, then prefers the row
        /// whose SaleUnitName equals GetUnit's Unit1. Prices come from
        /// HHOrderTaxHelper.GetBackTaxHelper with the chosen row. Batch data comes from stock when
        /// the row's PJobManCode is 1, else from the callback.
        /// </summary>
        private List<SymeViaBillAddParamDetail> AddReturnErpDetail(IDataBase db, int shopId, ParamAddCallBack param, DataTable detailOrder)
        {
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            var detail = param.detail;
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;
            var stockBll = SyncFactory.GetStock(shopId.ToString());
            var xw_Ptype = SyncFactory.GetProduct(shopId.ToString());

            List<string> erpProduct = detail.Select(p => p.skuNo).ToList();
            var productRelations = xw_Ptype.GetErpProductByEcNo(db, shopId, erpProduct);
            if (productRelations == null || productRelations.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到商品对应关系");
            }

            List<string> ptypeIdList = productRelations.Select(p => p.ERPType).ToList();
            DataTable productUnitInfo = xw_Ptype.GetProductUnitByPtypeId(db, ptypeIdList.ToJoinSqlString());

            List<SymeViaBillAddParamDetail> paramAddErpDetails = new List<SymeViaBillAddParamDetail>();
            DataRow detailOrderInfo = null;
            int rowindex = 0;

            foreach (var item in detail)
            {
                //按明细档号、商品编号获取做的明细
                DataRow[] details1 = null;
                // A non-blank erpdetailId narrows the match to one original line. A blank one, or
                // no hit, falls back to the SKU alone.
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    details1 = detailOrder.Select("DlyOrder='" + item.erpdetailId + "' and pusercode='" + item.skuNo + "'");
                }
                if (details1 == null || details1.Count() <= 0)
                {
                    details1 = detailOrder.Select("pusercode='" + item.skuNo + "'");
                }
                if (details1 == null || details1.Count() <= 0)
                {
                    throw new WMSException(-2, "明细中找不到商品编号:" + item.skuNo);
                }

                // The unit is resolved against the first matching row's ptypeid, even before the
                // unit-based preference below.
                DataRow unitRow = GetUnit(details1[0]["ptypeid"].ToString(), productUnitInfo, new List<ParamCallBackDetail>() { item });

                detailOrderInfo = details1.Where(p => p["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                if (detailOrderInfo == null) detailOrderInfo = details1[0];

                // A row from another warehouse re-resolves KTypeId with that row's ktypeid as
                // erpBillKtypeId. The new value stays on param for the following lines.
                if (param.raldalinConfigErp.KTypeId != detailOrderInfo["ktypeid"].ToString())
                {
                    paramRaldalinConfig.shopId = shopId;
                    paramRaldalinConfig.storageNo = item.storageNo;
                    paramRaldalinConfig.erpBillKtypeId = detailOrderInfo["ktypeid"].ToString();
                    var raldalinConfig = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = raldalinConfig.KTypeId;
                }



                SymeViaBillAddParamDetail details = new SymeViaBillAddParamDetail();

                // The helper is built from the callback line, the chosen original row and the unit
                // row, and supplies every price and amount field below.
                var orderPriceHelper = HHOrderTaxHelper.GetBackTaxHelper(db, shopId, item, detailOrderInfo, unitRow, 0);


                //批次商品
                if (detailOrderInfo["PJobManCode"].ToInt32IfNull() == 1)
                {
                    // The batch comes from stock for the chosen row. A missing order id is sent as
                    // "-9999", and each other empty batch field as an empty string.
                    GoodsBatchQuery goodsBatchQuery = GetGoodsBatchInfo(db, stockBll, detailOrderInfo, param.orderTypeCode, (int)EnumUpOrderType.销售退货单, item);
                    if (!goodsBatchQuery.GoodsOrderID.IsNullOrEmpty())
                    {
                        details.goodsorderid = goodsBatchQuery.GoodsOrderID;
                    }
                    else
                    {
                        details.goodsorderid = ("-9999");
                    }
                    if (!goodsBatchQuery.JobNumber.IsNullOrEmpty())
                    {
                        details.blockno = goodsBatchQuery.JobNumber;
                    }
                    else
                    {
                        details.blockno = "";
                    }
                    if (!goodsBatchQuery.OutFactoryDate.IsNullOrEmpty())
                    {
                        details.prodate = goodsBatchQuery.OutFactoryDate;
                    }
                    else
                    {
                        details.prodate = "";
                    }
                    if (!goodsBatchQuery.UsefulEndDate.IsNullOrEmpty())
                    {
                        details.UsefulEndDate = goodsBatchQuery.UsefulEndDate;
                    }
                    else
                    {
                        details.UsefulEndDate = "";
                    }
                    if (!goodsBatchQuery.GoodsBatchID.IsNullOrEmpty())
                    {
                        details.GoodsBatchID = goodsBatchQuery.GoodsBatchID;
                    }
                    else
                    {
                        details.GoodsBatchID = "";
                    }

                }
                //普通商品
                else
                {
                    //销售没有的散批次
                    details.goodsorderid = "";
                    // Non-batch rows take the batch number and dates from the callback, with empty
                    // order and batch ids.
                    details.blockno = item.batchNumber;
                    details.prodate = item.manufactureDate;
                    details.UsefulEndDate = item.validityDate;
                    details.GoodsBatchID = "";
                }

                //入库明细信息（明细关联行）
                details.szrowid = rowindex;//第i行
                details.colrowno = rowindex;

                details.AtypeId = "0000100001";            //费用类型
                details.BTypeId = param.raldalinConfigErp.BTypeId;        //往来单位
                details.ETypeId = param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId;                    //业务员
                details.KtypeId = param.raldalinConfigErp.KTypeId;         //主仓库
                details.KtypeId2 = "";                  //调入仓库
                details.kwtypeid = "";
                details.PtypeId = detailOrderInfo["ptypeid"].ToString();           //商品内部编码
                details.qty = item.qty.ToDecimalIfNull();                 //单据数量
                details.discount = item.discount.ToDecimalIfNull();           //折扣

                details.discountprice = orderPriceHelper.disPrice;              //折后单价
                details.price = orderPriceHelper.Price.ToDecimalIfNull();                       //单价
                details.total = orderPriceHelper.Money.ToDecimalIfNull();               //金额
                details.taxprice = orderPriceHelper.TaxedPrice.ToDecimalIfNull();    //含税单价
                details.taxtotal = orderPriceHelper.TaxMoney.ToDecimalIfNull();    //含税金额
                details.tax = orderPriceHelper.tax.ToDecimalIfNull();              //税率
                details.date = param.billDate.ToDateStr();       //明细日期
                details.usedtype = "1";  //业务成本类型
                details.period = "0";    //期间
                details.tax_total = orderPriceHelper.TaxedMoney.ToDecimalIfNull(); //税额
                details.discounttotal = orderPriceHelper.disMoney.ToDecimalIfNull(); //整单折扣金额
                details.dassqty = orderPriceHelper.MQty.ToDecimalIfNull(); //辅助数量
                details.dassprice = orderPriceHelper.MPrice.ToDecimalIfNull(); //辅助单价
                details.dassdiscountprice = orderPriceHelper.MdisPrice.ToDecimalIfNull(); //辅助折后单价
                details.dasstaxprice = orderPriceHelper.MTaxedPrice.ToDecimalIfNull(); //辅助含税价
                // Here unit rate and unit id come from the price helper, not from the unit row.
                details.dunitrate = orderPriceHelper.unitRate; //转换率
                details.ncostmode = detailOrderInfo["CostMode"].ToString();    //成本方式
                details.unit = orderPriceHelper.unitId;        //行单位ID
                details.OrderDlyCode = detailOrderInfo["OrderDlyCode"].ToString(); //订单(体)[关联其他销售订单行ID]（明细关联行）
                details.OrderCode = detailOrderInfo["OrderCode"].ToString(); //订单(体)[关联其他销售订单单据ID]（明细关联行）
                details.OrderVchtype = detailOrderInfo["OrderVchtype"].ToString(); //订单(体)[关联其他销售订单单据类型]（明细关联行）
                details.dInvoceTotal = "0";
                // DeptID is the original row's szProjectid, not the config's department.
                details.DeptID = detailOrderInfo["szProjectid"].ToString(); //项目
                details.RetailPrice = 0;
                details.nPstatus = GoodsIsGift(item.goodsStatus) ? 1 : 0; //商品状态 t===> 1  f ==> 0
                details.pgManCode = "0";
                // Same CostMode 0 or 4 rule as the other builders, applied to the original row's
                // PJobManCode.
                details.PjobManCode = (detailOrderInfo["CostMode"].ToInt32IfNull() == 0 || detailOrderInfo["CostMode"].ToInt32IfNull() == 4) ? detailOrderInfo["PJobManCode"].ToString() : "0";                               //计划批次
                details.ndlyorder = rowindex.ToString();                     //明细行
                details.szUbarcode = "";
                details.fcrate = 1;
                details.fctotal = orderPriceHelper.Money.ToDecimalIfNull();
                details.Comment = OrderImportUtil.SubOrderCommentLength(item.remark, 255);
                paramAddErpDetails.Add(details);
                rowindex++;
            }

            return paramAddErpDetails;
        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string LossReportCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.LossReportCallBack(db, shopID, param, raldalinUpOrder);
        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string ReportOverflowCallBack(IDataBase db, int shopID, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.ReportOverflowCallBack(db, shopID, param, raldalinUpOrder);
        }

        /// <summary>
        /// Header insert through Z_Insertdlyndx for report bills built from a callback. Partner
        /// fields are empty, the account id depends on vchType, and nearly every other field is a
        /// fixed literal. It does not clear db first, and it returns the new header id from the
        /// procedure's return value.
        /// </summary>
        public override int AddReportInfo(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType)
        {

            db.AddInParam("Date", param.billDate.ToDateTimeStr().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", vchType);

            //备注
            string remarkInfo = "第三方添加 单号:" + param.WMSBillNo + " ";
            var commentOrSummaryDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, remarkInfo + param.remark);

            db.AddInParam("summary", commentOrSummaryDic["Summary"]);
            db.AddInParam("Comment", commentOrSummaryDic["Comment"]);
            db.AddInParam("btypeid", "");         //往来单位
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);         //业务员
            db.AddInParam("ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("ktypeid2", "");
            // vchType 9 gets one fixed account id and every other type another. Both are built by
            // joining two literal parts.
            string atypeid = vchType == 9 ? "0000400002" + "00001" : "0000300002" + "00001";
            db.AddInParam("Atypeid", atypeid);
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            // Period is sent as 0. The local named period only feeds accounte, as an empty string.
            db.AddInParam("Period", 0);
            string period = "";
            db.AddInParam("accounte", period);
            db.AddInParam("inputno", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);              //制单人
            db.AddInParam("inputno1", "");            //审核人
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 1);                              //默认草稿 
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);

            // The gathering date is the current date, not billDate.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));      //收款日期

            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);
            db.AddInParam("PRTypeid", "");                         //项目阶段
            db.AddInParam("VchtypeState", 2);       //订单状态
            db.AddInParam("VIPCardID", "0");               //会员卡
            db.AddInParam("VIPDisCount", 0);           //会员折扣（明细整单折扣）
            db.AddInParam("DefDiscount", 0);                          //整单折扣
            db.AddInParam("nTotal", 0);                     //含税金额
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");
            db.AddInParam("iseo", 0);
            db.AddInParam("ordertype", 1);
            db.AddInParam("orderclass", 1);

            db.AddInParam("eoorderno", "");
            db.AddInParam("eocreatedatetime", null);

            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            return db.GetReturnValue<string>().ToInt32IfNull();
        }

        /// <summary>
        /// Detail insert for report bills. It packs one segment per callback line into each column
        /// string and calls Z_InsertBakdly. Prices come from the callback, or from priceDic when
        /// price, assPrice or total is zero or negative. Batch-managed products take a single stock
        /// batch and are never split. A negative return value gives a message instead of an
        /// exception, and that value is read only after the serial numbers are saved.
        /// </summary>
        public override string AddReportDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param, int vchType, List<RaldalinProductRelations> raldalinProductList, Dictionary<string, decimal> priceDic)
        {
            var detail = param.detail;
            if (detail == null || detail.Count < 1)
            {
                return "单据无明细信息！";
            }
            //初始化参数
            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string PtypeId = "";
            string Qty = "";
            string discount = "";
            string DiscountPrice = "";
            string CostTotal = "";
            string CostPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string Price = "";
            string total = "";
            string Prodate = "";
            string TaxPrice = "";
            string TaxTotal = "";
            string Tax_total = "";
            string Comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string SideQty = "";
            string pgManCode = ("");
            string SnManCode = "";
            string KwManCode = "";
            string PjobManCode = "";
            string pgholqty = ("");
            string dpgholInqty = ("");
            string ndlyorder = "";
            string OrderuniqueID = "";
            string UsefulEndDate = "";
            string upNumber = "";
            string GoodsBatchID = "";
            string szUbarcode = "";
            string AcceptQty = "";
            string AcceptPgHolQty = "";
            string AcceptPhHolInQty = "";
            string AcceptSideQty = "";
            string uniqueID = "";
            string AssAcceptQty = "";
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = "";
            string otherTotal = "";
            string backqty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";
            string iseo = "";


            // Row template for the batch lookup. Rows are never added to it.
            DataTable jobNumberData = new DataTable();
            jobNumberData.Columns.Add("PJobManCode");
            jobNumberData.Columns.Add("PtypeId");
            jobNumberData.Columns.Add("ktypeid");


            decimal disAmount = 0;
            decimal salePrice = 0;
            decimal assSalePrice = 0;


            int rowindex = 0;
            // Serial records wait here, keyed by line position, until the insert returns line ids.
            Dictionary<int, GoodsSerialNoQuery> dicSerialNo = new Dictionary<int, GoodsSerialNoQuery>();
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;

            IStock stockBll = SyncFactory.GetStock(shopId.ToString());
            var productBll = SyncFactory.GetProduct(shopId.ToString());
            foreach (var item in detail)
            {
                #region 明细
                var productInfo = raldalinProductList.Where(p => p.ErpProductNo == item.skuNo).FirstOrDefault();

                if (productInfo == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }
                // Units are fetched per line, for that one quoted ERP id.
                var unitInfo = productBll.GetProductUnitByPtypeId(db, "'" + productInfo.ERPType + "'");
                var a = item.Copy<ParamCallBackDetail>();
                DataRow unitRow = GetUnit(productInfo.ERPType, unitInfo, new List<ParamCallBackDetail>() { a });

                if (param.storageNo != item.storageNo)
                {
                    paramRaldalinConfig.shopId = shopId;
                    paramRaldalinConfig.storageNo = item.storageNo;
                    var raldalinConfig = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = raldalinConfig.KTypeId;
                }


                // Batch-managed products take one batch from GetGoodsBatchInfo. The line is never
                // split here.
                if (productInfo.IsJobNumber == 1)
                {
                    DataRow dr = jobNumberData.NewRow();
                    dr["PJobManCode"] = 1;
                    dr["PtypeId"] = productInfo.ERPType;
                    dr["ktypeid"] = param.raldalinConfigErp.KTypeId;
                    var goodsBatchQuery = GetGoodsBatchInfo(db, stockBll, dr, param.orderTypeCode, vchType, a);
                    if (!goodsBatchQuery.GoodsOrderID.IsNullOrEmpty())
                    {
                        goodsorderID = goodsorderID + detailSplitCode + goodsBatchQuery.GoodsOrderID;
                    }
                    else
                    {
                        // A missing order id appends a fixed literal instead of detailSplitCode
                        // plus an id. The no-stock prefix is added to the remark whatever the
                        // report type.
                        goodsorderID = goodsorderID + "ǒǜ-9999";
                        item.remark = goodsBatchQuery.JobNumber + "批次信息没有库存。" + item.remark;
                    }
                    if (!goodsBatchQuery.JobNumber.IsNullOrEmpty())
                    {
                        Blockno = Blockno + detailSplitCode + goodsBatchQuery.JobNumber;
                    }
                    else
                    {
                        Blockno = Blockno + detailSplitCode;
                    }
                    if (!goodsBatchQuery.OutFactoryDate.IsNullOrEmpty())
                    {
                        Prodate = Prodate + detailSplitCode + goodsBatchQuery.OutFactoryDate;
                    }
                    else
                    {
                        Prodate = Prodate + detailSplitCode;
                    }
                    if (!goodsBatchQuery.UsefulEndDate.IsNullOrEmpty())
                    {
                        UsefulEndDate = UsefulEndDate + detailSplitCode + goodsBatchQuery.UsefulEndDate;
                    }
                    else
                    {
                        UsefulEndDate = UsefulEndDate + detailSplitCode;
                    }
                    if (!goodsBatchQuery.GoodsBatchID.IsNullOrEmpty())
                    {
                        GoodsBatchID = GoodsBatchID + detailSplitCode + goodsBatchQuery.GoodsBatchID;
                    }
                    else
                    {
                        GoodsBatchID = GoodsBatchID + detailSplitCode;
                    }
                }
                else
                {
                    // Non-batch lines leave order and batch ids empty and use the callback's batch
                    // number and dates.
                    goodsorderID = goodsorderID + detailSplitCode;
                    Blockno = Blockno + detailSplitCode + item.batchNumber;
                    Prodate = Prodate + detailSplitCode + item.manufactureDate;
                    UsefulEndDate = UsefulEndDate + detailSplitCode + item.validityDate;
                    GoodsBatchID = GoodsBatchID + detailSplitCode;
                }

                //入库明细信息（明细关联行）
                szRowId = szRowId + detailSplitCode + rowindex.ToString();
                ColRowNo = ColRowNo + detailSplitCode + rowindex.ToString();
                atypeid = atypeid + detailSplitCode + "0000100001";              //费用类型
                btypeid = btypeid + detailSplitCode + param.raldalinConfigErp.BTypeId;        //往来单位
                etypeid = etypeid + detailSplitCode + (param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);                    //业务员
                ktypeid = ktypeid + detailSplitCode + param.raldalinConfigErp.KTypeId;         //主仓库
                ktypeid2 = ktypeid2 + detailSplitCode;                                //调入仓库
                kwtypeid = kwtypeid + detailSplitCode;
                PtypeId = PtypeId + detailSplitCode + productInfo.ERPType;           //商品内部编码
                Qty = Qty + detailSplitCode + item.qty;                 //单据数量
                // The discount is 1 on every line.
                discount = discount + detailSplitCode + 1;           //折扣（明细整单折扣）

                // disAmount starts as the callback price, salePrice as its assPrice and
                // assSalePrice as its line total. Below they fill the unit-price, auxiliary-price
                // and amount columns.
                disAmount = item.price.ToDecimalIfNull();
                salePrice = item.assPrice.ToDecimalIfNull();
                assSalePrice = item.total.ToDecimalIfNull();

                //价格缺失时按成本价处理
                if (disAmount <= 0 || salePrice <= 0 || assSalePrice <= 0)
                {
                    // Fallback. priceDic is keyed by ERP id, assUnit, KTypeId and CostMode joined
                    // together; with no key, salePrice keeps the callback's assPrice. The amount
                    // is salePrice times assQty when the unit rate exceeds 1, else times qty, kept
                    // to 2 places. The unit price is amount divided by qty, to 6 places, so qty 0
                    // throws. Example: salePrice 24, rate 12, assQty 2 and qty 24 give 48.00 and
                    // 2.000000.
                    if (priceDic.ContainsKey(productInfo.ERPType + item.assUnit + param.raldalinConfigErp.KTypeId + productInfo.CostMode))
                    {
                        salePrice = priceDic[productInfo.ERPType + item.assUnit + param.raldalinConfigErp.KTypeId + productInfo.CostMode];
                    }
                    // A null URate counts as 1, which selects qty rather than assQty.
                    assSalePrice = (salePrice * (unitRow["URate"].ToInt32IfNull(1) > 1 ? item.assQty : item.qty).ToDecimalIfNull()).ToKeepDecimalPlaces(2, false);
                    disAmount = (assSalePrice / item.qty.ToDecimalIfNull()).ToKeepDecimalPlaces(6, false);
                }

                DiscountPrice = DiscountPrice + detailSplitCode + disAmount.ToString();              //折后单价
                // Cost total and cost price are sent as fixed literals on every line.
                CostTotal = CostTotal + "ǒǜ0";               //固定传零
                CostPrice = CostPrice + "ǒǜ0";               //固定传零
                Price = Price + detailSplitCode + disAmount.ToString();             //单价
                total = total + detailSplitCode + assSalePrice.ToString();               //金额
                TaxPrice = TaxPrice + detailSplitCode + disAmount.ToString();    //含税单价
                Comment = Comment + detailSplitCode + OrderImportUtil.SubOrderCommentLength(item.remark, 255); //备注
                // The line date is today's date, not billDate.
                date = date + detailSplitCode + DateTime.Now.ToString("yyyy-MM-dd");    //明细日期
                usedtype = usedtype + detailSplitCode + "1";  //业务成本类型
                period = period + detailSplitCode + 0;    //期间
                // TaxTotal and tax rate are 0, while Tax_total, discounttotal and fctotal all
                // carry the computed amount.
                TaxTotal = TaxTotal + detailSplitCode + 0;    //含税金额
                Tax_total = Tax_total + detailSplitCode + assSalePrice.ToString(); //税额
                tax = tax + detailSplitCode + 0;              //税率
                discounttotal = discounttotal + detailSplitCode + assSalePrice.ToString(); //整单折扣金额
                dAssQty = dAssQty + detailSplitCode + item.assQty; //辅助数量
                dAssPrice = dAssPrice + detailSplitCode + salePrice.ToString(); //辅助单价
                dAssDiscountPrice = dAssDiscountPrice + detailSplitCode + salePrice.ToString(); //辅助折后单价
                dAssTaxPrice = dAssTaxPrice + detailSplitCode + salePrice.ToString(); //辅助含税价

                dUnitRate = dUnitRate + detailSplitCode + unitRow["URate"]?.ToString(); //转换率
                nCostMode = nCostMode + detailSplitCode + productInfo.CostMode.ToString();    //成本方式
                unit = unit + detailSplitCode + unitRow["Ordid"]?.ToString();        //行单位ID

                nOrderDlyCode = nOrderDlyCode + detailSplitCode + 0; //订单(体)[关联其他销售订单行ID]（明细关联行）
                nOrderCode = nOrderCode + detailSplitCode + 0; //订单(体)[关联其他销售订单单据ID]（明细关联行）
                // Each line carries the bill's own vchType as order type, while order code and
                // order line are 0.
                nOrderVchtype = nOrderVchtype + detailSplitCode + vchType.ToString(); //订单(体)[关联其他销售订单单据类型]（明细关联行）
                dInvoceTotal = dInvoceTotal + "ǒǜ0";
                szProjectid = szProjectid + detailSplitCode + param.raldalinConfigErp.DTypeId;
                RetailPrice = RetailPrice + "ǒǜ0";
                nHandInputZero = nHandInputZero + "ǒǜ0";
                nPstatus = nPstatus + detailSplitCode + (GoodsIsGift(item.goodsStatus) ? "1" : "0");       //商品状态 t===> 1  f ==> 0
                nVipCardID = nVipCardID + "ǒǜ0";               //会员卡
                nPromoVchCode = nPromoVchCode + detailSplitCode + 0;
                dFeeTotal = dFeeTotal + detailSplitCode + 0;
                dstuffTotal = dstuffTotal + detailSplitCode + 0;
                dMenTotal = dMenTotal + detailSplitCode + 0;
                dProdureTotal = dProdureTotal + detailSplitCode + 0;
                dInPrice = dInPrice + detailSplitCode + 0;
                dInTotal = dInTotal + detailSplitCode + 0;
                SideQty = SideQty + detailSplitCode + 0;
                pgManCode = pgManCode + detailSplitCode + 0;
                SnManCode = SnManCode + detailSplitCode + 0;
                KwManCode = KwManCode + "ǒǜ0";
                // IsJobNumber is passed only for CostMode 0 or 4, else 0.
                PjobManCode = PjobManCode + detailSplitCode + (productInfo.CostMode == 0 || productInfo.CostMode == 4 ? productInfo.IsJobNumber : 0);
                pgholqty = pgholqty + detailSplitCode + 0;
                dpgholInqty = dpgholInqty + detailSplitCode + 0;
                ndlyorder = ndlyorder + "ǒǜ0";           //明细行
                OrderuniqueID = OrderuniqueID + detailSplitCode;
                upNumber = upNumber + detailSplitCode;
                szUbarcode = szUbarcode + detailSplitCode;
                AcceptQty = AcceptQty + "ǒǜ0";
                AcceptPgHolQty = AcceptPgHolQty + "ǒǜ0";
                AcceptPhHolInQty = AcceptPhHolInQty + "ǒǜ0";
                AcceptSideQty = AcceptSideQty + "ǒǜ0";
                uniqueID = uniqueID + detailSplitCode;
                AssAcceptQty = AssAcceptQty + "ǒǜ0";

                sltypeid = sltypeid + detailSplitCode;
                sltypeid2 = sltypeid2 + detailSplitCode;

                prodPrice = prodPrice + detailSplitCode + 0;
                otherTotal = otherTotal + detailSplitCode + 0;
                backqty = backqty + "ǒǜ0";
                fctypeid = fctypeid + detailSplitCode + "00001";
                fcrate = fcrate + detailSplitCode + 1;
                fctotal = fctotal + detailSplitCode + assSalePrice.ToString();
                ProTaxRate = ProTaxRate + detailSplitCode + 0;
                ProTaxAmount = ProTaxAmount + detailSplitCode + 0;
                ProInTaxPrice = ProInTaxPrice + detailSplitCode + 0;
                ProInTaxTotal = ProInTaxTotal + detailSplitCode + 0;
                iseo = iseo + detailSplitCode + 0;

                //序列号商品
                if (productInfo.IsEnableSerial == "1" && item.serialNo != null && item.serialNo.Count > 0)
                {
                    // Serial records are prepared only for products with IsEnableSerial "1" and a
                    // non-empty serial list, keyed by the line's position.
                    GoodsSerialNoQuery goodsSerialNo = SetSnBakdly(productInfo.ERPType, param.raldalinConfigErp.KTypeId, param.raldalinConfigErp.BTypeId, indexId, vchType, 0, param.billDate, item.serialNo);
                    dicSerialNo.Add(rowindex, goodsSerialNo);
                }
                rowindex++;
                #endregion
            }
            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);                          //必填主建
            db.AddInParam("ColRowNo", ColRowNo);                        //明细行->明细表行
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            // Same 7500-character limit on the joined PtypeId string as the other detail writers.
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);
            db.AddInParam("CostTotal", CostTotal);
            db.AddInParam("CostPrice", CostPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", Price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Comment", Comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", vchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal); //原价折扣金额

            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", RetailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);               //会员卡
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", SideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", SnManCode);
            db.AddInParam("KwManCode", KwManCode);
            db.AddInParam("PjobManCode", PjobManCode);
            db.AddInParam("pgholqty", pgholqty);
            db.AddInParam("dpgholInqty", dpgholInqty);
            db.AddInParam("ndlyorder", ndlyorder);           //明细行
            db.AddInParam("OrderuniqueID", OrderuniqueID);

            db.AddInParam("UsefulEndDate", UsefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", GoodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", AcceptQty);
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);
            db.AddInParam("AcceptSideQty", AcceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", AssAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backqty);
            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            db.AddInParam("iseo", iseo);

            db.AddReturnParam();
            // Exactly one output row per callback line, so newRows row i is the new id for line i.
            var newRows = db.GetDataTableByProc("Z_InsertBakdly");

            //批次添加
            if (newRows != null && newRows.Rows.Count > 0)
            {
                //序列号单据
                if (dicSerialNo != null && dicSerialNo.Count > 0)
                {
                    List<GoodsSerialNoQuery> goodsSerialNo = new List<GoodsSerialNoQuery>();
                    foreach (var item in dicSerialNo)
                    {
                        dicSerialNo[item.Key].BillDetialId = newRows.Rows[item.Key][0].ToString();
                        goodsSerialNo.Add(dicSerialNo[item.Key]);
                    }
                    AddSnBakdly(db, goodsSerialNo);
                }
            }

            // Read after the serial save. A negative value returns the failure message; zero or
            // positive returns empty.
            if (db.GetReturnValue<int>() >= 0)
            {
                return "";
            }
            else
            {
                return "单据明细保存失败";
            }

        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string AddBuyBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.AddBuyBill(db, shopId, param, raldalinUpOrder);
        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string AddBuyBackBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.AddBuyBackBill(db, shopId, param, raldalinUpOrder);
        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string AddOtherInBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.AddOtherInBill(db, shopId, param, raldalinUpOrder);
        }

        /// <summary>
        /// Delegates unchanged to the base implementation.
        /// </summary>
        public override string AddOtherOutBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder)
        {
            return base.AddOtherOutBill(db, shopId, param, raldalinUpOrder);
        }

        /// <summary>
        /// Header insert through Z_Insertdlyndx for callback-built bills. Only vchType 126 and 139
        /// get an account id, from HH.V130.WMS.GetAtypeId; all others send an empty one. The
        /// partner is the resolved BTypeId or empty, the gathering date comes in as an argument,
        /// and the rest are fixed literals. It adds to db without clearing and returns the new
        /// header id.
        /// </summary>
        public override int AddInfo(IDataBase db, ParamAddCallBack param, string erpNumber, int vchType, string gatheringDate)
        {
            #region 订单信息
            if (vchType == 126 || vchType == 139)
            {
                string atypeid = HH.V130.WMS.GetAtypeId(db, vchType);
                db.AddInParam("Atypeid", atypeid);
            }
            else
            {
                db.AddInParam("Atypeid", "");
            }
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("Period", 0);
            // The bill date is billDate reformatted as yyyy-MM-dd.
            db.AddInParam("Date", param.billDate.ToDateTimeStr().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", vchType);

            //备注
            string remarkInfo = "第三方添加 单号:" + param.WMSBillNo + " ";
            var commentOrSummaryDic = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, remarkInfo + param.remark);
            db.AddInParam("summary", commentOrSummaryDic["Summary"]);
            db.AddInParam("Comment", commentOrSummaryDic["Comment"]);
            db.AddInParam("btypeid", param.raldalinConfigErp.BTypeId ?? "");         //往来单位
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);         //业务员
            db.AddInParam("ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            string period = "";
            db.AddInParam("accounte", period);
            db.AddInParam("inputno", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);              //制单人
            db.AddInParam("inputno1", "");            //审核人
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 1);                              //默认草稿 
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            // The gathering date is whatever the caller computed, unlike AddReportInfo, which uses
            // today.
            db.AddInParam("szGatheringDate", gatheringDate);      //收款日期

            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);
            db.AddInParam("PRTypeid", "");                         //项目阶段
            db.AddInParam("VchtypeState", 2);       //订单状态
            db.AddInParam("VIPCardID", "0");               //会员卡
            db.AddInParam("VIPDisCount", 0);           //会员折扣（明细整单折扣）
            db.AddInParam("DefDiscount", 0);                          //整单折扣
            db.AddInParam("nTotal", 0);                     //含税金额
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("bomptypeid", "");
            db.AddInParam("iseo", 0);
            db.AddInParam("ordertype", 1);
            db.AddInParam("orderclass", 1);
            db.AddInParam("eoorderno", "");
            db.AddInParam("eocreatedatetime", null);
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            return db.GetReturnValue<string>().ToInt32IfNull();
            #endregion
        }

        /// <summary>
        /// Detail insert for callback-built bills through one Z_InsertBakdly call. Products are
        /// looked up one SKU at a time. A batch-managed product splits into one row per stock
        /// batch, as in AddErpDetail, and each output row is priced by a fresh HHOrderTaxHelper. It
        /// returns a message for no details, an over-long PtypeId string or a negative return
        /// value. On success it saves serial numbers and returns empty.
        /// </summary>
        public override string AddDetail(IDataBase db, int indexId, int shopId, ParamAddCallBack param, int vchType)
        {
            var detail = param.detail;
            if (detail == null || detail.Count < 1)
            {
                return "单据无明细信息！";
            }
            //初始化参数
            string szRowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string PtypeId = "";
            string Qty = "";
            string discount = "";
            string DiscountPrice = "";
            string CostTotal = "";
            string CostPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string Price = "";
            string total = "";
            string Prodate = "";
            string TaxPrice = "";
            string TaxTotal = "";
            string Tax_total = "";
            string Comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string SideQty = "";
            string pgManCode = ("");
            string SnManCode = "";
            string KwManCode = "";
            string PjobManCode = "";
            string pgholqty = ("");
            string dpgholInqty = ("");
            string ndlyorder = "";
            string OrderuniqueID = "";
            string UsefulEndDate = "";
            string upNumber = "";
            string GoodsBatchID = "";
            string szUbarcode = "";
            string AcceptQty = "";
            string AcceptPgHolQty = "";
            string AcceptPhHolInQty = "";
            string AcceptSideQty = "";
            string uniqueID = "";
            string AssAcceptQty = "";
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = "";
            string otherTotal = "";
            string backqty = "";
            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";
            string iseo = "";

            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations();
            ParamConfig paramRaldalinConfig = new ParamConfig();
            paramRaldalinConfig.shopId = shopId;

            var stockBll = SyncFactory.GetStock(shopId.ToString());
            var productBll = SyncFactory.GetProduct(shopId.ToString());

            Order order = new Order();

            #region 计划批次商品处理用到的参数
            DataTable jobNumberData = new DataTable();
            jobNumberData.Columns.Add("PJobManCode");
            jobNumberData.Columns.Add("PtypeId");
            jobNumberData.Columns.Add("ktypeid");
            #endregion

            // Counts output rows, which can outnumber callback lines after batch splitting. It
            // keys dicSerialNo and lines up with newRows.
            int rowindex = 0;
            Dictionary<int, GoodsSerialNoQuery> dicSerialNo = new Dictionary<int, GoodsSerialNoQuery>();

            List<GoodsBatchQuery> goodsBatchQuery = null;

            string isGift = "";
            foreach (var item in detail)
            {
                // Per-line lookup of the relation. A SKU without one throws with its number.
                var productRelations = productBll.GetErpProductByEcNo(db, shopId, new List<string>() { item.skuNo });
                var product = productRelations?.FirstOrDefault();
                if (product == null)
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                }
                var unitInfo = productBll.GetProductUnitByPtypeId(db, $"'{product.ERPType}'");
                var a = item.Copy<ParamCallBackDetail>();
                //获取商品计价单位
                DataRow unitRow = GetUnit(product.ERPType, unitInfo, new List<ParamCallBackDetail>() { a });

                if (param.storageNo != item.storageNo)
                {
                    paramRaldalinConfig.shopId = shopId;
                    paramRaldalinConfig.storageNo = item.storageNo;
                    var raldalinConfig = GetErpConfig(db, paramRaldalinConfig, param.RaldalinConfig);
                    param.raldalinConfigErp.KTypeId = raldalinConfig.KTypeId;
                }

                goodsBatchQuery = new List<GoodsBatchQuery>();
                if (product.IsJobNumber == 1)
                {
                    DataRow dr = jobNumberData.NewRow();
                    dr["PJobManCode"] = 1;
                    dr["PtypeId"] = product.ERPType;
                    dr["ktypeid"] = param.raldalinConfigErp.KTypeId;
                    if (param.orderTypeCode.IsNullOrEmpty())
                    {
                        param.orderTypeCode = HHOrderIndexHelper.UpOrderCode(vchType.ToString());
                    }

                    goodsBatchQuery = GetGoodsBatchInfoList(db, shopId, dr, param.orderTypeCode, vchType, a);
                }
                else
                {
                    goodsBatchQuery = new List<GoodsBatchQuery>() {
                        new GoodsBatchQuery()
                        {
                            JobNumber=item.batchNumber,
                            OutFactoryDate=item.manufactureDate,
                            UsefulEndDate=item.validityDate,
                            GoodsOrderID="",
                            GoodsBatchID="",
                            ptypeId=product.ERPType,
                            ktypeId=param.raldalinConfigErp.KTypeId,
                            qty=a.qty.ToDecimalIfNull()
                        }
                    };
                }
                foreach (var goodsBatch in goodsBatchQuery)
                {
                    // Same rewrite as AddErpDetail: a batch quantity that differs from the line's
                    // rewrites item to base units and re-reads the unit row, and later batches
                    // compare against that rewritten quantity.
                    if (product.IsJobNumber == 1 && goodsBatch.qty != item.qty.ToDecimalIfNull())
                    {
                        item.qty = goodsBatch.qty.ToString();
                        item.assQty = goodsBatch.qty.ToString();
                        item.assUnit = item.unit;
                        item.unitRate = "1";
                        unitRow = GetUnit(product.ERPType, unitInfo, new List<ParamCallBackDetail>() { item });
                    }

                    if (!goodsBatch.GoodsOrderID.IsNullOrEmpty())
                    {
                        goodsorderID = goodsorderID + detailSplitCode + goodsBatch.GoodsOrderID;
                    }
                    else
                    {
                        // A batch without an order id sends "-9999". Only 销售出库 adds the no-stock
                        // prefix to the remark, and that prefix builds up across the line's
                        // batches.
                        goodsorderID = goodsorderID + detailSplitCode + ("-9999");
                        if (vchType == (int)EnumUpOrderType.销售出库)
                        {
                            item.remark = goodsBatch.JobNumber + "批次信息没有库存。" + item.remark;
                        }



                    }
                    Blockno = Blockno + detailSplitCode + goodsBatch.JobNumber;
                    Prodate = Prodate + detailSplitCode + goodsBatch.OutFactoryDate;
                    UsefulEndDate = UsefulEndDate + detailSplitCode + goodsBatch.UsefulEndDate;
                    if (!goodsBatch.GoodsBatchID.IsNullOrEmpty())
                    {
                        GoodsBatchID = GoodsBatchID + detailSplitCode + goodsBatch.GoodsBatchID;
                    }
                    else
                    {
                        GoodsBatchID = GoodsBatchID + detailSplitCode;
                    }
                    szRowId = szRowId + detailSplitCode + rowindex.ToString();
                    ColRowNo = ColRowNo + detailSplitCode + rowindex.ToString();
                    atypeid = atypeid + detailSplitCode + "0000100001";              //费用类型
                    btypeid = btypeid + detailSplitCode + param.raldalinConfigErp.BTypeId;        //往来单位
                    etypeid = etypeid + detailSplitCode + (param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);                    //业务员
                    ktypeid = ktypeid + detailSplitCode + param.raldalinConfigErp.KTypeId;         //主仓库
                    ktypeid2 = ktypeid2 + detailSplitCode;                                //调入仓库
                    kwtypeid = kwtypeid + detailSplitCode;
                    PtypeId = PtypeId + detailSplitCode + product.ERPType;           //商品内部编码
                    Qty = Qty + detailSplitCode + item.qty;                 //单据数量
                    isGift = (GoodsIsGift(item.goodsStatus) ? "1" : "0");
                    CostTotal = CostTotal + "ǒǜ0";
                    CostPrice = CostPrice + "ǒǜ0";

                    // A new helper per output row, filled by SetHelper from the possibly rewritten
                    // item.
                    var orderPriceHelper = new HHOrderTaxHelper(db, shopId);
                    HH.V130.WMS.SetHelper(item, orderPriceHelper);

                    discount = discount + detailSplitCode + item.discount;           //折扣（明细整单折扣）
                    DiscountPrice = DiscountPrice + detailSplitCode + orderPriceHelper.disPrice;              //折后单价
                    Price = Price + detailSplitCode + orderPriceHelper.Price;             //单价
                    total = total + detailSplitCode + orderPriceHelper.Money;             //金额
                    Comment = Comment + detailSplitCode + OrderImportUtil.SubOrderCommentLength(item.remark, 255); //备注
                    date = date + detailSplitCode + DateTime.Now.ToString("yyyy-MM-dd");    //明细日期
                    usedtype = usedtype + detailSplitCode + "1";  //业务成本类型
                    period = period + detailSplitCode + 0;    //期间
                    TaxTotal = TaxTotal + detailSplitCode + orderPriceHelper.TaxMoney;    //含税金额
                    Tax_total = Tax_total + detailSplitCode + orderPriceHelper.TaxedMoney; //税额
                    tax = tax + detailSplitCode + orderPriceHelper.tax;              //税率
                    TaxPrice = TaxPrice + detailSplitCode + orderPriceHelper.TaxedPrice;    //含税单价
                    dAssTaxPrice = dAssTaxPrice + detailSplitCode + orderPriceHelper.MTaxedPrice; //辅助含税价
                    discounttotal = discounttotal + detailSplitCode + orderPriceHelper.disMoney; //整单折扣金额
                    dAssQty = dAssQty + detailSplitCode + orderPriceHelper.MQty; //辅助数量
                    dAssPrice = dAssPrice + detailSplitCode + orderPriceHelper.MPrice; //辅助单价
                    dAssDiscountPrice = dAssDiscountPrice + detailSplitCode + orderPriceHelper.MdisPrice; //辅助折后单价

                    dUnitRate = dUnitRate + detailSplitCode + unitRow["URate"]?.ToString(); //转换率
                    nCostMode = nCostMode + detailSplitCode + product.CostMode.ToString();    //成本方式
                    unit = unit + detailSplitCode + unitRow["Ordid"]?.ToString();        //行单位ID

                    nOrderCode = nOrderCode + detailSplitCode + 0; //订单(体)[关联其他销售订单单据ID]（明细关联行）
                    nOrderDlyCode = nOrderDlyCode + detailSplitCode + 0; //订单(体)[关联其他销售订单行ID]（明细关联行）
                    nOrderVchtype = nOrderVchtype + detailSplitCode + 0; //订单(体)[关联其他销售订单单据类型]（明细关联行）
                    dInvoceTotal = dInvoceTotal + "ǒǜ0";
                    szProjectid = szProjectid + detailSplitCode + param.raldalinConfigErp.DTypeId;
                    RetailPrice = RetailPrice + "ǒǜ0";
                    nHandInputZero = nHandInputZero + "ǒǜ0";
                    nPstatus = nPstatus + detailSplitCode + isGift;       //商品状态 t===> 1  f ==> 0
                    nVipCardID = nVipCardID + "ǒǜ0";               //会员卡
                    nPromoVchCode = nPromoVchCode + detailSplitCode + 0;
                    dFeeTotal = dFeeTotal + detailSplitCode + 0;
                    dstuffTotal = dstuffTotal + detailSplitCode + 0;
                    dMenTotal = dMenTotal + detailSplitCode + 0;
                    dProdureTotal = dProdureTotal + detailSplitCode + 0;
                    // Only vchType 34 sends the discounted price and amount as dInPrice and
                    // dInTotal. Every other type sends 0.
                    if (vchType == 34)
                    {
                        dInPrice = dInPrice + detailSplitCode + orderPriceHelper.disPrice;
                        dInTotal = dInTotal + detailSplitCode + orderPriceHelper.disMoney;
                    }
                    else
                    {
                        dInPrice = dInPrice + detailSplitCode + 0;
                        dInTotal = dInTotal + detailSplitCode + 0;
                    }
                    SideQty = SideQty + detailSplitCode + 0;
                    pgManCode = pgManCode + detailSplitCode + 0;
                    SnManCode = SnManCode + detailSplitCode + 0;
                    KwManCode = KwManCode + "ǒǜ0";
                    // IsJobNumber is passed only for CostMode 0 or 4, else 0.
                    PjobManCode = PjobManCode + detailSplitCode + ((product.CostMode != 0 && product.CostMode != 4) ? 0 : product.IsJobNumber);
                    pgholqty = pgholqty + detailSplitCode + 0;
                    dpgholInqty = dpgholInqty + detailSplitCode + 0;
                    ndlyorder = ndlyorder + "ǒǜ0";           //明细行
                    OrderuniqueID = OrderuniqueID + detailSplitCode;
                    upNumber = upNumber + detailSplitCode;
                    szUbarcode = szUbarcode + detailSplitCode;
                    AcceptQty = AcceptQty + "ǒǜ0";
                    AcceptPgHolQty = AcceptPgHolQty + "ǒǜ0";
                    AcceptPhHolInQty = AcceptPhHolInQty + "ǒǜ0";
                    AcceptSideQty = AcceptSideQty + "ǒǜ0";
                    uniqueID = uniqueID + detailSplitCode;
                    AssAcceptQty = AssAcceptQty + "ǒǜ0";

                    sltypeid = sltypeid + detailSplitCode;
                    sltypeid2 = sltypeid2 + detailSplitCode;
                    prodPrice = prodPrice + detailSplitCode + 0;
                    otherTotal = otherTotal + detailSplitCode + 0;
                    backqty = backqty + "ǒǜ0";
                    fctypeid = fctypeid + detailSplitCode + "00001";
                    fcrate = fcrate + detailSplitCode + 1;
                    fctotal = fctotal + detailSplitCode + orderPriceHelper.Money;
                    ProTaxRate = ProTaxRate + detailSplitCode + 0;
                    ProTaxAmount = ProTaxAmount + detailSplitCode + 0;
                    ProInTaxPrice = ProInTaxPrice + detailSplitCode + 0;
                    ProInTaxTotal = ProInTaxTotal + detailSplitCode + 0;
                    iseo = iseo + detailSplitCode + 0;

                    //有序列号
                    if (item.serialNo != null && item.serialNo.Count > 0)
                    {
                        // This overload takes the batch, so each batch row gets its own serial
                        // record. A split line attaches the same serialNo list to every one of its
                        // batch rows.
                        GoodsSerialNoQuery goodsSerialNo = SetSnBakdly(db, param.raldalinConfigErp.BTypeId, indexId, vchType, 0, param.billDate, item.serialNo, goodsBatch);
                        dicSerialNo.Add(rowindex, goodsSerialNo);
                    }
                    rowindex++;
                }
            }

            db.AddInParam("szRowId", szRowId);
            db.AddInParam("vchcode", indexId);                          //必填主建
            db.AddInParam("ColRowNo", ColRowNo);                        //明细行->明细表行
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            if (PtypeId.Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", PtypeId.Length);
            }
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);
            db.AddInParam("CostTotal", CostTotal);
            db.AddInParam("CostPrice", CostPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", Price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Comment", Comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", vchType);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal); //原价折扣金额

            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", RetailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);               //会员卡
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", SideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", SnManCode);
            db.AddInParam("KwManCode", KwManCode);
            db.AddInParam("PjobManCode", PjobManCode);
            db.AddInParam("pgholqty", pgholqty);
            db.AddInParam("dpgholInqty", dpgholInqty);
            db.AddInParam("ndlyorder", ndlyorder);           //明细行
            db.AddInParam("OrderuniqueID", OrderuniqueID);

            db.AddInParam("UsefulEndDate", UsefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", GoodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            db.AddInParam("AcceptQty", AcceptQty);
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);
            db.AddInParam("AcceptSideQty", AcceptSideQty);
            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", AssAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backqty);
            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            db.AddInParam("iseo", iseo);

            db.AddReturnParam();
            var newRows = db.GetDataTableByProc("Z_InsertBakdly");
            // The return value is checked before serial numbers are saved. A negative one returns
            // the message and skips them.
            if (db.GetReturnValue<int>() < 0)
            {
                return "单据明细保存失败";
            }

            //批次添加
            if (newRows != null && newRows.Rows.Count > 0)
            {
                //序列号单据
                if (dicSerialNo != null && dicSerialNo.Count > 0)
                {
                    List<GoodsSerialNoQuery> goodsSerialNo = new List<GoodsSerialNoQuery>();
                    foreach (var item in dicSerialNo)
                    {
                        // Maps each serial record to the new line id at its output-row position.
                        // Example: a record keyed 3 takes newRows.Rows[3][0].
                        dicSerialNo[item.Key].BillDetialId = newRows.Rows[item.Key][0].ToString();
                        goodsSerialNo.Add(dicSerialNo[item.Key]);
                    }
                    AddSnBakdly(db, goodsSerialNo);
                }
            }

            return string.Empty;
        }

        #endregion
    }
}
