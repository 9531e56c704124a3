/*
 * Reads ERP data for one database layout. It lists account sets from the server's master database,
 * resolves units, departments, employees, warehouses and products by s_ID or s_FullID, and lists
 * children under a parent. It also reconciles ERP customer units against the relation and failure
 * tables in raldalin_sys_data. Most lookups register named parameters on the passed IDataBase with
 * AddInParam and then run SQL that refers to them, so both steps must use the same instance. Paged
 * methods configure that instance through AddSelect, AddFilter, ColumnNames, AddWhereByTextBox and
 * PageSize, and only then call GetResultToTable. GetErpType chains several lookups to validate a
 * stored shop configuration and build its ERP defaults.
 */
using System;
using System.Xml.XPath;
using System.Text;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// Every member is declared override of a member of Interface.IConfig, so callers reach this
    /// code through that base type.
    /// </summary>
    public class Config : Interface.IConfig
    {
        /// <summary>
        /// Opens its own connection to the master database with the given credentials and maps each
        /// Sub_List row to a ZTModel. DBName becomes ZT, and ZTName is used as the display name, or
        /// ZTRemark when ZTName is empty. An empty Sub_List gives an empty list, not null.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            #region 版本1查询账套sql


            // Uses a separate IDataBase bound to master, because Sub_List is read there rather
            // than inside an account-set database.
            IDataBase dbMaster = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = @"SELECT [id]
                          ,[DBName]
                          ,[ZTName]
                          ,[ZTRemark]
                          ,[flgUse]
                          ,[flgVer]
                          ,[flgBak]
                          ,[ZTAbst]
                          ,[SybCheck]
                          ,[SMSPL]  FROM Master.[dbo].[Sub_List]";


            DataTable dt = dbMaster.GetDataTable(sql);
            List<ZTModel> lstZT = new List<ZTModel>();
            ZTModel zt;

            // Of the columns selected, only DBName, ZTName and ZTRemark are read. The row count is
            // cached in length before the loop starts.
            for (int i = 0, length = dt.Rows.Count; i < length; i++)
            {
                zt = new ZTModel();
                // DBNull.ToString() returns an empty string. A NULL ZTName therefore becomes ""
                // and triggers the ZTRemark fallback below, the same as an empty name would.
                zt.ZT = dt.Rows[i]["DBName"].ToString();
                zt.ZTName = dt.Rows[i]["ZTName"].ToString();
                if (string.IsNullOrEmpty(zt.ZTName))
                {
                    zt.ZTName = dt.Rows[i]["ZTRemark"].ToString();
                }
                lstZT.Add(zt);
            }
            return lstZT;
            #endregion
        }

        #region 获取购销单位(单户、商家)

        /// <summary>
        /// Looks up one unit by its s_id and aliases the columns to the BtypeInfo member names.
        /// GetErpType relies on this to check the configured default unit.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql = "select s_id as Brec,S_FullID as BtypeID,S_ParentID as ParID,u_Code as BUserCode,u_Name as BFullName,s_SonCount as Soncount from Units where s_id=@brec ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same unit projection as GetBtypeInfoByBrec, but matched on S_FullID instead of s_id.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql = "select s_id as Brec,S_FullID as BtypeID,S_ParentID as ParID,u_Code as BUserCode,u_Name as BFullName,s_SonCount as Soncount from Units where S_FullID=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Passes onlyType false, so leaf units are returned as well as units that have children.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // Children of parid are limited to rows whose s_Syb is not -1 and whose UnitClass is
            // one of the two customer values.
            sql = "select s_id as Brec,S_FullID as BtypeID,S_ParentID as ParID,u_Code as BUserCode,u_Name as BFullName,s_SonCount as Soncount from Units where s_Syb != -1 and (UnitClass='客户' or UnitClass='两者皆是') and S_ParentID=@parid ";
            if (onlyType)
            {
                // With onlyType set, only units with s_SonCount above zero remain. For example, a
                // parent holding one group and two leaves returns just the group.
                sql += " and s_SonCount>0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }


        #endregion

        #region 获取电商用户对应的ERP购销单位

        /// <summary>
        /// Removes this shop's relation rows whose ErpBtypeID matches no Units.s_Id. The inner left
        /// join with an is-null test finds the orphaned IDs, and the outer shopId condition limits
        /// the delete to one shop. shopId is an int and is appended to the SQL text.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join Units b on b.s_Id=qc.ErpBtypeID
                                          where b.s_Id is null) and shopId=" + shopId;
            db.ExecSQL(sql);

        }
       
        /// <summary>
        /// Packs the three filters into a QueryPageParam and calls the QueryPageParam overload. It
        /// then copies the total row count back to the out parameter. Null or blank filter values
        /// add no condition.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam() { shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize, dicWhere = dicWhere };
            List<RaldalinCustomerRelations> list = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }
        /// <summary>
        /// Lists every leaf customer unit and left-joins this shop's relation rows, so units
        /// without a link still appear with null relation columns. The text from
        /// GetProductWhereByDcWhere is appended after the fixed conditions. The page and row counts
        /// are written back into query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            // This runs before the query executes because it registers @ErpNo, @ErpName and @ParID
            // on db. Its clauses use the aliases b and qc, which the query below defines.
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            string strSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.S_ID as ErpBtypeID,
                                b.u_Code as ErpBtypeNo,
                                b.u_Name as ErpBtypeName,
                                qc.CreateTime
                            from Units b 
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.s_Id=qc.ErpBtypeID and qc.shopID={1}
                            where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass='客户' or b.UnitClass='两者皆是') {2}", "raldalin_sys_data..", query.shopId, strWhere);
            // The full query is wrapped as derived table y and handed to AddSelect together with
            // y.ErpBtypeID. The paging call then works on that one table.
            db.AddSelect("(" + strSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int _rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out _rowCount, out pageCount);
            query.rowCount = _rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Turns a filter dictionary into SQL text that begins with " and". A null or empty
        /// dictionary, unknown keys and blank values all add nothing. Each recognised non-blank key
        /// appends one clause on alias b or qc and, where needed, registers its parameter on db.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;

            StringBuilder sbWhere = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out ErpNo))
            {
                if (!string.IsNullOrWhiteSpace(ErpNo))
                {
                    // The wildcards go into the parameter value, not the SQL text. For example,
                    // ErpNo "AB" binds @ErpNo as "%AB%", which matches any code containing AB.
                    db.AddInParam("ErpNo", "%" + ErpNo + "%");
                    sbWhere.Append(" and b.u_Code like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName))
            {
                if (!string.IsNullOrWhiteSpace(ErpName))
                {
                    db.AddInParam("ErpName", "%" + ErpName + "%");
                    sbWhere.Append(" and b.u_Name like @ErpName");
                }
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType))
            {
                if (!string.IsNullOrWhiteSpace(RelationsType))
                {
                    // "1" keeps units that already have a relation row for the shop and "2" keeps
                    // units without one. Any other value adds no clause.
                    switch (RelationsType)
                    {
                        case "1":
                            sbWhere.Append(" and qc.ID is not null");
                            break;
                        case "2":
                            sbWhere.Append(" and qc.ID is null");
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
                    // Matches a prefix of s_ParentID as long as the given value. For example,
                    // ParID "0001" produces left(b.s_ParentID,4)=@ParID. Only the length is
                    // written into the SQL; the value itself is bound as a parameter.
                    sbWhere.Append(string.Format(" and left(b.s_ParentID,{0})=@ParID", ParID.Length));
                }
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// Returns only the first page of ten leaf customer units with their relation columns for
        /// the shop. An optional ErpNo filter is added through AddWhereByTextBox without an
        /// explicit operator, unlike the Like filters in the other listing methods.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            int rowcount;
            int pagecount;
            // The page index and PageSize are fixed here. Callers cannot reach rows beyond the
            // first ten.
            int _pageIndex = 1;
            List<RaldalinCustomerRelations> list;
            db.PageSize = 10;
            db.AddSelect("Units b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.s_Id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.s_ID");
            db.AddFilter(" b.s_Syb != -1");
            db.AddFilter("b.s_SonCount=0");
            db.AddFilter(" (b.UnitClass='客户' or b.UnitClass='两者皆是') ");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.S_ID as ErpBtypeID,
                               b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.u_Code", ErpNo);
            }
            list = db.GetResultToTable(_pageIndex, out rowcount, out pagecount).ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }

        /// <summary>
        /// Starts from relation rows and joins the ERP units they point to. Optional code and name
        /// filters use Like. Results are paged by qc.ErpBtypeID, and the total count is returned
        /// through rowCount.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // This initial empty list is replaced by the query result before it is returned.
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join, not the WHERE clause. Relation rows of other
            // shops get a null unit and are then dropped by the b.s_ID filter, so only this shop's
            // rows whose unit still exists remain.
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN Units b on b.s_Id=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.s_ID is not null");
            db.ColumnNames = "b.s_Id as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.u_Code", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.u_Name", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }


        /// <summary>
        /// ReasonType is a comma-separated list of codes 1 to 5. Each selected code adds one SELECT
        /// with the same column list, and the SELECTs are joined with union ALL, wrapped as y,
        /// filtered by code and name, and paged. For example, "2,3" builds two branches. ReasonType
        /// must not be null, because Split is called on it.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] ReasonTypeArray = ReasonType.Split(',');
            // "".Split(',') gives one empty item. An empty ReasonType, like one containing "0",
            // therefore selects all five reasons.
            bool IsSearchAll = (ReasonTypeArray.Length == 0 || ReasonTypeArray.Contains("0") || ReasonTypeArray.Contains(""));
            StringBuilder sbSql = new StringBuilder();
            // New customers have no relation row for this shop and no failure row. Their code and
            // name must also be unique among customer leaf units, because duplicates are reported
            // only under reason 4.
            if (IsSearchAll || ReasonTypeArray.Contains("1"))
            {
                // Reason 1 rows take the phone and both balances from Units. EcShopStoreID is 0
                // because no relation row exists yet.
                sbSql.Append(string.Format(@" select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,b.mobileTel as ErpBtypeTel,
                b.Areceive as YsTotal,b.APayDue as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from Units b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={3}
                left join (select u_Code,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code )g1 on g1.u_Code=b.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name )g2 on g2.u_Name=b.u_Name and g2.num>1
                where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and g1.u_Code is null and g2.u_Name is null
                and (b.UnitClass = '客户' or b.UnitClass = '两者皆是')
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            if (IsSearchAll || ReasonTypeArray.Contains("2"))
            {
                // " union ALL " is only inserted when an earlier branch already exists, so the
                // text never starts with a union.
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 2 lists linked units whose name or code, or whose receivable or payable
                // balance, differs from the copy stored on the relation row. NULL balances count
                // as 0 on both sides, so Areceive 100 against a NULL YsTotal compares 100 with 0
                // and is listed. Failed units and units with duplicate codes or names are
                // excluded, as in reason 1.
                sbSql.Append(string.Format(@" 
                --修改 
                 select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,'' as ErpBtypeTel,
                 b.Areceive as YsTotal,b.APayDue as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from Units b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={3}
                left join (select u_Code,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code )g1 on g1.u_Code=b.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name )g2 on g2.u_Name=b.u_Name and g2.num>1
                 where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.u_Name!= qc.ErpBtypeName Or b.u_Code!=qc.ErpBtypeNo or isnull(b.Areceive,0)!=isnull(qc.YsTotal,0) or isnull(b.APayDue,0)!=isnull(qc.YfTotal,0) )
                 and g1.u_Code is null and g2.u_Name is null
                 and(b.UnitClass = '客户' or b.UnitClass = '两者皆是')
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            if (IsSearchAll || ReasonTypeArray.Contains("3"))
            {
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 3 lists this shop's relation rows that have no failure row and whose unit
                // is missing or has s_Syb equal to -1, since that test sits in the join. Code and
                // name come from the relation row, and the balances are reported as 0. shopID
                // fills three of the placeholders.
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN Units b on qc.ErpBtypeID = b.S_ID  and  b.s_Syb != -1  and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.S_ID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            if (IsSearchAll || ReasonTypeArray.Contains("4"))
            {
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 4 reports each duplicate code and each duplicate name among leaf customer
                // units as one row per value. The top 1 subqueries search all Units without the
                // leaf or customer filter and without ordering to pick a representative ID and the
                // other field. The branch has no shop filter, and a value duplicated in both code
                // and name appears once in each half.
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.S_ID from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeID,
                b.u_Code as ErpBtypeNo,
                (select top 1 b1.u_name from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Units b
                where b.s_Syb != -1 and b.s_SonCount = 0  and(b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.S_ID from Units b1 where b1.u_Name = b.u_Name) as ErpBtypeID,
                (select top 1 b1.u_Code from Units b1 where b1.u_Name = b.u_Name) as ErpBtypeNo,
                b.u_Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from Units b
                where b.s_Syb != -1 and b.s_SonCount = 0  and(b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name HAVING count(1) > 1  ");
            }
            if (IsSearchAll || ReasonTypeArray.Contains("5"))
            {
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 5 returns every failure row of the shop with its stored message. Code and
                // name come from a left join to Units, so they are NULL when the unit no longer
                // exists.
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join Units b on qpf.ErpBtypeID=b.S_ID 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // The SQL stays empty only when no item is 0, empty or 1 to 5, for example "7". In
            // that case the method returns null with rowCount 0, not an empty list.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // Wrapping the whole union as y lets the code and name filters below apply to every
            // branch at once.
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }

        #endregion

        #region 获取部门

        /// <summary>
        /// Looks up one department by s_ID. GetErpType uses it to check the configured department.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select s_FullID as Dtypeid,u_Code as DUserCode,u_Name as DFullName,s_soncount,s_ParentID as ParID,s_ID as Drec from Department where s_ID=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            // Same department projection, matched on s_FullID.
            string sql = "select s_FullID as Dtypeid,u_Code as DUserCode,u_Name as DFullName,s_SonCount as soncount,s_ParentID as ParID,s_ID as Drec from Department where s_FullID=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Lists only children whose s_Syb equals 1. The employee and warehouse child lists use
        /// s_Syb != -1 instead.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select s_FullID as Dtypeid,u_Code as DUserCode,u_Name as DFullName,s_SonCount as soncount,s_ParentID as ParID,s_ID as Drec from Department where s_Syb=1 and s_ParentID=@parid ";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        #endregion

        #region 获取职员

        /// <summary>
        /// Looks up one employee by s_ID. GetErpType uses this lookup to validate the configured
        /// salesperson.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = "select s_FullID as etypeid,u_Code as eusercode,u_Name AS efullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Erec from Employee where s_ID=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Same employee projection, matched on s_FullID.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = "select s_FullID as etypeid,u_Code as eusercode,u_Name AS efullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Erec from Employee where s_FullID=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists employees under parid whose s_Syb is not -1.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select s_FullID as etypeid,u_Code as eusercode,u_Name AS efullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Erec from Employee where s_Syb!=-1 and s_ParentID=@parid";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        #endregion

        #region 获取电商用户对应的ERP购销单位

        /// <summary>
        /// Finds the relation row for this shop and EC user, taking one ErpBtypeID with top(1) when
        /// several rows match, and then loads that unit. The parameters are added after the SQL
        /// string is built but before GetDataTable runs it, which is the order that matters.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"  
                    select s_FullID as btypeid,u_Code as busercode,u_Name as bfullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Brec from Units where s_ID in (
                   select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        #endregion

        #region 其他基础资料

        /// <summary>
        /// Validates the stored configuration in a fixed order: unit, then warehouse, then
        /// employee. A lookup that returns null or reports its key as "0" makes the method return
        /// null at once. On success the result carries those IDs, a department, a delivery-fee
        /// product ID or "", and the fixed STypeId "00001".
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp raldalinErp = new RaldalinConfigErp();
            //--Brec：默认购销单位Brec，Krec：单户，零散，KrecB：商家，Erec：职员，DTypeId：部门，ShopID：店铺ID，
            //判断单位是否存在
            BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btypeInfo == null || btypeInfo.Brec == "0")
            {
                return null;
            }
            raldalinErp.BTypeId = cfg.Brec;

            //判断仓库是否存在
            KtypeInfo ktypeInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            if (ktypeInfo == null || ktypeInfo.Krec == "0")
            {
                return null;
            }
            raldalinErp.KTypeId = cfg.Krec;

            //判断销售员是否存在
            EtypeInfo etypeInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            if (etypeInfo == null || etypeInfo.Erec == "0")
            {
                return null;
            }
            raldalinErp.ETypeId = cfg.Erec;

            // This block runs only when cfg.Drec is null or empty. If the lookup fails, cfg.Drec
            // is set to "", which also changes the caller's cfg object.
            if (string.IsNullOrEmpty(cfg.Drec))
            {
                //判断部门是否存在
                DtypeInfo dtypeInfo = GetDtypeInfoByDrec(db, cfg.Drec);
                if (dtypeInfo == null || dtypeInfo.Drec == "0")
                {
                    cfg.Drec = "";
                }
            }
            raldalinErp.DTypeId = cfg.Drec;

            //默认从销售员中取出部门
            if (!string.IsNullOrEmpty(raldalinErp.ETypeId))
            {
                // When ETypeId is non-empty, the employee's Dept_ID replaces whatever department
                // the step above assigned.
                db.AddInParam("deptErec", raldalinErp.ETypeId);
                string sqlV = "select Dept_ID from Employee where s_ID=@deptErec";
                raldalinErp.DTypeId = db.GetString(sqlV);
            }
            // A department that does not convert to a positive number through ToInt32IfNull
            // becomes "-1". For example, Dept_ID "12" is kept, while "" or "0" becomes "-1".
            raldalinErp.DTypeId = raldalinErp.DTypeId.ToInt32IfNull(0) > 0 ? raldalinErp.DTypeId : "-1";
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                raldalinErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                raldalinErp.DlyFeePTypeId = "";
            }
            raldalinErp.STypeId = "00001";

            return raldalinErp;

        }
        /// <summary>
        /// Looks up one warehouse by s_ID. GetErpType uses it to validate cfg.Krec.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select  s_FullID as ktypeid,u_Code as kusercode,u_Name as kfullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Krec from StorHouse where s_ID=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Maps an EC storage ID to an ERP warehouse through RaldalinStorageRelations for the shop,
        /// taking one ErpStorageID with top(1) when several rows match.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select  s_FullID as ktypeid,u_Code as kusercode,u_Name as kfullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Krec from StorHouse
                      where s_ID in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Same warehouse projection, matched on s_FullID.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select  s_FullID as ktypeid,u_Code as kusercode,u_Name as kfullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Krec from StorHouse where s_FullID=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Lists warehouses under parid whose s_Syb is not -1.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select  s_FullID as ktypeid,u_Code as kusercode,u_Name as kfullname,s_SonCount as soncount,s_ParentID as parid,s_ID as Krec from StorHouse where s_Syb!=-1  and s_ParentID=@parid";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up one product by s_ID.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = "select s_FullID as ptypeid,u_Code as pusercode,u_Name as pfullname, s_SonCount as soncount,s_ParentID as parid,s_ID as prec from Product where s_ID=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Same product projection, matched on s_FullID.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = "select s_FullID as ptypeid,u_Code as pusercode,u_Name as pfullname, s_SonCount as soncount,s_ParentID as parid,s_ID as prec from Product where s_FullID=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Passes onlyType false, so leaf products are included.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Lists children of parid whose s_syb equals 1. With onlyType set, only products that have
        /// children (s_SonCount&gt;0) remain.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "select s_FullID as ptypeid,u_Code as pusercode,u_Name as pfullname, s_SonCount as soncount,s_ParentID as parid,s_ID as prec from Product where s_ParentID=@parid and s_syb=1";
            if (onlyType)
            {
                sql += " and s_SonCount>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// Returns an empty list without querying, whatever the parid.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        /// <summary>
        /// Deletes this shop's supplier relation rows whose ErpBtypeID has no matching btype.bid.
        /// Unlike the customer methods, it checks the btype table rather than Units.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join btype b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Runs no query and always returns null with rowCount 0, so callers must handle a null
        /// list.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// Likewise returns null with rowCount 0 without touching the database.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        #endregion
    }
}
