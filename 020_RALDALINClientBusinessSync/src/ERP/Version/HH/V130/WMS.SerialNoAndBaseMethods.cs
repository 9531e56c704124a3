/*
 * Reads ERP bills and writes warehouse results back into the ERP database: serial numbers, detail
 * custom fields and bill headers. GetErpBillInfo loads four result sets for a bill number and
 * names them. VerifyErpOrder and CheckErpOrder then reject a bill by its status flags. SetAddData
 * depends on that naming: it merges either the edited original header or a new header from
 * GetDlyNdex, plus the details, into the caller's data set. SetSnBakdly matches one detail line's
 * serials against stock, and AddSnBakdly writes all collected serials in one SQL batch. Values
 * concatenated into SQL or filter text go through EscapeQuote, while bill-number lookups use the
 * @ERPBillNo parameter.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// WMS
    /// </summary>
    public partial class WMS : IWMS
    {
        #region 序列号模式使用方法
        /// <summary>
        /// 序列号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchcode"></param>
        /// <param name="vchtype"></param>
        /// <param name="dlyOrder"></param>
        /// <param name="date"></param>
        /// <param name="serialNo"></param>
        /// <param name="goodsBatch">生产日期</param>
        /// <returns></returns>
        public virtual GoodsSerialNoQuery SetSnBakdly(IDataBase db, string btypeid, int vchcode, int vchtype, int dlyOrder, string date, List<string> serialNo, GoodsBatchQuery goodsBatch)
        {
            // Returns null rather than an empty query object, so callers must treat null as "no
            // serial record for this line".
            if (serialNo == null || serialNo.Count == 0)
            {
                return null;
            }
            // Quantity is truncated to int before the comparison. For example, qty 3.0 needs
            // exactly 3 serials, and qty 2.5 needs 2. A mismatch raises WMSException code -2
            // naming the first serial.
            if ((int)goodsBatch.qty != serialNo.Count)
            {
                throw new WMSException(-2, string.Format("序列号[{0}]...数量:{1}和商品数量:{2}不一致", serialNo[0], serialNo.Count, goodsBatch.qty));
            }

            #region 查询可用库存序列号
            // Stays null for the excluded bill types below, which sends every loop pass down the
            // no-stock branch.
            DataTable tabGoodsStock = null;
            // Records whether a stock lookup ran; the no-stock branch copies it into
            // productIsUpdate.
            bool isUpdate = false;

            // Stock serials are looked up only for bill types other than the overflow type, 0, the
            // buy type and the two types named inline (45 and 126).
            if (vchtype != OverflowBillType
                && vchtype != 0
                && vchtype != BuyVchtype
                && vchtype != 45//特殊采购
                && vchtype != 126//拒绝入库通知单
               )
            {
                // The procedure is filtered by product, warehouse and batch, with fixed values for
                // the rest: order id 0, type 1, operator "00000", and empty serial, location and
                // block filters.
                db.AddInParam("goodsorderid", 0);
                db.AddInParam("type", 1);
                db.AddInParam("PtypeID", goodsBatch.ptypeId);
                db.AddInParam("KtypeID", goodsBatch.ktypeId);
                db.AddInParam("goodsbatchid", goodsBatch.GoodsBatchID);
                db.AddInParam("operatorid", "00000");
                db.AddInParam("snno", "");
                db.AddInParam("sltypeid", "");
                db.AddInParam("useblock", "");

                tabGoodsStock = db.GetDataTableByProc("p_hh_GetSnGoodsStock");
                isUpdate = true;
            }
            #endregion
            // The result carries the bill, line, product, warehouse, date and unit ids as strings;
            // only SerialNo is filled by the loop.
            GoodsSerialNoQuery goodsSerialNo = new GoodsSerialNoQuery();
            goodsSerialNo.BillId = (vchcode.ToString());
            goodsSerialNo.BillType = vchtype.ToString();
            goodsSerialNo.BillDetialId = (dlyOrder.ToString());
            goodsSerialNo.PtypeId = (goodsBatch.ptypeId);
            goodsSerialNo.KtypeId = (goodsBatch.ktypeId);
            goodsSerialNo.DlyDate = date;
            goodsSerialNo.BtypeId = btypeid;
            List<string> sno = new List<string>();

            // Each pass reads serialNo[0] and then removes it, so the caller's list is empty
            // afterwards. After the count check, the loop runs exactly serialNo.Count times.
            for (int i = 0; i < (int)goodsBatch.qty; i++)
            {
                // With no stock rows there is nothing to match, so the serial is taken as given.
                if (tabGoodsStock == null || tabGoodsStock.Rows.Count == 0)
                {

                    sno.Add(serialNo[0]);
                    goodsBatch.productIsUpdate = isUpdate;
                    serialNo.RemoveAt(0);
                    continue;
                }

                #region 使用业务唯一序列号校验
                //主要使用此模式，根据 商品+仓库+序列号+生产日期+保质日期 唯一确定一条序列号记录，没有就表示没有，不需要往下执行
                DataRow dr =
                         tabGoodsStock.Select(
                                              "JobNumber='" + EscapeQuote(goodsBatch.JobNumber) + "'  and OutFactoryDate='" + EscapeQuote(goodsBatch.OutFactoryDate) + "'"
                                              + " and  UsefulEndDate='" + EscapeQuote(goodsBatch.UsefulEndDate) + "' and SnNo='" + EscapeQuote(serialNo[0]) + "'"
                                             )
                         .FirstOrDefault();
                // The first attempt matches on batch number, production date, expiry date and
                // serial together.
                if (dr != null)
                {
                    sno.Add(serialNo[0]);
                }
                else
                {
                    //兼容不传生产日期和过期日期
                    dr =
                         tabGoodsStock.Select(
                                              "SnNo='" + EscapeQuote(serialNo[0]) + "'"
                                             )
                         .FirstOrDefault();
                    // The fallback matches on the serial alone, for callers that send no
                    // production or expiry dates.
                    if (dr != null)
                    {
                        sno.Add(serialNo[0]);
                    }
                }
                #endregion
                // Removing the matched row lets one stock row satisfy only one serial. A serial
                // listed twice therefore matches once and takes the unmatched branch the second
                // time.
                if (dr != null)
                {
                    tabGoodsStock.Rows.Remove(dr);
                }
                else
                {
                    // Every input serial lands in sno exactly once, whatever branch it takes. The
                    // stock lookup only decides whether productIsUpdate is set to true and which
                    // stock rows are consumed.
                    sno.Add(serialNo[0]);
                    goodsBatch.productIsUpdate = true;
                }
                serialNo.RemoveAt(0);
            }
            // sno keeps the input order of the serials.
            goodsSerialNo.SerialNo = sno;
            return goodsSerialNo;
        }

        /// <summary>
        /// 添加序列号信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="goodsSerialNoQuery">序列号信息列表</param>
        public virtual void AddSnBakdly(IDataBase db, List<GoodsSerialNoQuery> goodsSerialNoQuery)
        {
            // Empty or null input writes nothing.
            if (goodsSerialNoQuery == null || goodsSerialNoQuery.Count == 0)
            {
                return;
            }
            // All serials across every line are gathered for the delete filter.
            List<string> snLst = new List<string>();
            foreach (GoodsSerialNoQuery G in goodsSerialNoQuery)
            {
                snLst.AddRange(G.SerialNo);
            }

            // Delete and insert run in one batch, so resending a bill and serial replaces the
            // earlier rows instead of duplicating them. The delete removes every combination of a
            // listed bill id and a listed serial, not just the exact pairs.
            StringBuilder str = new StringBuilder("delete Sn_bakdly where vchcode in (" + goodsSerialNoQuery.Select(P => P.BillId).ToJoinSqlString() + ") and snNo in(" + snLst.ToJoinSqlString() + ");Insert into Sn_bakdly(vchcode,dlyorder,ptypeid,ktypeid,dlydate,snNo,SnDemo,SnNoId,SnOrderId,accept,sltypeid) values");
            foreach (GoodsSerialNoQuery G in goodsSerialNoQuery)
            {
                // SnOrderId restarts at 1 for each query object. For example, queries holding
                // [A,B] and [C] insert A with 1, B with 2 and C with 1.
                int snorderid = 1;
                foreach (string s in G.SerialNo)
                {
                    // BillId and BillDetialId are inserted unquoted as numbers. SnDemo and
                    // sltypeid are written as empty strings, and SnNoId and accept as 0.
                    str.Append(string.Format("({0},{1},'{2}','{3}','{4}','{5}','',0,{6},0,''),", G.BillId, G.BillDetialId, EscapeQuote(G.PtypeId), EscapeQuote(G.KtypeId), EscapeQuote(G.DlyDate), EscapeQuote(s), snorderid));
                    snorderid++;
                }
            }
            // TrimEnd drops the comma left after the last values tuple.
            db.ExecSQL(str.ToString().TrimEnd(','));
            return;
        }

        /// <summary>
        /// 单引号转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeQuote(object value)
        {
            // Convert.ToString turns a null object into an empty string, then each quote is
            // doubled (a'b becomes a''b). Both SQL literals and DataTable.Select filters read a
            // doubled quote as one literal quote.
            return Convert.ToString(value).Replace("'", "''");
        }
        #endregion

        #region V130版本明细自定义字段

        /// <summary>
        ///  批量插入明细到XwDsf表中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="detailDsf"></param>
        public virtual void AddDetailDsf(IDataBase db, List<DataRow> detailDsf)
        {
            // Null or empty input makes no procedure call.
            if (detailDsf == null || detailDsf.Count == 0)
            {
                return;
            }
            // Every row is sent under the first row's Vchcode and vchType, so all rows must belong
            // to one bill.
            string vchcode = detailDsf.First()["Vchcode"].ToString();
            string vchType = detailDsf.First()["vchType"].ToString();
            string szrowid = "";
            string ndlyorder = "";
            string xwdsf1 = "";
            string xwdsf2 = "";
            string xwdsf3 = "";
            string xwdsf4 = "";
            string xwdsf5 = "";
            string xwdsf6 = "";
            string xwdsf7 = "";
            string xwdsf8 = "";
            string xwdsf9 = "";
            string xwdsf10 = "";
            string xwdsf11 = "";
            string xwdsf12 = "";
            string xwdsf13 = "";
            string xwdsf14 = "";
            string xwdsf15 = "";
            string xwdsf16 = "";
            string xwdsf17 = "";
            string xwdsf18 = "";
            string xwdsf19 = "";
            string xwdsf20 = "";
            // Row ids are generated 1..n in list order, not read from the rows.
            int i = 1;
            foreach (DataRow dr in detailDsf)
            {
                // Each value, including the first, is preceded by detailSplitCode, so each string
                // starts with the separator. Two rows with DlyOrder 3 and 4 give szrowid as
                // separator-1-separator-2 and ndlyorder as separator-3-separator-4. DBNull becomes
                // an empty string, and a missing column throws.
                szrowid += detailSplitCode + i;
                i++;
                ndlyorder += detailSplitCode + dr["DlyOrder"]?.ToString();
                xwdsf1 += detailSplitCode + dr["Xw_Dsf1"]?.ToString();
                xwdsf2 += detailSplitCode + dr["Xw_Dsf2"]?.ToString();
                xwdsf3 += detailSplitCode + dr["Xw_Dsf3"]?.ToString();                
                xwdsf4 += detailSplitCode + dr["Xw_Dsf4"]?.ToString();
                xwdsf5 += detailSplitCode + dr["Xw_Dsf5"]?.ToString();
                xwdsf6 += detailSplitCode + dr["Xw_Dsf6"]?.ToString();
                xwdsf7 += detailSplitCode + dr["Xw_Dsf7"]?.ToString();
                xwdsf8 += detailSplitCode + dr["Xw_Dsf8"]?.ToString();
                xwdsf9 += detailSplitCode + dr["Xw_Dsf9"]?.ToString();
                xwdsf10 += detailSplitCode + dr["Xw_Dsf10"]?.ToString();
                xwdsf11 += detailSplitCode + dr["Xw_Dsf11"]?.ToString();
                xwdsf12 += detailSplitCode + dr["Xw_Dsf12"]?.ToString();
                xwdsf13 += detailSplitCode + dr["Xw_Dsf13"]?.ToString();
                xwdsf14 += detailSplitCode + dr["Xw_Dsf14"]?.ToString();
                xwdsf15 += detailSplitCode + dr["Xw_Dsf15"]?.ToString();
                xwdsf16 += detailSplitCode + dr["Xw_Dsf16"]?.ToString();
                xwdsf17 += detailSplitCode + dr["Xw_Dsf17"]?.ToString();
                xwdsf18 += detailSplitCode + dr["Xw_Dsf18"]?.ToString();
                xwdsf19 += detailSplitCode + dr["Xw_Dsf19"]?.ToString();
                xwdsf20 += detailSplitCode + dr["Xw_Dsf20"]?.ToString();


            }

            // The twenty field strings stay aligned position by position with szrowid and
            // ndlyorder, which is how the procedure pairs values with rows.
            db.AddInParam("xwdsf1", xwdsf1);
            db.AddInParam("xwdsf2", xwdsf2);
            db.AddInParam("xwdsf3", xwdsf3);
            db.AddInParam("xwdsf4", xwdsf4);
            db.AddInParam("xwdsf5", xwdsf5);
            db.AddInParam("xwdsf6", xwdsf6);
            db.AddInParam("xwdsf7", xwdsf7);
            db.AddInParam("xwdsf8", xwdsf8);
            db.AddInParam("xwdsf9", xwdsf9);
            db.AddInParam("xwdsf10", xwdsf10);
            db.AddInParam("xwdsf11", xwdsf11);
            db.AddInParam("xwdsf12", xwdsf12);
            db.AddInParam("xwdsf13", xwdsf13);
            db.AddInParam("xwdsf14", xwdsf14);
            db.AddInParam("xwdsf15", xwdsf15);
            db.AddInParam("xwdsf16", xwdsf16);
            db.AddInParam("xwdsf17", xwdsf17);
            db.AddInParam("xwdsf18", xwdsf18);
            db.AddInParam("xwdsf19", xwdsf19);
            db.AddInParam("xwdsf20", xwdsf20);
            // nmodi is always sent as 0. The parameters are added to whatever db already holds,
            // since nothing clears them here.
            db.AddInParam("nmodi", 0);
            db.AddInParam("nvchtype", vchType);
            db.AddInParam("nvchcode", vchcode);
            db.AddInParam("szrowid", szrowid);
            db.AddInParam("ndlyorder", ndlyorder);

            // One procedure call writes the custom fields for every listed row.
            db.ExecProc("XW_BS_UpdateXwDsf");
        }

        #endregion

        #region 基础接口实现

        /// <summary>
        /// 判断ERP订单是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public override bool ExistsErpBill(IDataBase db, string billCode)
        {
            string sql = "select top 1 Number from Dlyndx where Number=@ERPBillNo";

            // Clearing first stops parameters left from earlier calls on this db from being sent
            // with this query.
            db.ClearParam();
            db.AddInParam("ERPBillNo", billCode);
            // Any non-empty Number returned counts as existing; a missing row gives false.
            if (!db.GetString(sql).IsNullOrEmpty())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取需要回写的ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpBillBumber"></param>
        /// <param name="upOderType"></param>
        /// <param name="erpVchType"></param>
        /// <returns></returns>
        public override DataSet GetErpBillInfo(IDataBase db, string erpBillBumber, EnumUpOrderType upOderType, out string erpVchType)
        {
            // Plain bills use the posted header and detail tables by default.
            string vchcodeTableName = "Dlyndx";
            string vchTableName = "BakDly";
            string sql = "";
            // Sale and buy orders are read from the order header and detail tables instead.
            if (upOderType == EnumUpOrderType.SaleOrder || upOderType == EnumUpOrderType.BuyOrder)
            {
                vchcodeTableName = "DlyNdxOrder";
                vchTableName = "BakDlyOrder";
            }
            // Only fixed table names are concatenated; the bill number is a parameter. The four
            // result sets are the header, the details ordered by DlyOrder, one custom-field row,
            // and the serial rows. The computed PJobManCode is 1 when the product flag is 1 or its
            // costmode is neither 0 nor 4.
            sql = @"select top 1 s.Krec as Krec,s.kusercode,s2.Krec as Krec2,s2.kusercode as  kusercode2,b.btypeid as BtypeID,b.BUserCode as BUserCode,b.bfullname as BFullName,e.etypeid as EtypeID,e.EUserCode as EUserCode,e.EFullName as EFullName,e.Department as DtypeId,a.Comment as Remark,a.* from " + vchcodeTableName + @" a WITH(NOLOCK) 
                                    left join Stock s WITH(NOLOCK) on s.ktypeid=a.ktypeid 
                                    left join Stock s2 WITH(NOLOCK) on s2.ktypeid=a.ktypeid2
                                    left join btype b WITH(NOLOCK) on b.btypeid=a.btypeid
                                    left join Employee e WITH(NOLOCK) on e.etypeid=a.etypeid
                                    where a.Number=@ERPBillNo ;

                                    SELECT case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as PJobManCode,p.CostMode,p.SNManCode,p.pusercode,p.pfullName,pu.Unit1 as SaleUnitName,s.kusercode,s2.kusercode as  kusercode2,a.*
                                    FROM " + vchTableName + @" a WITH(NOLOCK) 
	                                inner join " + vchcodeTableName + @" b WITH(NOLOCK) on a.Vchcode=b.Vchcode
                                    left join ptype p WITH(NOLOCK) on a.ptypeid=p.ptypeid
                                    left join xw_PtypeUnit pu WITH(NOLOCK) ON pu.PTypeId=p.ptypeid and pu.Ordid=a.unit
                                    left join Stock s WITH(NOLOCK) on s.ktypeid=a.ktypeid 
                                    left join Stock s2 WITH(NOLOCK) on s2.ktypeid=a.ktypeid2
	                                where b.Number=@ERPBillNo
	                                order by a.DlyOrder asc;

                                   select top 1 a.* from Xw_ndxVsf a WITH(NOLOCK) inner join " + vchcodeTableName + @" b WITH(NOLOCK) on a.Vchcode=b.Vchcode and a.vchType=b.vchType where b.Number=@ERPBillNo; 

                                   select a.* from B_Snbakdly a WITH(NOLOCK) inner join " + vchcodeTableName + @" b WITH(NOLOCK) on a.Vchcode=b.Vchcode where b.Number=@ERPBillNo;";

            db.ClearParam();
            db.AddInParam("ERPBillNo", erpBillBumber);
            var dset = db.GetDataSet(sql);
            // Stays empty when no header row is found.
            erpVchType = "";
            if (dset != null && dset.Tables.Count > 0 && dset.Tables[0] != null && dset.Tables[0].Rows.Count > 0)
            {
                erpVchType = dset.Tables[0].Rows[0]["Vchtype"].ToString();
                // Tables are renamed only when a header exists, and the detail table is renamed
                // even if it has no rows. The custom-field and serial tables are renamed only when
                // they have rows, so lookups by those names must handle their absence.
                dset.Tables[0].TableName = indexTableName;
                dset.Tables[1].TableName = detailTableName;
                if (dset.Tables[2] != null && dset.Tables[2].Rows.Count > 0)
                {
                    dset.Tables[2].TableName = customFieldsTableName;
                }
                if (dset.Tables[3] != null && dset.Tables[3].Rows.Count > 0)
                {
                    dset.Tables[3].TableName = snNoTableName;
                }
            }
            // The data set is returned even when no header was found. Callers tell the cases apart
            // by the index table's name or its row count.
            return dset;

        }


        /// <summary>
        /// 校验ERP订单状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpDataSet"></param>
        /// <param name="erpVchType"></param>
        public override void VerifyErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {
            // Assumes the header table has at least one row. The (int) casts also need these
            // columns to hold Int32 values, or they throw InvalidCastException.
            DataTable dtErpIndex = erpDataSet.Tables[0];

            //完成标识
            if ((int)dtErpIndex.Rows[0]["OrderOver"] != 0)
            {
                // StopCallBack is the exception code for a rejected write-back; any nonzero
                // OrderOver means the order is completed.
                throw new WMSException(StopCallBack, "订单已完成，不能回写！");
            }
            //终止标识
            if ((int)dtErpIndex.Rows[0]["UserOver"] != 0)
            {
                // Any nonzero UserOver means execution was terminated.
                throw new WMSException(StopCallBack, "订单已终止执行，不能回写！");
            }
        }

        /// <summary>
        /// 根据不同的ERP版本校验ERP订单状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpDataSet"></param>
        /// <param name="erpVchType"></param>
        public override void CheckErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {
            DataTable dtErpIndex = erpDataSet.Tables[0];

            //作废标识
            if (dtErpIndex.Rows[0]["RedWord"].ToString() != "F")
            {
                // Any RedWord value other than "F" rejects the bill as red-reversed.
                throw new WMSException(StopCallBack, "单据已红冲，不能回写！");
            }
            //审核标识： 订单  必审  不过账就是没有过账
            if (erpVchType == ((int)(Enum_VchType.Order)).ToString() || erpVchType == ((int)(Enum_VchType.Quotation)).ToString())
            {
                // Order and quotation types must have draft 0, or they are rejected as not posted.
                if ((int)dtErpIndex.Rows[0]["draft"] != 0)
                {
                    throw new WMSException(StopCallBack, "订单没有过账，不能回写！");
                }
            }
            else
            {
                // 非必审 不过账就是未审核  审核
                if ((int)dtErpIndex.Rows[0]["draft"] == 2)
                {
                    // Other bill types are rejected only when draft is 2; values 0 and 1 pass.
                    throw new WMSException(StopCallBack, "单据已过账，不能回写！");
                }
            }
        }

        /// <summary>
        /// 写实际出入库数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="addDataParam"></param>
        /// <param name="addDataSet"></param>
        public override void SetAddData(IDataBase db,
                                             AddDataParam addDataParam,
                                             DataSet addDataSet)
        {
            // Reads the header table by the name GetErpBillInfo gave it, so that method must have
            // run and found a header.
            DataTable dtErpIndex = addDataParam.ErpDataSet.Tables[indexTableName];

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = addDataParam.ShopId;
            paramConfig.storageNo = addDataParam.ParamCallBack.storageNo;
            paramConfig.erpBillKtypeId = dtErpIndex.Rows[0]["ktypeid"].ToString();
            // The ERP config must be resolved before GetDlyNdex, which reads
            // raldalinConfigErp.KTypeId.
            addDataParam.ParamCallBack.raldalinConfigErp = GetErpConfig(db, paramConfig, addDataParam.ParamCallBack.RaldalinConfig);

            #region 采购订单/销售订单回写生成新单据
            // Buy and sale orders produce a new bill instead of editing the original header.
            if (addDataParam.UpOderType == EnumUpOrderType.BuyOrder || addDataParam.UpOderType == EnumUpOrderType.SaleOrder)
            {
                if (addDataParam.UpOderType == EnumUpOrderType.BuyOrder)
                {
                    // ErpVchType is overwritten here because GetDlyNdex writes it into the new
                    // header's VchType.
                    addDataParam.ErpVchType = BuyVchtype.ToString();
                }
                if (addDataParam.UpOderType == EnumUpOrderType.SaleOrder)
                {
                    addDataParam.ErpVchType = SalenVchtype.ToString();
                }
                // dtErpIndex now refers to a new single-row table, and the original header in
                // ErpDataSet is left unchanged.
                dtErpIndex = GetDlyNdex(db, addDataParam);
            }
            else
            {
                // The back-write marker is prepended only if neither Summary nor Comment already
                // contains it; otherwise a single space is used.
                string summary = dtErpIndex.Rows[0]["summary"].ToString().Contains(strBackRemark) || dtErpIndex.Rows[0]["Comment"].ToString().Contains(strBackRemark) ? " " : strBackRemark;
                // The remark becomes the summary followed by the remark unless the summary already
                // contains it. For example, summary "A" and remark "B" give "A B". An empty remark
                // always counts as contained, so it becomes the summary itself.
                addDataParam.ParamCallBack.remark = dtErpIndex.Rows[0]["summary"].ToString().Contains(addDataParam.ParamCallBack.remark) ? dtErpIndex.Rows[0]["summary"].ToString() : dtErpIndex.Rows[0]["summary"].ToString() + " " + addDataParam.ParamCallBack.remark;
                // Here the original header row is edited in place, so the ErpDataSet table also
                // carries the new Summary and Comment.
                Dictionary<string, string> summaryOrComment = GetSummaryOrComment(addDataParam.ParamCallBack.RaldalinConfig.SummaryOrComment, summary + addDataParam.ParamCallBack.remark, dtErpIndex.Rows[0]["Summary"].ToString(), dtErpIndex.Rows[0]["Comment"].ToString());
                dtErpIndex.Rows[0]["Summary"] = summaryOrComment["Summary"];
                dtErpIndex.Rows[0]["Comment"] = summaryOrComment["Comment"];
            }
            #endregion
            // Merge copies the header into the caller's index table.
            addDataSet.Tables[indexTableName].Merge(dtErpIndex);


            // Details come from GetBakDly and are merged the same way.
            DataTable dtBakDly = GetBakDly(db, addDataParam);
            addDataSet.Tables[detailTableName].Merge(dtBakDly);
        }
        #endregion

        #region 基础方法

        /// <summary>
        /// Builds a one-row header for a new bill from the original header, without changing the
        /// source table.
        /// </summary>
        public virtual DataTable GetDlyNdex(IDataBase db, AddDataParam addDataParam)
        {
            DataTable dtSource = addDataParam.ErpDataSet.Tables[indexTableName];
            // Clone copies only the schema, so the new row is detached from ErpDataSet. The
            // warehouse below uses the configured KTypeId when it is non-empty, otherwise the
            // source row's.
            DataTable dtErpDlyNdex = dtSource.Clone();
            DataRow drErpDlyNdex = dtErpDlyNdex.NewRow();
            DataRow drSource = dtSource.Rows[0];
            //复制行数据
            CopyDataRow(drSource, drErpDlyNdex);

            //仓库Id
            drErpDlyNdex["ktypeid"] =
                addDataParam.ParamCallBack.raldalinConfigErp.KTypeId.IsNullOrEmpty() ? drSource["ktypeid"].ToString()
                : addDataParam.ParamCallBack.raldalinConfigErp.KTypeId;

            // Date, number and bill type come from the callback parameters, not from the original
            // bill.
            drErpDlyNdex["Date"] = addDataParam.ParamCallBack.billDate;
            drErpDlyNdex["Number"] = addDataParam.NewErpNumber;
            drErpDlyNdex["VchType"] = addDataParam.ErpVchType;
            //备注处理
            string befor = "原单:" + addDataParam.ParamCallBack.ERPBillNo + " 第三方回写生成 ";
            // The summary text is prefixed with the original bill number so the new bill points
            // back to its source.
            Dictionary<string, string> summaryOrComment = GetSummaryOrComment(addDataParam.ParamCallBack.RaldalinConfig.SummaryOrComment, befor + addDataParam.ParamCallBack.remark, drSource["Summary"].ToString(), drSource["Comment"].ToString());
            drErpDlyNdex["Summary"] = summaryOrComment["Summary"];
            drErpDlyNdex["Comment"] = summaryOrComment["Comment"];
            // The new bill is always written as a draft (draft 1).
            drErpDlyNdex["draft"] = 1; //回写参数,默认为草稿

            //只有新添加的订单需要修改结款时间
            //所以需要提前创建好时间添加
            //根据客户设置的收款天数来自动产生单据的收款时间
            if (!dtErpDlyNdex.Columns.Contains("GatheringDate"))
            {
                // The column is added when the source schema lacks it, so the assignment below
                // cannot fail on a missing column.
                dtErpDlyNdex.Columns.Add("GatheringDate");
            }
            // The payment date is derived from the unit's id and the bill date through
            // HHOrderIndexHelper.
            drErpDlyNdex["GatheringDate"] = HHOrderIndexHelper.GetGatheringDate(db, drSource["btypeId"].ToString(), addDataParam.ParamCallBack.billDate);

            // The row is added only after every field is set, and the single-row table is
            // returned.
            dtErpDlyNdex.Rows.Add(drErpDlyNdex);
            return dtErpDlyNdex;
        }
        #endregion
    }
}
