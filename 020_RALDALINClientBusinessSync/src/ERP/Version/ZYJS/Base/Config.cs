/*
 * Reads and pages records from an ERP database (the client, employee, department, storage and
 * product tables, plus the account list in master) and maps them onto the shared info and relation
 * models. Single-record lookups take a record id, and tree listings take a parent id. Relation
 * screens are built on the IDataBase paging helper. Every method adds its parameters, select
 * source, filters and column list to the passed db before calling GetResultToTable or the entity
 * readers, so that setup has to come before the call that runs the query. The "CanNot" methods
 * union up to five reason categories, and GetErpType chains several lookups to assemble a shop's
 * default ERP ids.
 */
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;


namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// Overrides the IConfig members with queries against this ERP schema. Callers holding an
    /// IConfig get these table and column mappings, for example Clients.client_id as Brec and
    /// Employees.emp_id as Erec.
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// 删除erp的职员,相关联的关系
        /// </summary>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 删除erp的往来单位,相关联的关系
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Lists the accounts on a server by opening the master database with the given credentials
        /// and reading TsAccount. The result is used as the choice of account databases.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The connection targets master rather than an account database, because TsAccount
            // lives there. The last argument is the helper's value of 30.
            string connStr = MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);
            IDataBase db = MyDBHelper.DataBaseHelper.GetDataBase(connStr);
            string sqlStr = @"select accountname,accountdb from [master].[dbo].[TsAccount]";
            DataTable dt = db.GetDataTable(sqlStr);
            List<ZTModel> relist = new List<ZTModel>();
            // A null or empty table yields an empty list rather than null, so callers can iterate
            // the result directly.
            if (dt == null || dt.Rows.Count < 1)
            {
                return relist;
            }
            ZTModel model;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                model = new ZTModel()
                {
                    ZT = dt.Rows[i]["accountdb"].ToString(),
                    ZTName = dt.Rows[i]["accountname"].ToString()
                };
                // Falls back to the database name when the display name is empty. For example, the
                // row accountname "" with accountdb "DB1" gives ZT "DB1" and ZTName "DB1".
                if (string.IsNullOrEmpty(model.ZTName))
                {
                    model.ZTName = model.ZT;
                }
                relist.Add(model);
            }
            return relist;
        }

        /// <summary>
        /// 通过编号获取供应商/客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns>供应商/客户</returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // The parameter name "brec" must match the @brec placeholder in the SQL below.
            db.AddInParam("brec", brec);
            string sql = @"select 
                            class_id as BtypeID,
                            serial_number as BUserCode,
                            name as BFullName,
                            child_count as Soncount,
                            parent_id as ParID,
                            client_id as Brec,
                             ApTotal,PriceMode  
                             from Clients                             
                            where client_id=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 通过主键获取供应商/客户
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            string sql = @"select 
                                b.class_id as btypeid,
                                b.serial_number as busercode,
                                b.[name] as bfullname,
                                b.child_count as Soncount,
                                b.parent_id as parid,
                                b.client_id as Brec
                            from Clients b
                            where b.class_id = @btypeid";
            db.AddInParam("btypeid", btypeid);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 通过父ID获取供应商/客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns>供应商/客户列表</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so both leaf rows and category rows under the parent
            // are returned.
            return GetBtypeInfoListByParID(db, parid, false);
        }


        /// <summary>
        /// 通过父ID获取供应商/客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid">父ID</param>
        /// <param name="onlyType">是否仅限类型</param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Normalises the root id: null, empty and "00000" all become "000000", and any other
            // value is used as given. For example, "00000" becomes "000000", while "00001" stays
            // "00001".
            parid = string.IsNullOrEmpty(parid) || parid == "00000" ? "000000" : parid;

            db.AddInParam("parid", parid);
            string sql = @"select 
                                class_id as BtypeID,
                                serial_number as BUserCode,
                                name as BFullName,
                                child_count as Soncount,
                                parent_id as ParID,
                                client_id as Brec 
                            from Clients where deleted=0 and parent_id=@parid ";
            if (onlyType)
            {
                // child_count > 0 keeps only the nodes that have children, so leaf clients drop
                // out of the list.
                sql += " and child_count >0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取可以配置的往来单位(往来单位)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpBtypeNo"></param>
        /// <param name="ErpBtypeName"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The second argument names the column handed to the paging helper together with the
            // joined source.
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN Clients b on b.client_id=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.client_id is not null");
            db.ColumnNames = "b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName ";
            db.AddWhereByTextBox("b.serial_number", ErpCustomerNo);
            db.AddWhereByTextBox("b.name", ErpCustomerName);
            int totalPage;
            // totalPage is computed by the helper but discarded; only the rows and rowCount reach
            // the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取不可以配置的往来单位(往来单位)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpBtypeNo"></param>
        /// <param name="ErpBtypeName"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Delegates to CustomerHelper with an empty string as the final argument. Paging and
            // rowCount come back from that helper unchanged.
            return CustomerHelper.GetCustomerCanNot(db, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount, "");
        }


        /// <summary>
        /// 通过B3Rec获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="drec"></param>
        /// <returns>部门</returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select serial_number as Dtypeid,serial_number as DUserCode,Name as DFullName,departmentId as Drec from Department where departmentId=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 获取部门列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns>部门列表</returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "select serial_number as Dtypeid,serial_number as DUserCode,Name as DFullName,departmentId as Drec from Department where deleted=0 ";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// 获取可以配置的职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN Employees b on b.emp_id=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpEtypeID");
            db.AddFilter("b.emp_id is not null");
            db.ColumnNames = "b.emp_id as ErpEtypeID,b.serial_number as ErpEtypeNo,b.name as ErpEtypeName ";
            db.AddWhereByTextBox("b.serial_number", ErpEmployeeNo);
            db.AddWhereByTextBox("b.name", ErpEmployeeName);
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 获取不可以配置的职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // A null ReasonType throws here. An empty string splits into one empty element, which
            // sets isadd.
            string[] typary = ReasonType.Split(',');
            // isadd selects all five categories whenever the list contains "0" or an empty
            // element. For example, "" or "0,2" builds every block, while "1,3" builds only blocks
            // 1 and 3.
            bool isadd = typary.Length == 0 || typary.Contains("0") || typary.Contains("");
            StringBuilder sbsql = new StringBuilder();

            if (isadd || typary.Contains("1"))
            {
                // Reason 1 (new) selects non-deleted employees with parent_id other than '0' that
                // have no relation and no failure row for this shop. The g1 and g2 joins match
                // only numbers and names that occur more than once, so requiring them to be null
                // keeps employees whose number and name are both unique. Duplicates are reported
                // by block 4 instead.
                sbsql.AppendFormat(@" select b.emp_id as ErpEtypeID,b.serial_number as ErpEtypeNo,b.Name as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employees b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.emp_id and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.emp_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Employees b where b.deleted=0 and b.parent_id!='0' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                left join (select Name,count(0) as num from Employees b where b.deleted=0 and b.parent_id!='0' GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
                where b.deleted=0 and b.parent_id!='0' and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.serial_number is null and g2.Name is null
               ", shopID);
            }

            if (isadd || typary.Contains("2"))
            {
                // The " union ALL " separator is added only after an earlier block, so the first
                // block chosen starts the statement. UNION ALL keeps rows that appear in several
                // categories.
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Reason 2 (changed) selects employees that already have a relation for this shop
                // and no failure row, where the current name or number differs from the
                // ErpEtypeName or ErpEtypeNo stored on the relation. The same uniqueness joins
                // apply, and the relation's EcShopEmployeeID is carried along.
                sbsql.AppendFormat(@" 
                --修改
                select b.emp_id as ErpEtypeID,b.serial_number as ErpEtypeNo,b.Name as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employees b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.emp_id and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.emp_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Employees b where b.deleted=0 and b.parent_id!='0' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                left join (select Name,count(0) as num from Employees b where b.deleted=0 and b.parent_id!='0' GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
                where b.deleted=0 and b.parent_id!='0' and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.Name!= qc.ErpEtypeName Or b.serial_number!=qc.ErpEtypeNo)
                and g1.serial_number is null and g2.Name is null", shopID);
            }

            if (isadd || typary.Contains("3"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted) starts from this shop's relations and joins the employee. It
                // reports those whose Employees row is marked deleted=1 and that have no failure
                // row. A relation whose employee row is missing entirely gives b.deleted NULL and
                // is not listed here.
                sbsql.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employees b on qc.ErpEtypeID = b.emp_id and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.deleted =1 and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }

            if (isadd || typary.Contains("4"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Reason 4 groups non-deleted employees by number, then by name, and keeps the
                // groups with more than one row. Each group yields one row, whose id and the other
                // field come from a TOP 1 subquery. For example, two employees numbered "E01"
                // produce a single row with message 编号重复.
                sbsql.Append(@" 
               --编号重复
                select(select top 1 b1.emp_id from Employees b1 where b1.serial_number = b.serial_number) as ErpEtypeID,
                b.serial_number as ErpEtypeNo,
                (select top 1 b1.Name from Employees b1 where b1.serial_number = b.serial_number) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employees b
                where b.deleted = 0 and b.parent_id!='0'   GROUP BY b.serial_number HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.emp_id from Employees b1 where b1.Name = b.Name) as ErpEtypeID,
                (select top 1 b1.serial_number from Employees b1 where b1.Name = b.Name) as ErpEtypeNo,
                b.Name as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employees b
                where b.deleted = 0 and b.parent_id!='0' GROUP BY b.Name HAVING count(1) > 1");
            }

            if (isadd || typary.Contains("5"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Reason 5 lists every failure row recorded for this shop along with its stored
                // message. The employee's current number and name come from a LEFT JOIN, so they
                // are null when no Employees row matches.
                sbsql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.serial_number as ErpEtypeNo,b.Name as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employees b on qpf.ErpEtypeID=b.emp_id
                 where  qpf.shopID={0} 
                ", shopID);
            }

            // Reached only when no category was selected, for example ReasonType "6". The method
            // then returns null rather than an empty list and sets rowCount to 0.
            if (string.IsNullOrEmpty(sbsql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;

            // Wrapping the union in derived table y lets the paging helper, the Reason filter and
            // the text filters work on the combined rows.
            db.AddSelect(string.Format("({0}) y", sbsql.ToString()), "y.ErpEtypeID");
            // The Reason filter is added only when ReasonType is neither "0" nor empty and every
            // element parses as an integer. "1,3" adds y.Reason in (1,3). "0,1" builds all blocks
            // but then keeps only Reason 1. "1," contains an element that does not parse, so no
            // filter is added and all categories show.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && typary.All(t => int.TryParse(t, out int reason)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            // The number and name filters apply to the derived columns, so they also narrow the
            // rows of the deleted and failure blocks.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName);

            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinEmployeeRelations>();
        }


        /// <summary>
        /// 通过RecNo获取职员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erec">职员编号</param>
        /// <returns>职员</returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = "select class_id as etypeid,serial_number as eusercode,name as efullname,child_count as soncount,parent_id as ParID,emp_id as erec  from Employees where emp_id=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string btypeid)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 获取员工列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns>员工列表</returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // "00000" is rewritten to the root id "000000" before the parameter is bound. Other
            // values pass through unchanged.
            if (parid == "00000")
            {
                parid = "000000";
            }
            db.AddInParam("parid", parid);
            string sql;

            // 父id：父id为000000表示能查出1个结果，而父id为1-9之类的要接着往下查
            if (parid != "000000")
            {
                sql = "select class_id as etypeid,serial_number as eusercode,name as efullname,child_count as soncount,parent_id as ParID,emp_id as erec from Employees where deleted=0 and parent_id=@parid;"; ;
            }
            else
            {
                sql = "select class_id as etypeid,serial_number as eusercode,name as efullname,child_count as soncount,parent_id as ParID,emp_id as erec from Employees where deleted=0 and parent_id=@parid and  parent_id!='0';";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// 获取对应的erp供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSupplierID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 获取对应的erp客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EccustomerId"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Both values are bound as parameters, and their names must match @userId and @shopID
            // in the SQL.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            string sql = @"
                select b.client_id as btypeid,b.serial_number as busercode,b.name as bfullname,b.child_count as soncount,b.parent_id,b.client_id as Brec,
                '' as KTypeId 
                from Clients b
                where
                client_id in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 获取erp已经被删除的往来单位关系
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // The subquery finds orphaned relation ids across all shops, and the outer shopId
            // condition limits the delete to this shop.
            string strSql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join Clients b on b.client_id=qc.ErpBtypeID
                                          where b.client_id is null) and shopId=" + shopId.ToString();
            db.ExecSQL(strSql);
        }


        /// <summary>
        /// 通过编号获取职员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="approveid"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 通过编号获取职员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="approveid"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new System.NotImplementedException();
        }



        /// <summary>
        /// 通过编号获取对应的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="EcShopWarehouseCode"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            throw new System.NotImplementedException();
        }


        /// <summary>
        /// 通过仓库ID获取仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="kids"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // The id list is turned into the IN list by the ToJoinSqlString extension, and the
            // result is placed directly into the SQL text.
            string kidstr = kids.ToJoinSqlString();

            string wsql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.storage_id as ERPType,'' as cargoId 
                from RaldalinStorageRelations  a
                left join Storages k on a.ErpStorageID=k.storage_id and shopID='{0}'
                where a.ErpStorageID=k.storage_id 
                      and EcShopStorageID in({1}) and shopID='{2}'", cfg.shopID, kidstr, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(wsql);
        }

        /// <summary>
        /// 通过id获取erp类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg">发起客户里的erp类型</param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            try
            {
                RaldalinConfigErp model = new RaldalinConfigErp();

                BtypeInfo b = GetBtypeInfoByBrec(db, cfg.Brec);

                // Soncount other than 0 marks a category node, which cannot be used as a default;
                // only leaf rows are accepted.
                if (b == null || b.Soncount != 0)
                {
                    return null;
                }
                // BTypeId is the client_id (Brec), not class_id. BTypeId2 falls back to the same
                // value when BtypeID2 is empty.
                model.BTypeId = b.Brec.ToString();
                model.BTypeId2 = string.IsNullOrEmpty(b.BtypeID2) ? model.BTypeId : b.BtypeID2;

                EtypeInfo e = GetEmployeeInfoByErec(db, cfg.Erec);
                if (e == null || e.Soncount != 0)
                {
                    return null;
                }
                model.ETypeId = e.Erec.ToString();
                // EtypeId2 comes from the shop's extended configuration rather than cfg.Erec. See
                // GetEtype2.
                model.EtypeId2 = GetEtype2(db, cfg.shopID);

                DtypeInfo d = GetDtypeInfoByDrec(db, cfg.Drec);
                if (d == null || d.Soncount != 0)
                {
                    return null;
                }
                model.DTypeId = d.Drec.ToString();

                KtypeInfo k = GetKtypeInfoByKrec(db, cfg.Krec);

                if (k == null || k.Soncount != 0)
                {
                    return null;
                }
                model.KTypeId = k.Krec.ToString();

                #region 配送费商品

                // The delivery-fee product is resolved only when extCfg exists and names a
                // product. Otherwise DlyFeePTypeId is set to an empty string.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    model.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec).PtypeID;
                }
                else
                {
                    model.DlyFeePTypeId = "";
                }
                #endregion

                // Client, employee and department ids must all be non-empty. The storage id is
                // checked last, at the return.
                if (string.IsNullOrEmpty(model.BTypeId) || string.IsNullOrEmpty(model.ETypeId) || string.IsNullOrEmpty(model.DTypeId))
                {
                    return null;
                }

                #region 添加品质代码
                // The Atype is optional. It is looked up only when ExtInfo has an entry whose
                // KeyWord equals the Atype enum name and whose value is non-empty. It is then
                // resolved through the Atype implementation that SyncFactory returns for this
                // shop, and left empty if that lookup returns null.
                if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
                {
                    RaldalinExtConfig atype = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.Atype.ToString());
                    if (atype != null && !string.IsNullOrEmpty(atype.KeyValue))
                    {
                        AtypeModel atypeModel = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, atype.KeyValue);
                        model.AtypeId = atypeModel != null ? atypeModel.aTypeId : "";
                    }
                }
                #endregion

                // An empty KTypeId also yields null, so a non-null result carries all of the
                // required ids.
                return string.IsNullOrEmpty(model.KTypeId) ? null : model;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the employee id stored in raldalinExtConfig under the ConstantSet.ETypeId keyword
        /// for the shop. It is virtual so derived configurations can replace the lookup.
        /// </summary>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // Both sides are converted to VARCHAR, so the stored keyvalue and emp_id are compared
            // as text.
            string sql = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT emp_id as erec, emp_id as etypeid from Employees) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            DataRow dr = db.GetDataRow(sql);
            // No row gives "". When the keyword exists but no employee matches, the column is
            // DBNull, whose ToString also gives "".
            if (dr == null) { return ""; }
            return dr.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// 通过recno获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="krec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select class_id as ktypeid,serial_number as kusercode,name as kfullname,child_count as soncount,parent_id as parid,storage_id as Krec from Storages where storage_id=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary> 
        /// 通过主键获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid">ktypeid</param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = @"select storage_id as ktypeid,serial_number as kusercode,name as kfullname,child_count as soncount,parent_id,storage_id as Krec 
                            from Storages where storage_id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 通过父ID获取仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string stypeID = WebHelper.GetRequestParam("stypeID");

            // Same root normalisation as the employee listing: "00000" becomes "000000".
            if (parid == "00000")
            {
                parid = "000000";
            }
            db.AddInParam("stypeID", stypeID);
            db.AddInParam("parid", parid);
            string sql = "";

            // 父id：父id为000000表示能查出1个结果，而父id为1-9之类的要接着往下查
            if (parid != "000000")
            {
                sql = "select class_id as ktypeid,serial_number as kusercode,name as kfullname,child_count as soncount,parent_id as parid,storage_id as Krec from Storages where deleted=0 and parent_id=@parid";
            }
            else
            {
                sql = "select class_id as ktypeid,serial_number as kusercode,name as kfullname,child_count as soncount,parent_id as parid,storage_id as Krec from Storages where deleted=0 and parent_id=@parid and parent_id!='0' ";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 通过recno获取产品对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="approveid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = @"select product_id as ptypeid,serial_number as pusercode,name as pfullname,child_count as soncount,parent_id,product_id as prec
                           from Products where product_id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }


        /// <summary>
        /// 通过ID获取产品对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="approveid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 通过父ID获取产品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns>产品列表</returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so category rows and product rows are both listed.
            return GetPtypeInfoListByParID(db, parid, false);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // The root id "00000" is rewritten to "000000" before binding.
            if (parid == "00000")
            {
                parid = "000000";
            }
            db.AddInParam("parid", parid);
            string sql;
            if (parid != "00000")
            {
                // Lists the non-deleted products whose parent_id equals the bound parent id.
                sql = "select class_id as PtypeID,serial_number as PUserCode,name as PFullName,child_count as Soncount,parent_id as ParID,product_id as Prec from products where deleted=0 and parent_id=@parid";
            }
            else
            {
                sql = "select class_id as PtypeID,serial_number as PUserCode,name as PFullName,child_count as Soncount,parent_id as ParID,product_id as Prec from products where deleted=0 and parent_id=@parid and parent_id!='0'";
            }
            if (onlyType)
            {
                // Restricts the result to products with child_count above 0, which are category
                // nodes.
                sql += " and child_count>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// 获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo">ERP编号</param>
        /// <param name="ErpName">ERP名称</param>
        /// <param name="RelationsType">关系类型1已对应2未对应</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>往来单位</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>() {
                { "ErpNo", ErpNo },
                { "ErpName", ErpName },
                { "RelationsType", RelationsType }
            };

            QueryPageParam query = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };
            var rtnVal = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return rtnVal;
        }

        /// <summary>
        /// 获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This call also binds the LIKE and ParID parameters on db, so it must run before the
            // paged query executes.
            string where = GetCustomerWhereByDicWhere(db, query.dicWhere);
            string sqlWhere = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.client_id as ErpBtypeID,
                                b.serial_number as ErpBtypeNo,
                                b.name as ErpBtypeName,
                                r.name Address,
								--b.lastdate ErpUpdateTime, 部分版本无这个字段，故先注释
                                qc.CreateTime,
                                b.Deleted 
                            from Clients b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.client_id=qc.ErpBtypeID and qc.shopID={0} 
                            left join Region r on b.region_id = r.region_id 
                            where (csflag=0 or csflag=2) AND b.parent_id!='0' and b.child_count=0 and b.Deleted !=1  {1}", query.shopId, where);

            // The listing is wrapped as derived table y so that the paging helper works over the
            // finished projection, keyed by y.ErpBtypeID.
            db.AddSelect("(" + sqlWhere + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 去掉关键字部分，不用外面传入
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetCustomerWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string where = string.Empty;
            if (dicWhere != null && dicWhere.Any())
            {
                string ErpNo = null, ErpName = null, RelationsType = null, ParID = null;
                StringBuilder sbWhere = new StringBuilder();
                if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
                {
                    // Number and name use a contains match. For example, ErpNo "A1" binds "%A1%".
                    db.AddInParam("ErpNo", "%" + ErpNo + "%");
                    sbWhere.Append(" and b.serial_number like @ErpNo");
                }
                if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
                {
                    db.AddInParam("ErpName", "%" + ErpName + "%");
                    sbWhere.Append(" and b.name like @ErpName");
                }
                if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
                {
                    // RelationsType "1" keeps mapped clients (qc.ID not null), "2" keeps unmapped
                    // ones, and any other value adds nothing.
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
                if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
                {
                    db.AddInParam("ParID", ParID);
                    // ParID matches by prefix on the parent id, with the prefix length taken from
                    // the value. For example, "00001" produces left(b.parent_id,5)=@ParID, so
                    // every client whose parent id starts with it is included.
                    sbWhere.Append(string.Format(" and left(b.parent_id,{0})=@ParID", ParID.Length));
                }
                where = sbWhere.ToString();
            }
            return where;
        }

        /// <summary>
        /// 获取职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo">ERP编号</param>
        /// <param name="ErpName">ERP名称</param>
        /// <param name="RelationsType">关系类型1已对应2未对应</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>职员</returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("Employees b LEFT JOIN RaldalinEmployeeRelations qc on b.emp_id=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.emp_id");
            db.AddFilter("deleted=0");
            db.AddFilter("parent_id!='0'");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.emp_id as ErpEtypeID,
                               b.serial_number as ErpEtypeNo,b.name as ErpEtypeName,qc.CreateTime";
            // The text filters are added only for non-empty input, so an empty number or name
            // leaves that column unfiltered.
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.serial_number", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.name", ErpName);
            }
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinEmployeeRelations>();
        }
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new System.NotImplementedException();
        }
        /// <summary>
        ///  获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo">ERP编号</param>
        /// <param name="shopID">店铺ID</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            int rowCount, totalPage;
            int pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("Clients b LEFT JOIN RaldalinCustomerRelations qc on b.client_id=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.client_id");
            db.AddFilter("deleted=0");
            db.AddFilter("child_count=0");
            db.AddFilter("(csflag=0 or csflag=2)");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.client_id as ErpBtypeID,
                               b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                // QueryOperator.Equal makes this an exact match, unlike the contains-style filters
                // used elsewhere.
                db.AddWhereByTextBox("b.serial_number", ErpNo, QueryOperator.Equal);
            }
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo">ERP编号</param>
        /// <param name="ErpName">ERP名称</param>
        /// <param name="RelationsType">关系类型1已对应2未对应</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>往来单位</returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("Clients b LEFT JOIN RaldalinSupplierRelations qc on b.client_id=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.client_id");
            db.AddFilter("deleted=0");
            db.AddFilter("(csflag=1 or csflag=2)");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.client_id as ErpBtypeID,
                                b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.serial_number", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.name", ErpName);
            }
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 通过编号获取供应商/客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns>供应商/客户</returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// 通过主键获取供应商/客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid">主键ID</param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            throw new System.NotImplementedException();
        }


        /// <summary>
        /// 获取供应商/客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid">父ID</param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }


        /// <summary>
        /// 获取对应的erp供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSupplierId"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN Clients b on b.client_id=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.client_id is not null");
            db.ColumnNames = "b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.serial_number", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.name", ErpSupplierName);
            }
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取对应的erp供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSupplierId"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] typary = ReasonType.Split(',');
            bool isadd = typary.Length == 0 || typary.Contains("0") || typary.Contains("");
            StringBuilder sbsql = new StringBuilder();

            if (isadd || typary.Contains("1"))
            {
                // Reason 1 (new) selects unmapped clients in that scope with no failure row and
                // with a unique number and name. Their receivable and payable sums are included,
                // and a client with no ClientTotal rows gets NULL sums.
                sbsql.AppendFormat(
                    @" select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,
                (select sum(ARTotal) from ClientTotal a where b.client_id=a.Client_ID) as YsTotal,
                (select sum(APTotal) from ClientTotal a where b.client_id=a.Client_ID) as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from Clients b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Clients b where b.deleted=0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                left join (select Name,count(0) as num from Clients b where b.deleted=0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
               
                where b.deleted=0 and (csflag=1 or csflag=2) and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parent_id,5)='00000'
                 and g1.serial_number is null and g2.Name is null      
               ", shopID);
            }

            if (isadd || typary.Contains("2"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Reason 2 (changed) also fires when the current sums differ from the totals
                // stored on the relation, with NULL counted as 0 on both sides. For example, a
                // stored YsTotal of NULL against a sum of 0 is unchanged, while 100 against 150 is
                // changed.
                sbsql.AppendFormat(
                   @" 
                --修改
                select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.Name as ErpBtypeName,
                (select sum(ARTotal) from ClientTotal a where b.client_id=a.Client_ID) as YsTotal,
                (select sum(APTotal) from ClientTotal a where b.client_id=a.Client_ID) as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from Clients b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Clients b where b.deleted=0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                left join (select Name,count(0) as num from Clients b where b.deleted=0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
               
                where b.deleted=0 and (csflag=1 or csflag=2) and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parent_id,5)='00000' 
                and (b.Name!= qc.ErpBtypeName Or b.serial_number!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from ClientTotal a where b.client_id=a.Client_ID),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from ClientTotal a where b.client_id=a.Client_ID),0)!=ISNULL(qc.YfTotal,0))
                 and g1.serial_number is null and g2.Name is null", shopID);
            }

            if (isadd || typary.Contains("3"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // The parent-prefix test sits in the join condition. A relation is therefore
                // reported as deleted when its client row is gone, when the client has moved
                // outside the '00000' prefix, or when qc.shopID differs.
                sbsql.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN Clients b on qc.ErpBtypeID = b.client_id and qc.shopID ={0} and LEFT(b.parent_id,5)='00000'
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.client_id is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }

            if (isadd || typary.Contains("4"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // Duplicate numbers and names are grouped within the same csflag and prefix scope,
                // and TOP 1 subqueries supply the representative id and the other field. Both sums
                // are fixed at 0.
                sbsql.Append(
                    @" 
               --编号重复
                select(select top 1 b1.client_id from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeID,
                b.serial_number as ErpBtypeNo,
                (select top 1 b1.Name from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from Clients b
                where b.deleted = 0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000'  GROUP BY b.serial_number HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.client_id from Clients b1 where b1.Name = b.Name) as ErpBtypeID,
                (select top 1 b1.serial_number from Clients b1 where b1.Name = b.Name) as ErpBtypeNo,
                b.Name as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from Clients b
                where b.deleted = 0 and (csflag=1 or csflag=2) and LEFT(b.parent_id,5)='00000'  GROUP BY b.Name HAVING count(1) > 1");
            }

            if (isadd || typary.Contains("5"))
            {
                if (sbsql.Length > 0)
                {
                    sbsql.AppendLine(" union ALL ");
                }
                // The prefix test is in the WHERE clause, so failure rows whose client no longer
                // exists give NULL there and are not listed.
                sbsql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.serial_number as ErpBtypeNo,b.Name as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join Clients b on qpf.ErpBtypeID=b.client_id
                 where  LEFT(b.parent_id,5)='00000'  and qpf.shopID={0} 
                ", shopID);
            }

            // Reached only when no category was selected. It returns null with rowCount 0.
            if (string.IsNullOrEmpty(sbsql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;

            db.AddSelect(string.Format("({0}) y", sbsql.ToString()), "y.ErpBtypeID");
            // Uses the same Reason filter rule as the employee version. For example, "2,4" adds
            // y.Reason in (2,4), and "0" applies no filter.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && typary.All(t => int.TryParse(t, out int reason)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            // Number and name filters are added only when non-empty and work on the columns of the
            // union.
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
            }
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinSupplierRelations>();
        }

    }
}
