/*
 * Connects shop-side member (VIP card) operations to an ERP database: it looks up cards by number,
 * adjusts and reads points, reads stored-value balances and their history, creates cards, tops up
 * stored value, and lists cards against the RaldalinCustomerRelations and RaldalinCustomerFail
 * tables so a shop can see what is synced. Most operations first turn a card number into a CardID
 * through GetErpVipCardIdByNo, then stage named parameters on the shared IDataBase with
 * AddInParam, AddOutParam or AddReturnParam and run a stored procedure or SQL text. The paged
 * listing methods build an inner query, hand it to AddSelect as a derived table with a key column,
 * set PageSize and let GetResultToTable return the page together with row and page counts. Because
 * parameters live on the db instance, AddBalance and GetAtype call ClearParam between procedure
 * runs so one call's parameters do not carry into the next.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Each public operation overrides an IMember member and takes the caller's IDataBase, so all
    /// queries in one call run on the connection and parameter set the caller supplies.
    /// </summary>
    public class Member : IMember
    {
        /// <summary>
        /// Adds model.integral points to the card through FZAddIntegral; it returns true or throws,
        /// because a false result from ExecProc becomes a CustomMemberException, as does an unknown
        /// card number.
        /// </summary>
        public override bool ChangeIntegral(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamChangeIntegral model)
        {
            // The card number must match a non-deleted card; the procedure takes the internal
            // CardID, not the number.
            DataRow userInfo = this.GetErpVipCardIdByNo(db, model.cardNo);
            if (userInfo == null)
            {
                throw new CustomMemberException($"编号为【{model.cardNo}】的会员卡信息不存在");
            }
            long cardId = userInfo["CardID"].ToInt64IfNull();
            db.AddInParam("cardids", cardId);
            db.AddInParam("addintegral", model.integral);
            db.AddInParam("Etypeid", "00000");
            // The caller's serial number is stored as the point record's comment;
            // GetIntegralDetailByCardNos later copies UserComment into billCode when billCode is
            // empty, so this serial shows up as the bill code in the detail list.
            db.AddInParam("UserComment", model.serialNumber);
            db.AddReturnParam();
            bool res = db.ExecProc("FZAddIntegral");
            if (!res)
            {
                throw new CustomMemberException($"对ERP会员积分进行调整出现错误");
            }
            return res;
        }

        /// <summary>
        /// Returns the first non-deleted VIPCards row with this CardNo, with only the CardID
        /// column; every caller in this class treats a null row as "card does not exist".
        /// </summary>
        public override DataRow GetErpVipCardIdByNo(IDataBase db, string cardNo)
        {
            string sql = "select top 1 CardID from VIPCards where CardNo=@VipCardCode and deleted=0;";
            db.AddInParam("VipCardCode", cardNo);
            DataRow userInfo = db.GetDataRow(sql);
            return userInfo;
        }

        /// <summary>
        /// Returns the card's current points as the EndIntegral of the first row from
        /// FZQueryVipIntegral; a blank card code returns 0 without touching the database, while an
        /// unknown code throws.
        /// </summary>
        public override decimal GetIntegralByCardCode(IDataBase db, string cardCode)
        {
            decimal rtn = 0;
            if (string.IsNullOrWhiteSpace(cardCode))
            {
                return rtn;
            }
            DataRow userInfo = this.GetErpVipCardIdByNo(db, cardCode);
            if (userInfo == null)
            {
                throw new CustomMemberException($"编号为【{cardCode}】的会员卡信息不存在");
            }
            long cardId = userInfo["CardID"].ToInt64IfNull();
            // The query window runs from ten years before now (a full DateTime) to today's date as
            // a yyyy-MM-dd string, so only point movements inside that span feed the result.
            db.AddInParam("BeginDate", DateTime.Now.AddYears(-10));
            db.AddInParam("EndDate", DateTime.Now.ToString("yyyy-MM-dd"));

            // Only CardNo narrows the query; the holder, branch and phone filters are passed
            // empty, the card type as 0 and both showzero flags as 0.
            db.AddInParam("CardNo", cardCode);
            db.AddInParam("CardTypeID", 0);
            db.AddInParam("HolderName", "");
            db.AddInParam("branchid", "");
            db.AddInParam("HolderTel", "");
            db.AddInParam("HolderAdd", "");
            db.AddInParam("showzero", 0);
            db.AddInParam("showzero2", 0);

            db.AddInParam("etypeid", "00000");
            db.AddReturnParam();
            DataTable dt = db.GetDataTableByProc("FZQueryVipIntegral");
            // The return value is read after the procedure runs: -1 gives the specific error
            // message, any other negative value the "unknown error" message, and zero or above
            // continues.
            int returlCode = db.GetReturnValue<int>();
            if (returlCode == -1)
            {
                throw new CustomMemberException($"根据会员卡号获取ERP会员积分出现错误");
            }
            if (returlCode < 0)
            {
                throw new CustomMemberException($"根据会员卡号获取ERP会员积分出现未知错误");
            }
            // A procedure that returns no rows gives 0 points rather than an exception.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return rtn;
            }
            rtn = dt.Rows[0]["EndIntegral"].ToDecimalIfNull();
            return rtn;

        }

        /// <summary>
        /// Pages a card's point history through Raldalin_GetIntegralDetailByCardNos, which must
        /// return exactly two tables: the page rows, then a single cell holding the total count.
        /// </summary>
        public override ApiPageResult<IntegralDetailResult> GetIntegralDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {
            if (string.IsNullOrWhiteSpace(query.cardNo))
            {
                // A blank card number throws before any database call; the message holds only the
                // field name.
                throw new CustomMemberException($"会员卡号");
            }
            DataRow userInfo = this.GetErpVipCardIdByNo(db, query.cardNo);
            if (userInfo == null)
            {
                throw new CustomMemberException($"编号为【{query.cardNo}】的会员卡信息不存在");
            }
            long cardId = userInfo["CardID"].ToInt64IfNull();
            db.AddInParam("CardID", cardId);
            // Null dates are passed as empty strings, so the procedure decides what an open range
            // means.
            db.AddInParam("BeginDate", (query.BeginDate ?? "").ToStringIfNull());
            db.AddInParam("EndDate", (query.EndDate ?? "").ToStringIfNull());
            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetIntegralDetailByCardNos");
            // A missing or differently shaped data set returns null, not an empty page, so callers
            // must check for null.
            if (ds != null && ds.Tables.Count == 2)
            {
                DataTable dtRtn = ds.Tables[0];
                var datarows = ds.Tables[0].Select();

                // Rows are edited in place before mapping so that records without a bill code show
                // their comment text (for example the serial number written by ChangeIntegral) in
                // billCode.
                foreach (var item in datarows)
                {
                    if (!string.IsNullOrEmpty((item["UserComment"] ?? "").ToStringIfNull()) && string.IsNullOrEmpty((item["billCode"] ?? "").ToStringIfNull()))
                    {
                        item["billCode"] = item["UserComment"];
                    }
                }
                List<IntegralDetailResult> list = dtRtn.ToEntitiyList<IntegralDetailResult>();
                // The total is read from the first cell of the second table, defaulting to 0.
                int dataCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                // Ceiling division for the page count: 45 rows at a page size of 20 gives
                // (45+19)/20 = 3, 40 rows gives 59/20 = 2, and 0 rows gives 0; the page size has
                // to be positive.
                int dataIndex = (dataCount + query.pageSize - 1) / query.pageSize;
                return new ApiPageResult<IntegralDetailResult>
                {
                    pageIndex = query.pageIndex,
                    pageSize = query.pageSize,
                    pageCount = dataIndex,
                    total = dataCount,
                    list = list
                };
            }
            return null;
        }

        /// <summary>
        /// Pages a card's stored-value history through Raldalin_GetBalanceDetailByCardNos; it
        /// checks that the card exists but queries by CardNo, and like the points version expects a
        /// rows table followed by a count table.
        /// </summary>
        public override ApiPageResult<BalanceDetailResult> GetBalanceDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {
            if (query == null || string.IsNullOrWhiteSpace(query.cardNo))
            {
                // A null query or blank card number throws ArgumentNullException, unlike the
                // points version, which throws CustomMemberException.
                throw new ArgumentNullException("会员卡号");
            }
            DataRow userInfo = this.GetErpVipCardIdByNo(db, query.cardNo);
            if (userInfo == null)
            {
                throw new CustomMemberException($"编号为【{query.cardNo}】的会员卡信息不存在");
            }
            // Branch, holder, card type and etypeid filters are passed empty so only the card
            // number and the time range narrow the result.
            db.AddInParam("IsJms", 0);
            db.AddInParam("UserBranchID", "");
            db.AddInParam("CardNo", query.cardNo);
            db.AddInParam("HolderName", "");
            db.AddInParam("CardType", "");
            db.AddInParam("branchid", "");
            db.AddInParam("TimeBgn", (query.BeginDate ?? "").ToStringIfNull());
            db.AddInParam("TimeEnd", (query.EndDate ?? "").ToStringIfNull());
            db.AddInParam("etypeid", "");
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetBalanceDetailByCardNos");
            if (ds != null && ds.Tables.Count == 2)
            {
                DataTable dtRtn = ds.Tables[0];
                #region 处理数据
                // FillType is tested with string.Contains against this text, so it is a substring
                // test: "2", "3" and "7" match, but so do "," and "2,3", and an empty or null
                // FillType matches too because every string contains the empty string.
                string strNeedHandle = "2,3,7";

                var datarows = ds.Tables[0].Select();
                foreach (var item in datarows)
                {
                    var fillType = (item["FillType"] ?? "").ToStringIfNull();
                    if (strNeedHandle.Contains(fillType))
                    {
                        // For matching fill types the displayed balance becomes the bargain total
                        // with a minus sign in front, for example a BargainTotal of 50.00 becomes
                        // "-50.00".
                        item["balance"] = "-" + item["BargainTotal"]?.ToString();
                    }
                    else
                    if (item["balance"].ToDecimalIfNull() == 0)
                    {
                        // Other rows keep their own balance unless it converts to zero, in which
                        // case the CZZF column is shown instead.
                        item["balance"] = item["CZZF"];
                    }
                }


                #endregion

                List<BalanceDetailResult> list = dtRtn.ToEntitiyList<BalanceDetailResult>();
                // Total and page count are worked out the same way as in the points history: first
                // cell of the second table, then ceiling division by pageSize.
                int dataCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                int dataIndex = (dataCount + query.pageSize - 1) / query.pageSize;
                return new ApiPageResult<BalanceDetailResult>
                {
                    pageIndex = query.pageIndex,
                    pageSize = query.pageSize,
                    pageCount = dataIndex,
                    total = dataCount,
                    list = list
                };
            }
            return null;
        }

        /// <summary>
        /// Reads SaveMoney straight from the first non-deleted card with this number, with no
        /// procedure; a blank code returns 0 without a query.
        /// </summary>
        public override decimal GetBalanceByCardCode(IDataBase db, string cardCode)
        {

            decimal rtn = 0;
            if (string.IsNullOrWhiteSpace(cardCode))
            {
                return rtn;
            }
            string sql = "select top 1 SaveMoney  from VIPCards where CardNo=@CardNo and deleted=0";
            db.AddInParam("CardNo", cardCode);
            var balance = db.GetDecimal(sql);
            return balance;
        }

        /// <summary>
        /// Creates an ERP card through P_HH_VipCardInsertInfo and returns the new CardID, or 0 on
        /// failure; unlike the other write methods it logs the failure and does not throw, so
        /// callers such as AddMember must check for 0.
        /// </summary>
        public override int AddCard(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamMemberAddCard data)
        {
            var conf = raldalinConfig.ExtInfo.Find(i => i.KeyWord == EnumIdentification.CardTypeID.ToString());
            // The card type comes from the config's ExtInfo entry keyed by the CardTypeID enum
            // name; a missing entry or missing value leaves 0, which triggers the fallback below.
            int cardTypeId = conf?.KeyValue?.ToInt32() ?? 0;
            //默认的会员卡类型
            if (cardTypeId == 0)
            {
                string strSql = "select top 1 CardTypeID from VIPCardTypes order by CardTypeID";
                // The fallback takes the smallest CardTypeID in VIPCardTypes, because the query
                // orders ascending and keeps the top row.
                cardTypeId = db.GetInt32(strSql);
            }
            Config configBll = new Config();
            //往来单位
            var btypeInfo = configBll.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
            //会员折扣内定单位
            var employeeInfo = configBll.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
            db.AddInParam("edittype", "A");
            db.AddInParam("cardstate", 1);
            // The new id comes back in this output parameter and is read after the procedure runs;
            // it stays 0 when the insert fails.
            db.AddOutParam("cardid", DbType.Int32, 0);
            db.AddInParam("cardtypeid", cardTypeId);
            db.AddInParam("savemenid", 0);
            db.AddInParam("menidissuer", 0);
            db.AddInParam("appmenflag", 0);
            // Gender, the opening totals and the savings and points balances are fixed constants
            // here, not taken from the request.
            db.AddInParam("gender", 1);
            db.AddInParam("initotal", 0);
            db.AddInParam("inisave", 0);
            db.AddInParam("iniintegralqty", 0);
            db.AddInParam("cardno", data.cardNo);
            db.AddInParam("handoutdate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("validdate", DateTime.Now.AddYears(100).ToString("yyyy-MM-dd"));//有效期为当前时间+100年
            db.AddInParam("holdername", data.cardUserName);
            db.AddInParam("holdernamepy", PinyinHelper.GetPYString(data.cardUserName));
            // The birth date is a fixed constant; the request carries only the card number, holder
            // name and phone.
            db.AddInParam("holderbirth", "1980-01-01");
            db.AddInParam("holderid", "");
            db.AddInParam("holdertel", data.userTel);
            db.AddInParam("etypeidissuer", employeeInfo?.EtypeID ?? "");
            db.AddInParam("holderadd", "");
            db.AddInParam("comment", "");
            db.AddInParam("btypeid", btypeInfo?.BtypeID ?? "");
            db.AddInParam("szsavepass", "");
            db.AddInParam("sponorcarno", "");
            db.AddReturnParam();
            DataTable dt = db.GetDataTableByProc("P_HH_VipCardInsertInfo");
            int cardID = db.GetOutParamValue<int>("cardid");
            int rtn = db.GetReturnValue<int>();
            // Success is judged by the output id, not by the return value; a return code that
            // matches none of the cases leaves only the generic failure prefix in the logged
            // message.
            if (cardID == 0)
            {
                string str = "ERP新增会员卡失败！";
                switch (rtn)
                {
                    case (int)FZVipCardResultEnum.VipCardIsExit:
                        str = str + "会员卡编号【" + data.cardNo + "】已存在";
                        break;
                    case (int)FZVipCardResultEnum.VipCardTypeNotExsit:
                        str = str + $"会员卡类型【{cardTypeId}】不存在";
                        break;
                    case (int)FZVipCardResultEnum.error3:
                        str = str + "无法生成会员卡id";
                        break;
                    case (int)FZVipCardResultEnum.btypeNotNull:
                        str = str + "往来单位不能为空";
                        break;
                    case (int)FZVipCardResultEnum.error9:
                        str = str + "适用门店不存在或已被删除";
                        break;
                    case (int)FZVipCardResultEnum.error10:
                        str = str + $"往来单位【{btypeInfo?.BFullName}】不存在或已被删除";
                        break;
                    case (int)FZVipCardResultEnum.introducerErr:
                        str = str + $"介绍人被删除";
                        break;
                    case (int)FZVipCardResultEnum.writeSavesErr:
                        str = str + "写入会员储值流水失败";
                        break;
                }
                writeLog("在ERP中新增会员卡", str);
                return 0;
            }
            return cardID;
        }

        /// <summary>
        /// Adds stored value to a card: it resolves the card, picks an accounting subject from the
        /// payment name, gets a voucher number from FN_VchNumber_Get, then runs
        /// FZCardsFillMoneyPro, and throws on any failure instead of returning false.
        /// </summary>
        public override bool AddBalance(IDataBase db, int shopId, RaldalinConfig raldalinConfig, PayListItemResult data)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.cardNo))
            {
                throw new CustomMemberException("参数不合法，请检查会员卡编号");
            }
            var cardNo = data.cardNo;
            decimal money = data.money.ToDecimalIfNull();
            DataRow userInfo = this.GetErpVipCardIdByNo(db, cardNo);
            // Field<int> needs CardID to be a non-null int column; a missing row gives null
            // through the ?. operator and is reported as an unknown card.
            int? cardID = userInfo?.Field<int>("CardID");
            if (cardID == null || cardID == 0)
            {
                throw new CustomMemberException($"编号为【{data.cardNo}】的会员卡信息不存在");
            }
            // GetAtype clears the parameter list before and after it runs, so it has to be called
            // before the voucher parameters below are staged, or they would be wiped.
            DataTable atype = this.GetAtype(db, data.payName);
            if (atype == null || atype.Rows.Count == 0)
            {
                throw new CustomMemberException($"没有获取到支付名称【{data.payName}】的会计科目");
            }
            //支付单号写入内定单号
            db.AddInParam("VchType", 125);
            db.AddInParam("Date", data.payTime.ToString("yyyy-MM-dd"));
            db.AddInParam("BranchId", "");
            db.AddInParam("PCName", "全程通储值");
            db.AddInParam("IsMustNoSame", "1");
            // The voucher number comes back through this string output parameter (size 4000) and
            // is read once the procedure has run.
            db.AddOutParam("Number", DbType.String, 4000);
            DataTable dt = db.GetDataTableByProc("FN_VchNumber_Get");
            string strNumber = db.GetOutParamValue<string>("Number");
            // Clearing is required because both procedures use a BranchId parameter; without it
            // the second call would carry the first call's values as well as its own.
            db.ClearParam();

            db.AddInParam("DateTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("CardId", cardID);
            db.AddInParam("Etypeid", "00000");

            // The subject id and branch come from the first row GetAtype returned, which may be
            // the cash fallback when the payment name matched nothing.
            db.AddInParam("Atypeid", atype.Rows[0]["atypeid"].ToString());
            db.AddInParam("BranchId", atype.Rows[0]["BCTypeid"].ToString());
            db.AddInParam("FillMoney", money);

            // TVchcode and JMVchcode are both 17-digit timestamps down to the millisecond; each
            // calls DateTime.Now separately, so the two values can differ.
            db.AddInParam("TVchcode", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            // The payment number is kept as the fill record's comment, which ties the ERP record
            // back to the shop payment.
            db.AddInParam("Comment", data.payNo);
            db.AddInParam("IfTrans", 0);
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("strNumber", strNumber);

            db.AddInParam("YHTotal", 0);//优惠金额
            db.AddInParam("cash", 1);
            db.AddInParam("shopid", 1);
            db.AddInParam("deskid", 0);
            db.AddInParam("JMVchcode", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            db.AddInParam("PayTypeids", "0");
            db.AddInParam("zsjf", 0);
            db.AddReturnParam();
            dt = db.GetDataTableByProc("FZCardsFillMoneyPro");
            // Only a negative return value counts as failure; a code with no case still throws,
            // carrying just the generic message.
            int rtn = db.GetReturnValue<int>();
            if (rtn < 0)
            {
                string msg = $"在ERP中为会员储值失败！";
                switch (rtn)
                {
                    case (int)FZOrderResultEnum.LogError:
                        msg += "储值错误";
                        break;
                    case (int)FZOrderResultEnum.DateError:
                        msg += "日期出现错误";
                        break;
                    case (int)FZOrderResultEnum.CardNoError:
                        msg = msg + "该会员卡【" + cardNo + "】不存在";
                        break;
                    case (int)FZOrderResultEnum.CdKeyError:
                        msg += "试用版到期";
                        break;
                    case (int)FZOrderResultEnum.VersionError:
                        msg += "程序版本错误";
                        break;
                }
                throw new CustomMemberException(msg);
            }
            return true;

        }

        /// <summary>
        /// Lists every active, non-deleted card, left-joined to its relation row for this shop, so
        /// cards with no relation appear with empty relation columns; the RelationsType filter can
        /// narrow this to related or unrelated cards.
        /// </summary>
        public override PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            // The filter has to be built before AddSelect because it stages its own parameters on
            // db and refers to the b and qc aliases used in this query.
            string whereStr = GetCustomerWhereByDcWhere(db, query.dicWhere);
            string sql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.CardID as ErpBtypeID,
                                b.CardNo as ErpBtypeNo,
                                b.HolderName as ErpBtypeName,
                                (case b.CardState when 1 then 0 else 1 end)  as Deleted
                            from VipCards b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.CardID=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.CardState=1 and b.deleted=0 {whereStr}";


            // The query becomes derived table y keyed by ErpBtypeID, and GetResultToTable returns
            // the requested page while filling rowCount and pageCount.
            db.AddSelect($"({sql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;

            List<RaldalinCustomerRelations> data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>
            {
                data = data,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// Starts from this shop's relation rows and keeps only those whose card row still exists;
        /// the card's state and deleted flag are not checked here, unlike in the unsynced listing.
        /// </summary>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerSyncedList(IDataBase db, QueryPageParam query)
        {
            string whereStr = GetCustomerWhereByDcWhere(db, query.dicWhere);
            string sql = $@"select 
                                b.CardID as ErpBtypeID,
                                b.CardNo as ErpBtypeNo,
                                b.HolderName as ErpBtypeName
                            from RaldalinCustomerRelations qc 
                            LEFT JOIN VipCards b on b.CardID=qc.ErpBtypeID 
                            where qc.shopID={query.shopId} and b.CardID is not null {whereStr}";


            db.AddSelect($"({sql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;

            List<RaldalinCustomerRelations> data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>
            {
                data = data,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// Builds a UNION ALL of up to five categories of cards that still need syncing, each row
        /// tagged with a Reason code: 1 new, 2 changed, 3 deleted, 4 duplicate number, 5 previously
        /// failed; ReasonType picks which parts are included.
        /// </summary>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            string EcCustomerNo = null;
            string EcCustomerName = null;
            string ReasonType = null;
            query.dicWhere?.TryGetValue("ErpCustomerNo", out EcCustomerNo);
            query.dicWhere?.TryGetValue("ErpCustomerName", out EcCustomerName);
            query.dicWhere?.TryGetValue("ReasonType", out ReasonType);
            int shopId = query.shopId;
            // A missing ReasonType becomes "", which splits into one empty item and so selects all
            // five parts; "2,4" selects only the changed and duplicate parts, and an input such as
            // "1," also selects all because of its empty item.
            string[] ReasonTypes = (ReasonType ?? "").Split(',');
            bool isAdd_Upate_Success_list = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");

            StringBuilder sb = new StringBuilder();
            // New: active cards with no relation and no failure row for this shop, whose card
            // number is not shared with another active card.
            if (isAdd_Upate_Success_list || ReasonTypes.Contains("1"))
            {
                //新增
                sb.Append($@" select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.TypeId=b.BtypeID
                where b.CardState=1 and b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select CardNo from VipCards where CardState=1 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ");
            }
            // Changed: related cards with no failure row whose name, number or receivable and
            // payable totals differ from the stored relation, with null totals compared as 0.
            if (isAdd_Upate_Success_list || ReasonTypes.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    // The separator is added only when a part is already present, so the text
                    // never starts with UNION ALL.
                    sb.AppendLine(" union ALL ");
                }
                //修改
                sb.Append($@" 
                --修改 
                select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.TypeId=b.BtypeID
                where b.CardState=1 and b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.HolderName!= qc.ErpBtypeName Or b.CardNo!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select CardNo from VipCards where CardState=1 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ");
            }
            // Deleted: this shop's relation rows whose card no longer exists or is marked deleted,
            // taking number and name from the relation row because the card row is gone.
            if (isAdd_Upate_Success_list || ReasonTypes.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                //删除
                sb.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN VipCards b on qc.ErpBtypeID = b.CardID and b.deleted=0 and qc.shopID ={shopId} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopId} 
                where b.CardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopId}");
            }

            // Duplicates: one row per card number shared by more than one active card, with id and
            // name taken from whichever non-deleted card the top 1 subquery returns first.
            if (isAdd_Upate_Success_list || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                //编号重复
                sb.Append($@" 
                --编号重复
                select(select top 1 b1.CardID from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeID,
                b.CardNo as ErpBtypeNo,
                (select top 1 b1.HolderName from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from VipCards b
                where b.CardState=1 and b.deleted=0
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}) 
                GROUP BY b.CardNo HAVING count(1) > 1
                ");
            }
            // Failed: every failure row for this shop with its stored message, even when the card
            // itself is gone.
            if (isAdd_Upate_Success_list || ReasonTypes.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                //操作失败的会员
                sb.Append($@"
                ---失败列表
                select qpf.ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join VipCards b on qpf.ErpBtypeID=b.CardID 
                where qpf.shopID={shopId}
                ");
            }

            List<RaldalinCustomerRelations> data = new List<RaldalinCustomerRelations>();
            // This branch is reached only when ReasonType names no known code, for example "6",
            // which leaves the builder empty and returns an empty page.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                return new PageResult<List<RaldalinCustomerRelations>>
                {
                    data = data,
                    pageSize = query.pageSize,
                    rowCount = 0,
                    pageCount = 0
                };
            }
            db.PageSize = query.pageSize;
            //主表的字段引用别名@
            db.AddSelect($"({sb.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(EcCustomerNo))
            {
                // This method reads ErpCustomerNo and ErpCustomerName, not the ErpNo and ErpName
                // keys used by GetCustomerWhereByDcWhere.
                db.AddWhereByTextBox("y.ErpBtypeNo", EcCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(EcCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", EcCustomerName, QueryOperator.Like);
            }
            // Ascending Reason order puts new cards first and failed cards last.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            int rowCount;

            data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>
            {
                data = data,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// Returns either card types or active cards as BtypeInfo rows, depending on the OnlyType
        /// flag; card types are returned only when ParId is blank or "00000", otherwise the list is
        /// empty.
        /// </summary>
        public override PageResult<List<BtypeInfo>> GetMemberTypeList(IDataBase db, QueryPageParam query)
        {
            string IsOnlyCardType = null;
            string ParId = null;
            query.dicWhere?.TryGetValue("OnlyType", out IsOnlyCardType);
            query.dicWhere?.TryGetValue("ParId", out ParId);

            List<BtypeInfo> list = new List<BtypeInfo>();
            if (IsOnlyCardType.ToBool())
            {
                if (string.IsNullOrWhiteSpace(ParId) || ParId == "00000")
                {
                    string str = $@"select 
                                        CardTypeID as Brec, 
                                        CardTypeID as BtypeID,
                                        '' as BUserCode,
                                        Name as BFullName,
                                        0 as Soncount,
                                        '' as ParID
                                    from VIPCardTypes ";
                    list = db.GetEntityList<BtypeInfo>(str);
                }

            }
            else
            {
                string str = $@"select 
                                    CardID as Brec, 
                                    CardID as BtypeID,
                                    CardNo as BUserCode,
                                    HolderName as BFullName,
                                    0 as Soncount,
                                    '' as ParID
                                from VipCards 
                                where CardState=1 and deleted=0";
                list = db.GetEntityList<BtypeInfo>(str);
            }

            // The result is not paged: everything comes back as one page, with pageSize equal to
            // the row count and pageCount fixed at 1, even when the list is empty.
            return new PageResult<List<BtypeInfo>>
            {
                data = list,
                pageSize = list?.Count ?? 0,
                rowCount = list?.Count ?? 0,
                pageCount = 1
            };
        }

        /// <summary>
        /// Finds the active card linked to a shop user through the relation row's EcShopStoreID;
        /// the card id fills both VipCardID and Brec, and BtypeID is blank.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            string sql = $@"select 
                            b.CardID as VipCardID,
                            '' as BtypeID,
                            b.CardNo as busercode,
                            b.HolderName as bfullname,
                            0  as Soncount,
                            '' as parid,
                            b.CardID as Brec  
                        from VipCards b 
                        inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.CardID
                         where b.CardState=1 and b.deleted=0 and qr.shopID=@shopID and qr.EcShopStoreID=@userid";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopId);
            DataTable dt = db.GetDataTable(sql);
            BtypeInfo data = dt.ToEntity<BtypeInfo>();
            return data;
        }

        /// <summary>
        /// The comma-separated user ids are parsed into integers and joined back into the IN list;
        /// blank input returns null rather than an empty list.
        /// </summary>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            if (string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }
            List<int> arr = userIds.ToIntList(',', true);
            string sql = $@"select 
                            b.CardID as VipCardID,
                            '' as BtypeID,
                            b.CardNo as busercode,
                            b.HolderName as bfullname,
                            0  as Soncount,
                            '' as parid,
                            b.CardID as Brec  
                        from VipCards b 
                        inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.CardID
                            where b.deleted=0 and b.CardState=1 and qr.shopID=@shopID and qr.EcShopStoreID in({arr.ToJoinString(',')}) ";
            db.AddInParam("shopID", shopID);
            List<BtypeRelations> data = db.GetEntityList<BtypeRelations>(sql);
            return data;
        }

        /// <summary>
        /// The mobile value is matched against either the holder's phone or the card number, and
        /// only cards that have a relation row for this shop count.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string sql = $@"select 
                            b.CardID as VipCardID,
                            '' as BtypeID,
                            b.CardNo as busercode,
                            b.HolderName as bfullname,
                            0  as Soncount,
                            '' as parid,
                            b.CardID as Brec  
                        from VipCards b 
                        inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.CardID
                        where (b.HolderTel=@mobile or b.CardNo=@mobile) and qr.shopID=@shopID
                        and b.CardState=1 and b.deleted=0 
                ";
            db.AddInParam("shopID", shopID);
            db.AddInParam("mobile", mobile);
            DataTable dt = db.GetDataTable(sql);
            BtypeInfo data = dt.ToEntity<BtypeInfo>();
            return data;
        }

        /// <summary>
        /// The argument is compared with VipCards.CardID, so this returns the active card with that
        /// id rather than a card type.
        /// </summary>
        public override BtypeInfo GetVIPCardTypeByTypeID(IDataBase db, string cardTypeID)
        {
            db.AddInParam("CardTypeID", cardTypeID);
            string sql = "select CardID as VipCardID,'' as BtypeID,CardNo as busercode,HolderName as bfullname,0 as Soncount,'' as parid,CardID as Brec from VipCards where CardState=1 and deleted=0 and  CardID=@CardTypeID";
            DataTable dt = db.GetDataTable(sql);
            BtypeInfo data = dt.ToEntity<BtypeInfo>();
            return data;
        }

        /// <summary>
        /// Matches the holder name exactly and returns the linked btype, but only a leaf btype
        /// (bsonnum=0) that is not deleted; btype fields and Definput replace the blanks the other
        /// lookups return.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sql = $@"select 
                            b.CardID as VipCardID,
                            b1.btypeid,
                            b1.busercode,
                            b1.bfullname,
                            b1.bsonnum as Soncount,
                            b1.parid,
                            b1.Brec,
                            b1.Definput as EtypeID   
                        from VipCards b 
                        inner join btype b1 on b.TypeId=b1.btypeid
                        where b.HolderName=@name
                        and b.CardState=1 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0
                ";
            db.AddInParam("name", name);
            DataTable dt = db.GetDataTable(sql);
            BtypeInfo data = dt.ToEntity<BtypeInfo>();
            return data;
        }

        /// <summary>
        /// Same as the name lookup, but matches the exact card number.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = $@"select 
                            b.CardID as VipCardID,
                            b1.btypeid,
                            b1.busercode,
                            b1.bfullname,
                            b1.bsonnum as Soncount,
                            b1.parid,
                            b1.Brec,
                            b1.Definput as EtypeID   
                        from VipCards b 
                        inner join btype b1 on b.TypeId=b1.btypeid
                        where b.CardNo=@userCode
                        and b.CardState=1 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0
                ";
            db.AddInParam("userCode", userCode);
            DataTable dt = db.GetDataTable(sql);
            BtypeInfo data = dt.ToEntity<BtypeInfo>();
            return data;
        }

        /// <summary>
        /// Works idempotently on the store number: an existing card returns its CardID in ErpId,
        /// otherwise a card is created from the order's user name and the store's phone; null is
        /// returned when AddCard reports 0.
        /// </summary>
        public override StoreModel AddMember(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            DataRow userInfo = this.GetErpVipCardIdByNo(db, rtnStore.storeNo);
            if (userInfo != null)
            {
                rtnStore.ErpId = userInfo["CardID"].ToString();
                return rtnStore;
            }
            ParamMemberAddCard param = new ParamMemberAddCard()
            {
                cardNo = rtnStore.storeNo,
                cardUserName = order.userName,
                userTel = rtnStore.Tel,
            };
            int erpCardId = this.AddCard(db, config.shopID, config, param);
            if (erpCardId == 0)
            {
                return null;
            }
            rtnStore.ErpId = erpCardId.ToString();
            return rtnStore;
        }

        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam query)
        {
            int shopID = query.shopId;

            string sql = $@"";
            db.PageSize = query.pageSize;
            //主表的字段引用别名@
            db.AddSelect($"( {sql}) a", "a.ErpEtypeId");

            int rowCount = 0;
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var data = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>();
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>
            {
                data = data,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// Returns null when the query, its cfg or a positive shopId is missing; otherwise it pages
        /// the price settings of btypes linked to this shop's cards.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            // EcshopPriceID is looked up with the code 'F' plus PRTypeId under the cfg's shopID,
            // so a PRTypeId of 01 matches ErpPriceCode F01.
            string sql = $@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.bfullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='F'+xw.PRTypeId 
                 and shopID={query.cfg.shopID}) as EcshopPriceID
                 from btype b
                 inner join xw_P_PtypeBPrice xw on b.btypeid=xw.BTypeId
                 inner join VipCards b1 on b1.BtypeId=b.btypeid
                 inner join RaldalinCustomerRelations a on b1.CardID=a.ErpBtypeID and a.shopID={query.shopId}
                 where xw.BTypeId<>'' and a.shopID={query.shopId}
                ";

            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = query.pageSize;
            // The page is keyed on y.EcShopStoreID, and the counts filled by GetResultToTable go
            // into count and pagecount.
            db.AddSelect($@"({sql})y", "y.EcShopStoreID");
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var data = new QueryListResult<RaldalinCustomerRelations>
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
            return data;
        }

        /// <summary>
        /// 根据查询条件获取跟进销商关系的SQL
        /// </summary>
        /// <returns></returns>
        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Each filter adds an " and ..." clause, so the result must be appended after an
            // existing WHERE condition; an empty or null dictionary adds nothing and stages no
            // parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            StringBuilder strWhere = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out string erpNo)
                && !string.IsNullOrWhiteSpace(erpNo))
            {
                // Number and name filters are contains-matches, for example "12" becomes "%12%"
                // and matches any card number containing 12.
                db.AddInParam("ErpNo", $"%{erpNo}%");
                strWhere.Append($" and b.CardNo like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out string erpName)
                && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", $"%{erpName}%");
                strWhere.Append($" and b.HolderName like @ErpName");
            }
            // keyword matches names containing the text or a card number equal to it exactly.
            if (dicWhere.TryGetValue("keyword", out string keyWord)
                && !string.IsNullOrWhiteSpace(keyWord))
            {
                db.AddInParam("keyword", $"%{keyWord}%");
                db.AddInParam("keywordNo", $"{keyWord}");
                strWhere.Append($" and (b.HolderName like @keyword OR b.CardNo = @keywordNo)");
            }
            // RelationsType 1 keeps cards that have a relation row and 2 keeps those without;
            // other values add no filter, and the qc alias must exist in the query.
            if (dicWhere.TryGetValue("RelationsType", out string relationsType)
                && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType)
                {
                    case "1":
                        //已建立关系
                        strWhere.Append($" and qc.ID is not null");
                        break;
                    case "2":
                        //仅ERP
                        strWhere.Append($" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }

            //过滤 会员卡类型
            if (dicWhere.TryGetValue("ParID", out string cardTypeID) && !string.IsNullOrWhiteSpace(cardTypeID) && cardTypeID.ToInt32IfNullOrEmpty(0) != 0)
            {
                db.AddInParam("CardTypeID", cardTypeID.ToInt32IfNullOrEmpty(0));
                strWhere.Append($" and b.CardTypeID=@CardTypeID");
            }
            return strWhere.ToString();

        }

        /// <summary>
        /// Finds accounting subjects whose search text contains the given name through
        /// FN_TCGetAtypeList and retries with the cash keyword when nothing matches; the result can
        /// still be empty, which AddBalance checks.
        /// </summary>
        protected DataTable GetAtype(IDataBase db, string custom)
        {
            // Clearing first keeps parameters staged earlier in the caller out of this procedure
            // call.
            db.ClearParam();
            db.AddInParam("nSearchType", 0);
            db.AddInParam("custom1", "%" + custom + "%");
            db.AddInParam("custom2", 0);
            db.AddInParam("OperatorID", "00000");
            DataTable dt = db.GetDataTableByProc("FN_TCGetAtypeList");
            // Clearing again lets the retry start clean and leaves no parameters behind for the
            // caller's next procedure.
            db.ClearParam();
            if (dt == null || dt.Rows.Count == 0)
            {
                //默认一个现金
                db.AddInParam("nSearchType", 0);
                db.AddInParam("custom1", "%现金%");
                db.AddInParam("custom2", 0);
                db.AddInParam("OperatorID", "00000");
                dt = db.GetDataTableByProc("FN_TCGetAtypeList");
            }
            return dt;
        }
    }
}
