/*
 * Handles member cards in the ERP database: it looks up cards by number, reads and changes points
 * and stored value, creates cards, and lists cards for syncing with online-shop customers. Most
 * operations first turn a card number into its CardID, through GetErpVipCardIdByNo or
 * _getMemberInfo, and then queue parameters on the shared IDataBase. They then run a stored
 * procedure and judge success from its return value and output parameters. Paged lists wrap a raw
 * SELECT as derived table y through AddSelect, set PageSize and the sort column, call
 * GetResultToTable and map the rows onto result models. Parameters sit on the same db object, so
 * each method adds its own only after any lookup it needs has run. Failures are reported in two
 * ways: some methods throw CustomMemberException, while AddCard and AddBalance write a log and
 * return 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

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

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// ERP会员接口实现类【好道通用版】
    /// </summary>
    public class Member : IMember
    {
        public override bool ChangeIntegral(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamChangeIntegral model)
        {
            // The card lookup runs before any procedure parameter is queued, so its own parameter
            // is consumed first. A missing or deleted card stops the method with an exception
            // instead of a false result.
            var vipCard = GetErpVipCardIdByNo(db, model.cardNo);
            if (vipCard == null)
            {
                throw new CustomMemberException($"编号为【{model.cardNo}】的会员卡信息不存在");
            }
            var cardID = vipCard["CardID"].ToInt64IfNull();

            db.AddInParam("CardID", cardID);
            // The procedure receives the opposite sign of the requested change. A request of +10
            // points is sent as DealIntegral -10 but described as an increase. The detail query
            // reverses this with DealIntegral*(-1), so that row shows +10 again.
            db.AddInParam("DealIntegral", -model.integral);
            // The same fixed operator code is used by the other procedure calls in this class.
            db.AddInParam("InputNO", "00000");//操作员编号
            db.AddInParam("DealDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("DealWhat", "商城" + (model.integral > 0 ? "增加" : "减少") + "积分");

            // The return parameter must be registered before ExecProc so that GetReturnValue can
            // read the procedure's status afterwards.
            db.AddReturnParam();
            db.ExecProc("P_HH_VIPIntegral_Detail");

            var returnValue = db.GetReturnValue<int>();
            // Status -1 and any other negative value both throw, each with its own message. Zero
            // returns true. A positive status gets through the checks and returns false.
            if (returnValue == -1)
            {
                throw new CustomMemberException("对ERP会员积分进行调整出现错误");
            }
            if (returnValue < 0)
            {
                throw new CustomMemberException("对ERP会员积分进行调整出现未知错误");
            }
            return returnValue == 0;
        }

        /// <summary>
        /// Returns a row holding only CardID, taken from the first matching card that is not
        /// deleted. Every caller treats a null row as "card not found".
        /// </summary>
        public override DataRow GetErpVipCardIdByNo(IDataBase db, string cardNo)
        {
            // The card number is sent as a parameter instead of being pasted into the SQL text.
            var quecySql = "select top 1 CardID from VIPCards where CardNo=@VipCardCode and deleted=0;";
            db.AddInParam("VipCardCode", cardNo);
            return db.GetDataRow(quecySql);
        }

        /// <summary>
        /// 根据卡编号获取会员积分
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        public override decimal GetIntegralByCardCode(IDataBase db, string cardCode)
        {
            decimal integral = 0;
            // A blank card number returns 0 without touching the database. An unknown non-blank
            // number throws instead.
            if (string.IsNullOrWhiteSpace(cardCode))
            {
                return integral;
            }

            var vipCard = GetErpVipCardIdByNo(db, cardCode);
            if (vipCard == null)
            {
                throw new CustomMemberException($"编号为【{cardCode}】的会员卡信息不存在");
            }
            var cardID = vipCard["CardID"].ToInt64IfNull();
            // Mode "M" together with ParamSQL limits P_HH_VipValueManagement to this single card.
            db.AddInParam("cMode", "M");
            db.AddInParam("CardID", cardID);
            //取值范围要包含（可用积分，已用积分）
            db.AddInParam("szBeginDate", DateTime.Now.AddYears(-3));
            db.AddInParam("szEndDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("OperatorID", "00000");
            //传入卡 查询条件
            db.AddInParam("ParamSQL", string.Format(" and A.CardID={0} ", cardID));

            db.AddReturnParam();

            // The return value can only be read after the procedure has run, so the table is
            // fetched first and the status is checked afterwards.
            var dt = db.GetDataTableByProc("P_HH_VipValueManagement");
            var returnValue = db.GetReturnValue<int>();
            if (returnValue == -1)
            {
                throw new CustomMemberException("根据会员卡号获取ERP会员积分出现错误");
            }
            if (returnValue < 0)
            {
                throw new CustomMemberException("根据会员卡号获取ERP会员积分出现未知错误");
            }
            // A successful call with no rows counts as zero points, not as an error.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return integral;
            }
            var dr = dt.Rows[0];
            //可用积分=可用积分-已用积分
            integral = dr["NowIntegralQTY"].ToDecimalIfNull() - dr["UsedIntegral"].ToDecimalIfNull();
            return integral;
        }

        /// <summary>
        /// 根据卡编号获取会员积分明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override ApiPageResult<IntegralDetailResult> GetIntegralDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {
            // The card number is checked first, so the detail query never runs for a blank number.
            if (string.IsNullOrWhiteSpace(query.cardNo))
            {
                throw new CustomMemberException("会员卡号");
            }
            var vipCard = GetErpVipCardIdByNo(db, query.cardNo);
            if (vipCard == null)
            {
                throw new CustomMemberException($"编号为【{query.cardNo}】的会员卡信息不存在");
            }
            var cardID = vipCard["CardID"].ToInt64IfNull();
            // The query joins five sources with UNION ALL: sales documents for vchtype 0, 11 and
            // 45, service-project documents for 904 and 905, retail documents for 12 and 13,
            // manual adjustments from T_DealIntegral other than 904, and 904 adjustments. In every
            // IntegralDetail branch, the inner UNION keeps rows whose PtypeID exists in ptype plus
            // rows with an empty PtypeID.
            var sql = $@"
            SELECT AA.*, CASE WHEN aa.vchtype = 999 THEN '' ELSE CASE WHEN aa.vchtype = 904 THEN '服务项目充值' else v.vname END END AS billType
	            FROM 
	            (SELECT -1 AS DealID,-1 AS DealType,a.vchcode,ISNULL(b.Number,'') AS billCode,b.vchtype,a.PtypeID,ConsumeDate,ConsumeTotal,Integral,
		                PlanComment as remark,b.RedOld rowfontcolor,a.DlyTime as billDate
                    FROM (  select a.* FROM IntegralDetail a INNER JOIN ptype p ON a.PtypeID = p.ptypeid WHERE a.ptypeid <> ''
        	            UNION ALL 
        	            SELECT * FROM IntegralDetail WHERE PtypeID = '' ) A
                    left join  Dlyndx  b  ON a.vchcode = b.vchcode
	            WHERE  a.CardID = @CardID AND a.Vchtype IN (0,11,45) --数据修复，Vchtype=0 zhangsan 2012-07-13
	
	            UNION ALL
	            SELECT -1 AS DealID,-1 AS DealType,a.vchcode,RTRIM(' ') AS billCode,b.vchtype,a.PtypeID,ConsumeDate,ConsumeTotal,Integral,
		                PlanComment as remark, 'F' rowfontcolor,a.DlyTime as billDate
                    FROM (  select a.* FROM IntegralDetail a INNER JOIN ptype p ON a.PtypeID = p.ptypeid WHERE a.ptypeid <> ''
        	            UNION ALL 
        	            SELECT * FROM IntegralDetail WHERE PtypeID = '' ) A
                    left join  VipProjNdx  b  ON a.vchcode = b.vchcode
	            WHERE  a.CardID = @CardID AND a.Vchtype IN (904,905) 	
	
	            UNION ALL
	            SELECT -1 AS DealID,-1 AS DealType,a.vchcode,ISNULL(b.Number,'') AS billCode,b.vchtype,a.PtypeID,ConsumeDate,ConsumeTotal,Integral,
		                PlanComment as remark,'F' AS  rowfontcolor ,a.DlyTime as billDate
                    FROM (select a.* FROM IntegralDetail a INNER JOIN ptype p ON a.PtypeID = p.ptypeid WHERE a.ptypeid <> ''
        	            UNION ALL 
        	            SELECT * FROM IntegralDetail WHERE PtypeID = '' ) A
                    left join  DlyndxRetail  b  ON a.vchcode = b.vchcode
	            WHERE  a.CardID = @CardID AND a.Vchtype IN (12,13)
	            UNION ALL
	
	            SELECT DealID,DealType, vchcode,'' AS billCode,999 AS vchtype,'' AS ptypeid,DealDate AS ConsumeDate,0 AS ConsumeTotal,DealIntegral*(-1) AS Integral,
	                    DealWhat AS remark,'' AS rowfontcolor,DlyTime as billDate  FROM T_DealIntegral WHERE CardID = @CardID
	                    AND vchtype <> 904 
	            UNION ALL
	            SELECT DealID,DealType, vchcode,'' AS billCode,999 AS vchtype,'' AS ptypeid,DealDate AS ConsumeDate,0 AS ConsumeTotal,DealIntegral*(-1) AS Integral,
	                    DealWhat AS remark,'' AS rowfontcolor,DlyTime as billDate  FROM T_DealIntegral WHERE CardID = @CardID
	                    AND vchtype = 904 AND vchcode NOT IN(select vchcode FROM IntegralDetail WHERE CardID = @CardID AND Vchtype=904 )       
	                    ) AA  LEFT JOIN dbo.Vchtype AS V ON AA.VchType = V.vchtype
	            ";
            // @CardID is used by all five branches of the union, so one parameter is enough.
            db.AddInParam("CardID", cardID);
            // Wrapping the union as derived table y lets the paging layer count rows and slice
            // pages on y.billDate.
            db.AddSelect("(" + sql + ")y", "y.billDate");
            // Sorting is on y.billDate with no secondary key, so rows that share a billDate may
            // come out in any order across pages.
            db.SortColumnNames = "y.billDate";
            db.PageSize = query.pageSize;

            // total and pageCount come from the paging helper and are copied unchanged into the
            // result.
            var dtlist = db.GetResultToTable(query.pageIndex, out int total, out int pageCount);
            var lis = dtlist.ToEntitiyList<IntegralDetailResult>();

            return new ApiPageResult<IntegralDetailResult>()
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize,
                pageCount = pageCount,
                total = total,
                list = lis
            };
        }

        /// <summary>
        /// 根据卡编号获取会员卡流水明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override ApiPageResult<BalanceDetailResult> GetBalanceDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {
            // Unlike the points methods, a null query or blank number throws ArgumentNullException
            // here, not CustomMemberException.
            if (query == null || string.IsNullOrWhiteSpace(query.cardNo))
            {
                throw new ArgumentNullException("会员卡号");
            }
            var vipCard = GetErpVipCardIdByNo(db, query.cardNo);
            if (vipCard == null)
            {
                throw new CustomMemberException($"编号为【{query.cardNo}】的会员卡信息不存在");
            }
            var cardID = vipCard["CardID"].ToInt64IfNull();
            // The window runs from one year ago to tomorrow, both as yyyy-MM-dd strings. The upper
            // bound is tomorrow's midnight, so a row stamped today at 15:00 still falls inside
            // BETWEEN.
            var aa = DateTime.Now;
            aa = aa.AddYears(-1);
            var szBeginDate = aa.ToString("yyyy-MM-dd");
            var aa1 = DateTime.Now;
            aa1 = aa1.AddDays(1);
            var szEndDate = aa1.ToString("yyyy-MM-dd");
            // The two date strings are placed into the SQL text, while the card id is passed as
            // @vipcardid. isDraft is a constant 0 for every row.
            var sql = $@"select 
                                vchcode,
                                [date] as billDate,
                                number as billCode,
                                vfullname as billType,
                                total as balance, 		
                                Comment as remark, 
                                0 as isDraft
	                        FROM  dbo.fn_VipCardPayDetailAll(@vipcardid)
	                        WHERE 1=1 
	                        and  [Date] BETWEEN '{szBeginDate}' AND '{szEndDate}'
                        ";
            db.AddInParam("vipcardid", cardID);
            // The rows come from the table function for this card and are paged through derived
            // table y.
            db.AddSelect("(" + sql + ")y", "y.vchcode");
            // The newest documents come first, because vchcode is sorted in descending order.
            db.SortColumnNames = "y.vchcode desc";
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int total, out int pageCount);
            var list = dt.ToEntitiyList<BalanceDetailResult>();
            return new ApiPageResult<BalanceDetailResult>()
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize,
                pageCount = pageCount,
                total = total,

                list = list
            };
        }

        /// <summary>
        /// 根据卡编号获取会员卡储值余额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        public override decimal GetBalanceByCardCode(IDataBase db, string cardCode)
        {
            decimal balance = 0;
            // A blank number and an unknown card both return 0 here. The points lookup throws for
            // an unknown card.
            if (string.IsNullOrWhiteSpace(cardCode))
            {
                return balance;
            }
            var row = _getMemberInfo(db, cardCode);
            if (row == null)
            {
                return balance;
            }
            // CurSave is read from the first row that P_HH_VipCardLoadInfo returns. A null value
            // becomes 0.
            balance = row["CurSave"].ToDecimalIfNull();
            return balance;
        }

        /// <summary>
        /// 根据会员编号获取会员基本信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        private DataRow _getMemberInfo(IDataBase db, string cardCode)
        {
            // Mode "C" with card id 0 makes the procedure filter by the paramsql text instead of
            // by id.
            db.AddInParam("cardid", 0);
            db.AddInParam("cmode", "C");
            db.AddInParam("operatorid", "00000");
            // Single quotes in the number are doubled, so O'Brien becomes O''Brien and stays
            // inside the quoted literal. A null number gives CardNo=''.
            db.AddInParam("paramsql", " and A.CardNo='" + cardCode?.Replace("'", "''") + "'");

            var dataTable = db.GetDataTableByProc("P_HH_VipCardLoadInfo");
            // Only the first row is returned. An empty or missing table gives null, which callers
            // read as "no such card".
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                return dataTable.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 新增会员卡
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="data"></param>
        /// <returns>成功返回会员卡Id，失败返回0</returns>
        public override int AddCard(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamMemberAddCard data)
        {
            //3、扩展配置：会员卡类型
            var tmpExtInfo = raldalinConfig.ExtInfo.Find(i => i.KeyWord == EnumIdentification.CardTypeId.ToString());
            // The configured card type is used when it is present and non-zero. Otherwise the
            // lowest CardTypeID in VIPCardTypes is taken.
            var cardTypeId = tmpExtInfo?.KeyValue?.ToInt32() ?? 0;
            if (cardTypeId == 0)
            {
                var sql = "select top 1 CardTypeID from VIPCardTypes order by CardTypeID";
                cardTypeId = db.GetInt32(sql);
            }

            // The business unit and the issuing employee come from the shop configuration. If
            // either lookup gives null, an empty id is sent below.
            var config = new Config();
            //卡的往来单位 
            var myBtypeInfo = config.GetBtypeInfoByBrec(db, raldalinConfig.Brec);

            //办卡员 
            var myEmployeeInfo = config.GetEmployeeInfoByErec(db, raldalinConfig.Erec);


            // Edit type "A" with an output cardid asks the procedure to insert a new card and
            // report the generated id.
            db.AddInParam("edittype", "A");
            db.AddInParam("cardstate", 0);
            // cardid must be registered as an output parameter, because its value after the call
            // is the only sign of success.
            db.AddOutParam("cardid", System.Data.DbType.Int32, 0);
            db.AddInParam("cardtypeid", cardTypeId);
            db.AddInParam("savemenid", 0);
            db.AddInParam("menidissuer", 0);
            db.AddInParam("appmenflag", 0);
            db.AddInParam("gender", 1);
            db.AddInParam("initotal", 0);
            db.AddInParam("inisave", 0);
            db.AddInParam("iniintegralqty", 0);
            db.AddInParam("cardno", data.cardNo);
            db.AddInParam("handoutdate", DateTime.Now.ToString("yyyy-MM-dd"));
            // Cards are issued as active, with no opening balance, points or store, and valid for
            // 100 years from today.
            db.AddInParam("validdate", DateTime.Now.AddYears(100).ToString("yyyy-MM-dd"));
            db.AddInParam("holdername", data.cardUserName);
            // The pinyin of the holder name is stored next to the name.
            db.AddInParam("holdernamepy", PinyinHelper.GetPYString(data.cardUserName));
            // The shop data has no birth date, gender or id number, so fixed defaults are written.
            db.AddInParam("holderbirth", "1980-01-01");
            db.AddInParam("holderid", "");
            db.AddInParam("holdertel", data.userTel);
            //办理人编号
            db.AddInParam("etypeidissuer", myEmployeeInfo?.EtypeID ?? "");
            //地址
            db.AddInParam("holderadd", "");
            //备注
            db.AddInParam("comment", "");
            //往来单位编号
            db.AddInParam("btypeid", myBtypeInfo?.BtypeID ?? "");
            //储值密码
            db.AddInParam("szsavepass", "");
            //介绍人ID(卡编号)
            db.AddInParam("sponorcarno", "");

            db.AddReturnParam();
            // The returned table is not used. Only the cardid output and the return value matter.
            var ds = db.GetDataTableByProc("P_HH_VipCardInsertInfo");
            var cardId = db.GetOutParamValue<int>("cardid");
            var returnValue = db.GetReturnValue<int>();


            /*-1：编号重复
            -2：会员卡类型不存在 
            -3：无法生成会员卡ID 
            -4：往来单位不能为空 
            -9：适用门店不存在或已删除 
            -10：往来单位不存在或已删除 
            -15：介绍人被删除 
            -999：其他错误(写入储值流水时发生错误)*/

            if (cardId == 0)
            {
                // The message starts with a generic failure text. A known return code adds its
                // reason, and an unknown code leaves the generic text alone.
                var message = "ERP新增会员卡失败！";
                switch (returnValue)
                {
                    case -1:
                        message += $"会员卡编号【{data.cardNo}】已存在";
                        break;
                    case -2:
                        message += $"会员卡类型【{cardTypeId}】不存在";
                        break;
                    case -3:
                        message += "无法生成会员卡id";
                        break;
                    case -4:
                        message += "往来单位不能为空";
                        break;
                    case -999:
                        message += "写入会员储值流水失败";
                        break;
                    case -9:
                        message += "适用门店不存在或已被删除";
                        break;
                    case -10:
                        // The business unit name comes from the configuration lookup above and is
                        // empty if that lookup found nothing.
                        message += $"往来单位【{myBtypeInfo?.BFullName}】不存在或已被删除";
                        break;
                    case -15:
                        message += "介绍人被删除";
                        break;
                    default:
                        break;
                }
                //保存ERP会员卡失败
                writeLog("在ERP中新增会员卡", message);
                return 0;
            }
            // A non-zero cardid counts as success whatever the return value is.
            return cardId;
        }

        /// <summary>
        /// 为会员储值（为会员增值）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool AddBalance(IDataBase db, int shopId, RaldalinConfig raldalinConfig, PayListItemResult data)
        {
            // A missing payload or card number is logged and returns false. Nothing is thrown.
            if (data == null || string.IsNullOrWhiteSpace(data.cardNo))
            {
                //会员为储值失败
                writeLog("在ERP中为会员储值", "参数不合法，请检查会员卡编号和储值金额");
                return false;
            }

            var cardNo = data.cardNo;
            // The amount goes through ToDecimalIfNull, so a null money value becomes 0.
            var amount = data.money.ToDecimalIfNull();

            var row = _getMemberInfo(db, cardNo);
            // If the card row is missing, cardId stays null. A CardID of 0 is treated the same
            // way.
            var cardId = row?.Field<int>("CardID");
            if (!cardId.HasValue || cardId.Value == 0)
            {
                // 会员为储值失败
                writeLog("在ERP中为会员储值", $"会员卡【{cardNo}】不存在");
                return false;
            }
            //菜单编号是386存线下会员储值
            db.AddInParam("menid", 0);
            //储值方式的方式1为消费增值服务项目 2为充值 0为消费
            db.AddInParam("paytype", 0);
            //会员的id
            db.AddInParam("ncardid", cardId.Value);
            //门店id--适用门店
            db.AddInParam("savemenid", 0);
            //单据编号 为 0
            db.AddOutParam("nvchcode", DbType.Int32, 0);
            //单据单号
            db.AddOutParam("nretdly", DbType.Int32, 0);
            //储值余额(储值金额）
            db.AddInParam("dpaytotal", amount);
            //赠送金额 不存在 赠送金额
            db.AddInParam("largesstotal", 0);
            // uniqueid菜单流水号 (为空）
            db.AddInParam("workuniqueid", "");
            // 办理人(进入系统员工）
            db.AddInParam("szetypeid", "");
            //操作员(抽象)
            db.AddInParam("operator", "00000");
            // 操作日期
            db.AddInParam("szpaydate", System.DateTime.Now.ToString("yyyy-MM-dd"));
            //付款方式(43方式编号)
            db.AddInParam("szatypeid", "000010000300001");
            //赠送付款方式 赠送付款方式
            db.AddInParam("largesstypeid", "000040000390000");
            //备注
            var szcomment = "selrodor";
            if (!string.IsNullOrEmpty(data.remark))
            {
                // A shop remark is put in front of the fixed tag, which then appears in full-width
                // parentheses: remark "gift" gives "gift（selrodor）".
                szcomment = $"{data.remark}（{szcomment}）";
            }
            db.AddInParam("szcomment", szcomment);
            //付款合计 付款合计一定要和付款方式一样
            db.AddInParam("szsummarytotal", amount.ToString());


            var uniqueId = "";
            // The uniqueid output is declared with size 4000 so that a string value fits.
            db.AddOutParam("uniqueid", DbType.String, 4000);
            db.AddReturnParam();
            // All three output parameters and the return value can only be read after this call
            // has finished.
            var ds = db.GetDataTableByProc("P_HH_VipCardPayFee");
            var vchcode = db.GetOutParamValue<int>("nvchcode");
            var nretdly = db.GetOutParamValue<int>("nretdly");
            uniqueId = db.GetOutParamValue<string>("uniqueid");

            var returnValue = db.GetReturnValue<int>();
            // Only a negative return value counts as failure. nretdly below zero adds a note about
            // the accounting voucher before the card-specific reason.
            if (returnValue < 0)
            {
                var message = "在ERP中为会员储值失败！";
                if (nretdly < 0)
                {
                    message += $"新增会计凭证单据失败！（返回码：{nretdly}）";
                }
                // 释放用的自定义错误码（可自行扩展，可能和底层非自定义错误码冲突）
                //-1            改卡不存在
                //-5            改卡不是储值卡
                //-4            改卡已挂失
                //-6、-46       改卡余额小于0
                //-1301         该卡已停用

                //-2            单据编号已存在
                //-999          系统错误
                switch (returnValue)
                {
                    case -1:
                        message += $"该会员卡【{cardNo}】不存在";
                        break;
                    case -5:
                        message += $"该会员卡【{cardNo}】不是储值卡";
                        break;
                    case -4:
                        message += $"该会员卡【{cardNo}】已挂失";
                        break;
                    case -6:
                    case -46:
                        message += $"该会员卡【{cardNo}】余额小于0";
                        break;
                    case -1301:
                        message += $"该会员卡【{cardNo}】已停用";
                        break;
                    case -2:
                        message += $"单据编号【{data.payNo}】已存在";
                        break;
                    case -999:
                        message += "写入会员储值流水失败";
                        break;
                    default:
                        break;
                }
                //保存ERP会员储值
                writeLog("在ERP中为会员储值", message);
                // A failed top-up is logged and reported as false. The document number update
                // below is then skipped.
                return false;
            }

            //更新单据编号
            var sqlUpdate = "Update Dlyndx set Number = @Number Where vchcode =@vchcode";
            db.AddInParam("Number", data.payNo);
            db.AddInParam("vchcode", vchcode);
            db.ExecSQL(sqlUpdate);
            return true;
        }

        public override PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            // The filter text starts with " and ", so it is appended right after the fixed WHERE
            // conditions. It can refer to both aliases b and qc.
            var whereDc = GetCustomerWhereByDcWhere(db, query.dicWhere);
            // Every active card is listed, whether it is linked or not. The LEFT JOIN leaves the
            // relation columns null for cards that have no link to this shop.
            var sql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.CardID as ErpBtypeID,
                                b.CardNo as ErpBtypeNo,
                                b.HolderName as ErpBtypeName,
                                b.CardState as Deleted
                            from VipCards b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.CardID=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.CardState=0 and b.deleted=0 {whereDc}";
            // Rows are paged through derived table y, ordered on the ERP card id.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            var list = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// Lists only links for this shop whose card still exists. The "is not null" check turns
        /// the LEFT JOIN into a match on existing cards.
        /// </summary>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerSyncedList(IDataBase db, QueryPageParam query)
        {
            var whereDc = GetCustomerWhereByDcWhere(db, query.dicWhere);
            var sql = $@"select 
                                b.CardID as ErpBtypeID,
                                b.CardNo as ErpBtypeNo,
                                b.HolderName as ErpBtypeName
                            from RaldalinCustomerRelations qc 
                            LEFT JOIN VipCards b on b.CardID=qc.ErpBtypeID 
                            where qc.shopID={query.shopId} and b.CardID is not null {whereDc}";
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            var list = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            string ErpCustomerNo = null;
            string ErpCustomerName = null;
            string relasonType = null;
            // Every filter key is optional. A missing key leaves its variable null, and a missing
            // dicWhere leaves all three null.
            query.dicWhere?.TryGetValue("ErpCustomerNo", out ErpCustomerNo);
            query.dicWhere?.TryGetValue("ErpCustomerName", out ErpCustomerName);
            query.dicWhere?.TryGetValue("ReasonType", out relasonType);//未同步的原因

            int shopId = query.shopId;
            // Splitting an empty string gives one empty element, so no filter or an empty filter
            // selects all reasons, and so does "0". The value "1,3" selects only new cards and
            // deleted links.
            var reasonTypes = (relasonType ?? "").Split(',');
            bool allType = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            var sbsql = new System.Text.StringBuilder();
            // Reason 1: active cards with no link and no failure record for this shop whose number
            // is not shared by another active card.
            if (allType || reasonTypes.Contains("1"))
            {
                sbsql.Append($@" select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.btypeid=b.BtypeID
                where b.CardState=0 and b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select CardNo from VipCards where CardState=0 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ");
            }
            // Reason 2: linked cards whose name, number, receivable or payable differs from the
            // values stored on the link. The same unique-number condition applies.
            if (allType || reasonTypes.Contains("2"))
            {
                // Each later block puts " union ALL " before itself only when something has
                // already been appended, so any set of reasons joins into valid SQL.
                if (sbsql.Length > 0) { sbsql.AppendLine(" union ALL "); }
                sbsql.Append($@" 
                --修改 
                select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.btypeid=b.BtypeID
                where b.CardState=0 and b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.HolderName!= qc.ErpBtypeName Or b.CardNo!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select CardNo from VipCards where CardState=0 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ");
            }
            // Reason 3: links for this shop whose card no longer exists or is deleted, apart from
            // those with a failure record.
            if (allType || reasonTypes.Contains("3"))
            {
                if (sbsql.Length > 0) { sbsql.AppendLine(" union ALL "); }
                sbsql.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN VipCards b on qc.ErpBtypeID = b.CardID and b.deleted=0 and qc.shopID ={shopId} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopId} 
                where b.CardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopId}");
            }
            // Reason 4: one row for each card number used by more than one active card. The id and
            // name come from the first matching card.
            if (allType || reasonTypes.Contains("4"))
            {
                if (sbsql.Length > 0) { sbsql.AppendLine(" union ALL "); }
                sbsql.Append($@" 
                --编号重复
                select(select top 1 b1.CardID from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeID,
                b.CardNo as ErpBtypeNo,
                (select top 1 b1.HolderName from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from VipCards b
                where b.CardState=0 and b.deleted=0
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}) 
                GROUP BY b.CardNo HAVING count(1) > 1
                ");
            }
            // Reason 5: every failure record for this shop, with the stored failure message and
            // the card's current number and name.
            if (allType || reasonTypes.Contains("5"))
            {
                if (sbsql.Length > 0) { sbsql.AppendLine(" union ALL "); }
                sbsql.Append($@"
                ---失败列表
                select qpf.ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join VipCards b on qpf.{nameof(RaldalinCustomerRelations.ErpBtypeID)}=b.CardID 
                where qpf.shopID={shopId}
                ");
            }

            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            // The SQL stays empty only when the filter names no known reason, for example "9". An
            // empty page is then returned without querying.
            if (string.IsNullOrEmpty(sbsql.ToString()))
            {
                return new PageResult<List<RaldalinCustomerRelations>>()
                {
                    data = list,
                    pageSize = query.pageSize,
                    rowCount = 0,
                    pageCount = 0
                };
            }

            db.PageSize = query.pageSize;
            db.AddSelect($"({sbsql.ToString()}) y", "y.ErpBtypeID");
            // The number and name filters apply to the combined result y, so they narrow every
            // reason the same way.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox($"y.{nameof(RaldalinCustomerRelations.ErpBtypeNo)}", ErpCustomerNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox($"y.{nameof(RaldalinCustomerRelations.ErpBtypeName)}", ErpCustomerName, QueryOperator.Contains);
            }
            // Sorting by Reason groups rows as new, changed, deleted, duplicate, then failed.
            db.SortColumnNames = "y.Reason asc";

            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            list = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }

        /// <summary>
        /// 获取会员类别
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<BtypeInfo>> GetMemberTypeList(IDataBase db, QueryPageParam query)
        {
            string OnlyType = null;
            string ParId = null;
            query.dicWhere?.TryGetValue("OnlyType", out OnlyType);
            query.dicWhere?.TryGetValue("ParId", out ParId);

            List<BtypeInfo> list = new List<BtypeInfo>();
            //获取会员卡类型（如果只取会员卡类型）
            if (OnlyType.ToBool())
            {
                if (string.IsNullOrWhiteSpace(ParId) || ParId == "00000")
                {
                    // Card types are mapped onto BtypeInfo with the type id as both Brec and
                    // BtypeID, and zero children.
                    string sql = @"select 
                                        CardTypeID as Brec, 
                                        CardTypeID as BtypeID,
                                        '' as BUserCode,
                                        CardTypeName as BFullName,
                                        0 as Soncount,
                                        '' as ParID
                                    from VIPCardTypes ";
                    list = db.GetEntityList<BtypeInfo>(sql);
                }
            }
            else
            {
                // Without OnlyType, every active card is returned as a leaf entry, with the card
                // number as the user code and the holder name as the full name.
                string sql = @"select 
                                    CardID as Brec, 
                                    CardID as BtypeID,
                                    CardNo as BUserCode,
                                    HolderName as BFullName,
                                    0 as Soncount,
                                    '' as ParID
                                from VipCards 
                                where CardState=0 and deleted=0";
                list = db.GetEntityList<BtypeInfo>(sql);
            }

            // The list is not paged: its whole length is reported as both page size and row count,
            // on a single page.
            return new PageResult<List<BtypeInfo>>()
            {
                data = list,
                pageSize = list?.Count ?? 0,
                rowCount = list?.Count ?? 0,
                pageCount = 1
            };
        }

        /// <summary>
        /// 根据商城会员换取ERP会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            // The shop user is mapped to a card through the first relation row for this shop. The
            // card's business unit is returned only if that unit is active and a leaf (bsonnum=0).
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
                            inner join btype b1 on b.BtypeId=b1.btypeid
                            where b.CardID = (
                               select top 1 ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                            ) and b.CardState=0 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0";
            // Both values are passed as parameters. If several rows came back, ToEntity builds the
            // result from the table.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToEntity<BtypeInfo>();
        }

        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            if (string.IsNullOrWhiteSpace(userIds))
            {
                // A blank id list returns null, not an empty list.
                return null;
            }
            // The ids are parsed into integers and joined back into the IN list, so only numbers
            // reach the SQL text.
            var lisIds = userIds.ToIntList(',');
            // EcShopStoreID is returned on every row, so the caller can tell which shop user each
            // business unit belongs to.
            string sql = $@"select 
                                b.CardID as VipCardID,
                                b1.btypeid,
                                b1.busercode,
                                b1.bfullname,
                                b1.bsonnum as Soncount,
                                b1.parid,
                                b1.Brec,
                                b1.Definput as EtypeID,   
                                qr.EcShopStoreID 
                            from VipCards b
                            inner join btype b1 on b.BtypeId=b1.btypeid
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.CardID
                            where b1.deleted=0 and b1.bsonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in({lisIds.ToJoinString(',')}) ";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeRelations>(sql);
        }

        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // The value matches either the holder's phone or the card number, so a card numbered
            // with the phone number is found as well.
            var sql = $@"select 
                            b.CardID as VipCardID,
                            b1.btypeid,
                            b1.busercode,
                            b1.bfullname,
                            b1.bsonnum as Soncount,
                            b1.parid,
                            b1.Brec,
                            b1.Definput as EtypeID   
                        from VipCards b 
                        inner join btype b1 on b.BtypeId=b1.btypeid
                        where (b.HolderTel=@mobile or b.CardNo=@mobile) 
                        and b.CardState=0 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0
                ";
            db.AddInParam("mobile", mobile);
            var dt = db.GetDataTable(sql);
            return dt.ToEntity<BtypeInfo>();
        }


        public override BtypeInfo GetVIPCardTypeByTypeID(IDataBase db, string cardTypeID)
        {
            // The card type is returned shaped as a BtypeInfo, with CardTypeID used as both
            // BtypeID and Brec.
            db.AddInParam("CardTypeID", cardTypeID);
            var sql = $@"select CardTypeID as btypeid,'' as busercode,CardTypeName as bfullname,0 as Soncount,'' as parid,CardTypeID as Brec from VIPCardTypes where CardTypeID=@CardTypeID";
            return db.GetEntity<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Looks up by exact holder name. Only active cards whose business unit is an active
            // leaf are matched.
            var sql = $@"select 
                            b.CardID as VipCardID,
                            b1.btypeid,
                            b1.busercode,
                            b1.bfullname,
                            b1.bsonnum as Soncount,
                            b1.parid,
                            b1.Brec,
                            b1.Definput as EtypeID   
                        from VipCards b 
                        inner join btype b1 on b.BtypeId=b1.btypeid
                        where b.HolderName=@name
                        and b.CardState=0 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0
                ";
            db.AddInParam("name", name);
            var dt = db.GetDataTable(sql);
            return dt.ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Same as the name lookup, but matching on the exact card number.
            var sql = $@"select 
                            b.CardID as VipCardID,
                            b1.btypeid,
                            b1.busercode,
                            b1.bfullname,
                            b1.bsonnum as Soncount,
                            b1.parid,
                            b1.Brec,
                            b1.Definput as EtypeID   
                        from VipCards b 
                        inner join btype b1 on b.BtypeId=b1.btypeid
                        where b.CardNo=@userCode
                        and b.CardState=0 and b.deleted=0 and b1.deleted=0 and b1.bsonnum=0
                ";
            db.AddInParam("userCode", userCode);
            var dt = db.GetDataTable(sql);
            return dt.ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 新增往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddMember(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The store number is used as the card number. An existing card is reused and its
            // CardID is returned as ErpId without creating anything.
            var row = _getMemberInfo(db, rtnStore.storeNo);
            if (row != null)
            {
                rtnStore.ErpId = row["CardID"].ToString();
                return rtnStore;
            }
            // A new card takes the order's user name and the store's phone. AddCard fills in the
            // other fields from the configuration.
            var cardData = new ParamMemberAddCard
            {
                cardNo = rtnStore.storeNo,
                cardUserName = order.userName,
                userTel = rtnStore.Tel,
            };
            var cardID = AddCard(db, config.shopID, config, cardData);
            if (cardID == 0)
            {
                // AddCard has already logged the failure, so null only tells the caller that no
                // card exists.
                return null;
            }
            rtnStore.ErpId = cardID.ToString();//EtypeID
            return rtnStore;
        }

        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam query)
        {
            var shopId = query.shopId;
            var sql = "";
            db.PageSize = query.pageSize;
            db.AddSelect("( " + sql + ") a", "a.ErpEtypeId");
            var a = 0;
            var b = 0;
            var dt = db.GetResultToTable(query.pageIndex, out a, out b);


            var result = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>();


            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data = result,
                pageCount = b,
                pageSize = query.pageSize,
                rowCount = a,
            };
        }


        /// <summary>
        /// 获取ERP客户价格调整方案列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, QueryPageParam query)
        {
            // Returns null when there is no query, no configuration or no positive shop id, before
            // any SQL is built.
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            // Lists each linked customer whose business unit has a price setting. EcshopPriceID
            // comes from the price mapping whose code is 'F' plus the price type, so type 3 looks
            // up "F3" for the configured shop.
            var query1 = $@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.bfullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='F'+xw.PRTypeId 
                 and shopID={query.cfg.shopID}) as EcshopPriceID
                 from btype b
                 inner join xw_P_PtypeBPrice xw on b.btypeid=xw.BTypeId
                 inner join VipCards b1 on b1.BtypeId=b.btypeid
                 inner join RaldalinCustomerRelations a on b1.CardID=a.ErpBtypeID and a.shopID={query.shopId}
                 where xw.BTypeId<>'' and a.shopID={query.shopId}
                "; ;
            var a = 0;
            var b = 0;
            db.PageSize = query.pageSize;
            // Rows are paged through derived table y on the shop customer id.
            db.AddSelect("(" + query1 + ")y", "y.EcShopStoreID");
            var dt = db.GetResultToTable(query.pageIndex, out a, out b);

            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = a,
                pagecount = b,
                pageindex = query.pageIndex,
                pagesize = query.pageSize,
            };
        }

        /// <summary>
        /// 获取会员查询条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected virtual string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary gives an empty string, so callers can always append the
            // result.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            dicWhere.TryGetValue("ErpNo", out string ErpNo);
            dicWhere.TryGetValue("ErpName", out string ErpName);
            dicWhere.TryGetValue("RelationsType", out string RelationsType);
            dicWhere.TryGetValue("ParID", out string ParID);
            dicWhere.TryGetValue("keyword", out string keyword);
            var sb = new System.Text.StringBuilder();
            // Each filter adds " and ..." with a parameter. For example, ErpNo "88" with
            // RelationsType "2" gives " and b.CardNo like @ErpNo and qc.ID is null", where @ErpNo
            // is "%88%".
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sb.Append(" and b.CardNo like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.HolderName like @ErpName");
            }
            if (dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                db.AddInParam("keyword", "%" + keyword + "%");
                db.AddInParam("keywordNo", keyword ?? "");
                // The keyword matches a partial holder name or an exact card number.
                sb.Append(" and (b.HolderName like @keyword OR b.CardNo = @keywordNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // RelationsType "1" keeps linked cards and "2" keeps unlinked ones, tested on
                // qc.ID. The caller's SQL must therefore define alias qc. Any other value adds
                // nothing.
                switch (RelationsType)
                {
                    case "1"://已同步
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2"://未同步
                        sb.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            // ParID must parse to a non-zero int. Zero or text that cannot be parsed adds no
            // card-type filter.
            if (dicWhere.TryGetValue(nameof(ParID), out ParID) && !string.IsNullOrWhiteSpace(ParID) && ParID.ToInt32IfNullOrEmpty(0) != 0)
            {
                db.AddInParam("CardTypeID", ParID.ToInt32IfNullOrEmpty(0));
                sb.Append(" and b.CardTypeID=@CardTypeID");
            }

            return sb.ToString();
        }
    }
}
