/*
 * Reads bills from the ERP database and writes new ones. AddWGRKD loads a bill with the
 * three-table GetOrderInfo, refuses a bill whose draft state is "2", records the loaded data on
 * the upload order, then hands header and lines to updateOrder and rewrites the summary or
 * comment. The other GetOrderInfo overload finds a Dlyndx header by number alone and picks the
 * detail table from the header's VchType. AddIndexParam inserts a new Dlyndx header from a source
 * header row and returns its new identity. All of them share one IDataBase, whose parameter list
 * carries over between calls.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : Interface.IWMS
    {
        /// <summary>
        /// Returns true only when every step succeeds; every failure is raised as a WMSException
        /// rather than returned as false.
        /// </summary>
        public virtual bool AddWGRKD(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // At least two tables (header and lines) are required; the third, extension table is
            // not checked here.
            DataSet ds = GetOrderInfo(db, param.ERPBillNo, WGRKDBillType);
            if (ds == null || ds.Tables == null || ds.Tables.Count < 2)
                throw new WMSException(-2, "未找到完工入库单相关信息！");
            DataTable dtHead = ds.Tables[0];
            if (dtHead == null || dtHead.Rows.Count <= 0)
                throw new WMSException(-2, "未找到完工入库单明细相关信息！");
            // The draft value is compared as text, and this case throws with StopCallBack and the
            // bill number instead of -2, so the caller can tell an already posted bill from a
            // missing one.
            if (dtHead.Rows[0]["draft"].ToString() == "2")       //0-新建 1-暂存 2-审核 3-复核 4-门店回传
                throw new WMSException(StopCallBack, "该单据已过账！", param.ERPBillNo);
            DataTable dtBody = ds.Tables[1];

            string msg;
            // Vchcode is the header key used by both updateOrder and the summary update; a null
            // value becomes 0.
            int autoId = ObjectExtensions.ToInt32IfNull(dtHead.Rows[0]["Vchcode"], 0);

            // The snapshot is taken before updateOrder runs, so it holds the bill as it was read.
            raldalinUpOrder.ErpBillOriginalInfo = ds.GetJsonByObj();

            // updateOrder reports failure as a non-empty message, which is turned into a -2
            // exception so the summary update below is skipped.
            msg = updateOrder(db, dtHead, dtBody, param, autoId, WGRKDBillType, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);
            // The configured SummaryOrComment setting decides how the back-remark text plus
            // param.remark is merged with the header's existing summary and Comment.
            UpdateBillSummaryOrComment(db, autoId, param.RaldalinConfig.SummaryOrComment,
                    strBackRemark + param.remark, dtHead.Rows[0]["summary"].ToString(), dtHead.Rows[0]["Comment"].ToString());
            return true;
        }

        /// <summary>
        /// The header and detail tables depend on the type: 7 or 8 give DlyNdxOrder/BakDlyOrder,
        /// any other value gives Dlyndx/BakDly. For example, vchType 8 makes {0}, {2} and {3}
        /// DlyNdxOrder and {1} BakDlyOrder. vchType is formatted into the SQL as an int, while the
        /// bill number is bound as a parameter.
        /// </summary>
        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, int vchType)
        {
            string tbl = "Dlyndx", detlTbl = "BakDly";
            if (vchType == 7 || vchType == 8)
            {
                tbl = "DlyNdxOrder";
                detlTbl = "BakDlyOrder";
            }
            // Three result sets come back in one batch: the header (top 1 by number), its lines
            // ordered by DlyOrder, and the Xw_ndxVsf extension row limited to the given vchType.
            // The header and lines queries also filter on vchType, so only a bill of that type
            // matches; type 0 matches any type.
            string sql = string.Format(@"select top 1 s.kusercode,s2.kusercode as  kusercode2,b.btypeid as BtypeID,b.BUserCode as BUserCode,b.bfullname as BFullName,e.etypeid as EtypeID,e.EUserCode as EUserCode,e.EFullName as EFullName,e.Department as DtypeId,a.* from {0} a 
                                    left join Stock s on s.ktypeid=a.ktypeid 
                                    left join Stock s2 on s2.ktypeid=a.ktypeid2
                                    left join btype b on b.btypeid=a.btypeid
                                    left join Employee e on e.etypeid=a.etypeid
                                    where a.Number=@ERPBillNo and ({4}=0 or a.VchType={4}) ;

                                    SELECT case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as PJobManCode,p.CostMode,p.SNManCode,p.pusercode,p.pfullName,pu.Unit1 as SaleUnitName,s.kusercode,s2.kusercode as  kusercode2,a.*
                                    FROM {1} a 
	                                inner join {2} b on a.Vchcode=b.Vchcode and ({4}=0 or b.VchType={4})
                                    left join ptype p on a.ptypeid=p.ptypeid
                                    left join xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid and pu.Ordid=a.unit
                                    left join Stock s on s.ktypeid=a.ktypeid 
                                    left join Stock s2 on s2.ktypeid=a.ktypeid2
	                                where b.Number=@ERPBillNo 
	                                order by a.DlyOrder asc;

                                   select top 1 a.* from Xw_ndxVsf a inner join {3} b on a.Vchcode=b.Vchcode and a.vchType=b.vchType where b.vchType={4} and b.Number=@ERPBillNo;", tbl, detlTbl, tbl, tbl, vchType);

            // Clears parameters left on the shared db by earlier calls before binding ERPBillNo.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            return db.GetDataSet(sql);
        }

        #region 退货入库-生成ERP单据
        /// <summary>
        /// Finds the header by number only, limited to draft 1 or 2 and RedWord 'F'; no header
        /// gives an empty DataSet with vchType left as "". On success the set holds the header
        /// table then the detail table, each named after its source table.
        /// </summary>
        public override DataSet GetOrderInfo(IDataBase db, ParamCallBack param, out string vchType)
        {
            vchType = "";
            string tbl = "Dlyndx";
            DataSet dsReturn = new DataSet();
            db.ClearParam();
            db.AddInParam("ERPBillNo", param.ERPBillNo);
            string sql = @"select top 1 s.kusercode,s2.kusercode as  kusercode2,b.btypeid as BtypeID,b.BUserCode as BUserCode,b.bfullname as BFullName,e.etypeid as EtypeID,e.EUserCode as EUserCode,e.EFullName as EFullName,e.Department as DtypeId,a.* from " + tbl + @" a 
                                    left join Stock s on s.ktypeid=a.ktypeid 
                                    left join Stock s2 on s2.ktypeid=a.ktypeid2
                                    left join btype b on b.btypeid=a.btypeid
                                    left join Employee e on e.etypeid=a.etypeid
                                    where a.Number=@ERPBillNo and (a.draft=1 or a.draft=2) and a.RedWord='F';";
            DataTable dtEtries = db.GetDataTable(sql);
            if (dtEtries == null || dtEtries.Rows.Count == 0)
            {
                return dsReturn;
            }
            // The copy gives dsReturn its own table, since a DataTable can belong to only one
            // DataSet.
            dtEtries.TableName = tbl;
            dsReturn.Tables.Add(dtEtries.Copy());

            string vchCode = dtEtries.Rows[0]["Vchcode"].ToString();
            // VchType is taken from the header found, so the detail query matches the bill's real
            // type.
            vchType = dtEtries.Rows[0]["VchType"].ToString();

            string tblNmae = "";
            // Maps the header's type to its detail table; for example, 45 selects DlySale and 152
            // selects DlyProduce. A type not listed, or a non-numeric value (read as 0), leaves
            // the name empty.
            switch (ObjectExtensions.ToInt32IfNull(vchType, 0))
            {
                case 6:
                case 34:
                case 102:
                    tblNmae = "DlyBuy";//采购退货
                    break;
                case 11:
                case 45:
                case 103:
                case 142:
                    tblNmae = "DlySale";//销售退货
                    break;
                case 9:
                case 14:
                case 16:
                case 17:
                case 21:
                case 71:
                case 72:
                case 87:
                case 88:
                case 126:
                case 139:
                    tblNmae = "DlyOther";
                    break;
                case 152:
                case 153:
                case 154:
                    tblNmae = "DlyProduce";
                    break;
            }

            // The table name comes only from the fixed names above; Vchcode and VchType are bound
            // as parameters. Unlike the three-table query, no SNManCode column is selected.
            sql = @"SELECT case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as PJobManCode,p.CostMode,p.pusercode,p.pfullName,pu.Unit1 as SaleUnitName,s.kusercode,s2.kusercode as  kusercode2,a.*
                                    FROM " + tblNmae + @" a 
                                    left join ptype p on a.ptypeid=p.ptypeid
                                    left join xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid and pu.Ordid=a.unit
                                    left join Stock s on s.ktypeid=a.ktypeid 
                                    left join Stock s2 on s2.ktypeid=a.ktypeid2
                                    where a.Vchcode=@Vchcode and a.VchType=@VchType";
            // Drops the ERPBillNo parameter from the header query before binding the detail keys.
            db.ClearParam();
            db.AddInParam("Vchcode", vchCode);
            db.AddInParam("VchType", vchType);
            DataTable dtDetl = db.GetDataTable(sql);
            // With no lines the whole result is empty, so the caller sees neither header nor
            // lines, although vchType is already set.
            if (dtDetl == null || dtDetl.Rows.Count == 0)
            {
                return new DataSet();
            }

            dtDetl.TableName = tblNmae;
            dsReturn.Tables.Add(dtDetl.Copy());


            return dsReturn;
        }


        /// <summary>
        /// 生成其他入库单 参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="param"></param>
        /// <param name="biiNumber"></param>
        /// <param name="vchType"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual int AddIndexParam(IDataBase db, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, string biiNumber, int vchType, int shopId)
        {
            // Only the first header row is used as the source for the new bill.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }

            DataRow dr = dlyndxorder.Rows[0];
            #region 
            // A blank bill date falls back to today's date as yyyy-MM-dd; the same date is also
            // used as the gathering date.
            param.billDate = param.billDate.IsNullOrWhiteSpace() ? DateTime.Now.ToString("yyyy-MM-dd") :
                param.billDate.ToString("yyyy-MM-dd");
            #endregion

            // Checks by the new number and type before inserting; any existing row stops the
            // insert with -2.
            DataTable dtExists = new Order().ExistsBill(db, biiNumber, vchType.ToString());
            if (dtExists != null && dtExists.Rows.Count != 0)
            {
                throw new WMSException(-2, "单据[" + biiNumber + "]已添加！");
            }
            // A configured KTypeId replaces the source warehouse; the value is written into the
            // source row itself, so the caller's DataTable changes too.
            dr["ktypeid"] = param.raldalinConfigErp.KTypeId.IsNullOrEmpty() ? dr["ktypeid"].ToString() : param.raldalinConfigErp.KTypeId;
            #region 主表插入sql
            string sql = @"INSERT INTO [Dlyndx] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptId],
                                                         [fctotal]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @Total,
	                                                     @YearPeriod,
	                                                     @DeptId,
                                                         @fctotal
                                                    );";

            // The appended SELECT returns the identity value generated by this insert as the
            // method's result.
            sql += "select @@IDENTITY;";
            #endregion

            db.AddInParam("Date", param.billDate);
            db.AddInParam("Number", biiNumber);
            db.AddInParam("VchType", vchType);
            // The summary text names the source bill number and is followed by param.remark;
            // GetSummaryOrComment returns both the Summary and Comment values, placed according to
            // the configured setting.
            string strSummary = "原单:" + param.ERPBillNo + " 第三方回写生成 ";
            var summaryOrCommnet = GetSummaryOrComment(
                            param.RaldalinConfig.SummaryOrComment, strSummary + param.remark, dr["Summary"].ToString(), dr["Comment"].ToString()
                            );
            db.AddInParam("Summary", summaryOrCommnet["Summary"]);
            db.AddInParam("Comment", summaryOrCommnet["Comment"]);
            db.AddInParam("btypeid", dr["btypeid"].ToString());
            db.AddInParam("etypeid", (dr["etypeid"].ToString().IsNullOrEmpty()) ? "" : dr["etypeid"].ToString());
            db.AddInParam("ktypeid", dr["ktypeid"].ToString());
            db.AddInParam("DeptId", dr["DeptId"].ToString());
            db.AddInParam("ktypeid2", dr["ktypeid2"].ToString());
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", dr["inputno"].ToString());
            // Stored as draft 1 with redword F, which are states the number-only GetOrderInfo
            // overload accepts.
            db.AddInParam("draft", 1);// 0-新建 1-暂存 2-审核 3-复核
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            db.AddInParam("szGatheringDate", param.billDate);
            // Total and fctotal are copied unchanged from the source header; Period is fixed at
            // "0" and YearPeriod at 1.
            db.AddInParam("Total", dr["Total"]);
            db.AddInParam("fctotal", dr["fctotal"]);
            db.AddInParam("YearPeriod", 1);
            // A null identity result converts to 0.
            return ObjectExtensions.ToInt32IfNull(db.ExecSQLReturnObj(sql), 0);

        }

        #endregion
    }
}
