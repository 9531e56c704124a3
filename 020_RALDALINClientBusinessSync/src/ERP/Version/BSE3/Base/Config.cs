/*
 * Provides ERP lookups and sync queries over SQL Server databases that contain tables such as kh,
 * AA_Inventory and AA_InventoryClass, for the customer, product and supplier screens.
 * GetAccounting opens the server's master database and lists candidate databases. The other
 * methods receive an IDataBase already bound to one such database and read or clean relation rows
 * kept in the raldalin_sys_data database. Paged methods share one pattern on that IDataBase:
 * register parameters, call AddSelect, AddFilter, ColumnNames or AddWhereByTextBox, set PageSize,
 * then GetResultToTable. Many lookups ignore their arguments and return fixed objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Request;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    /// <summary>
    /// Implements the IConfig members by overriding them; only some members query the database, and
    /// the rest build their results in code.
    /// </summary>
    public class Config : IConfig
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to the master database with the given server and credentials, so the
            // sysdatabases listing below covers every database on that server.
            IDataBase dbMaster = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            // Leaves out the system databases and two sample databases by name; every other
            // database becomes a candidate for the per-database check below.
            string sql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";

            DataTable dt = dbMaster.GetDataTable(sql);

            List<ZTModel> model = new List<ZTModel>();
            ZTModel ztm;
            StringBuilder query = new StringBuilder();
            // Reuses one StringBuilder across iterations, which is why it is cleared at the start
            // of each pass.
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                var dbName = dt.Rows[i]["name"].ToString();
                query.Clear();

                // Builds a batch that yields a row only when the database has an object named cp.
                // For a database named Sales the batch selects '' as ZTName and 'Sales' as ztdb;
                // otherwise the batch yields no row.
                query.Append("if exists(select * from  [" + dbName + "]..sysobjects where name = 'cp' )");
                query.Append(" select '' as ZTName,'" + dbName + "' as ztdb");
                query.AppendLine();
                DataRow zt;
                try
                {
                    zt = dbMaster.GetDataRow(query.ToString());
                }
                catch (System.Exception)
                {
                    // Any exception raised while probing one database skips only that database, so
                    // the remaining databases are still checked.
                    continue;
                }
                if (zt != null)
                {
                    ztm = new ZTModel();
                    ztm.ZT = zt["ztdb"].ToString();
                    ztm.ZTName = zt["ZTName"].ToString();
                    // The probe always selects an empty ZTName, so this branch always runs and the
                    // database name doubles as the display name.
                    if (string.IsNullOrEmpty(ztm.ZTName))
                    {
                        ztm.ZTName = ztm.ZT;
                    }
                    model.Add(ztm);
                }
            }
            return model;
        }



        /// <summary>
        /// Returns a fresh BtypeInfo with default members, whatever brec is, and makes no query.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            return new BtypeInfo();
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            return new BtypeInfo();
        }


        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Ignores parid and onlyType and always returns the same single fixed entry, so callers
        /// see one customer class whatever they ask for.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            return new List<BtypeInfo>(){new BtypeInfo(){
                Erec = 0,
                Brec = "0",
                BFullName = "百盛ES",
                BUserCode = "00000001",
                BtypeID = "00000001",
                BtypeID2 = "00000001",
                BtypeID3 = "00000001",
            }};
            
        }




        /// <summary>
        /// Deletes this shop's customer relation rows whose ErpBtypeID no longer matches any khbh
        /// in kh. The subquery spans all shops; the outer shopId condition limits the delete to one
        /// shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.khbh is null) and shopId=" + shopId;

            db.ExecSQL(sql);
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary yields an empty fragment, and no parameters are added.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder sb = new StringBuilder();

            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sb.Append(" and b.khbh like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.dwmc like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // Only "1" (linked, qc.ID present) and "2" (unlinked, qc.ID absent) narrow the
                // result; any other value adds nothing.
                switch (RelationsType)
                {
                    case "1"://已关联
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qc.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // This matches customers whose class inId starts with the inId of the chosen
                // class, which takes in all descendant classes. The caller joins t_bs_customerClass
                // as c.
                sb.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return sb.ToString();
        }


        /// <summary>
        /// Lists active customers (khlx=0 and sfyx=1) with any relation row they have for the shop,
        /// paged by the values in query. The page and row totals are written back onto query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before GetResultToTable because it adds the @ErpNo, @ErpName and @ParID
            // parameters to the same db.
            var whereString = GetProductWhereByDcWhere(db, query.dicWhere);
            // The left join on the relation table keeps customers that have no relation for this
            // shop. Their qc columns come back null, and the RelationsType filter relies on that.
            string filterSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.khbh as ErpBtypeID,
                                b.khbh as ErpBtypeNo,
                                b.dwmc as ErpBtypeName,
                                qc.CreateTime
                            from kh b 
                            LEFT JOIN t_bs_customerClass c on b.idpartnerclass=c.id
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID={1}
                            where khlx=0 and sfyx=1 {2}", "raldalin_sys_data..", query.shopId, whereString);
            // Wraps the whole query as derived table y, so paging works on the joined and filtered
            // rows.
            db.AddSelect("(" + filterSql + ")y", "y.ErpBtypeID");

            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Same listing as the QueryPageParam overload but built with the IDataBase filter helpers.
        /// It also excludes PartnerType N'226' and has no class filter. RelationsType "1" keeps
        /// linked customers, "2" keeps unlinked ones, and any other value keeps both.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> customerRelationLst = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");

            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.khbh as ErpBtypeID,
b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";

            // Matching of these text values is left to AddWhereByTextBox, which receives the raw
            // ErpNo and ErpName.
            db.AddWhereByTextBox("b.khbh", ErpNo);
            db.AddWhereByTextBox("b.dwmc", ErpName);

            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }



        /// <summary>
        /// Returns at most 10 rows, always from page 1, of active customers whose code is matched
        /// against erpNo with QueryOperator.LeftLike. The column list omits IsEcDelete, so that
        /// member keeps its default in the results.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            db.PageSize = 10;
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopId, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.khbh as ErpBtypeID,
b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";

            db.AddWhereByTextBox("b.khbh", erpNo, QueryOperator.LeftLike);

            int rowCount;
            int pageCount;
            var dt = db.GetResultToTable(1, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Lists this shop's relation rows whose ERP customer still exists, returning only code and
        /// name columns.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join's ON clause, so relation rows of other shops
            // find no kh match. The b.khbh filter below then drops them, together with relations
            // whose customer is gone.
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN kh b on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.khbh is not null");

            db.ColumnNames = @"b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName ";
            // A null or empty code or name adds no condition, so all matching relations are
            // returned.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.khbh", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.dwmc", ErpCustomerName);
            }

            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            list = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return list;

        }

        /// <summary>
        /// Builds a UNION ALL of the selected reason sections. Each section yields the same columns
        /// in the same order: code, name, phone, two zero totals, the Reason number 1 to 5,
        /// EcShopStoreID and a message. The union is then wrapped, filtered and paged. Example:
        /// ReasonType "1,3" runs only the sections for Reason 1 and Reason 3, joined by one union
        /// ALL.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // A null ReasonType throws here. An empty string splits to one empty item, which sets
            // isAll, so every section is included, as it is when "0" is listed.
            var ReasonTypeArr = ReasonType.Split(',');
            bool isAll = ReasonTypeArr.Length == 0 || ReasonTypeArr.Contains("0") || ReasonTypeArr.Contains("");
            StringBuilder sb = new StringBuilder();

            if (isAll || ReasonTypeArr.Contains("1"))//全部||新增
            {
                // Reason 1 rows are active customers with neither a relation nor a failure row for
                // this shop. Both their code and their name must be unique among active customers,
                // and PartnerType must not be N'226'.
                sb.Append(string.Format(@"
                select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from kh b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={3}
                where khlx=0 and sfyx=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                and PartnerType <>  N'226'
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            if (isAll || ReasonTypeArr.Contains("2"))//修改
            {
                // The separator is added only when an earlier section was written, so the SQL
                // never starts with union ALL.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2 rows are linked customers without a failure row whose current name or
                // code differs from the values stored in the relation, under the same uniqueness
                // conditions as Reason 1.
                sb.Append(string.Format(@" 
                --修改 
                 select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from kh b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={3}
                 where khlx=0 and sfyx=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.dwmc!= qc.ErpBtypeName Or b.khbh!=qc.ErpBtypeNo )
                 and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                 and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            if (isAll || ReasonTypeArr.Contains("3"))//删除
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 3 rows are relation rows of this shop whose customer no longer appears as
                // an active kh row. Because khlx and sfyx sit in the join, a customer that still
                // exists but is inactive also counts as missing here.
                sb.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN kh b on qc.ErpBtypeID = b.khbh  and khlx=0 and sfyx=1 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.khbh is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            if (isAll || ReasonTypeArr.Contains("4"))//编号重复
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 4 is made of two grouped queries. The first returns one row per
                // duplicated code and the second one row per duplicated name. The other columns
                // come from a top 1 subquery, so which duplicate supplies them is not fixed.
                sb.Append(@" 
               --编号重复
                 select(select top 1 b1.khbh from kh b1 where b1.khbh = b.khbh) as ErpBtypeID,
                b.khbh as ErpBtypeNo,
                (select top 1 b1.dwmc from kh b1 where b1.khbh = b.khbh) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from kh b
                where khlx=0 and sfyx=1 and PartnerType <>  N'226' GROUP BY b.khbh HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeID,
                (select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeNo,
                b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from kh b
                where khlx=0 and sfyx=1  and PartnerType <>  N'226' GROUP BY b.dwmc HAVING count(1) > 1 ");
            }
            if (isAll || ReasonTypeArr.Contains("5"))//失败列表
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 5 lists every failure row for the shop with its stored message. The left
                // join keeps failure rows whose customer is missing, and then the code and name
                // come back null.
                sb.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join kh b on qpf.ErpBtypeID=b.khbh 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // When ReasonType lists none of 0 to 5, and is not empty, no section is built;
            // rowCount is set to 0 and null is returned instead of a list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");

            // These filters apply to the columns of the combined result, so they narrow every
            // reason section alike.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);//编号
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);//名称
            }

            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Returns the same fixed department object whatever drec is, without a query; the two
        /// methods below do the same.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            return new DtypeInfo
            {
                DFullName = "百盛ES",
                Drec = "0",
                DtypeID = "0001",
                DUserCode = "0001",
            };
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            return new DtypeInfo
            {
                DFullName = "百盛ES",
                Drec = "0",
                DtypeID = "0001",
                DUserCode = "0001",
            };
        }



        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {

            return new List<DtypeInfo>() { new DtypeInfo {
                DFullName = "百盛ES",
                Drec = "0",
                DtypeID = "0001",
                DUserCode = "0001",
              } 
            };
        }


        /// <summary>
        /// Returns a fixed employee object with department names filled in; the etypeid overload
        /// below returns the same values.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            return new EtypeInfo
            {
                EFullName = "百盛ES",
                EUserCode = "00001",
                Erec = "1",

                DFullName = "百盛ES",
                DUserCode = "000001",
            };
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            return new EtypeInfo
            {
                EFullName = "百盛ES",
                Erec = "1",
                EUserCode = "00001",

                DFullName = "百盛ES",
                DUserCode = "000001",
            };
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            return new List<EtypeInfo>() { new EtypeInfo {
                 EUserCode = "0001",
                 Erec = "1",
                 EFullName = "百盛ES"
            } };
        }



        /// <summary>
        /// Looks up the ERP customer linked to a shop user. It takes the top(1) ErpBtypeID from
        /// this shop's relation rows for that EcShopStoreID and reads the matching kh rows. The Id,
        /// Code, Name and salesman and department ids of kh are mapped onto the BtypeInfo member
        /// names.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from kh where khbh in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";

            // The parameters are added to db before the query, and the SQL refers to them as
            // @userid and @shopID.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Assembles the ERP defaults for a shop configuration. The customer code comes from
        /// GetBtypeInfoByBrec, the store, employee and department ids are copied from cfg, and the
        /// employee's display name is looked up when an employee id is set.
        /// </summary>
        public override RaldalinConfigErp GetErpType(Infrastructure.DataBase.IDataBase db, Model.RaldalinConfig cfg)
        {
            RaldalinConfigErp cfgErp = new RaldalinConfigErp();
            BtypeInfo bType = GetBtypeInfoByBrec(db, cfg.Brec);
            if (bType == null)
            {
                return null;
            }
            cfgErp.BTypeId = bType.BUserCode;
            cfgErp.KTypeId = cfg.Krec;
            cfgErp.ETypeId = cfg.Erec;
            cfgErp.DTypeId = cfg.Drec;
            if (!string.IsNullOrEmpty(cfgErp.ETypeId))
            {
                // Reads PersonName for the employee id from EAP_User and stores it as EFullName.
                // Only this member of EtypeInfo is filled.
                string sql = "select PersonName from EAP_User where ID=@ETypeId";
                db.AddInParam("ETypeId", cfgErp.ETypeId);
                string dtypeId = db.GetString(sql);
                cfgErp.EtypeInfo = new EtypeInfo
                {
                    EFullName = dtypeId
                };
            }
            // A missing extCfg, or an empty dlyFeePrec, leaves DlyFeePTypeId as an empty string
            // rather than null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                cfgErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                cfgErp.DlyFeePTypeId = "";
            }
            cfgErp.STypeId = "00001";
            return cfgErp;
        }






        /// <summary>
        /// Every warehouse lookup in this class, whatever its arguments, returns the same single
        /// fixed warehouse with identical values.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            return new KtypeInfo()
            {
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓",
            };
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            return new KtypeInfo
            {
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓",
            };
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return new KtypeInfo()
            {
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓",
            };
        }

        /// <summary>
        /// 仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<KtypeInfo>(){new KtypeInfo(){
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓",
              }
            };
        }

        #region 5.16基本资料--商品资料查询

        /// <summary>
        /// 商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Reads one product from AA_Inventory by Id and maps its Id, code and name onto the
            // PtypeInfo members. A product always reports no children and an empty parent id.
            db.AddInParam("prec", prec);
            var sql = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var sql = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 商品资料类别查询  or 商品资料查询
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so this overload returns products rather than product
            // classes.
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="onlyType">onlyType=true ;只查询商品类别</param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)//获取商品
            {
                string whrException = "";
                // A blank parid or "00000" is treated as the root and returns every product with
                // isSale=1. Any other value limits products to that inventory class, after
                // conversion with ToInt32IfNullOrEmpty.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    whrException = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + whrException;
            }
            else
            {
                string whrException;
                // For classes, the root ("00000" or blank) returns the depth=1 classes, and any
                // other parid returns the direct children of that class through idparent. Example:
                // parid "12" adds " and c.idparent=@parid" with the parameter converted from "12".
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    whrException = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    whrException = " and c.idparent=@parid";
                }

                sql = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where sfyx=1 " + whrException;

            }
            // The SQL text and the parameters added above are used together here, so a parameter
            // is registered only when its condition is added.
            return db.GetEntityList<PtypeInfo>(sql);

        }


        #endregion

        #region 5.19基本资料--仓库机构查询

        /// <summary>
        /// 仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="srec"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            // Returns null without a query, whatever srec is.
            return null;
        }

        /// <summary>
        /// 仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // Returns an empty list without a query, whatever parid is.
            return new List<StypeInfo>();
        }
        #endregion

        #region 供应商对接

        /// <summary>
        /// Deletes this shop's supplier relation rows that have no joined kh row, matched on khbh,
        /// where that row's bid is null. The subquery spans all shops, and shopId limits the delete
        /// to one shop.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;

            db.ExecSQL(sql);


        }


        /// <summary>
        /// Makes no query: it sets rowCount to 0 and returns null, so callers must handle a null
        /// list. GetSupplierCan below does the same.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(Infrastructure.DataBase.IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(Infrastructure.DataBase.IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            rowCount = 0;
            return null;
        }


        #endregion
    }
}
