/*
 * Supplies the ERP-side lookups for one ERP variant, all running against an IDataBase that the
 * caller passes in. It lists the account databases on a SQL Server and returns fixed records for
 * business units, departments, employees and warehouses. Products and product classes are read
 * from the AA_Inventory tables. Customer-relation lists are built by comparing the ERP customer
 * table kh with the RaldalinCustomerRelations and RaldalinCustomerFail tables in
 * raldalin_sys_data. Each parameter is added with AddInParam before the query that uses it. Paged
 * queries set PageSize, AddSelect and the filters first, then call GetResultToTable, which returns
 * the rows and reports the row and page counts.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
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
    using System.Runtime.CompilerServices;
    using System.Text;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;

    /// <summary>
    /// Overrides the IConfig members for this ERP version. Most lookups either run SQL on the given
    /// connection or return constant records that do not depend on their arguments.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Connects to the master database and lists every user database. It then probes each one
        /// for an object named 'cp', and each database that has one becomes a ZTModel. The probe
        /// selects an empty ZTName, so ZTName always falls back to the database name.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase dataBase = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // System databases and the two classic sample databases are excluded by name before
            // any probing is done.
            string selectText = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable table = dataBase.GetDataTable(selectText);
            List<ZTModel> list = new List<ZTModel>();
            StringBuilder builder = new StringBuilder();
            int num = 0;
            int count = table.Rows.Count;
            while (num < count)
            {
                string str2 = table.Rows[num]["name"].ToString();
                builder.Clear();
                // Doubling ']' keeps a database name valid inside the bracketed identifier. For
                // example, a database named a]b is written as [a]]b]..sysobjects.
                builder.Append("if exists(select * from  [" + str2.Replace("]", "]]") + "]..sysobjects where name = 'cp' )");
                // Doubling single quotes keeps the name valid inside the string literal. For
                // example, o'x becomes 'o''x'.
                builder.Append(" select '' as ZTName,'" + str2.Replace("'", "''") + "' as ztdb");
                builder.AppendLine("");
                DataRow row;
                // A database that cannot be queried is skipped instead of ending the whole scan.
                // The counter must be advanced before continue, or the same row would be retried
                // forever.
                try
                {
                    row = dataBase.GetDataRow(builder.ToString());
                }
                catch (System.Exception)
                {
                    num++;
                    continue;
                }
                // When the 'cp' object is absent the batch selects nothing, and a null row is
                // treated as "not an account database".
                if (row != null)
                {
                    ZTModel item = new ZTModel
                    {
                        ZT = row["ztdb"].ToString(),
                        ZTName = row["ZTName"].ToString()
                    };
                    if (string.IsNullOrEmpty(item.ZTName))
                    {
                        item.ZTName = item.ZT;
                    }
                    list.Add(item);
                }
                num++;
            }
            return list;
        }

        /// <summary>
        /// Returns a new, empty BtypeInfo whatever brec is; GetErpType below calls this method.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            return new BtypeInfo();
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            return new BtypeInfo();
        }

        /// <summary>
        /// Delegates with onlyType set to false. The overload returns the same single fixed unit
        /// whatever the parent id or flag.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return this.GetBtypeInfoListByParID(db, parid, false);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            return new List<BtypeInfo>
            {
                new BtypeInfo { Erec = 0, Brec = "0", BFullName = "轻松掌柜", BUserCode = "00000001", BtypeID = "00000001", BtypeID2 = "00000001", BtypeID3 = "00000001" }
            };
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes this shop's customer-relation rows whose ErpBtypeID no longer matches any
        /// kh.khbh. shopId is an int, so the concatenation can only insert digits. The shop filter
        /// applies to the outer delete, not to the subquery.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sqlString = "delete raldalin_sys_data..RaldalinCustomerRelations where ID in \r\n                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join kh b on b.khbh=qc.ErpBtypeID\r\n                                          where b.khbh is null) and shopId=" + shopId.ToString() + "";
            db.ExecSQL(sqlString);
        }

        /// <summary>
        /// Builds a string of " and ..." conditions for a query that uses the aliases b (kh), qc
        /// (relations) and c (customer class with inId). It also registers the matching parameters
        /// on db, so it must be called on the same db before the query that uses the fragment. It
        /// returns empty for a null or empty dictionary.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if ((dicWhere == null) || !dicWhere.Any<KeyValuePair<string, string>>())
            {
                return string.Empty;
            }
            string str = null;
            string str2 = null;
            string str3 = null;
            string str4 = null;
            StringBuilder builder = new StringBuilder();
            // Number and name are substring matches. For example, {"ErpNo":"01"} adds " and b.khbh
            // like @ErpNo" with @ErpNo set to "%01%".
            if (dicWhere.TryGetValue("ErpNo", out str) && !string.IsNullOrWhiteSpace(str))
            {
                db.AddInParam("ErpNo", "%" + str + "%");
                builder.Append(" and b.khbh like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out str2) && !string.IsNullOrWhiteSpace(str2))
            {
                db.AddInParam("ErpName", "%" + str2 + "%");
                builder.Append(" and b.dwmc like @ErpName");
            }
            // RelationsType "1" keeps only customers that have a relation and "2" only those
            // without one. Any other value adds no condition.
            if (dicWhere.TryGetValue("RelationsType", out str3) && !string.IsNullOrWhiteSpace(str3))
            {
                switch (str3)
                {
                    case "1":
                        builder.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        builder.Append(" and qc.ID is null");
                        break;
                }
            }
            // Matches the class and all of its descendants by inId prefix. For example, if the
            // parent's inId is "0102" (length 4), a child "010203" has left(...,4) equal to "0102"
            // and is included.
            if (dicWhere.TryGetValue("ParID", out str4) && !string.IsNullOrWhiteSpace(str4))
            {
                db.AddInParam("ParID", str4);
                builder.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns a page of this shop's relation rows whose ERP customer still exists in kh. The
        /// shop condition sits in the LEFT JOIN, so rows of other shops find no kh match, and the
        /// b.khbh filter then drops them.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN kh b on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID.ToString()+ "", "qc.ErpBtypeID");
            db.AddFilter("b.khbh is not null");
            db.ColumnNames = "b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Optional number and name filters are added through AddWhereByTextBox with a Like
                // operator. An empty argument adds no filter.
                db.AddWhereByTextBox("b.khbh", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.dwmc", ErpCustomerName, QueryOperator.Like);
            }
            int num = 0;
            // The second out value, the page count, is discarded; only the total row count is
            // returned to the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out num).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds a UNION ALL of customer categories chosen by the comma-separated ReasonType: 1
        /// new, 2 changed, 3 deleted, 4 duplicate code or name, 5 earlier failures. It then pages
        /// the combined result with the optional number and name filters.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] strArray = ReasonType.Split(new char[] { ',' });
            // "0" or an empty entry selects every category. For example, "" splits to [""] and
            // gives all five parts, while "1,3" gives only new and deleted.
            bool flag = ((strArray.Length == 0) || strArray.Contains<string>("0")) || strArray.Contains<string>("");
            StringBuilder builder = new StringBuilder();
            // New: valid kh customers (khlx=0, sfyx=1, PartnerType not 226) that have neither a
            // relation nor a failure row for this shop. Customers whose code or name is duplicated
            // among valid rows are excluded, because category 4 reports them.
            if (flag || strArray.Contains<string>("1"))
            {
                builder.Append(
                    string.Format(
                        @"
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
            if (flag || strArray.Contains<string>("2"))
            {
                // UNION ALL is inserted only between parts. Every part must return the same nine
                // columns in the same order, or the union fails.
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                // Changed: a relation exists and has no failure row, but the ERP name or number
                // now differs from the values stored in the relation. The same duplicate
                // exclusions as the new category apply.
                builder.Append(
                    string.Format(@" 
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
            // Deleted: this shop's relations with no matching kh row. khlx=0 and sfyx=1 are in the
            // join condition, so a customer that still exists but no longer meets them also counts
            // as deleted.
            if (flag || strArray.Contains<string>("3"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                builder.Append(
                    string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN kh b on qc.ErpBtypeID = b.khbh  and khlx=0 and sfyx=1 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.khbh is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}"
                    , "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            // Duplicates: one row per code that occurs more than once and one row per name that
            // occurs more than once among valid customers. Each row picks an arbitrary matching
            // name or code with top 1.
            if (flag || strArray.Contains<string>("4"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                builder.Append(" \r\n               --编号重复\r\n                 select(select top 1 b1.khbh from kh b1 where b1.khbh = b.khbh) as ErpBtypeID,\r\n                b.khbh as ErpBtypeNo,\r\n                (select top 1 b1.dwmc from kh b1 where b1.khbh = b.khbh) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,\r\n                4 as Reason,0 as EcShopStoreID,'编号重复' as message\r\n                 from kh b\r\n                where khlx=0 and sfyx=1 and PartnerType <>  N'226' GROUP BY b.khbh HAVING count(1) > 1 \r\n\r\n                UNION all--名称重复\r\n                select(select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeID,\r\n                (select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeNo,\r\n                b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,\r\n                4 as Reason,0 as EcShopStoreID,'名称重复' as message\r\n                 from kh b\r\n                where khlx=0 and sfyx=1  and PartnerType <>  N'226' GROUP BY b.dwmc HAVING count(1) > 1 ");
            }
            // Failures: every failure row for this shop. kh is left-joined, so a failure whose
            // customer has left kh still appears, with a null number and name.
            if (flag || strArray.Contains<string>("5"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                builder.Append(string.Format("\r\n                 ---失败列表\r\n                 select qpf.ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message\r\n                 from {0}RaldalinCustomerFail qpf\r\n                 left join kh b on qpf.ErpBtypeID=b.khbh \r\n                 where qpf.shopID={1}\r\n                ", "raldalin_sys_data..", shopID));
            }
            // The builder stays empty only when ReasonType names no known category, for example
            // "7". Then no query runs, rowCount is 0 and null is returned.
            if (string.IsNullOrEmpty(builder.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Wrapping the union as derived table y lets paging and the number and name filters
            // apply across all selected categories at once.
            db.AddSelect(string.Format("({0}) y", builder.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            int num = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out num).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Every department lookup returns the same constant department whatever its argument; the
        /// list form wraps that department in a one-item list.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            return new DtypeInfo
            {
                DFullName = "轻松掌柜",
                Drec = "0",
                DtypeID = "0001",
                DUserCode = "0001"
            };
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            return new DtypeInfo
            {
                DFullName = "轻松掌柜",
                Drec = "0",
                DtypeID = "0001",
                DUserCode = "0001"
            };
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<DtypeInfo>
            {
                new DtypeInfo { DFullName = "轻松掌柜", Drec = "0", DtypeID = "0001", DUserCode = "0001" }
            };
        }

        /// <summary>
        /// Employee lookups likewise return a constant employee with Erec "1", whatever the id
        /// passed.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            return new EtypeInfo
            {
                EFullName = "轻松掌柜",
                EUserCode = "00001",
                Erec = "1",
                DFullName = "轻松掌柜",
                DUserCode = "000001"
            };
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            return new EtypeInfo
            {
                EFullName = "轻松掌柜",
                Erec = "1",
                EUserCode = "00001",
                DFullName = "轻松掌柜",
                DUserCode = "000001"
            };
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            return new List<EtypeInfo>
            {
                new EtypeInfo { EUserCode = "0001", Erec = "1", EFullName = "轻松掌柜" }
            };
        }

        /// <summary>
        /// Finds the ERP customer mapped to an e-commerce user for a shop. It takes one ErpBtypeID
        /// from the relation table and then reads the kh row with that khbh, aliasing columns to
        /// BtypeInfo property names before ToEntity maps them.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string query = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from kh where khbh in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(query).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Builds the ERP settings from cfg. BTypeId comes from the unit lookup; the warehouse,
        /// employee and department ids are copied from cfg. The employee name is read from
        /// EAP_User, the delivery-fee product comes from the extended config or is set to empty,
        /// and STypeId is a fixed code.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp erp = new RaldalinConfigErp();
            BtypeInfo infoByBrec = this.GetBtypeInfoByBrec(db, cfg.Brec);
            if (infoByBrec == null)
            {
                return null;
            }
            erp.BTypeId = infoByBrec.BUserCode;
            erp.KTypeId = cfg.Krec;
            erp.ETypeId = cfg.Erec;
            erp.DTypeId = cfg.Drec;
            // The employee-name query runs only when an employee id is configured. Its parameter
            // is added immediately before GetString so that query consumes it.
            if (!string.IsNullOrEmpty(erp.ETypeId))
            {
                db.AddInParam("ETypeId", erp.ETypeId);
                string sqlString = "select PersonName from EAP_User where ID=@ETypeId";
                string str2 = db.GetString(sqlString);
                erp.EtypeInfo = new EtypeInfo
                {
                    EFullName = str2
                };
            }
            // extCfg may be null, and an empty dlyFeePrec counts as not set. Both cases store ""
            // rather than null.
            if ((cfg.extCfg != null) && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                erp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                erp.DlyFeePTypeId = "";
            }
            erp.STypeId = "00001";
            return erp;
        }

        /// <summary>
        /// Warehouse lookups return one constant warehouse whatever the id, shop or storage id
        /// passed in.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            return new KtypeInfo
            {
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓"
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
                KFullName = "成品仓"
            };
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return new KtypeInfo
            {
                KtypeID = "377260",
                KUserCode = "377260",
                Soncount = 0,
                ParID = "",
                Krec = "377260",
                KFullName = "成品仓"
            };
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<KtypeInfo>
            {
                new KtypeInfo { KtypeID = "377260", KUserCode = "377260", Soncount = 0, ParID = "", Krec = "377260", KFullName = "成品仓" }
            };
        }

        /// <summary>
        /// Prec and PTypeID both resolve against AA_Inventory.Id. The query returns the numeric Id
        /// as prec and its varchar form as ptypeid.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string query = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(query);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string query = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(query);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return this.GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// With onlyType false it lists saleable products, optionally limited to one class. With
        /// onlyType true it lists product classes: the top level, or the direct children of parid.
        /// In both cases a blank parid or "00000" means the root.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string str = "";
            if (!onlyType)
            {
                string str2 = "";
                // For example, parid "12" filters on idinventoryclass = 12 after
                // ToInt32IfNullOrEmpty. Parid "00000" adds no filter, so all products with
                // isSale=1 are returned.
                if (!(string.IsNullOrWhiteSpace(parid) || (parid == "00000")))
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    str2 = " and p.idinventoryclass=@parid";
                }
                str = "select \r\n                            id as Prec,\r\n                            cast(Id as varchar) as PtypeID,\r\n                            code as PUserCode,\r\n                            name as Pfullname,\r\n                            0 as soncount,\r\n                            '' as ParID\r\n                        from AA_Inventory p\r\n                        where isSale=1 " + str2;
            }
            else
            {
                string classWhere;
                // At the root, only classes with depth=1 are returned. Otherwise only classes
                // whose idparent equals parid are returned, so a listing descends one level per
                // call.
                if (string.IsNullOrWhiteSpace(parid) || (parid == "00000"))
                {
                    classWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    classWhere = " and c.idparent=@parid";
                }
                // For classes, ParID carries idparent as text. Products get an empty ParID
                // instead.
                str = "select \r\n                                Id as Prec,\r\n                                cast(Id as varchar) as PtypeID,\r\n                                cast(idparent as varchar) as ParID,\r\n                                Code as PUserCode,\r\n                                Name as Pfullname,\r\n                                0 as Soncount \r\n                            from AA_InventoryClass c\r\n                            where sfyx=1 " + classWhere + "";
            }
            return db.GetEntityList<PtypeInfo>(str);
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes this shop's supplier-relation rows whose kh join yields a null b.bid. shopId is
        /// an int, so only digits are concatenated into the statement.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sqlString = "delete raldalin_sys_data..RaldalinSupplierRelations where ID in \r\n                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join kh b on b.khbh=qc.ErpBtypeID\r\n                                          where b.bid is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sqlString);
        }

        /// <summary>
        /// No supplier candidate list is built here: rowCount is set to 0 and null is returned, so
        /// callers must handle a null list.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lists ERP partners from the PARTNER table as a page of RaldalinCustomerRelations. It
        /// applies optional number and name filters and writes the row and page counts back into
        /// query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            string str = null;
            string str2 = null;
            Dictionary<string, string> dicWhere = query.dicWhere;
            string str3 = "";
            // The number filter is an exact match, while the name filter below is a substring
            // match wrapped in '%'.
            if (dicWhere.TryGetValue("ErpNo", out str) && !string.IsNullOrWhiteSpace(str))
            {
                db.AddInParam("ErpNo", str ?? "");
                str3 = str3 + " and b.ErpBtypeNo = @ErpNo";
            }
            if (dicWhere.TryGetValue("ErpName", out str2) && !string.IsNullOrWhiteSpace(str2))
            {
                db.AddInParam("ErpName", "%" + str2 + "%");
                str3 = str3 + "  and b.ErpBtypeName like @ErpName";
            }
            // The filters refer to the inner aliases (ErpBtypeNo, ErpBtypeName) through alias B,
            // not to CODE_ or NAME_. A null CODE_ is turned into '' before comparison.
            string selectText = "\r\n                          select * from (\r\n                                SELECT ID_ AS  ErpBtypeID,coalesce(CODE_,'') AS  ErpBtypeNo,NAME_ AS  ErpBtypeName  FROM PARTNER\r\n                            )  B WHERE 1=1 " + str3;
            db.AddSelect("(" + selectText + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int num;
            int num2;
            // The first out value is the total row count and the second is the page count. Both
            // are copied into query for the caller's pager.
            DataTable resultToTable = db.GetResultToTable(query.pageIndex, out num2, out num);
            query.rowCount = num2;
            query.pageCount = num;
            return resultToTable.ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
