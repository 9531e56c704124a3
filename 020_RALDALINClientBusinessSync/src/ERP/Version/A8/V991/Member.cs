/*
 * Connects member (VIP) cards to an ERP database. It reads balances, points and paged histories
 * with SQL over tables such as nVipCardSign, BillIndex and gatheringBill, and it writes changes by
 * calling stored procedures through the IDataBase object passed into every method. Point changes
 * go through Gp_DealAdjust, and new cards go through QP_nInsertVipCardSign. A top-up runs five or
 * six procedures in a fixed order inside one transaction, each step using the bill id returned by
 * the first. Both point changes and top-ups first call CheckVipCardExist, so an unknown card
 * number gets a new ERP card before the business write. Every method adds its parameters to the db
 * object just before the statement that uses them, and the list methods hand their SQL to
 * IDataBase as a subquery to page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.Member;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    /// <summary>
    /// 会员
    /// </summary>
    public class Member : global::RALDALIN.Client.Business.Sync.ERP.Interface.IMember
    {
        /// <summary>
        /// Interpolated straight into the SQL text of _getMemberInfo and GetBalanceDetailByCardNos,
        /// and passed as the bill type to every top-up procedure, so all of those places select the
        /// same kind of bill.
        /// </summary>
        public const int BILLTYPE = 181;//单据类型id，会员储值
        /// <summary>
        /// Bill type of the collection bills (rows labelled 收款单). It is used as a numeric literal
        /// inside SQL text, both for the draftMoney subquery and for the second half of the
        /// balance-detail union.
        /// </summary>
        public const string ABillType = "4";
        /// <summary>
        /// Used as the gatheringBill.atypeid filter in _getMemberInfo, so draftMoney only sums
        /// collection lines paid with this account.
        /// </summary>
        public const string VipCardAType = "34";//A8系统分类A，会员卡

        #region 请求接口
        /// <summary>
        /// 获取会员卡积分
        /// </summary>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        public override decimal GetIntegralByCardCode(IDataBase db, string cardCode)
        {
            // Returns zero instead of throwing for a blank card number or an unknown card, so a
            // caller cannot tell a missing card from a card with no points.
            decimal result = decimal.Zero;

            if (string.IsNullOrWhiteSpace(cardCode))
                return result;

            var record = _getMemberInfo(db, cardCode);
            // jfyemoney is computed in SQL as ISNULL(BeginCent,0)+ISNULL(totalCent,0), and
            // ToDecimalIfNull covers a null in the row, so the result is never null.
            if (record == null)
                return result;

            //积分余额，初期积分+总积分
            result = record["jfyemoney"].ToDecimalIfNull(decimal.Zero);

            return result;
        }

        /// <summary>
        /// 根据会员卡号取余额
        /// </summary>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        public override decimal GetBalanceByCardCode(IDataBase db, string cardCode)
        {
            // Same zero fallback as GetIntegralByCardCode for a blank or unknown card.
            decimal result = default(decimal);

            if (string.IsNullOrWhiteSpace(cardCode))
                return result;

            // The three columns come from _getMemberInfo. Example: stored cZyeMoney 100, draft
            // top-ups totalling 50 and draft card-paid collections of 30 give 100 + 50 − 30 = 120.
            // Drafts already count here even though they are not yet posted.
            var record = _getMemberInfo(db, cardCode);
            if (record == null)
                return result;

            //储值余额，储值余额+草稿中的储值金额-草稿中收款单的会员卡金额
            result = record["cZyeMoney"].ToDecimalIfNull(decimal.Zero) + record["cZyeDraftMoney"].ToDecimalIfNull(decimal.Zero)
                - record["draftMoney"].ToDecimalIfNull(decimal.Zero);

            return result;
        }

        public override bool ChangeIntegral(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamChangeIntegral model)
        {
            // The serial number and user fields are checked before anything else because
            // CheckVipCardExist may create a card and an ERP customer from them. cardNo itself is
            // not validated here.
            if (string.IsNullOrWhiteSpace(model.serialNumber))
                throw new Exception("请传入业务流水号信息");

            if (model.userId < 1)
                throw new Exception("请传入用户id");

            if (string.IsNullOrWhiteSpace(model.userNo))
                throw new Exception("请传入用户编号");

            if (string.IsNullOrWhiteSpace(model.userName))
                throw new Exception("请传入用户名称");

            // The row this returns is not used. The call only ensures the card exists,
            // auto-creating it through AddCard, before Gp_DealAdjust refers to it by number.
            this.CheckVipCardExist(db, shopId, raldalinConfig, model.cardNo, model.userId, model.userNo, model.userName);

            // Built by the same helper that AddBalance uses for its bill code.
            string syncBillcode = this.GetBillNoBySerialNumber(shopId, model.serialNumber);

            // Splits the signed change into the procedure's up/down/sum fields. Example: integral
            // 30 gives UpMoney 30, DownMoney 0, SumMoney 30. Integral −20 gives UpMoney 0,
            // DownMoney 20, SumMoney −20. Zero sends all zeros. For int.MinValue, Math.Abs throws
            // OverflowException.
            int intgral = model.integral;
            int downIntegral = 0; //扣减积分总数
            int total = intgral;
            if (model.integral < 0)
            {
                intgral = 0;
                downIntegral = Math.Abs(model.integral);
                total = -downIntegral;
            }

            // "00001" is the fixed operator/checker id that every procedure call in this class
            // sends.
            db.AddInParam("Checke", "00001");
            db.AddInParam("BillCode", syncBillcode);
            db.AddInParam("BillDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("Employee", "商城");
            db.AddInParam("CardNo", model.cardNo);
            db.AddInParam("UpMoney", intgral.ToString());
            db.AddInParam("DownMoney", downIntegral);
            db.AddInParam("SumMoney", total);
            db.AddInParam("Reason", model.remark);
            db.AddInParam("isSend", "0");//0不过账，1过账
            db.AddInParam("ntype", 2);//1调整储值金额，2调整积分
            // The procedure reports success or a specific failure through its integer return
            // value, read just after execution.
            db.AddReturnParam();

            //1：调整储值金额，2：调整积分
            db.ExecProc("Gp_DealAdjust");

            var result = db.GetReturnValue<int>();
            // Known negative codes become exceptions whose text is the check that failed. The
            // later `<= 0` test catches every other non-positive code, so the method either throws
            // or returns true.
            switch (result)
            {
                case -5://开账前不能过账
                    throw new Exception("开账前不能过账");
                case -4://判断单据编号是否为空
                    throw new Exception("判断单据编号是否为空");
                case -3://录单日期不能小于开帐日期
                    throw new Exception("录单日期不能小于开帐日期");
                case -2://判断编号是否重复
                    throw new Exception("判断编号是否重复");
                case -6://判断是否存在该会员卡号
                    throw new Exception("判断是否存在该会员卡号");
            }

            if (result <= 0)
                throw new Exception("对ERP会员积分进行调整出现未知错误");

            return result > 0;  //1表示成功，负值错误
        }

        public override int AddCard(IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamMemberAddCard data)
        {
            // Resolves the four defaults (partner, employee, department, branch) from the shop's
            // sync config. Any missing one aborts before a card type is looked up or a customer is
            // created.
            var iCfg = SyncFactory.GetConfig(shopId.ToString());
            var btypeInfo = iCfg.GetBtypeInfoByBrec(db, raldalinConfig.Brec);  //创建会员时默认的往来单位
            var employeeInfo = iCfg.GetEmployeeInfoByErec(db,raldalinConfig.Erec); //创建会员时默认的经手人
            var dtypeInfo = iCfg.GetDtypeInfoByDrec(db, raldalinConfig.Drec); //创建会员时默认的部门
            var stypeInfo = iCfg.GetStypeInfoBySrec(db, raldalinConfig.Srec);  //创建会员时默认的分支节点

            if (btypeInfo == null)
                throw new Exception("默认往来单位不存在");

            if (employeeInfo == null)
                throw new Exception("默认经手人不存在");

            if (dtypeInfo == null)
                throw new Exception("默认部门不存在");

            if (stypeInfo == null)
                throw new Exception("默认分支结构不存在");

            // With no cardLevel, the lowest card type id is used. A result of 0 is treated as "no
            // such type".
            var vipCardTypeId = GetVipCardTypeIdByTypeName(db, data.cardLevel);
            if (vipCardTypeId == 0)
                throw new Exception("会员卡类型不存在");

            BtypeInfo createBtypeInfo = null;
            // An ERP customer is bound only when a user number or name is given. An existing
            // mapping is looked up by number, or by name when the number is blank. Creating a new
            // customer needs both. When neither is given, the card falls back to the default
            // partner at BTypeID.
            if (!string.IsNullOrWhiteSpace(data.userNo) || !string.IsNullOrWhiteSpace(data.userName))
            {
                createBtypeInfo = this.GetBtypeInfoByEcShopNoOrName(db, shopId, data.userNo, data.userName);
                if (createBtypeInfo == null)
                {
                    if (string.IsNullOrWhiteSpace(data.userNo) || string.IsNullOrWhiteSpace(data.userName))
                        throw new Exception("准备创建的客户编号/名称不能为空");

                    // Carries the shop-side user id, number, name and phone into the customer
                    // sync.
                    var customerRelation = new RaldalinCustomerRelations()
                    {
                        shopID = raldalinConfig.shopID,
                        EcShopStoreID = data.userId,
                        EcShopStoreNo = data.userNo,
                        EcShopStoreName = data.userName,
                        ErpBtypeTel = data.userTel,
                    };
                    createBtypeInfo = SyncFactory.GetCustomer(raldalinConfig.shopID.ToString()).AddBtypeInfo(db, raldalinConfig, customerRelation);
                    if (createBtypeInfo == null)
                        throw new Exception("创建ERP客户失败");
                }
            }

            // Argument list for QP_nInsertVipCardSign. VipCardId −1 with Action "Add" asks for a
            // new card. Starting balance, starting points, stored balance and wash counts are all
            // zero.
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("Action", "Add");
            db.AddInParam("VipCardId", "-1");
            db.AddInParam("VipCardCode", data.cardNo);
            db.AddInParam("Bname", data.cardUserName);
            // The pinyin code is derived from the cardholder name for the ERP's quick search
            // field.
            db.AddInParam("pycode", StringHelper.ResolvePinYin(data.cardUserName));
            db.AddInParam("CreateDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // Validity runs from today to the same day next year, both as yyyy-MM-dd text.
            db.AddInParam("EndDate", DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"));
            db.AddInParam("EtypeId", employeeInfo.EtypeID);//--经手人
            db.AddInParam("Cardset", vipCardTypeId);//--会员卡类型
            db.AddInParam("Bsex", 1);//--性别
            db.AddInParam("Bbirthday", "");
            db.AddInParam("Btel", "");
            db.AddInParam("Baddr", "");
            db.AddInParam("Bpostcode", "");
            db.AddInParam("Btrade", "");
            db.AddInParam("BIDcard", "");//--身份证号
            db.AddInParam("VipStatus", 0);//--会员状态
            db.AddInParam("Comment", "");
            db.AddInParam("BeginMoney", 0);
            db.AddInParam("BeginCent", 0);
            db.AddInParam("IsCz", 1);
            db.AddInParam("qccz", 0);
            db.AddInParam("RATypeID", null);//--会员等级id
            // Prefers the customer matched or created above, otherwise the configured default
            // partner.
            db.AddInParam("BTypeID", createBtypeInfo?.BtypeID ?? btypeInfo.BtypeID);
            db.AddInParam("CarType", 0);
            db.AddInParam("CarWashPrice", 0);
            db.AddInParam("IsWashTimes", "0");//--是否计次入帐0不计次，1计次
            db.AddInParam("CanWashTimes00", 0);
            db.AddInParam("CanWashTimes", 0);
            db.AddInParam("CzyeMoney", 0);
            db.AddInParam("jkStypeId", stypeInfo.StypeID);//--积卡门店StypeID
            db.AddInParam("IsApplyAllStype", 1);//--全场可用
            db.AddInParam("IsApplyAllPOS", 1);//--全POS可用
            db.AddInParam("cardpassword", "");
            db.AddReturnParam();
            db.ExecProc("QP_nInsertVipCardSign");

            var result = db.GetReturnValue<int>();
            // Return 1 is treated as an authorisation failure, not success, and every value below
            // 1 also throws. AddCard therefore returns 2 or more, or throws.
            switch (result)
            {
                case 1:
                    throw new Exception("操作员id为空或授权失败");
                case -1:
                    throw new Exception("该卡号的Vip卡已存在");
                case -2:
                    throw new Exception("录入数据失败");
                case -3:
                    throw new Exception("储值不能为负");
                case -4:
                    throw new Exception("最终积分不能为负数");
            }

            if (result < 1)
                throw new Exception("在ERP中新增会员卡出现未知错误");

            return result;
        }

        public override bool AddBalance(IDataBase db, int shopId, RaldalinConfig raldalinConfig, PayListItemResult data)
        {
            try
            {
                // Everything from card creation to auditing shares this transaction. A failure in
                // any step rolls back all of them, including a card created inside
                // Gp_InsertBillIndex.
                db.BeginTransaction();

                // Inserts the draft top-up bill and returns its BillNumberId. The following steps
                // attach the payment line, update draft figures, record the bill code and run the
                // audit check against that id.
                var billNumberId = this.Gp_InsertBillIndex(db, shopId, raldalinConfig, data);
                this.Gp_InsertMultAtype(db, billNumberId, data);
                // The effect flag depends on isPass: 1 gives "-", and every other value gives "+".
                this.GP_Deal_DraftQTY(db, billNumberId, data.isPass);
                // The bill date and bill code are derived the same way as in Gp_InsertBillIndex
                // (createTime or now, and the bill number from payNo), so the seed record matches
                // the inserted bill.
                this.GP_SaveBillCode_Seed(db, billNumberId, data.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"), this.GetBillNoBySerialNumber(shopId, data.payNo));
                this.GP_BillAudtingCheckReason(db, billNumberId);
                // Auditing runs for any positive isPass. Its Ret value is not read here, so only
                // an exception from it causes a rollback.
                if (data.isPass > 0)
                    this.Gp_NewAuditing(db, billNumberId);

                db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Failures are rolled back, logged with their message and stack trace, and
                // reported as false instead of rethrown.
                db.RollbackTransaction();

                var caption = "=在Erp中为会员储值失败=";
                var log = LogHelper.GetLogger();
                log.Caption = caption;
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(ex);

                return false;
            }
            finally
            {
                // Runs after either commit or rollback, so the transaction object is released on
                // both paths.
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// 通过卡号从ERP中获取会员卡id,储值余额,btypeid
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public override DataRow GetErpVipCardIdByNo(IDataBase db, string cardNo)
        {
            // Looks the card up by code and returns only its id, stored balance and partner id.
            // Callers treat a null row as an unknown card.
            var sql = @"select top 1 VipCardID,cZyeMoney,BTypeID from nVipCardSign where VipCardCode=@VipCardCode;";
            db.AddInParam("VipCardCode", cardNo);
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// 获取会员积分明细
        /// </summary> 
        /// <param name="db"></param>
        /// <param name="query">唯一会员编号</param>
        /// <returns></returns>
        public override ApiPageResult<IntegralDetailResult> GetIntegralDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {
            // nType=2 selects point adjustments, the same type ChangeIntegral sends as ntype 2 to
            // Gp_DealAdjust. SumCost carries the signed point change.
            var sql = @"SELECT 
                                   A.BillNumberId,
			                       A.BillDate as billDate,
			                       A.BillCode as billCode,
			                       '积分调整单' AS billType,
			                       A.SumCost as integral,
			                       A.Reason  as remark
		                    FROM nVipAdjust A
		                    inner join nVipCardSign b on a.VipNo=b.VipCardID
                            where A.nType=2 and b.VipCardCode=@VipCardCode";

            db.AddInParam("VipCardCode", query.cardNo);

            // The query is wrapped as derived table y, keyed on BillNumberId, and paged newest
            // bill id first using query.pageIndex and pageSize.
            db.AddSelect("(" + sql + ")y", "y.BillNumberId");
            db.SortColumnNames = "y.BillNumberId desc";
            db.PageSize = query.pageSize;

            int totalCount, pageCount;
            var list = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            return new ApiPageResult<IntegralDetailResult>
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize,
                pageCount = pageCount,
                total = totalCount,
                list = list.ToEntitiyList<IntegralDetailResult>()
            };
        }
        /// <summary>
        /// 会员储值明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override ApiPageResult<BalanceDetailResult> GetBalanceDetailByCardNos(IDataBase db, ParamMemberPageQuery query)
        {

            // Unlike the balance and points getters, an unknown card throws here instead of
            // yielding an empty result.
            var vipRecord = this.GetErpVipCardIdByNo(db, query.cardNo);
            if (vipRecord == null)
                throw new Exception("编号为【" + query.cardNo + "】的会员卡信息不存在");

            var vipId = vipRecord["VipCardID"].ToInt64IfNull(0);

            // Unions top-up bills (BILLTYPE) with collection bills (ABillType) that the card paid
            // through gatheringBill. Top-ups report TotalInMoney as balance, and collections
            // report the gatheringBill total. Bills split over several accounts show atypeid
            // '-99999'. Red-word and year-end bills are excluded, while drafts stay in, flagged by
            // isDraft. TOP 100 PERCENT is what SQL Server requires for ORDER BY inside a derived
            // table, and the paging below re-sorts by billnumberid.
            var sql = $@"select top 100 percent b.billnumberid,
			                    b.billtype as billTypeOrigin,
			                    isnull(b.checkTime, b.BillDate) as billDate,
			                    b.vipcardcode,
			                    b.bname,
			                    b.billname as billtype,
		                        b.BillCode as billCode,
			                    b.RATypeID,
			                    b.btypeid,
			                    b.ETypeId,
			                    b.ssje,
			                    b.yhje,
			                    b.czje,
			                    b.czcs,
			                    b.xfje as balance,
			                    b.xfcs,
			                    b.stypeid,
			                    b.atypeid, 
			                    b.Comment as remark,
                                b.draft as isDraft
		                    from(
                            SELECT A.billnumberid,
			                            A.billtype,
			                            A.BillDate,
			                            A.checkTime,
			                            n.vipcardcode,
			                            n.bname,
			                            '会员储值充值单' AS billname,
			                            A.BillCode,
			                            c.RATypeID,
			                            a.btypeid,
			                            A.ETypeId,
			                            a.TotalInMoney as ssje,
			                            a.PreferenceMoney as yhje,
			                            a.TotalMoney as czje,
			                            null as czcs,
			                            a.totalinmoney AS xfje,
			                            null as xfcs,
			                            A.stypeid,
			                            CASE
							                            WHEN a.IfMulAccount = 1 THEN '-99999'
							                            ELSE ISNULL(at.nTypeId,'')
						                            END AS atypeid,
	                                        A.Comment,
	                                        A.draft
		                            FROM	BillIndex A  
		                            left join ac_items at on a.atypeid=at.nid
		                            INNER JOIN nvipcardsign n ON a.vipcardid=n.vipcardid
		                            LEFT JOIN billindex_carrepair c on a.billnumberid=c.billnumberid
		                            WHERE	A.BillType={BILLTYPE}	
			                            -- AND A.IfCheck = 't'
			                            AND A.RedWord = 0
			                            AND A.IfYearBill = 0
			                            AND n.vipcardid=@vipcardid AND (n.iscz='1' or n.iscz='0') 
                                union all
                                SELECT A.billnumberid,
				                                A.billtype,
				                                A.BillDate,
				                                A.checkTime,
				                                n.vipcardcode,
				                                n.bname,
                                                    '收款单' AS billname,
				                                A.BillCode,
				                                c.RATypeID,
				                                a.btypeid,
				                                A.ETypeId,
				                                null as ssje,
				                                null as yhje,
				                                null as czje,
				                                null as czcs,
				                                ISNULL(g.Total,0) AS xfje,
				                                null as xfcs,
				                                A.stypeid,
				                                CASE
								                            WHEN a.IfMulAccount = 1 THEN '-99999'
								                            ELSE ISNULL(at.nTypeId,'')
							                            END AS atypeid,
	                                                A.Comment,
	                                                A.draft
		                                FROM	BillIndex A  
		                                left join ac_items at on a.atypeid=at.nid
				                                LEFT JOIN billindex_carrepair c on a.billnumberid=c.billnumberid
		                                        INNER JOIN gatheringBill g on a.BillNumberId=g.billnumberid
		                                        INNER JOIN nvipcardsign n ON n.vipcardid=g.vipcardid
		                                        where a.billtype={ABillType}			
				                                -- AND A.IfCheck = 't'
				                                AND A.RedWord = 0
				                                AND A.IfYearBill = 0
				                                AND n.vipcardid=@vipcardid
				                                )as b 
		                                order by  b.BillDate DESC";

            // The numeric card id found above filters both halves of the union through @vipcardid.
            db.AddInParam("vipcardid", vipId);

            db.AddSelect("(" + sql + ")y", "y.billnumberid");
            db.SortColumnNames = "y.billnumberid desc";
            db.PageSize = query.pageSize;

            int totalCount, pageCount;
            var list = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            return new ApiPageResult<BalanceDetailResult>
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize,
                pageCount = pageCount,
                total = totalCount,
                list = list.ToEntitiyList<BalanceDetailResult>()
            };
        }

        /// <summary>
        /// Returns the card row, creating the card first when it is missing. The created card uses
        /// userName as cardholder name and leaves cardLevel unset, so AddCard picks the lowest card
        /// type id. The row is read again afterwards so callers get the ERP's stored id, balance
        /// and partner.
        /// </summary>
        protected DataRow CheckVipCardExist(IDataBase db, int shopId, RaldalinConfig raldalinConfig, string cardNo, int userId, string userNo, string userName)
        {
            var record = GetErpVipCardIdByNo(db, cardNo);
            if (record == null)
            {
                //自动创建ERP会员卡
                var data = new ParamMemberAddCard()
                {
                    cardNo = cardNo,
                    cardUserName = userName,
                    userId = userId,
                    userNo = userNo,
                    userName = userName
                };
                var newCardId = this.AddCard(db, shopId, raldalinConfig, data);

                // AddCard throws instead of returning below 2, so the re-read below is where a
                // failed creation would still surface.
                if (newCardId < 1)
                    throw new Exception("创建会员卡信息失败");

                record = GetErpVipCardIdByNo(db, cardNo);
                if (record == null)
                    throw new Exception("获取创建的会员卡信息失败");
            }

            return record;
        }
        #endregion

        #region 请求页面数据
        /// <summary>
        /// 获取已上传的会员列表
        /// </summary>        
        public override PageResult<List<MemberRelation>> GetUploadedList(IDataBase db, MemberListPageQuery query)
        {
            // Lists only cards whose relation for this shop has SyncState 1. The inner joins also
            // drop cards without a matching card record or partner.
            if (query == null) throw new ArgumentNullException("query");

            var sql = @"select 
                                a.ErpVipCardId,
                                a.ErpVipCardNo, 
                                b.Bname as ErpVipName,
                                c.UserCode as ErpBtypeNo,
                                c.FullName as ErpBtypeName,
                                c.Bid as ErpBId
                            from RaldalinVipCardRelations a
                            inner join nVipCardSign b on a.ErpVipCardId=b.VipCardID
                            inner join btype c on b.BTypeID=c.typeId
                            where a.ShopId=@ShopId and a.SyncState=1 ";

            db.AddInParam("ShopId", query.shopId);
            if (!string.IsNullOrWhiteSpace(query.ErpVipCardNo))
            {
                // Each optional filter is a contains-match: the value is wrapped in % on both
                // sides and passed as a parameter.
                db.AddInParam("ErpVipCardNo", "%" + query.ErpVipCardNo + "%");
                sql += " and a.ErpVipCardNo like @ErpVipCardNo ";
            }
            if (!string.IsNullOrWhiteSpace(query.ErpBtypeNo))
            {
                db.AddInParam("ErpBtypeNo", "%" + query.ErpBtypeNo + "%");
                sql += " and c.UserCode like @ErpBtypeNo ";
            }
            if (!string.IsNullOrWhiteSpace(query.ErpBtypeName))
            {
                db.AddInParam("ErpBtypeName", "%" + query.ErpBtypeName + "%");
                sql += " and c.FullName like @ErpBtypeName ";
            }

            int totalCount = 0, pageCount = 0;

            db.PageSize = query.pageSize;
            // Paged over the wrapped query keyed on ErpVipCardId.
            db.AddSelect("(" + sql + ")y", "y.ErpVipCardId");

            var data = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            PageResult<List<MemberRelation>> result = new PageResult<List<MemberRelation>>();
            result.data = data.ToEntitiyList<MemberRelation>();
            result.rowCount = totalCount;
            result.pageCount = pageCount;
            result.pageSize = query.pageSize;

            return result;
        }

        /// <summary>
        /// 获取未上传的会员列表
        /// </summary>        
        public override PageResult<List<MemberRelation>> GetNotUploadList(IDataBase db, MemberListPageQuery query)
        {
            // Starts from every non-deleted ERP card. The left joins keep cards that have no
            // partner or no relation row for this shop.
            if (query == null) throw new ArgumentNullException("query");

            var sql = @"select 
                                a.VipCardID as ErpVipCardId,
                                a.VipCardCode as ErpVipCardNo, 
                                a.Bname as ErpVipName,
                                b.UserCode as ErpBtypeNo,
                                b.FullName as ErpBtypeName,
                                b.Bid as ErpBId,
                                c.SyncState,
                                c.SyncCount,
                                c.SyncMsg,
                                c.Id
                            from nVipCardSign a
                            left join btype b on a.BTypeID=b.typeId
                            left join RaldalinVipCardRelations c on a.VipCardID=c.ErpVipCardId and c.ShopId=@ShopId
                            where a.deleted=0 ";

            db.AddInParam("ShopId", query.shopId);
            // SelectType 2 shows only cards whose relation is in SyncState 2. Any other value
            // shows every card without a SyncState 1 relation for the shop, which includes cards
            // never related at all.
            switch (query.SelectType)
            {
                case 2:
                    sql += " and c.Id is not null and c.SyncState=2 ";
                    break;
                default:
                    sql += " and not exists(select * from RaldalinVipCardRelations where ShopId=@ShopId and ErpVipCardId=a.VipCardID and SyncState=1) ";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(query.ErpVipCardNo))
            {
                db.AddInParam("ErpVipCardNo", "%" + query.ErpVipCardNo + "%");
                sql += " and a.VipCardCode like @ErpVipCardNo ";
            }
            if (!string.IsNullOrWhiteSpace(query.ErpBtypeNo))
            {
                db.AddInParam("ErpBtypeNo", "%" + query.ErpBtypeNo + "%");
                sql += " and b.UserCode like @ErpBtypeNo ";
            }
            if (!string.IsNullOrWhiteSpace(query.ErpBtypeName))
            {
                db.AddInParam("ErpBtypeName", "%" + query.ErpBtypeName + "%");
                sql += " and b.FullName like @ErpBtypeName ";
            }

            int totalCount = 0, pageCount = 0;

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.ErpVipCardId");

            var data = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            PageResult<List<MemberRelation>> result = new PageResult<List<MemberRelation>>();
            result.data = data.ToEntitiyList<MemberRelation>();
            result.rowCount = totalCount;
            result.pageCount = pageCount;
            result.pageSize = query.pageSize;

            return result;
        }

        /// <summary>
        /// 获取未同步的列表
        /// </summary>                
        public override PageResult<List<RaldalinVipCardRelation>> GetNotSyncList(IDataBase db, BasePageRequest query)
        {
            if (query == null) throw new ArgumentNullException("query");

            // Stricter than GetNotUploadList: any relation row for the shop excludes the card,
            // whatever its state. The left-joined relation columns (Id, SyncCount) are therefore
            // always null in these rows.
            var sql = this.getNotSyncListSQL() + " and not exists(select Id from RaldalinVipCardRelations where ShopId=@ShopId and ErpVipCardId=a.VipCardID)";

            db.AddInParam("ShopId", query.shopId);

            int totalCount = 0, pageCount = 0;

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.ErpVipCardId");

            var data = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            PageResult<List<RaldalinVipCardRelation>> result = new PageResult<List<RaldalinVipCardRelation>>();
            result.data = data.ToEntitiyList<RaldalinVipCardRelation>();
            result.rowCount = totalCount;
            result.pageCount = pageCount;
            result.pageSize = query.pageSize;

            return result;
        }

        /// <summary>
        /// 获取未同步的关系
        /// </summary> 
        public override RaldalinVipCardRelation GetNotSyncRelation(IDataBase db, int shopId, MemberQuery query)
        {
            if (query == null) throw new ArgumentNullException("query");

            db.AddInParam("ShopId", shopId);

            string sql = null;
            // The relation id takes precedence over the card id. Neither filter limits SyncState,
            // so a relation in any state can be returned.
            if (query.RaldalinVipCardRelationsId != null)
            {
                sql = this.getNotSyncListSQL() + " and c.Id is not null and c.Id=@Id ";
                db.AddInParam("Id", query.RaldalinVipCardRelationsId.Value);
            }
            else if (query.ErpVipCardId != null)
            {
                sql = this.getNotSyncListSQL() + " and a.VipCardID=@ErpVipCardId";
                db.AddInParam("ErpVipCardId", query.ErpVipCardId.Value);
            }
            else
            {
                throw new Exception("参数不能为空");
            }

            return db.GetDataTable(sql).ToEntity<RaldalinVipCardRelation>();
        }
        #endregion

        #region 工具类方法
        private DataRow _getMemberInfo(IDataBase db, string cardCode)
        {
            // Beyond the stored balance, three figures are computed: draftMoney sums draft
            // collection lines paid with account VipCardAType; cZyeDraftMoney sums draft top-up
            // bills of type BILLTYPE; jfyemoney is starting points plus total points. Each is
            // wrapped in ISNULL/arithmetic so an empty sum reads as 0.
            string sql = $@"select VipcardId,VipCardCode,BName,cZyeMoney,
                                isnull((select 
                                    sum(a.total) 
                                    from dbo.gatheringBill a 
                                    inner join dbo.billindex b on a.BillNumberId=b.BillNumberId and a.atypeid={VipCardAType}
                                    where  b.draft=1 and  a.vipcardid=vip.VipcardId and b.Billtype={ABillType}),0) 
                                as draftMoney,
                                isnull((select sum(totalmoney) from billindex where billtype={BILLTYPE} and draft=1 and VipCardID=vip.VipcardId),0) as cZyeDraftMoney,
                                ISNULL(vip.BeginCent,0)+ISNULL(vip.totalCent,0) AS jfyemoney
                                from nVipCardSign vip 
                                where vipcardcode=@vipcardcode";
            db.AddInParam("vipcardcode", cardCode);

            return db.GetDataRow(sql);
        }

        private string getNotSyncListSQL()
        {
            // Shared base query for the not-synced views. It selects @ShopId as a column so each
            // row carries the shop id, reuses the ERP card code as the shop card number, defaults
            // a missing discount rate to 1, and reaches the shop customer through Btype.Bid.
            // Callers must add the ShopId parameter and append conditions starting with " and",
            // since the text ends in a WHERE clause.
            return @"select 
                                c.Id,
                                @ShopId as ShopId,
                                a.VipCardID as ErpVipCardId,
                                a.VipCardCode as ErpVipCardNo, 
                                a.VipCardCode as EcShopVipCardNo, 
                                b.VipCardTypeID as EcShopLevelNo, 
                                b.TypeName as EcShopLevelName, 
                                ISNULL(b.CardTypeDiscount, 1) as EcShopDiscountRate, 
                                e.EcShopStoreID as EcShopCustomerId, 
                                e.EcShopStoreName as EcShopCustomerName, 
                                b.Comment as EcShopRemark,
                                c.SyncCount
                            from nVipCardSign a
                            left join nVipCardSet b on b.VipCardTypeID=a.VipCardTypeID
                            left join RaldalinVipCardRelations c on a.VipCardID=c.ErpVipCardId and c.ShopId=@ShopId
                            left join Btype d on d.typeId=a.BTypeID
                            left join RaldalinCustomerRelations e on d.Bid=e.ErpBTypeID and e.ShopId=@ShopId
                            where a.deleted=0 ";
        }


        private long Gp_InsertBillIndex(IDataBase db, int shopId, RaldalinConfig raldalinConfig, PayListItemResult data)
        {
            // The card is ensured inside the caller's transaction. Its stored balance becomes
            // vipczmoney (balance before this top-up), and its own partner id goes to DEALBTYPEID
            // while BtypeId takes the configured default.
            var card = this.CheckVipCardExist(db, shopId, raldalinConfig, data.cardNo, data.userID.ToInt(), data.userCode, data.userName);
            var vipId = card["VipCardID"].ToInt64IfNull(-1);
            var balanceMoney = card["cZyeMoney"].ToDecimalIfNull(decimal.Zero);
            var btypeId = card["BTypeID"].ToString();

            var iCfg = SyncFactory.GetConfig(shopId.ToString());
            var btypeInfo = iCfg.GetBtypeInfoByBrec(db, raldalinConfig.Brec);  //创建会员时默认的往来单位
            var employeeInfo = iCfg.GetEmployeeInfoByErec(db, raldalinConfig.Erec); //创建会员时默认的经手人
            var dtypeInfo = iCfg.GetDtypeInfoByDrec(db, raldalinConfig.Drec); //创建会员时默认的部门
            var stypeInfo = iCfg.GetStypeInfoBySrec(db, raldalinConfig.Srec);  //创建会员时默认的分支节点

            if (btypeInfo == null)
                throw new Exception("默认往来单位不存在");

            if (employeeInfo == null)
                throw new Exception("默认经手人不存在");

            if (dtypeInfo == null)
                throw new Exception("默认部门不存在");

            if (stypeInfo == null)
                throw new Exception("默认分支结构不存在");

            // The bill is inserted as a draft (Draft 1, IfCheck "f") with TotalMoney and
            // TotalInMoney both equal to the paid amount and no discount. Posting happens only
            // through the later audit step.
            db.AddInParam("BillDate", data.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", this.GetBillNoBySerialNumber(shopId, data.payNo));
            db.AddInParam("BillType", BILLTYPE);
            db.AddInParam("Comment", data.userName + "," + data.payName + "," + data.payMent);
            db.AddInParam("ATypeID", "1");
            db.AddInParam("PTypeID", "");
            db.AddInParam("BtypeId", btypeInfo.BtypeID);
            db.AddInParam("ETypeID", employeeInfo.EtypeID);
            db.AddInParam("KTypeID", "");
            db.AddInParam("KTypeID2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("CheckE", "00001");
            db.AddInParam("TotalMoney", data.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("TotalQty", 0);
            db.AddInParam("TotalInMoney", data.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("Tax", 0);
            db.AddInParam("szPeriod", 1);
            db.AddInParam("Explain", data.remark);
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", 0);
            db.AddInParam("OrderID", 0);
            db.AddInParam("DtypeId", dtypeInfo.DtypeID);
            db.AddInParam("VipCardID", vipId);
            db.AddInParam("JieJianBillNumberID", -1);
            db.AddInParam("JieJianID", -1);
            db.AddInParam("BaoXiuBillNumberID", -1);
            db.AddInParam("BaoXiuID", -1);
            db.AddInParam("STypeID", stypeInfo.StypeID);
            // The completion date is one year after the bill date, with now used when createTime
            // is empty.
            db.AddInParam("completedate", data.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).AddYears(1));
            db.AddInParam("billstate", 1);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", balanceMoney);
            db.AddInParam("otherinouttype", -1);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", null);
            db.AddInParam("freightperson", null);
            db.AddInParam("freighttel", null);
            db.AddInParam("DEALBTYPEID", btypeId);
            db.AddInParam("cid", 1);
            db.AddInParam("rate", 1);
            db.AddInParam("ntotalmoney", data.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("ntotalinmoney", data.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("npreferencemoney", 0);
            db.AddInParam("nvipczmoney", balanceMoney);
            db.AddInParam("atypeid1", "0000100001");
            db.AddInParam("billproperty", -1);
            db.AddInParam("ncompletetotal", 0);
            db.AddInParam("isini", 0);
            db.AddInParam("ATID", 0);
            db.AddInParam("completetotal", 0);
            db.AddInParam("IfCargo", 0);
            db.AddInParam("IfInvoice", 0);
            db.AddInParam("invoicemoney", 0);
            db.AddInParam("ninvoicemoney", 0);
            db.AddInParam("importtype", 0);
            db.AddInParam("AssetBusinessTypeId", 0);
            db.AddInParam("promoruleid", 0);
            db.AddInParam("beforepromobillnumberid", 0);
            db.AddReturnParam();

            db.ExecProc("Gp_InsertBillIndex");

            var result = db.GetReturnValue<int>();
            // Each listed negative code throws with the matching message, and any other negative
            // value throws a generic error. Every non-negative value, including 0, is returned as
            // the BillNumberId that all later top-up steps use.
            switch (result)
            {
                case -1:
                    throw new Exception("版本号为空或试用版已录入超过200条单据");
                case -2:
                    throw new Exception("录单日期小于本期开始日期");
                case -3:
                    throw new Exception("检查程序版本错误");
                case -4:
                    throw new Exception("录单日期必须与当前日期一致");
                case -5:
                    throw new Exception("更新单据发生错误");
                case -8:
                    throw new Exception("开单时间大于开账期初时间");
                default:
                    if (result < 0)
                        throw new Exception("存储过程未知错误");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Adds one payment line on account 1 for the full amount. vipcardid is null because this
        /// line is the money paid in, not a card payment. A negative return throws.
        /// </summary>
        private void Gp_InsertMultAtype(IDataBase db, long billNumberID, PayListItemResult data)
        {
            db.AddInParam("BillNumberID", billNumberID);
            db.AddInParam("atypeid", 1);
            db.AddInParam("comment", null);
            db.AddInParam("Total", data.money);
            db.AddInParam("NTotalMoney", data.money);
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", BILLTYPE);
            db.AddInParam("yhType", 0);
            db.AddInParam("CouponCode", "");
            db.AddInParam("viptotal", 0);
            db.AddReturnParam();

            db.ExecProc("Gp_InsertMultAtype");

            var result = db.GetReturnValue<int>();
            if (result < 0)
                throw new Exception("写入数据失败");
        }

        /// <summary>
        /// Applies the bill's draft effect according to the flag chosen below.
        /// </summary>
        private void GP_Deal_DraftQTY(IDataBase db, long billNumberID, int isPass)
        {
            //billNumberID, BillType, EffectFlag
            db.AddInParam("BillNumberID", billNumberID);
            db.AddInParam("BillType", BILLTYPE);
            // Example: isPass 1 sends "-". Values 0 and 2 both send "+", although AddBalance still
            // audits when isPass is 2.
            db.AddInParam("EffectFlag", isPass == 1 ? "-" : "+");//isPass==1表示已审核

            db.ExecProc("GP_Deal_DraftQTY");
        }

        /// <summary>
        /// Records the bill code against the new bill's id, date and type, with the same code that
        /// was inserted on the bill.
        /// </summary>
        private void GP_SaveBillCode_Seed(IDataBase db, long billNumberID, string billDate, string billCode)
        {
            //intBillNumberID,dBillDate,intBillType,strBillCode
            db.AddInParam("intBillNumberID", billNumberID);
            db.AddInParam("dBillDate", billDate);
            db.AddInParam("intBillType", BILLTYPE);
            db.AddInParam("strBillCode", billCode);

            db.ExecProc("GP_SaveBillCode_Seed");
        }

        private void GP_BillAudtingCheckReason(IDataBase db, long billNumberID)
        {
            //billnumberid,operatorid,billindextype,showReasonMx
            db.AddInParam("billnumberid", billNumberID);
            // Runs the audit reason check as the fixed operator, with bill index type 2 and reason
            // details requested.
            db.AddInParam("operatorid", "00001");
            db.AddInParam("billindextype", 2);
            db.AddInParam("showReasonMx", "1");

            db.ExecProc("GP_BillAudtingCheckReason");
        }

        private int Gp_NewAuditing(IDataBase db, long BillNumberId)
        {
            //@nBillID
            //@szCheckMan
            //@szPID
            //@chvOpID
            //@KTypeID
            //@billtype
            //@voucherMsg
            //@Ret
            //@VipCentInfo
            //@AssetMsg
            //@VipCardCode
            //@CommissionConfirm
            //@strReturnBillCode
            db.AddInParam("nBillID", BillNumberId);
            // The procedure's output slots are all registered at 1000 characters. Only Ret is
            // returned; the other outputs are read into locals and not passed on.
            db.AddInParam("szCheckMan", "00001");
            db.AddOutParam("szPID", DbType.String, 1000);
            db.AddInParam("chvOpID", "00001");
            db.AddOutParam("KTypeID", DbType.String, 1000);
            db.AddInParam("billtype", BILLTYPE);
            db.AddOutParam("voucherMsg", DbType.String, 1000);
            db.AddOutParam("Ret", DbType.Int32, 1000);
            db.AddOutParam("VipCentInfo", DbType.String, 1000);
            db.AddOutParam("AssetMsg", DbType.String, 1000);
            db.AddOutParam("VipCardCode", DbType.String, 1000);
            db.AddInParam("CommissionConfirm", 0);
            db.AddOutParam("strReturnBillCode", DbType.String, 1000);
            db.AddReturnParam();


            db.ExecProc("Gp_NewAuditing");

            string szPID = db.GetOutParamValue<string>("szPID");
            string KTypeID = db.GetOutParamValue<string>("KTypeID");
            string voucherMsg = db.GetOutParamValue<string>("voucherMsg");
            string VipCentInfo = db.GetOutParamValue<string>("VipCentInfo");
            string AssetMsg = db.GetOutParamValue<string>("AssetMsg");
            string VipCardCode = db.GetOutParamValue<string>("VipCardCode");
            string strReturnBillCode = db.GetOutParamValue<string>("strReturnBillCode");

            int result = db.GetOutParamValue<int>("Ret");

            // ClearParam is called explicitly only in this method of the class, after the outputs
            // are read, so nothing of this call is left on db.
            db.ClearParam();

            return result;
        }

        private int GetVipCardTypeIdByTypeName(IDataBase db, string typeName)
        {
            //未传入名称时，取会员卡类型的第一张
            var sql = @"select top 1 VipCardTypeID from nVipCardSet where 1=1";
            // With a name, any row matching that exact TypeName is taken (TOP 1 without ORDER BY).
            // Without one, the lowest VipCardTypeID is taken. AddCard treats a result of 0 as no
            // matching type.
            if (!string.IsNullOrWhiteSpace(typeName))
            {
                sql += " and TypeName=@typeName";
                db.AddInParam("TypeName", typeName);
            }
            else
            {
                sql += " order by VipCardTypeID";
            }

            return db.GetInt32(sql);
        }

        private BtypeInfo GetBtypeInfoByEcShopNoOrName(IDataBase db, int shopId, string ecShopStoreNo, string ecShopStoreName)
        {
            BtypeInfo btypeInfo = null;
            // The column aliases map partner columns onto BtypeInfo fields. The join keeps only
            // partners mapped to a shop customer for this shop.
            var sql = @"select 
                                b.typeid as btypeid,
                                b.denominatedid as btypeid2,
                                b.usercode as busercode,
                                b.fullname as bfullname,
                                b.soncount,
                                b.parid,
                                b.bid as Brec 
                            from btype b
                            inner join RaldalinCustomerRelations qc on b.bid=qc.ErpBtypeID 
                            where qc.ShopId=@ShopID";

            db.AddInParam("ShopId", shopId);

            // The number takes precedence over the name, and the name is used only when the number
            // is blank.
            if (!string.IsNullOrWhiteSpace(ecShopStoreNo))
            {
                sql += " and qc.EcShopStoreNo=@EcShopStoreNo ";
                db.AddInParam("EcShopStoreNo", ecShopStoreNo);
            }
            else if (!string.IsNullOrWhiteSpace(ecShopStoreName))
            {
                sql += " and qc.EcShopStoreName=@EcShopStoreName ";
                db.AddInParam("EcShopStoreName", ecShopStoreName);
            }
            else
            {
                // With both number and name blank, no query runs and null is returned.
                return btypeInfo;
            }

            return db.GetEntity<BtypeInfo>(sql);
        }
        #endregion
    }
}
