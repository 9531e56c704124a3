/*
 * Reads ERP master data (partners, departments, salespeople, warehouses, inventory and their
 * classes) from SQL Server `AA_*` tables. It also joins that data with mapping tables in the
 * `raldalin_sys_data` database, which link shop-side IDs to ERP IDs per `shopID`. Every query goes
 * through the passed `IDataBase`, which holds state between calls: parameters registered with
 * `AddInParam`, and paging parts set with `AddSelect`, `AddFilter`, `ColumnNames` and
 * `AddWhereByTextBox`, are all consumed by the next `GetEntity`, `GetEntityList`, `GetDataTable`
 * or `GetResultToTable` call. So each method finishes its setup on `db` before running one query.
 * The "can not" methods build `UNION ALL` text from reason blocks, then wrap it as a derived table
 * for paging.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Version-specific implementation of the `IConfig` members. Each lookup aliases ERP columns to
    /// the names of the `*typeInfo` and relation models, so the generic entity mappers can fill
    /// them by column name.
    /// </summary>
    public class Config: IConfig
    {
        /// <summary>
        /// Lists the account sets for the chooser. It opens its own connection to the `master`
        /// database from the given server credentials instead of using a passed `IDataBase`. Only
        /// rows that are not hidden and whose `VersionNo` starts with `12.1` are returned, ordered
        /// by account number.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase sql = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // The display name zero-pads the account number to six digits inside brackets. For
            // example, `cAcc_Num` 5 becomes 1000005, which casts to "1000005"; its right six
            // characters give "000005", so the result is "[000005]" followed by the account name.
            string sqlZTList = @" 
            select N'[' + right( cast(1000000 + a.cAcc_Num as varchar(7)),6) +  N']' + a.cAcc_Name 
            as AccountName,DsName,* 
            from UFTSystem.dbo.EAP_Account a where  a.isHide=0  and left(a.VersionNo,4)='12.1'  order by a.cAcc_Num  ";
            System.Data.DataTable dt = sql.GetDataTable(sqlZTList);
            List<ZTModel> ztlist = new List<ZTModel>();
            // Each row becomes one `ZTModel`. `ZT` carries the data-source name used to reach that
            // account set, and `ZTName` carries the padded display text built above.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ZTModel ztModel = new ZTModel();
                ztModel.ZT = dt.Rows[i]["dsName"].ToString();
                ztModel.ZTName = dt.Rows[i]["AccountName"].ToString();
                ztlist.Add(ztModel);
            }
            return ztlist;
        }

        /// <summary>
        /// Looks up one enabled partner by its `Id`, excluding `PartnerType` 226. `Brec` is the raw
        /// `Id`, `BtypeID` is the same `Id` as text, and `ParID` and `Soncount` are fixed, so the
        /// result is a leaf with no parent.
        /// </summary>
        public override global::RALDALIN.Client.Model.BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql = @"select Id as Brec,cast(Id as varchar(50)) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from AA_Partner where disabled=0 and PartnerType <>  N'226' and id=@brec ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same query as the `Brec` lookup, bound under a different parameter name. Here the type
        /// ID and the record ID are the same partner `Id`.
        /// </summary>
        public override global::RALDALIN.Client.Model.BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid",btypeid);
            string sql = @"select Id as Brec,cast(Id as varchar(50)) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from AA_Partner where disabled=0 and PartnerType <>  N'226' and id=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);

        }

        /// <summary>
        /// Convenience overload that returns partners rather than partner classes.
        /// </summary>
        public override List<global::RALDALIN.Client.Model.BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
         return    GetBtypeInfoListByParID(db,parid,false);
        }

        public override List<global::RALDALIN.Client.Model.BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                string partnerPartnerClass = "";
                // A blank `parid` or the literal "00000" means no class filter, so every enabled
                // partner outside `PartnerType` 226 is returned.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    // The class ID is converted through the `ToInt32IfNullOrEmpty` extension
                    // before binding, so it is compared as a number against `idpartnerclass`.
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    partnerPartnerClass = " and b.idpartnerclass=@parid";
                }
                // Partners come back as a flat list: `ParID` is empty and `Soncount` is 0. The
                // optional class clause is appended after the fixed `WHERE`, which is why it
                // starts with " and ".
                sql = @"select 
                                cast(Id as varchar(50)) as Brec,
                                cast(Id as varchar(50)) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from AA_Partner b
                            where disabled=0  and cast(PartnerType as varchar(50))<>N'226' " + partnerPartnerClass;
            }
            else
            {
                string partnerClass;
                // With no parent given (blank or "00000"), the top level of the class tree is
                // returned, meaning classes at `depth` 1. Otherwise the direct children of the
                // given class are returned.
                if (string.IsNullOrWhiteSpace(parid)||parid=="00000")
                {
                    partnerClass = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    partnerClass = " and c.idparent=@parid";
                }
                // Class rows carry `idparent` as `ParID`, so a caller can attach each level under
                // the node it expanded.
                sql = @"select 
                                cast(Id as varchar(50)) as Brec,
                                cast(Id as varchar(50)) as BtypeID,
                                cast(idparent as varchar(50)) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from AA_PartnerClass c
                            where disabled=0 " + partnerClass;

            }

            return db.GetEntityList<BtypeInfo>(sql);

        }

        /// <summary>
        /// Ignores the config and uses only the order's `userID` to find the mapped ERP partner
        /// through the shop-user overload.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            return GetErpBtypeByEcShopUserId(db,shopId,order.userID);
        }

        /// <summary>
        /// Removes this shop's customer relation rows whose ERP partner `Id` no longer exists in
        /// `AA_Partner`. The `shopId` condition sits outside the subquery, so the orphan test
        /// covers all shops but only this shop's rows are deleted.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join AA_Partner b on b.Id=qc.ErpBtypeID
                                          where b.Id is null) and shopId=" +shopId;

            db.ExecSQL(sql);
        }

        /// <summary>
        /// Turns the optional filter dictionary into extra SQL fragments, each beginning with " and
        /// ", for appending after an existing `WHERE`. It also registers the matching parameters on
        /// `db` as a side effect. That means it must run on the same `db`, before the query that
        /// uses the fragment executes. A null or empty dictionary adds nothing.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string Erpno = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder sbSql = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out Erpno))
            {
                if (!string.IsNullOrWhiteSpace(Erpno))
                {
                    
                    // Wraps the value in `%` for a contains match. For example, "C01" binds as
                    // "%C01%" and matches codes such as "AC012".
                    db.AddInParam("ErpNo", "%" + Erpno + "%");
                    sbSql.Append(" and b.Code like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName))
            {
                if (!string.IsNullOrWhiteSpace(ErpName))
                {
                    db.AddInParam("ErpName", "%" + ErpName + "%");
                    sbSql.Append(" and b.Name like @ErpName");
                }
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType))
            {
                if (!string.IsNullOrWhiteSpace(RelationsType))
                {
                    // "1" keeps only partners that already have a relation row for the shop
                    // (`qc.ID` present). "2" keeps only partners without one. Any other value adds
                    // no filter.
                    switch (RelationsType)
                    {
                        case "1":
                            sbSql.Append(" and qc.ID is not null");
                            break;
                        case "2":
                            sbSql.Append(" and qc.ID is null");
                            break;
                        default:
                            break;
                    }
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID))
            {
                if (!string.IsNullOrWhiteSpace(ParID))
                {
                    db.AddInParam("ParID", ParID);
                    // Keeps partners whose class lies in the chosen class's subtree by comparing
                    // `inId` prefixes. For example, if the chosen class has `inId` "0102" (length
                    // 4), a class with `inId` "010205" matches, because its left four characters
                    // equal "0102".
                    sbSql.Append(" and left(c.inId,(select len(inId) from AA_PartnerClass where id=@ParID"+ ")"+ ")="+"(select inId from AA_PartnerClass where id=@ParID)");
                }
            }
            return sbSql.ToString();

        }

        /// <summary>
        /// Paged list of enabled partners, each with its relation row for this shop when one
        /// exists. The `LEFT JOIN` puts `shopID` in the join condition, so unlinked partners stay
        /// in the list with null relation columns. The dictionary filters are built first so that
        /// their parameters are already on `db` when the page query runs.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            string productnWhereByDcWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            string settSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.Id as ErpBtypeID,
                                b.Code as ErpBtypeNo,
                                b.Name as ErpBtypeName,
                                qc.CreateTime
                            from AA_Partner b 
                            inner join AA_PartnerClass c on b.idpartnerclass=c.id
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID={1}
                            where b.disabled=0 and b.PartnerType <>  N'226'  {2}", "raldalin_sys_data..",query.shopId,productnWhereByDcWhere);

            // The whole query is wrapped as derived table `y` and handed to the pager with
            // `y.ErpBtypeID` as its key column, because the paging layer works on a single source
            // expression.
            db.AddSelect("("+settSql+")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount;
            int pageCount;
            // In this call the out arguments are passed as `pageCount` and then `rowCount`. That
            // is the opposite order from the other paged calls in this class, so values must be
            // matched to the `GetResultToTable` signature when changing these lines.
            var dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            query.rowCount = pageCount;
            query.pageCount = rowCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取已经设置关系的客户信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("AA_Partner b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.ID");
            db.AddFilter(" ( disabled=0 and PartnerType <>  N'226') ");
            // `RelationsType` follows the same rule as the dictionary filter: "1" means linked
            // only, "2" means unlinked only, and anything else means both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            // `ErpBtypeID` is cast to text here, unlike the raw `b.Id` in the `QueryPageParam`
            // overload.
            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,cast(b.ID as varchar(50)) as ErpBtypeID,\r\nb.Code as ErpBtypeNo,b.Name as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.Code", ErpNo, QueryOperator.Contains);
            db.AddWhereByTextBox("b.Name", ErpName, QueryOperator.Contains);
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up partners whose code equals `erpNo` exactly, together with any relation row for
        /// the shop. Only the first page of 10 rows is fetched, and the row count is discarded, so
        /// at most 10 matches come back.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int rowCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("AA_Partner b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID=" + shopId, "b.ID");
            db.AddFilter(" ( disabled=0 and PartnerType <>  N'226') ");
            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,cast(b.ID as varchar(50)) as ErpBtypeID,\r\nb.Code as ErpBtypeNo,b.Name as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.Code", erpNo, QueryOperator.Equal);
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Lists ERP partners that already have a relation row. Because `shopID` is in the join
        /// condition rather than the `WHERE`, relation rows from other shops join to no partner.
        /// The `b.ID is not null` filter then drops them, along with rows whose partner is gone,
        /// leaving this shop's links to existing partners.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN AA_Partner b on b.Id=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.ID is not null");
            db.ColumnNames = "cast(b.Id as varchar(50)) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName ";
            // The code and name filters are added only when non-empty, so calling with both empty
            // returns every valid link of the shop.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.Code", ErpCustomerNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.Name", ErpCustomerName, QueryOperator.Contains);
            }
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds the list of customers that need attention, as a `UNION ALL` of one block per
        /// requested reason code. The blocks are then paged through the derived table `y`.
        /// `ReasonType` is a comma-separated list and must not be null, because `Split` is called
        /// on it directly.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //0全部 1-新增 2-  更新 3-删除 4-编号名称重复 5失败列表
            string[] arrReasonType = ReasonType.Split(',');
            // Every block is selected when the list contains "0" or an empty item. For example, ""
            // and "1,,3" both select everything, while "1,3" selects only the reason 1 and reason
            // 3 blocks.
            bool allFlag = arrReasonType.Length == 0 || arrReasonType.Contains("0") || arrReasonType.Contains("");
            StringBuilder sbSql = new StringBuilder();
            // Reason 1: enabled partners with no relation row and no failure row for the shop. The
            // two grouped joins keep only partners whose code and whose name are each unique among
            // enabled partners, so duplicated partners fall to reason 4 instead.
            if (allFlag || arrReasonType.Contains("1"))
            {
                sbSql.Append(string.Format(@"
                select cast(b.ID as varchar(50)) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from AA_Partner b 
                join (select code from aa_partner b where b.disabled=0  group by b.code having count(1)=1) c on b.code=c.code 
				join (select name from aa_partner b where b.disabled=0  group by b.name having count(1)=1) d on b.name=d.name 
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.ID and qpf.shopID={3}
                where b.disabled=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and PartnerType <>  N'226'
               ", "raldalin_sys_data..", shopID,"raldalin_sys_data..",shopID));
            }
            // Reason 2: linked partners whose current name or code differs from the copy stored in
            // the relation row, excluding partners whose code or name is duplicated and partners
            // with a failure row.
            if (allFlag || arrReasonType.Contains("2"))
            {
                // "union ALL" goes only between blocks, never before the first one. Every block
                // must therefore keep the same column count and order, because `UNION ALL` matches
                // columns by position.
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --修改 
                 select cast(b.ID as varchar(50)) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from AA_Partner b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.ID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.ID and qpf.shopID={3}
                 where b.disabled=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.Name!= qc.ErpBtypeName Or b.Code!=qc.ErpBtypeNo )
                 and b.Code not in (select Code from AA_Partner b where b.disabled=0  GROUP BY b.Code HAVING count(1)>1)
                 and b.Name not in (select Name from AA_Partner b where b.disabled=0  GROUP BY b.Name HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ", "raldalin_sys_data..", shopID,"raldalin_sys_data..",shopID));
            }
            // Reason 3: relation rows of this shop whose partner is missing or disabled. Their
            // code and name come from the relation row, since the partner columns are null.
            if (allFlag || arrReasonType.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN AA_Partner b on qc.ErpBtypeID = b.ID  and b.disabled=0 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.ID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..",shopID,"raldalin_sys_data..",shopID,shopID));
            }
            // Reason 4: one row per duplicated code and one per duplicated name among enabled
            // partners. `top 1` without an `ORDER BY` picks some matching partner as the
            // representative `ID` and name. This block has no shop filter.
            if (allFlag || arrReasonType.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(@" 
               --编号重复
                 select(select top 1 b1.ID from AA_Partner b1 where b1.Code = b.Code) as ErpBtypeID,
                b.Code as ErpBtypeNo,
                (select top 1 b1.name from AA_Partner b1 where b1.Code = b.Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from AA_Partner b
                where b.disabled=0 and PartnerType <>  N'226' GROUP BY b.Code HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.ID from AA_Partner b1 where b1.Name = b.Name) as ErpBtypeID,
                (select top 1 b1.Code from AA_Partner b1 where b1.Name = b.Name) as ErpBtypeNo,
                b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from AA_Partner b
                where b.disabled=0  and PartnerType <>  N'226' GROUP BY b.Name HAVING count(1) > 1 ");
            }
            // Reason 5: this shop's failure rows with the stored message. The partner is
            // left-joined, so code and name are null when the partner no longer exists.
            if (allFlag || arrReasonType.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join AA_Partner b on qpf.ErpBtypeID=b.Id 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..",shopID));
            }
            // No block was selected, for example with `ReasonType` "6". The method then returns
            // null rather than an empty list, with `rowCount` 0, so callers must handle null.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Code and name filters apply to columns of the combined derived table `y`, so the
            // same contains-match covers every reason block.
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Contains);
            }

            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up one enabled department by `Id`. `Dtypeid` is the `Id` as text and `Drec` is the
        /// raw `Id`.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string drec)
        {
            db.AddInParam("drec",drec);
            string sql = @"select CAST( Id as varchar(50)) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where disabled=0 and id=@drec";
            return db.GetEntity<DtypeInfo>(sql);


        }

        /// <summary>
        /// Same department query as the `Drec` lookup, bound under the `dtypeid` name.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = @"select CAST( Id as varchar(50)) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where disabled=0 and id=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// `parid` is not used: every enabled department is returned as one flat list with empty
        /// `ParID`.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select CAST( Id as varchar(50)) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where disabled=0";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Finds one enabled person flagged `isSalesman` by `Id`. The `erec` argument is bound
        /// under the name `etypeid`, because record ID and type ID are the same `Id`. `parid`
        /// carries `IdMarketingOrgan`.
        /// </summary>
        public override global::RALDALIN.Client.Model.EtypeInfo GetEmployeeInfoByErec(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string erec)
        {
            db.AddInParam("etypeid", erec);
            string sql = @"
                select cast(Id as varchar(50))               as etypeid,
                       Code                                  as eusercode,
                       name                            AS efullname,
                       0                                     as soncount,
                       cast(IdMarketingOrgan as varchar(50)) as parid,
                       cast(Id as varchar(50))               as Erec
                from AA_Person
                where   disabled = 0
                  AND isSalesman = 1
                  and id = @etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Same salesman lookup as the `Erec` version, but it also returns the person's department
        /// as `DtypeID`.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = @"
                select cast(Id as varchar(50))               as etypeid,
                       Code                                  as eusercode,
                       name                             AS efullname,
                       0                                     as soncount,
                       cast(IdMarketingOrgan as varchar(50)) as parid,
                       cast(Id as varchar(50))               as Erec,
                       iddepartment  as DtypeID
                       
                from AA_Person
                where
                    disabled = 0
                  and isSalesman=1
                  and id = @etypeid
";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// `parid` is not used: every enabled salesman is returned, each with `IdMarketingOrgan` as
        /// `parid`.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"
                select cast(Id as varchar(50))        as etypeid,
                Code                                  as eusercode,
                name                                  AS efullname,
                0                                     as soncount,
                cast(IdMarketingOrgan as varchar(50)) as parid,
                cast(Id as varchar(50))               as Erec
                from AA_Person where
                disabled = 0 and isSalesman = 1";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Resolves a shop user to the ERP partner through `RaldalinCustomerRelations`. It also
        /// returns the partner's default salesman and sales department as `EtypeId` and `DtypeId`.
        /// `top(1)` has no `ORDER BY`, so if a user is mapped more than once, the database decides
        /// which link wins. The SQL text is built first, but the parameters are registered before
        /// it runs.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db,int shopID, string userId)
        {
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar(50)) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar(50)) as EtypeId,cast(idsaledepartment  as varchar(50)) as DtypeId
                        from AA_Partner where ID in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Builds the effective ERP settings from the stored config. It returns null when the
        /// configured partner `Brec` does not resolve to an enabled partner outside `PartnerType`
        /// 226, and the later lookups are skipped in that case.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp erpSetting = new RaldalinConfigErp();
           
            var btype= GetBtypeInfoByBrec(db,cfg.Brec);
            if (btype==null)
            {
                return null;
            }
          // `BTypeId` is set to the partner's code (`BUserCode`), not its `Id`, while the
          // warehouse, salesman and department IDs are copied from the config as stored.
          erpSetting.BTypeId =  btype.BUserCode;

            erpSetting.KTypeId = cfg.Krec; 
            erpSetting.ETypeId = cfg.Erec; 
            erpSetting.DTypeId = cfg.Drec;

            if (!string.IsNullOrEmpty(erpSetting.ETypeId))
            {
                // Fills the salesman's code and name only when a person row exists. This lookup
                // does not check `disabled` or `isSalesman`, unlike `GetEmployeeInfoByErec`.
                string sql = "select Code,name from AA_Person where ID=@ETypeId";
                db.AddInParam("ETypeId", erpSetting.ETypeId);
                DataTable tableEcList = db.GetDataTable(sql);
                if (tableEcList != null && tableEcList.Rows.Count > 0)
                {
                    string efullname = tableEcList.Rows[0]["name"].ToString();
                    string eusercode = tableEcList.Rows[0]["Code"].ToString();
                    erpSetting.EtypeInfo = new EtypeInfo() { EFullName= efullname, EUserCode= eusercode };
                }
            }
            if (!string.IsNullOrEmpty(erpSetting.KTypeId))
            {
                // The warehouse lookup has no `disabled` filter, so a configured but disabled
                // warehouse still resolves.
                string Ktypesql = "select id as Krec,id as KtypeID,code as KUserCode, name as KFullName from AA_Warehouse where id = @KTypeId";
                db.AddInParam("KTypeId", erpSetting.KTypeId);
                erpSetting.KtypeInfo = db.GetEntity<KtypeInfo>(Ktypesql);
            }

          
            // The delivery-fee product comes from the optional extended config. When `extCfg` or
            // its value is missing, an empty string is stored rather than null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                erpSetting.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                erpSetting.DlyFeePTypeId = "";
            }

            // The S-type is set to the fixed string "00001" regardless of the config.
            erpSetting.STypeId = "00001";
            
            return erpSetting;
        }

        /// <summary>
        /// Looks up one enabled warehouse by `Id`. `ktypeid` and `Krec` are both the `Id` as text.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db,string krec)
        {
            db.AddInParam("krec", krec);
            string sql = @"select cast(id as varchar(50)) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,cast(Id as varchar(50)) as Krec from AA_Warehouse where disabled=0 and Id=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Resolves a shop storage ID to an ERP warehouse through `RaldalinStorageRelations`. The
        /// result is null-mapped when no relation exists. This lookup does not filter on
        /// `disabled`, and `top(1)` without an order decides between duplicate mappings.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db,int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select cast(id as varchar(50)) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,cast(Id as varchar(50)) as Krec from AA_Warehouse
                      where id=(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Same warehouse query as the `Krec` lookup, bound under the `ktypeid` name.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = @"select cast(id as varchar(50)) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,cast(Id as varchar(50)) as Krec from AA_Warehouse where disabled=0 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);

        }

        /// <summary>
        /// `parid` is not used: every enabled warehouse is returned flat.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select  cast(id as varchar(50)) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,cast(Id as varchar(50)) as Krec from AA_Warehouse where disabled=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up an inventory item by `Id` without any `disabled` or `isSale` filter. Here
        /// `prec` is cast to text; the `PTypeID` overload returns the raw `Id` instead.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = @"select cast(Id as varchar(50)) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,cast(Id as varchar(50)) as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select cast(Id as varchar(50)) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Convenience overload that returns items rather than inventory classes.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db,parid,false);
        }

        /// <summary>
        /// Mirrors the partner version. With `onlyType` false it returns items with `isSale` 1,
        /// optionally limited to one inventory class. With `onlyType` true it returns one level of
        /// the inventory class tree, depth 1 when `parid` is blank or "00000", otherwise the
        /// children of `parid`.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                string ptypeInventoryClass = "";
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    ptypeInventoryClass = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            cast(Id as varchar(50)) as Prec,
                            cast(Id as varchar(50)) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + ptypeInventoryClass;
            }
            else
            {
                string ptypeClass;
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    ptypeClass = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    ptypeClass = " and c.idparent=@parid";
                }
                sql = @"select 
                                Id as Prec,
                                cast(Id as varchar(50)) as PtypeID,
                                cast(idparent as varchar(50)) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where disabled=0 " + ptypeClass;

            }

            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// S-type lookups are not backed by ERP data in this version: a single lookup returns null.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// The list form returns an empty list, not null.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }
        #region 

        /// <summary>
        /// 获取已经设置供应商关系的客户信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("AA_Partner b LEFT JOIN raldalin_sys_data..RaldalinSupplierRelations qc on b.id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.id");
            db.AddFilter("disabled=0");
            db.AddFilter("( partnerType=226 or partnerType=228 )");
            if (RelationsType== "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = "qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.id as ErpBtypeID,\r\nb.code as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.code", ErpNo, QueryOperator.Contains);
            db.AddWhereByTextBox("b.name", ErpName, QueryOperator.Contains);
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Resolves a shop supplier ID to the mapped ERP partner, joining the partner's salesman so
        /// the salesman's code, name and department come back in the same row. `Erec` and `EtypeID`
        /// both carry `idsaleman`. When the partner has no salesman, those person fields are null
        /// through the left join.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            string sql = @"  
                        select a.id             btypeid,
                        a.code           busercode,
                        a.name           bfullname,
                        0           as   Soncount,
                        a.idpartnerclass parid,
                        a.id             Brec,
                        a.idsaleman as   Erec,
                        b.code           EUserCode,
                        a.idsaleman as   EtypeID,
                        b.name as EFullName,
                        b.iddepartment  as DtypeID
                        from AA_Partner a
                        left join AA_Person as b    
                        on a.idsaleman = b.id  where a.id in (
                            select top(1) ErpBtypeID from raldalin_sys_data..RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Removes this shop's supplier relation rows whose ERP partner no longer exists. The
        /// orphan subquery spans all shops, and the outer `shopId` condition limits the delete to
        /// this shop.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join AA_Partner b on b.Id=qc.ErpBtypeID
                                          where b.Id is null) and shopId="+shopId;

            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取需要处理的供应商信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] arrReasonType = ReasonType.Split(',');
            bool allFlag = arrReasonType.Length == 0 || arrReasonType.Contains("0") || arrReasonType.Contains("");
            StringBuilder sbSql = new StringBuilder();
            // Reason 1: enabled partners whose `partnerType` is not 211, with no supplier relation
            // and no failure row for the shop.
            if (allFlag || arrReasonType.Contains("1"))
            {
                sbSql.AppendLine(string.Format(@"
                        select qc.ID,
                               qc.EcShopSupplierID,
                               qc.EcShopSupplierNo,
                               qc.EcShopSupplierName,
                               b.id   as ErpBtypeID,
                               b.code as ErpBtypeNo,
                               b.name as ErpBtypeName,
                               qc.CreateTime,
                               1     Reason,
                               b.MobilePhone ErpBtypeTel,
                               b.CheckAddress address,
                               '' parName,
                                        '' message
                        from AA_Partner b
                                 left join {0}RaldalinSupplierRelations qc on qc.ErpBtypeID = b.id  and qc.shopID={1}
                                 left join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID = b.id  and qpf.shopID={3}
                        where b.partnerType <> 211
                          and b.disabled = 0
                          and qc.ID is null
                          and qpf.ID is null", "raldalin_sys_data..",shopID,"raldalin_sys_data..",shopID));
            }
            // Reason 2: linked suppliers whose ERP code or name differs from the shop-side
            // supplier number or name stored in the relation, excluding those with a failure row.
            if (allFlag || arrReasonType.Contains("2"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendLine(string.Format(@"
                        select qc.ID,
                               qc.EcShopSupplierID,
                               qc.EcShopSupplierNo,
                               qc.EcShopSupplierName,
                               b.id   as ErpBtypeID,
                               b.code as ErpBtypeNo,
                               b.name as ErpBtypeName,
                               qc.CreateTime,
                               2     Reason,
                               b.MobilePhone ErpBtypeTel,
                               b.CheckAddress address,
                               '' parName,
                                        '' message
                        from AA_Partner b
                                 inner join {0}RaldalinSupplierRelations qc on qc.ErpBtypeID = b.id  and qc.shopID={1}
                                 left join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID = b.id  and qpf.shopID={3}
                        where b.partnerType <> 211
                          and b.disabled = 0
                          and qpf.ID is null
                          and  ( b.code <>  qc.EcShopSupplierNo or  qc.EcShopSupplierName <> b.name )
                        ","raldalin_sys_data..",shopID,"raldalin_sys_data..",shopID));
            }
            // Reason 3: this shop's supplier relations, with the partner joined only when it is
            // enabled and its `partnerType` is not 211. Rows are kept where that partner's code or
            // name differs from the stored shop-side values and no failure row matches the
            // partner.
            if (allFlag || arrReasonType.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendLine(string.Format(@"
                                select qc.ID,
                                       qc.EcShopSupplierID,
                                       qc.EcShopSupplierNo,
                                       qc.EcShopSupplierName,
                                       b.id   as ErpBtypeID,
                                       b.code as ErpBtypeNo,
                                       b.name as ErpBtypeName,
                                       qc.CreateTime,
                                       3     Reason,
                                       b.MobilePhone ErpBtypeTel,
                                       b.CheckAddress address,
                                       '' parName,
                                        '' message
                                from {0}RaldalinSupplierRelations qc 
                                         left join AA_Partner  b on qc.ErpBtypeID = b.id  and   b.partnerType <> 211 and b.disabled = 0 
                                         left join {1}RaldalinSupplierFail qpf on qpf.ErpBtypeID = b.id  and qpf.shopID={2}
                                where qc.shopID={3} 
                                  and qpf.ID is null
                                  and  ( b.code <>  qc.EcShopSupplierNo or  qc.EcShopSupplierName <> b.name)
                        ", "raldalin_sys_data..","raldalin_sys_data..",shopID,shopID));
            }
            // Reason 5: enabled, unlinked partners that have a failure row for the shop, carrying
            // the stored failure message.
            if (allFlag || arrReasonType.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendLine(string.Format(@"
                            select qc.ID,
                                    qc.EcShopSupplierID,
                                    qc.EcShopSupplierNo,
                                    qc.EcShopSupplierName,
                                    b.id   as ErpBtypeID,
                                    b.code as ErpBtypeNo,
                                    b.name as ErpBtypeName,
                                    qc.CreateTime,
                                    5     Reason,
                                    b.MobilePhone ErpBtypeTel,
                                    b.CheckAddress address,
                                    '' parName,
                                    qpf.message
                            from AA_Partner b
                                        left join {0}RaldalinSupplierRelations qc on qc.ErpBtypeID = b.id  and qc.shopID={1}
                                        inner join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID = b.id  and qpf.shopID={3}
                            where b.partnerType <> 211
                                and b.disabled = 0
                                and qc.ID is null
                        ", "raldalin_sys_data..",shopID,"raldalin_sys_data..",shopID));
            }
            // As with customers, an unknown reason list yields null and `rowCount` 0 instead of an
            // empty list.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");
            // Also filters the combined rows by `Reason` using the raw `ReasonType` text. For
            // example, "1,2" adds `y.Reason in (1,2)`. With "0,1", every block is built because of
            // the "0", but only Reason 1 rows pass this filter.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Contains);
            }
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取可以进行关系的供应商信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            return GetRaldalinSupplierRelations(db, ErpCustomerNo,ErpCustomerName,"1", shopID,  pageCurrent,  pageSize, out rowCount);
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Maps a shop employee to the ERP person through RaldalinEmployeeRelations. A disabled
            // person yields no entity.
            string sql = @"
                        select id    as etypeid,
                               code  as eusercode,
                               name  as efullname,
                               0 soncount,
                               '' as  parid,
                               id       as Erec,
                               iddepartment as DtypeID
                        from AA_Person a with (nolock )
                        where id in
                              (select top (1) ErpEtypeID from raldalin_sys_data..RaldalinEmployeeRelations where EcShopEmployeeID = @EmployeeId and shopID = @shopID)
                        and disabled=0";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取已经设置业务员关系的信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(" AA_Person b WITH (NOLOCK)\r\n                            LEFT JOIN raldalin_sys_data.dbo.RaldalinEmployeeSalesManRelations qc with (nolock) on b.id = qc.ErpEtypeID and qc.shopID=" + shopID, "b.code");
            db.AddFilter("b.disabled = 0");
            db.AddFilter("b.isSalesman = 1");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"
                            qc.ID,
                            qc.EcShopSalesManID,
                            qc.EcShopSalesManNo,
                            qc.EcShopSalesManName,
                            b.id   as ErpEtypeID,
                            b.code as ErpEtypeNo,
                            b.name as ErpEtypeName,
                            qc.CreateTime";
            if(!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.code", ErpNo, QueryOperator.Equal);
            }
            if(!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.name", ErpName, QueryOperator.Contains);
            }
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// 根据业务员ID获取ERP端的信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            string sql = @"               
                    select top (1) e.id   as etypeid,
                    e.code as eusercode,
                    e.name as efullname,
                    0      as Soncount,
                    ''     AS parid,
                    e.id   as Erec,
                    d.id   as DtypeID,
                    d.name    DFullName,
                    d.code    DUserCode
                    from AA_Person e with(nolock)
                        left join AA_Department d with(nolock) on e.iddepartment = d.id and d.disabled = 0
                    where e.id in (select top (1) ErpEtypeID
                            from raldalin_sys_data..RaldalinEmployeeSalesManRelations
                            where EcShopSalesManID = @SalesManId
                                and shopID = @shopID)
                    and e.disabled = 0";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Finds this shop's storage relations whose ERP warehouse code is in the given list. The
        /// code values are bound as numbered parameters, while `shopId` is formatted into the text
        /// as a quoted literal.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db,int shopId, List<string> storagNo)
        {
            string storName= AddInListParams(db, "storagNo", storagNo);
            string sql= string.Format(@"select a.*,b.Id as ERPType
                            from  {0}RaldalinStorageRelations a inner join AA_Warehouse b on a.ErpStorageID=b.Id where b.code in({1}) and a.shopID='{2}'"
                ,"raldalin_sys_data..", storName,shopId);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// Looks up warehouses by a list of codes, with no `disabled` filter. An empty or null list
        /// turns into `in (NULL)`, which matches no rows.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            string sql= "select id as ktypeid,code as kusercode,name as kfullname,id as Krec from AA_Warehouse where code in (" + AddInListParams(db, "userCode", userCode)+")";
            return db.GetEntityList< KtypeInfo >(sql);
        }

        /// <summary>
        /// Looks up a person by exact code, with no `disabled` or `isSalesman` filter.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            string sql = "select id as etypeid,code as eusercode,name as efullname,id as erec from AA_Person where code=@usercode";
            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion

        /// <summary>
        /// 获取erp客户业务员的关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            string sql = string.Format(@"
                                    select qcr.EcShopStoreID,
                                           qcr.EcShopStoreNo,
                                           qcr.EcShopStoreName,
                                           qcr.ErpBtypeID       as ErpBtypeId,
                                           qcr.ErpBtypeNo       as ErpBtypeNo,
                                           qcr.ErpBtypeName     as ErpBtypeName,
                                           B.EcShopSalesManID   AS EcShopEmployeeID,
                                           B.EcShopSalesManNo   AS EcShopEmployeeNo,
                                           B.EcShopSalesManName AS EcShopEmployeeName,
                                           B.ErpEtypeID         as ErpEtypeId,
                                           B.ErpEtypeNo         as ErpEtypeNo,
                                           B.ErpEtypeName       AS ErpEtypeName
                                    from AA_Partner A WITH (NOLOCK)
                                             INNER JOIN AA_Person P with (NOLOCK) ON A.idsaleman = P.id AND P.disabled = 0
                                             INNER JOIN raldalin_sys_data..RaldalinEmployeeSalesManRelations B WITH (NOLOCK) ON A.idsaleman = B.ErpEtypeID AND B.shopId={0}
                                             INNER JOIN raldalin_sys_data..RaldalinCustomerRelations qcr WITH (NOLOCK) ON qcr.ErpBtypeID = A.id AND qcr.shopId={1}
                                    WHERE A.disabled = 0
                                ", param.shopId, param.shopId);

            db.PageSize = param.pageSize;
            // `ColumnNames` "*" passes every column of the derived table through, and
            // `a.ErpEtypeId` is the key column given to the pager.
            db.AddSelect("( "+ sql + ") a", "a.ErpEtypeId");
            db.ColumnNames = "*";
           
            int rowCount, pageCount;
            var data = db.GetResultToTable(param.pageIndex, out pageCount, out rowCount);

            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data=data.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount=rowCount,
                pageSize=param.pageSize,
                rowCount=pageCount
            };
        }

        /// <summary>
        /// Finds this shop's storage relations by shop-side storage IDs and returns the ERP
        /// warehouse details, with `ERPType` set to the warehouse `Id`. The `shopID` is written
        /// into the SQL as a quoted literal.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            string kid = AddInListParams(db, "kid", kids);
            string sql = string.Format(@"select 
                              k.id as ErpStorageID,
                              k.name as ErpStorageName,
                              k.code as ErpStorageNo,
                              a.EcShopStorageID,
                              a.EcShopStorageName,
                              a.EcShopStorageNo,
                              k.id as ERPType
                          from {0}RaldalinStorageRelations  a
                          inner join AA_Warehouse k  WITH(NOLOCK) on a.ErpStorageID=k.id 
                          where   a.EcShopStorageID in({1}) and  a.shopID='{2}'",
                "raldalin_sys_data..",kid,cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        private static string AddInListParams(IDataBase db, string prefix, List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                return "NULL";
            }
            List<string> names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                string name = prefix + i;
                db.AddInParam(name, values[i]);
                names.Add("@" + name);
            }
            return string.Join(",", names.ToArray());
        }
    }
}
