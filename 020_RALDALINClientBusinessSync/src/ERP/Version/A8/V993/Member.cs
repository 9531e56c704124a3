/*
 * Reads and pages the ERP's VIP card records for member synchronisation with a web shop,
 * overriding the previous version's member operations. Card rows are linked to shop users through
 * a per-shop relations table and to btype account rows through BtypeID. The list methods build SQL
 * text and register named parameters on the IDataBase they are given, wrap the SQL as a derived
 * table y, and let GetResultToTable return one page plus row and page counts. Parameters stay on
 * that IDataBase until the query runs, so each call sequence must add parameters and then execute
 * on the same instance. AddMember first looks a card up through a stored procedure and creates one
 * only when none is found.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// 会员信息操作
    /// </summary>
    public class Member : A8.V992.Member
    {        
        /// <summary>
        /// 根据筛选条件生成spcardsign where条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Returns an SQL fragment in which every condition starts with " and", so callers
            // append it after an existing WHERE condition. It refers to aliases b (the card table)
            // and qc (the relations table), which the caller's SQL must define. As a side effect
            // it adds named parameters to db, so the caller must run its query on the same db
            // before the parameters are cleared. A null or empty dictionary adds nothing and
            // yields an empty fragment.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;
            string codeLike, nameLike, relationsType, typeId, like;
            StringBuilder sbWhere = new StringBuilder();
            // Example: {"ErpNo":"A1"} adds parameter ErpNo = "%A1%" and the fragment " and
            // b.VipCardCode like @ErpNo". Blank or whitespace values are ignored, so no unused
            // parameter is registered.
            if (dicWhere.TryGetValue("ErpNo", out codeLike) && !string.IsNullOrWhiteSpace(codeLike))
            {
                db.AddInParam("ErpNo", "%" + codeLike + "%");
                sbWhere.Append(" and b.VipCardCode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out nameLike) && !string.IsNullOrWhiteSpace(nameLike))
            {
                db.AddInParam("ErpName", "%" + nameLike + "%");
                sbWhere.Append(" and b.BName like @ErpName");
            }
            // 处理统一的keyword搜索条件（会员名称模糊查询/编码精确查询）
            if (dicWhere.TryGetValue("keyword", out like) && !string.IsNullOrWhiteSpace(like))
            {
                // The keyword is used twice: wrapped in wildcards for a fuzzy name match, and
                // unchanged for an exact card code match, combined with OR inside one bracket so
                // it stays a single AND term.
                db.AddInParam("keyword", "%" + like + "%");
                db.AddInParam("keywordNo", like ?? "");
                sbWhere.Append(" and (b.BName like @keyword OR b.VipCardCode = @keywordNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps only cards that have a relation row in the joined shop, "2" only cards
                // without one; any other value adds no condition.
                switch (relationsType)
                {
                    case "1": sbWhere.Append(" and qc.ID is not null"); break;
                    case "2": sbWhere.Append(" and qc.ID is null"); break;
                }
            }
            // A type id that converts to 0 is treated as "no filter", so only a real card type id
            // narrows the list.
            if (dicWhere.TryGetValue("ParID", out typeId) && !string.IsNullOrWhiteSpace(typeId) && typeId.ToInt32IfNullOrEmpty() != 0)
            {
                db.AddInParam("CardTypeID", typeId.ToInt32IfNullOrEmpty());
                sbWhere.Append(" and b.VipCardTypeID=@CardTypeID");
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// 根据条码信息查询会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        private DataRow _getMemberInfo(IDataBase db, string cardCode)
        {
            // The procedure receives its full parameter list; every filter except the card code is
            // blank or zero, so the lookup is driven by the code alone, and the operator and stype
            // values are fixed.
            db.AddInParam("chvOperatorId", "00001");
            db.AddInParam("VipCardCode", cardCode ?? "");
            db.AddInParam("Bname", "");
            db.AddInParam("CreateDate", "");
            db.AddInParam("EndDate", "");
            db.AddInParam("EtypeID", "");
            db.AddInParam("DtypeID", "");
            db.AddInParam("Cardset", "");
            db.AddInParam("Comment", "");
            db.AddInParam("OrderBy", "");
            db.AddInParam("btel", "");
            db.AddInParam("typename", "");
            db.AddInParam("czyeV", 0);
            db.AddInParam("jfyeV", 0);
            // The procedure reports its row count through this output parameter, which can only be
            // read after the procedure has run.
            db.AddOutParam("intRowCount", DbType.Int32, 1000);
            db.AddInParam("jkStypeId", "00001");//根据设计器环境修改
            DataTable dt = db.GetDataTableByProc("QP_nVipcardExtend");
            var count = db.GetOutParamValue<int>("intRowCount");
            // Clearing here leaves db with no parameters, so the next query on the same instance,
            // such as the card creation in AddMember, starts from an empty list.
            db.ClearParam();
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // Only the first matching row is used; null means the procedure found no card for
                // the code.
                return dt.Rows[0];
            }
            return null;
        }
        /// <summary>
        /// 获取会员关系表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<Model.RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            // The filter's parameters are registered on db before the paged query runs, and the
            // fragment is placed after b.deleted=0.
            string sbWhere = GetCustomerWhereByDcWhere(db, query.dicWhere);
            // Starts from all live cards and left joins the relations of this shop, so unlinked
            // cards still appear with null relation columns; RelationsType can then filter on
            // qc.ID.
            string sql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.VipCardID as ErpBtypeID,
                                b.VipCardCode as ErpBtypeNo,
                                b.BName as ErpBtypeName,
                                b.deleted as Deleted
                            from nVipCardSign b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.VipCardID=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.deleted=0 {sbWhere}";
            // The SQL becomes derived table y, and the paging helper is given y.ErpBtypeID from it
            // along with the page size; GetResultToTable returns the requested page and reports
            // total rows and pages through its out parameters.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            List<Model.RaldalinCustomerRelations> list = dt.ToEntitiyList<Model.RaldalinCustomerRelations>();
            return new PageResult<List<Model.RaldalinCustomerRelations>> { data = list, pageSize = query.pageSize, rowCount = rowCount, pageCount = pageCount };
        }
        /// <summary>
        /// 获取已关联列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<Model.RaldalinCustomerRelations>> GetCustomerSyncedList(IDataBase db, QueryPageParam query)
        {
            string sbWhere = GetCustomerWhereByDcWhere(db, query.dicWhere);
            // The inner join limits the result to cards that already have a relation row for this
            // shop; relation columns are not selected, only the card id, code and name.
            string sql = $@"select 
                                b.VipCardID as ErpBtypeID,
                                b.VipCardCode as ErpBtypeNo,
                                b.BName as ErpBtypeName
                            from RaldalinCustomerRelations qc 
                            INNER JOIN nVipCardSign b on b.VipCardID=qc.ErpBtypeID 
                            where qc.shopID={query.shopId} {sbWhere}";
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            List<Model.RaldalinCustomerRelations> list = dt.ToEntitiyList<Model.RaldalinCustomerRelations>();
            return new PageResult<List<Model.RaldalinCustomerRelations>> { data = list, pageSize = query.pageSize, rowCount = rowCount, pageCount = pageCount };
        }
        /// <summary>
        /// 获取未同步列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<Model.RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            // Code and name are read from their own keys rather than through the shared filter
            // builder and are applied later to the combined result.
            string name = null, code = null;
            string type = null;
            query.dicWhere?.TryGetValue("ErpCustomerNo", out code);
            query.dicWhere?.TryGetValue("ErpCustomerName", out name);
            query.dicWhere?.TryGetValue("ReasonType", out type);
            var shopId = query.shopId;
            // ReasonType is a comma-separated list of reason codes 1 to 5. Example: "1,3" splits
            // into ["1","3"], so only the new and deleted branches are built, joined by union ALL.
            // A missing or empty value splits into [""] and a "0" entry also selects all branches,
            // as does a trailing comma such as "1," since it yields an empty entry.
            var reasons = (type ?? "").Split(',');

            bool syncAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");

            // 构建UNION查询
            StringBuilder sbUnion = new StringBuilder();

            // Reason 1 lists live cards that have no relation and no failure record in this shop.
            // Cards whose code is shared by another live card are excluded here and in reason 2,
            // so they appear only under reason 4.
            if (syncAll || reasons.Contains("1"))
            {
                // 1. 新增：ERP有数据但电商中间表没有
                sbUnion.Append($@" select b.VipCardID as ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,
                b.Btel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from nVipCardSign b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.VipCardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.VipCardID and qpf.shopID={shopId}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select VipCardCode from nVipCardSign where deleted=0 and VipCardCode=b.VipCardCode and VipCardID!=b.VipCardID )
                ");
            }

            if (syncAll || reasons.Contains("2"))
            {
                // 2. 修改：两边都有，但数据不同
                if (sbUnion.Length > 0) sbUnion.AppendLine(" union ALL ");

                // Reason 2 lists linked cards whose name or code differs from the stored relation,
                // or whose AR or AP total from the btype row differs; isnull turns missing totals
                // into 0, so null and 0 count as equal.
                sbUnion.Append($@" 
                --修改 
                select b.VipCardID as ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,
                b.Btel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from nVipCardSign b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.VipCardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.VipCardID and qpf.shopID={shopId}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.BName!= qc.ErpBtypeName Or b.VipCardCode!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select VipCardCode from nVipCardSign where deleted=0 and VipCardCode=b.VipCardCode and VipCardID!=b.VipCardID )
                ");
            }

            if (syncAll || reasons.Contains("3"))
            {
                // 3. 删除：电商有数据但ERP没有
                if (sbUnion.Length > 0) sbUnion.AppendLine(" union ALL ");

                // Reason 3 lists relations of this shop with no live card: deleted=0 sits in the
                // join condition, so a soft-deleted card counts as missing. Its id, code and name
                // come from the relation row, and its phone and totals are blank or zero.
                sbUnion.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN nVipCardSign b on qc.ErpBtypeID = b.VipCardID and b.deleted=0  and qc.shopID ={shopId} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopId} 
                where b.VipCardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopId}");
            }

            // 4. 编号重复
            if (syncAll || reasons.Contains("4"))
            {
                if (sbUnion.Length > 0) sbUnion.AppendLine(" union ALL ");

                // Reason 4 yields one row per card code used by more than one live card; the id
                // and name shown are those of one card with that code, chosen by the top 1
                // subqueries. Cards with a failure record in this shop are left out before
                // grouping.
                sbUnion.Append($@" 
                --编号重复
                select(select top 1 b1.VipCardID from nVipCardSign b1 where b1.VipCardCode = b.VipCardCode and b1.deleted=0) as ErpBtypeID,
                b.VipCardCode as ErpBtypeNo,
                (select top 1 b1.BName from nVipCardSign b1 where b1.VipCardCode = b.VipCardCode and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from nVipCardSign b
                where b.deleted=0
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.VipCardID and qpf.shopID={shopId}) 
                GROUP BY b.VipCardCode HAVING count(1) > 1
                ");
            }

            // 5. 失败列表
            if (syncAll || reasons.Contains("5"))
            {
                if (sbUnion.Length > 0) sbUnion.AppendLine(" union ALL ");
                // Reason 5 lists the shop's failure records with their stored message; the card
                // join is a left join, so a failure whose card no longer exists still appears with
                // null code and name.
                sbUnion.Append($@"
                ---失败列表
                select qpf.ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join nVipCardSign b on qpf.ErpBtypeID=b.VipCardID 
                where qpf.shopID={shopId}
                ");
            }

            // 构建最终查询
            List<Model.RaldalinCustomerRelations> list = new List<Model.RaldalinCustomerRelations>();
            // When ReasonType holds only unrecognised codes, such as "9", no branch is built and
            // an empty page with zero counts is returned without querying.
            if (string.IsNullOrEmpty(sbUnion.ToString())) return new PageResult<List<Model.RaldalinCustomerRelations>>
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = 0,
                pageCount = 0
            };

            // 设置分页
            db.PageSize = query.pageSize;
            // The combined reason query becomes derived table y, so the code and name filters
            // below and the sort apply to rows of every selected reason alike.
            db.AddSelect($"({sbUnion.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(code))
                db.AddWhereByTextBox("y.ErpBtypeNo", code, Infrastructure.QueryOperator.Like);
            if (!string.IsNullOrEmpty(name))
                db.AddWhereByTextBox("y.ErpBtypeName", name, Infrastructure.QueryOperator.Like);

            // Sorting by Reason groups the page by reason code from 1 to 5.
            db.SortColumnNames = "y.Reason asc";
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            list = dt.ToEntitiyList<Model.RaldalinCustomerRelations>();
            return new PageResult<List<Model.RaldalinCustomerRelations>> { data = list, pageSize = query.pageSize, rowCount = rowCount, pageCount = pageCount };
        }

        /// <summary>
        /// 获取会员类型或会员列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<Model.BtypeInfo>> GetMemberTypeList(IDataBase db, QueryPageParam query)
        {
            string onlyType = null, parId = null;
            query.dicWhere?.TryGetValue("OnlyType", out onlyType);
            query.dicWhere?.TryGetValue("ParId", out parId);
            List<Model.BtypeInfo> list = new List<Model.BtypeInfo>();
            // With OnlyType set, only card types are returned, and only at the top level: a blank
            // ParId or "00000". Any other ParId returns an empty list, since card types are not
            // nested.
            if (onlyType.ToBool())//不查询具体的会员
            {
                if (string.IsNullOrWhiteSpace(parId) || parId == "00000")
                {
                    // Card types are mapped onto the BtypeInfo shape: the type id fills both
                    // record and type id, code and parent are blank and the child count is 0.
                    string sql = $@"select 
                                        VipCardTypeID as Brec, 
                                        VipCardTypeID as BtypeID,
                                        '' as BUserCode,
                                        TypeName as BFullName,
                                        0 as Soncount,
                                        '' as ParID
                                    from nVipCardSet ";
                    list = db.GetEntityList<Model.BtypeInfo>(sql);
                }
            }
            else
            {
                // Without OnlyType, every live card is returned, with the card code as BUserCode
                // and the holder name as BFullName.
                string sql = $@"select 
                                    VipCardID as Brec, 
                                    VipCardID as BtypeID,
                                    VipCardCode as BUserCode,
                                    BName as BFullName,
                                    0 as Soncount,
                                    '' as ParID
                                from nVipCardSign 
                                where deleted=0";
                list = db.GetEntityList<Model.BtypeInfo>(sql);
            }
            // The list is not paged: page size and row count both equal the number of items and
            // the page count is 1.
            return new PageResult<List<Model.BtypeInfo>>
            {
                data = list,
                pageSize = list?.Count ?? 0,
                rowCount = list?.Count ?? 0,
                pageCount = 1
            };
        }

        /// <summary>
        /// 通过电商店ID和相关联ERP会员，查询ERP会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override Model.BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            // The subquery takes one relation of the shop user in this shop, and the outer query
            // returns the btype account of that card. Only live cards whose btype is live and has
            // no children (sonnum=0) qualify.
            string sql = @"select 
                                b.VipCardID as VipCardID,
                                b1.typeid as btypeid,
                                b1.usercode as busercode,
                                b1.fullname as bfullname,
                                b1.sonnum as Soncount,
                                b1.parid,
                                b1.Bid as Brec,
                                b1.etypeid as EtypeID   
                            from nVipCardSign b
                            inner join btype b1 on b.BtypeId=b1.typeid
                            where b.VipCardID = (
                                select top 1 ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                            ) and b.deleted=0 and b1.deleted=0 and b1.sonnum=0";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
        }

        /// <summary>
        /// 通过电商店ID和相关联ERP会员，查询ERP会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public override List<Model.BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            // A blank id list returns null rather than an empty list.
            if (string.IsNullOrWhiteSpace(userIds))
                return null;
            // The ids are parsed into integers and joined back with commas to form the IN list, so
            // the list is written into the SQL text instead of being passed as parameters.
            var tmpUserIds = userIds.ToIntList(',', true);
            // Each returned row carries the shop user id from the relation, which lets the caller
            // match results back to the requested ids.
            string sql = $@"select 
                                b.VipCardID as VipCardID,
                                b1.typeid as btypeid,
                                b1.usercode as busercode,
                                b1.fullname as bfullname,
                                b1.sonnum as Soncount,
                                b1.parid,
                                b1.Bid as Brec,
                                b1.etypeid as EtypeID,    
                                qr.EcShopStoreID 
                            from nVipCardSign b
                            inner join btype b1 on b.BtypeId=b1.typeid
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.VipCardID
                            where b1.deleted=0 and b1.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in({tmpUserIds.ToJoinString(',')})";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<Model.BtypeRelations>(sql);
        }

        /// <summary>
        /// 根据电商店配置和手机号查询Erp会员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public override Model.BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // The same value is matched against both the card phone and the card code, so a phone
            // number entered as a card code also finds the member.
            string sql = $@"select 
	                            b.VipCardID as VipCardID,
                                b1.typeid as btypeid,
                                b1.usercode as busercode,
                                b1.fullname as bfullname,
                                b1.sonnum as Soncount,
                                b1.parid,
                                b1.Bid as Brec,
                                b1.etypeid as EtypeID      
                            from nVipCardSign b 
                            inner join btype b1 on b.BtypeId=b1.typeid
                            where (b.Btel=@mobile or b.VipCardCode=@mobile) 
                            and b.deleted=0 and b1.deleted=0 and b1.sonnum=0
                ";
            db.AddInParam("mobile", mobile);
            return db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
        }

        /// <summary>
        /// 通过会员卡类型ID查询会员卡类型信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cardTypeID"></param>
        /// <returns></returns>
        public override Model.BtypeInfo GetVIPCardTypeByTypeID(IDataBase db, string cardTypeID)
        {
            // The card type is returned in BtypeInfo shape, with the type id as both btype id and
            // record id and blank code and parent.
            db.AddInParam("VipCardTypeID", cardTypeID);
            string sql = @"select VipCardTypeID as btypeid,'' as busercode,TypeName as bfullname,0 as Soncount,'' as parid,VipCardTypeID as Brec from nVipCardSet where VipCardTypeID=@VipCardTypeID";
            return db.GetEntity<Model.BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据会员姓名查询电商关联的会员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override Model.BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Matches the holder name exactly; only live cards with a live btype that has no
            // children qualify.
            string sql = $@"select 
                                b.VipCardID as VipCardID,
                                b1.typeid as btypeid,
                                b1.usercode as busercode,
                                b1.fullname as bfullname,
                                b1.sonnum as Soncount,
                                b1.parid,
                                b1.Bid as Brec,
                                b1.etypeid as EtypeID   
                            from nVipCardSign b 
                            inner join btype b1 on b.BtypeId=b1.typeid
                            where b.BName=@name
                            and b.deleted=0 and b1.deleted=0 and b1.sonnum=0
                ";
            db.AddInParam("name", name);
            return db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
        }

        /// <summary>
        /// 根据会员编号查询Erp会员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override Model.BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Matches the card code exactly, with the same live, no-children btype conditions as
            // the other lookups.
            string sql = $@"select 
	                            b.VipCardID as VipCardID,
	                            b1.typeid as btypeid,
                                b1.usercode as busercode,
                                b1.fullname as bfullname,
                                b1.sonnum as Soncount,
                                b1.parid,
                                b1.Bid as Brec,
                                b1.etypeid as EtypeID  
                            from nVipCardSign b 
                            inner join btype b1 on b.BtypeId=b1.typeid
                            where b.VipCardCode=@userCode
                            and b.deleted=0 and b1.deleted=0 and b1.sonnum=0
                ";
            db.AddInParam("userCode", userCode);
            return db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
        }

        /// <summary>
        /// 同步电商资料-会员资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddMember(IDataBase db, Model.RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The shop user's store number is used as the card code; if a card with that code
            // exists, its VipCardID becomes ErpId and nothing is created.
            var dr = _getMemberInfo(db, rtnStore.storeNo);
            if (dr != null)
            {
                rtnStore.ErpId = dr["VipCardID"].ToString();
                return rtnStore;
            }
            // A new card uses the store number as card number, the order's user name as holder
            // name and the store phone.
            Model.APIParam.ParamMemberAddCard memberAdd = new Model.APIParam.ParamMemberAddCard
            {
                cardNo = rtnStore.storeNo,
                cardUserName = order.userName,
                userTel = rtnStore.Tel,
            };
            // AddCard returning 0 means no card was created, and the method then returns null
            // instead of the store model.
            int memberId = this.AddCard(db, config.shopID, config, memberAdd);
            if (memberId == 0)
                return null;
            // On success the new card id, converted to text, is stored as ErpId on the same store
            // model that was passed in.
            rtnStore.ErpId = memberId.ToString();
            return rtnStore;
        }

        /// <summary>
        /// 获取Erp会员与业务员关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<Model.RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam query)
        {
            int shopId = query.shopId;
            string sql = $@"";
            db.PageSize = query.pageSize;
            db.AddSelect($"( {sql}) a", "a.ErpEtypeId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<Model.RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data = dt.ToEntitiyList<Model.RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }
        public override QueryListResult<Model.RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, QueryPageParam query)
        {
            // A missing query, missing shop configuration or non-positive shop id returns null
            // without querying.
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            // The WHERE condition b.Bid=a.ErpBtypeID drops btype rows with no relation in this
            // shop, so only linked btypes with a positive Price are listed. The price relation is
            // looked up through an ErpPriceCode built from the PreSalePrice prefix and the btype
            // Price.
            string sql = $@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='PreSalePrice'+b.Price 
                and shopID={query.shopId})as EcshopPriceID
                 from btype b
                left join  RaldalinCustomerRelations a on  b.Bid=a.ErpBtypeID and a.shopID={query.shopId}
                where  b.Bid=a.ErpBtypeID and b.Price>0
                ";
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = query.pageSize;
            // Rows are paged by the shop user id of their relation.
            db.AddSelect($"({sql})y", "y.EcShopStoreID");
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            // Besides the page contents, the result reports the total rows, the page count and the
            // requested page index and size.
            return new QueryListResult<Model.RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<Model.RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }
    }
}
