/*
 * Builds the parameter list for a sales-return bill header and inserts it through the stored
 * procedure Z_Insertdlyndx, returning the procedure's return value as an integer. The parameters
 * come from the callback request, the ERP settings in the request, and fixed defaults. The header
 * total is summed from the request's detail lines, each priced from its matching row in the second
 * table of the supplied data set. Parameters build up on the shared db object in order: all input
 * parameters, then the return parameter, then the call, then the read of the return value.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// WMS业务
    /// </summary>
    public partial class WMS : Interface.IWMS
    {
        /// <summary>
        /// 添加单据表头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="dataSet"></param>
        /// <param name="erpNumber"></param>
        /// <returns></returns>
        public virtual int AddSaleBackIndexInfo(IDataBase db, ParamAddCallBack param, DataSet dataSet, string erpNumber)
        {
            #region 参数初始化
            // Only the date part is sent, formatted as yyyy-MM-dd, so any time on the bill date is
            // dropped.
            db.AddInParam("Date", param.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", SaleReturnVchtype);//单据类型
            // The note starts with the WMS bill number and is followed by the request remark.
            // GetSummaryOrComment then splits it between the Summary and Comment parameters
            // according to the SummaryOrComment setting.
            string nNoteBT1 = "第三方添加 单号:" + param.WMSBillNo + " ";//摘要/附小票内容第一部分
            var dicSummaryOrComment = this.GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, nNoteBT1 + param.remark);
            db.AddInParam("summary", dicSummaryOrComment["Summary"]);
            db.AddInParam("Comment", dicSummaryOrComment["Comment"]);
            db.AddInParam("btypeid", param.raldalinConfigErp.BTypeId);
            db.AddInParam("gatherbtypeid", param.raldalinConfigErp.BTypeId);//收取款项单位
            db.AddInParam("zctypeid", "");
            // A null or empty employee id is sent as an empty string rather than null.
            db.AddInParam("etypeid", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);
            db.AddInParam("ktypeid", param.raldalinConfigErp.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            var Period = "0";
            db.AddInParam("Period", Period);//会计年度
            var accounte = "";
            db.AddInParam("accounte", accounte);
            db.AddInParam("inputno", param.raldalinConfigErp.ETypeId.IsNullOrEmpty() ? "" : param.raldalinConfigErp.ETypeId);//输入人
            db.AddInParam("inputno1", "");//输入人id
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");//BK是红票
            db.AddInParam("nAttach", 0);//附件数量
            db.AddInParam("nBillType", 0);//发票类型
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", param.raldalinConfigErp.DTypeId);//项目编号
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", "0");//会员卡号
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);

            decimal dstotal = 0;
            DataTable dtgoods = dataSet.Tables[1];
            DataRow[] drs = null;
            DataRow dr = null;
            foreach (var item in param.detail)
            {
                // Apostrophes in the SKU are doubled so that they stay literal inside the
                // DataTable filter expression. A null SKU is matched as an empty code.
                drs = dtgoods.Select("pusercode='" + (item.skuNo ?? "").Replace("'", "''") + "'");
                // A single unmatched SKU stops the whole header with code -2 before the procedure
                // runs.
                if (drs == null || drs.Count() <= 0)
                    throw new CustomEx.WMSException(-2, "明细中找不到商品编号:" + item.skuNo);

                // The code prefers the row whose sale unit equals the line's auxiliary unit and
                // falls back to the first matching row. For example, if a SKU has rows for both a
                // piece unit and a box unit and assUnit is the box unit, the box row's TaxPrice is
                // used.
                dr = drs.Where(p => p["SaleUnitName"].ToString() == item.assUnit).FirstOrDefault();
                if (dr == null)
                    dr = drs[0];

                // Each line adds qty × TaxPrice, with 0 given as the fallback for both values. For
                // example, qty 3 at TaxPrice 12.5 adds 37.5.
                dstotal += (item.qty.ToDecimalIfNull(0)) * (dr["TaxPrice"].ToDecimalIfNull(0));//金额汇总
            }
            db.AddInParam("nTotal", dstotal);//金额
            db.AddInParam("nInvoceTag", 0);//是否入会计账
            db.AddInParam("nlsRetail", 0);//是否作废
            db.AddInParam("nlsfull", 0);//是否整单返利
            db.AddInParam("nFromOrderCode", 0);//外码来源标志
            db.AddInParam("FeeType", -1);//-1：费用未作过 0：部分做 1：全做
            db.AddInParam("nFeeTotal", 0);//已做过费用项金额
            db.AddInParam("FeeBtypeid", "");//费用事务类型
            db.AddInParam("SaveCardID", 0);//0:记录卡号
            db.AddInParam("guid", Guid.NewGuid().ToString());//全局ID
            db.AddInParam("IsPOS", 0);//是否添POS机
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);

            db.AddInParam("fctypeid", "00001"); //币种编号
            db.AddInParam("fcrate", 1);// 汇率
            db.AddInParam("isFcAuto", 0);// 是否"外码无币种时使用本位币"
            db.AddInParam("wtypeid", "");  //调拨出库-调入方/盘点-盘点仓库
            db.AddInParam("wgtypeid", "");  //调拨出库-调入受管机构

            //如果是组合装，是否检查组装商品中的子件商品：1：需要 0：不需要
            db.AddInParam("chkPBomItem", 1);
            //组合装商品的价格类型id
            db.AddInParam("bomptypeid", "");
            // The return parameter is registered before ExecProc so that the procedure's return
            // value can be read afterwards.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            // The return value is read as a string and converted to an integer, with 0 as the
            // fallback.
            return db.GetReturnValue<string>().ToInt32IfNull(0);
            #endregion
        }
    }
}
