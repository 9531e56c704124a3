/*
 * Maps one ERP database schema onto the generic sync models by running SQL against its Customer,
 * Supplier, Goods, GoodsTraitType/GoodsTraitItem, Employee, Operator, Dept, Warehouse and Bin
 * tables and aliasing their columns to the model property names. Single-record lookups add named
 * parameters to the shared IDataBase and then read one entity, while list screens first configure
 * the same object (AddSelect, ColumnNames, PageSize, AddFilter, AddWhereByTextBox) and only then
 * call GetResultToTable. Because parameters and filters live on that db instance, they must be
 * registered before the query that uses them runs. Relation tables (RaldalinCustomerRelations,
 * RaldalinSupplierRelations, RaldalinStorageRelations, RaldalinEmployeeRelations,
 * RaldalinSupplierFail) link ERP records to e-shop records per shopID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class Config : FZ.FZNET10.Config
    {
        /// <summary>
        /// Lists the accounts set registered on the server by reading SysAcnt in the FZServer
        /// database over a connection opened to master. Each row becomes one ZTModel, with DBName
        /// as ZT and AcntName as ZTName. An empty table gives an empty list.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var dataBase = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)); //连服务器,用master连接数据库
            string sql = string.Format(@"select AcntName,DBName from [FZServer].dbo.[SysAcnt]");

            DataTable dtZTInfo = dataBase.GetDataTable(sql);
            List<ZTModel> lstZT = new List<ZTModel>();
            ZTModel item;
            // The row count is read once into count before the loop, and rows are copied in table
            // order.
            for (int i = 0, count = dtZTInfo.Rows.Count; i < count; i++)
            {
                item = new ZTModel();
                item.ZT = dtZTInfo.Rows[i]["DBName"].ToString();
                item.ZTName = dtZTInfo.Rows[i]["AcntName"].ToString();

                lstZT.Add(item);
            }

            return lstZT;
        }
        /// <summary>
        /// Reads a single customer by CtmId. CtmId is aliased to both btypeid and Brec, so for this
        /// schema the record key and the type id are the same value.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);

            string sql = @"select CtmId as btypeid,CtmCode as busercode,CtmName as bfullname,SonNum  as soncount,parid,CtmId as Brec from Customer where CtmId=@brec";


            return db.GetEntity<BtypeInfo>(sql);
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
        }

        /// <summary>
        /// Returns one page of leaf customers (ppt='D', sonnum=0), each paired with its relation
        /// row for this shop if there is one. The LEFT JOIN keeps unmapped customers, whose qc
        /// columns come back null. The extra conditions are built first because they refer to the
        /// aliases b and qc, which exist only inside the inner query. The whole query is then
        /// wrapped as the derived table y for paging.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before GetResultToTable, since it adds the @ErpNo and @ErpName parameters
            // to this same db.
            string strWhere = this.GetCustomerWhereByDcWhere(db, query.dicWhere);
            string strSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.CtmId as ErpBtypeID,
                                b.CtmCode as ErpBtypeNo,
                                b.CtmName as ErpBtypeName,
                                qc.CreateTime
                            from Customer b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.CtmId=qc.ErpBtypeID and qc.shopID={0}
                            where  b.ppt='D' and  b.sonnum=0  {1}", query.shopId, strWhere);

            db.AddSelect("(" + strSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;

            int totalCount, pageCount;
            // The totals come back through the out parameters and are copied into query, so the
            // caller reads rowCount and pageCount from the object it passed in.
            DataTable dt = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);
            query.rowCount = totalCount;
            query.pageCount = pageCount;
            List<RaldalinCustomerRelations> list = dt.ToEntitiyList<RaldalinCustomerRelations>();

            return list;
        }
        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;

            string erpNo = null;
            string erpName = null;
            string relationsType = null;

            StringBuilder sbWhere = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                sbWhere.Append(" and b.CtmCode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sbWhere.Append(" and b.CtmName like @ErpName");
            }
            // RelationsType "1" keeps only customers that have a relation row and "2" keeps only
            // those without one. Any other value adds no condition, so both kinds are listed.
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType)
                {
                    case "1":
                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qc.ID is null");
                        break;
                }
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// The INNER JOIN with qc.shopID in its condition limits the result to customers that
        /// already have a relation for this shop, and the page is shaped through ColumnNames.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc inner JOIN Customer b on b.CtmId=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.ColumnNames = "b.CtmId as ErpBtypeID,b.CtmCode as ErpBtypeNo,b.CtmName as ErpBtypeName ";
            db.AddWhereByTextBox("b.CtmCode", ErpCustomerNo);
            db.AddWhereByTextBox("b.CtmName", ErpCustomerName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Defers to OrderFZDRPHelper. If it returns null, rowCount is set to 0 and null is
            // returned instead of an empty list.
            var result = OrderFZDRPHelper.GetCustomerCanNot(db, shopID, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent, pageSize, "");
            rowCount = result?.count ?? 0;
            return result?.list;
        }
        /// <summary>
        /// When onlyType is true, the caller wants categories only and customers are not returned,
        /// so the result is an empty list. Otherwise it reads customers with SonNum=0.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            if (onlyType)   //只添加分类不添加会员信息
            {
                return new List<BtypeInfo>();
            }
            db.AddInParam("parid", parid);
            string sql = @"select CtmId as BtypeID,CtmCode as BUserCode,CtmName as BFullName,SonNum  as Soncount,ParID,CtmId as Brec from Customer where  SonNum=0";
            return db.GetEntityList<BtypeInfo>(sql);
        }
        /// <summary>
        /// For this schema the two-argument overload always returns an empty list.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<PtypeInfo>();
        }

        /// <summary>
        /// Builds a two-level tree from goods traits. A blank parid or "00000" requests the top
        /// level, which is every GoodsTraitType row with Soncount 1 so that it shows as expandable.
        /// Any other parid is treated as a TraitTypeId, and that type's GoodsTraitItem rows come
        /// back with Soncount 0.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql = "";
            if (parid != "00000" && !parid.IsNullOrEmpty())           //是否是获取分类，如果不是是获取分类
            {
                sql = @"select TraitId as PtypeID,TraitCode as PUserCode,Trait as PFullName,0 as Soncount,TraitTypeId as ParID,TraitId as Prec from GoodsTraitItem where TraitTypeId=@TraitTypeId";
                db.AddInParam("TraitTypeId", parid);

            }
            else
            {
                sql = @"select TraitTypeId as PtypeID,TraitTypeId as PUserCode,TraitTypeName as PFullName,1 as Soncount,TraitTypeId as Prec from GoodsTraitType order by TraitTypeId";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }



        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // Each STUFF(... FOR XML PATH('')) subquery joins the goods' SKUIds with commas, and
            // STUFF strips the leading comma. Example: SKUIds 3 and 7 give ",3,7", which becomes
            // "3,7". The lists come from GoodsSKU1 for colorIdList and GoodsSKU2 for sizeIdList,
            // and goods with no SKU rows get NULL.
            string sql = @"select GoodsId as ptypeid,GoodsCode as pusercode,GoodsName as pfullname,SonNum as soncount,parid,GoodsId as prec,
                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU1 t where t.GoodsId=a.goodsId FOR XML PATH('')),1,1,'') as colorIdList,
                STUFF((select ','+CONVERT(varchar(50),t.SKUId) FROM GoodsSKU2 t where t.GoodsId=a.goodsId FOR XML PATH('')),1,1,'') as sizeIdList
            from Goods a
            where goodsId=@prec";

            return db.GetEntity<PtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = @"select ElyId as etypeid,ElyCode as eusercode,ElyName as efullname,0 as soncount,ElyId as erec from employee where ElyId=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Returns a flat list in which every row has parid '0'. The value "-999" switches the
        /// source from Employee to Operator while keeping the same EtypeInfo column aliases.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select ElyId as etypeid,ElyCode as eusercode,ElyName as efullname,0 as soncount,'0' as parid,ElyId as erec from employee ";
            if (parid == "-999")
            {
                sql = @"select OprId as etypeid,OprCode as eusercode,OprName as efullname,0 as soncount,'0' as parid,OprId as erec from Operator ";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = @"select DeptId as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,0 as soncount,DeptId as Drec from Dept where DeptId=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Departments are flat in this schema: every row has soncount 0 and parid 0, and the query
        /// reads the whole Dept table.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = @"select DeptId as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,0 as soncount,0 as parid,DeptId as Drec from Dept";

            return db.GetEntityList<DtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = @"select DeptId as Dtypeid,DeptCode as DUserCode,DeptName as DFullName,0 as soncount,0 as parid,DeptId as Drec from Dept where DeptId=@dtypeid";

            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// The LEFT JOIN to Bin supplies the warehouse's active default bin as CargoId, which is
        /// null when it has none, and CnlId is surfaced as SId. A null or empty parid, or "-1",
        /// returns every warehouse; any other value filters on Warehouse.ParId.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select a.WhsId as ktypeid,a.WhsCode as kusercode,a.WhsName as kfullname,a.sonnum as soncount,'0' as parid,a.WhsId as Krec,a.CnlId as SId,b.BinID as CargoId  from Warehouse a left join Bin b on a.WhsId=b.WhsId and b.IsStop=0 and b.IsDefault=1";
            if (!parid.IsNullOrEmpty() && parid != "-1")
            {
                db.AddInParam("ParId", parid);
                sql += " where a.ParId=@ParId";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }
        /// <summary>
        /// Same column mapping as GetKtypeInfoListByParID, narrowed to one WhsId.
        /// GetKtypeInfoByKTypeID below runs the identical query, because Krec and ktypeid are both
        /// WhsId here.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = @"select a.WhsId as ktypeid,a.WhsCode as kusercode,a.WhsName as kfullname,a.sonnum as soncount,'0' as parid,a.WhsId as Krec,a.CnlId as SId,b.BinID as CargoId  from Warehouse a left join Bin b on a.WhsId=b.WhsId and b.IsStop=0 and b.IsDefault=1 where a.WhsId=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = @"select a.WhsId as ktypeid,a.WhsCode as kusercode,a.WhsName as kfullname,a.sonnum as soncount,'0' as parid,a.WhsId as Krec,a.CnlId as SId,b.BinID as CargoId  from Warehouse a left join Bin b on a.WhsId=b.WhsId and b.IsStop=0 and b.IsDefault=1 where a.WhsId=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Resolves e-shop storage ids to their mapped ERP warehouses for this shop. The ids are
        /// embedded as an IN list through ToJoinSqlString. The INNER JOIN drops any relation whose
        /// warehouse no longer exists, and the LEFT JOIN adds the default active bin as CargoID.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            string ids = kids.ToJoinSqlString();
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.WhsId,b.BinID as CargoID
                from RaldalinStorageRelations  a
                inner join Warehouse k on a.ErpStorageID=k.WhsId and a.shopID={0}
                left join Bin b on k.WhsId=b.WhsId and b.IsStop=0 and b.IsDefault=1 
                where a.EcShopStorageID in({1})", cfg.shopID, ids);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
        /// <summary>
        /// Lists suppliers that cannot sync, as a UNION ALL of reason branches chosen from the
        /// comma-separated ReasonType. ReasonType must not be null, since Split is called on it.
        /// "0", "" or any empty item selects all five branches. Example: "1,3" builds the new and
        /// deleted branches and later filters y.Reason in (1,3). A value such as "9" matches no
        /// branch, so rowCount 0 and null are returned.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasons = ReasonType.Split(',');
            //ReasonType为空或者0
            var allReason = (reasons.Length == 0 || reasons.Contains("0") || reasons.Contains(""));

            // Every branch must select the same eleven columns in the same order, because they are
            // combined with UNION ALL into one derived table.
            StringBuilder sqlCount = new StringBuilder();
            #region 查询不成功原因
            //1新增
            if (allReason || reasons.Contains("1"))
            {
                // Reason 1, new: leaf suppliers with no relation and no fail record for this shop.
                sqlCount.AppendFormat(
                   @" select b.SplId as ErpBtypeID,b.SplCode as ErpBtypeNo,b.SplName as ErpBtypeName,
                 0 as YsTotal ,0 as YfTotal,b.Tel as ErpBtypeTel,b.Addr as address,b.Remark as Remark,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from Supplier b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.SplId and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.SplId and qpf.shopID={0} 
                where b.SonNum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
               "
                    , shopID);
            }
            //2修改
            if (allReason || reasons.Contains("2"))
            {
                // " union ALL " is inserted only when an earlier branch has already been written,
                // so the combined SQL never starts with a union.
                if (sqlCount.Length > 0)
                {
                    sqlCount.AppendLine(" union ALL ");
                }
                // Reason 2, changed: mapped leaf suppliers without a fail record whose current
                // name or code differs from the values stored in the relation.
                sqlCount.AppendFormat(@" 
                --修改
                select b.SplId as ErpBtypeID,b.SplCode as ErpBtypeNo,b.SplName as ErpBtypeName,
                0 as YsTotal ,0 as YfTotal,b.Tel as ErpBtypeTel,b.Addr as address,b.Remark as Remark,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from Supplier b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.SplId and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.SplId and qpf.shopID={0} 
                where b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.SplName!= qc.ErpBtypeName Or b.SplCode!=qc.ErpBtypeNo)", shopID);

            }
            //3删除
            if (allReason || reasons.Contains("3"))
            {
                if (sqlCount.Length > 0)
                {
                    sqlCount.AppendLine(" union ALL ");
                }
                // Reason 3, deleted: relation rows for this shop whose supplier no longer exists,
                // so the columns come from the relation and the contact fields are blank.
                sqlCount.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,'' as ErpBtypeTel,'' as address,'' as Remark,
                3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN Supplier b on qc.ErpBtypeID = b.SplId and qc.shopID ={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.SplId is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);

            }
            //4重复编号
            if (allReason || reasons.Contains("4"))
            {
                if (sqlCount.Length > 0)
                {
                    sqlCount.AppendLine(" union ALL ");
                }
                // Reason 4 has two parts, leaf suppliers sharing a code and leaf suppliers sharing
                // a name. For each duplicated value, a top 1 subquery picks one supplier's id and
                // its other field to stand for the group. This branch takes no shopID, so it uses
                // Append rather than AppendFormat.
                sqlCount.Append(@" 
               --编号重复
                select(select top 1 b1.SplId from Supplier b1 where b1.SplCode = b.SplCode) as ErpBtypeID,
                b.SplCode as ErpBtypeNo,
                (select top 1 b1.SplName from Supplier b1 where b1.SplCode = b.SplCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                 '' as ErpBtypeTel,'' as address,'' as Remark,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from Supplier b
                where  b.sonnum = 0 GROUP BY b.SplCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.SplId from Supplier b1 where b1.SplName = b.SplName) as ErpBtypeID,
                (select top 1 b1.SplCode from Supplier b1 where b1.SplName = b.SplName) as ErpBtypeNo,
                b.SplName as ErpBtypeName,0 as YsTotal,0 as YfTotal, '' as ErpBtypeTel,'' as address,'' as Remark,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from Supplier b
                where  b.sonnum = 0  GROUP BY b.SplName HAVING count(1) > 1");
            }
            //失败的
            if (allReason || reasons.Contains("5"))
            {
                if (sqlCount.Length > 0)
                {
                    sqlCount.AppendLine(" union ALL ");
                }
                // Reason 5, failed: this shop's RaldalinSupplierFail rows with their stored
                // message, joined to the current supplier data.
                sqlCount.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.SplCode as ErpBtypeNo,b.SplName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                 b.Tel as ErpBtypeTel,b.Addr as address,b.Remark as Remark,
                 5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join Supplier b on qpf.ErpBtypeID=b.SplId
                 where  b.sonnum = 0   and qpf.shopID={0} 
                ", shopID);
            }
            #endregion
            // Reached only when no branch was selected. It returns null rather than running an
            // empty query.
            if (string.IsNullOrEmpty(sqlCount.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sqlCount.ToString()), "y.ErpBtypeID");

            #region where 条件
            // Only purely numeric items go into the Reason IN list. Example: "1,x" gives "1",
            // which becomes y.Reason in (1). The ReasonType checks skip the filter in the
            // select-all cases, where every branch is already included.
            var reasonIds = reasons.Where(r => r.Length > 0 && r.All(char.IsDigit)).ToList();
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && reasonIds.Any()) //原因类型
            {
                db.AddFilter("y.Reason in (" + string.Join(",", reasonIds) + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo)) //ERP供应商编号
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName)) //ERP供应商名称
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
            }
            #endregion
            int pageCount;

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();

        }

        /// <summary>
        /// Pages leaf suppliers with their relation for this shop. shopID sits in the LEFT JOIN
        /// condition, so suppliers mapped only for other shops still appear as unmapped.
        /// RelationsType "1" and "2" work as in GetCustomerWhereByDcWhere, and code and name
        /// filters are added only when non-empty.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect("Supplier b LEFT JOIN RaldalinSupplierRelations qc on b.SplId=qc.ErpBtypeID and qc.shopID=" + shopID, "b.SplId");
            db.AddFilter("b.sonnum=0");
            if (RelationsType == "1")
                db.AddFilter("qc.ID is not null");
            else if (RelationsType == "2")
                db.AddFilter("qc.ID is null");
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.SplId as ErpBtypeID,
b.SplCode as ErpBtypeNo,b.SplName as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.SplCode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.SplName", ErpName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();
        }
        /// <summary>
        /// Finds the ERP supplier linked to an e-shop supplier id for this shop. top(1) takes one
        /// relation row if several match, and the method returns no supplier when none exists.
        /// </summary>
        public override global::RALDALIN.Client.Model.BtypeInfo GetErpBtypeByEcShopSupplierId(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, int shopID, string supplierId)
        {
            string sql = @"
                select SplId as btypeid,SplCode as busercode,SplName as bfullname,SonNum as soncount,SplId as Brec 
                from Supplier where
                SplId in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@supplierId and shopID=@shopID ); ";
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<global::RALDALIN.Client.Model.BtypeInfo>(sql);
        }
        /// <summary>
        /// Deletes this shop's relation rows whose ERP supplier no longer exists in Supplier.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string strSql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join Supplier b on b.SplId=qc.ErpBtypeID
                                          where b.SplId is null) and shopId=" + shopId;
            db.ExecSQL(strSql);
        }
        //商店的供应商
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            // shopID is in the LEFT JOIN condition, so relations for other shops get a null b. The
            // b.SplId is not null filter then removes them together with relations to missing
            // suppliers, which leaves only this shop's relations to existing suppliers.
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN Supplier b on b.SplId=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.SplId is not null");
            db.ColumnNames = "b.SplId as ErpBtypeID,b.SplCode as ErpBtypeNo,b.SplName as ErpBtypeName ";
            db.AddWhereByTextBox("b.SplCode", ErpSupplierNo);
            db.AddWhereByTextBox("b.SplName", ErpSupplierName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Looks up relations by e-shop storage number rather than id. It adds the warehouse id as
        /// ERPType, the CnlId as SId and the default active bin as CargoId, and rows without an
        /// existing warehouse are dropped by the inner join.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            string strStorageNo = storagNo.ToJoinSqlString();
            string strSql = string.Format(@"select a.*,b.WhsId as ERPType,b.CnlId as SId,c.BinID as CargoId
                            from RaldalinStorageRelations a inner join Warehouse b on a.ErpStorageID=b.WhsId left join Bin c on c.WhsId=b.WhsId and c.IsStop=0 and c.IsDefault=1 where a.EcShopStorageNo in({0}) and a.shopID='{1}'", strStorageNo, shopId);
            return db.GetEntityList<RaldalinStorageRelations>(strSql);
        }
        /// <summary>
        /// Matches warehouses by code against the joined list and keeps leaf warehouses (sonnum=0)
        /// only.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            string sql = @"select a.CnlId as SId,a.WhsId as ktypeid,a.WhsCode as kusercode,a.WhsName as kfullname,a.sonnum as soncount,a.WhsId as Krec,b.BinID as CargoId from Warehouse a left join Bin b on a.WhsId=b.WhsId and b.IsStop=0 and b.IsDefault=1 where a.WhsCode in (" + userCode.ToJoinSqlString() + ") and a.sonnum=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }
        /// <summary>
        /// Reads the user-defined columns configured for the bill type, taken from rows whose
        /// tablename contains 'Bill'. Any exception while querying is caught, and the method then
        /// returns the empty list created at the start.
        /// </summary>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            List<CustomFieldData> list = new List<CustomFieldData>();
            try
            {
                db.AddInParam("billType", billType);
                list = db.GetEntityList<CustomFieldData>("select ColSuffix AS DataField,ColName AS Label from userdefinedcol where  CHARINDEX('Bill',tablename)>0 and TypeNo=@billType");
            }
            catch (Exception)
            {
            }
            return list;
        }
        /// <summary>
        /// Resolves an e-shop employee number to the ERP employee through RaldalinEmployeeRelations
        /// for this shop, also returning the employee's DeptId.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            string sql = @"
                select ElyId as etypeid,ElyCode as eusercode,ElyName as efullname,ElyId as Erec,DeptId
                from Employee where
                ElyId in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }


        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            string strSql = "select ElyId as etypeid,ElyCode as eusercode,ElyName as efullname,ElyId as Erec,DeptId from employee where ElyCode=@usercode";
            return db.GetEntity<EtypeInfo>(strSql);
        }


        /// <summary>
        /// Reads an Operator into EtypeInfo using the same aliases as employees. Callers can
        /// therefore treat operators and employees alike.
        /// </summary>
        public virtual EtypeInfo GetOperatorInfoByErec(IDataBase db, string oprId)
        {
            db.AddInParam("OprId", oprId);
            string strSql = "select OprId as etypeid,OprCode as eusercode,OprName as efullname,OprId as Erec from Operator where OprId=@OprId";
            return db.GetEntity<EtypeInfo>(strSql);
        }

        /// <summary>
        /// Searches customer relations and supplier relations for the same e-shop number in one
        /// UNION ALL. Supplier columns are aliased to the customer relation names so both map onto
        /// RaldalinCustomerRelations, with the ERP id in ERPType and ErpBtypeID and the owning
        /// employee in Erec.
        /// </summary>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            string sql = string.Format(
                            @"select qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,c.CtmId as ERPType,c.CtmId as ErpBtypeID,c.CtmCode as ErpBtypeNo,c.CtmName as ErpBtypeName,c.ElyId as Erec from Customer c inner join  RaldalinCustomerRelations qc on qc.ErpBtypeID=c.CtmId and qc.shopID={0} where qc.ecshopstoreno=@EcShopStoreNo union all select su.ID,su.EcShopSupplierID as EcShopStoreID,su.EcShopSupplierNo as EcShopStoreNo,su.EcShopSupplierName as EcShopStoreName,s.SplId as ERPType,s.SplId as ErpBtypeID,s.SplCode as ErpBtypeNo,s.SplName as ErpBtypeName,s.ElyId as Erec from Supplier s inner join  RaldalinSupplierRelations su on su.ErpBtypeID=s.SplId and su.shopID={1} where  su.EcShopSupplierNo=@EcShopStoreNo",
                            shopId, shopId);
            db.AddInParam("EcShopStoreNo", userNo);
            return db.GetDataTable(sql).ToEntity<RaldalinCustomerRelations>();
        }
        public override global::RALDALIN.Client.Model.BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // Looks up a trading partner by its ERP code in Customer and then in Supplier,
            // unioned, and maps the result to one BtypeInfo with the partner's employee as Erec.
            string sql = @"select CtmId as btypeid,CtmId as Brec,CtmCode as busercode,CtmName as bfullname,CtmId as Brec,ElyId as Erec from Customer where CtmCode=@userNo union all select SplId as btypeid,SplId as Brec,SplCode as busercode,SplName as bfullname,SplId as Brec,ElyId as Erec from Supplier where SplCode=@userNo";

            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<global::RALDALIN.Client.Model.BtypeInfo>();
        }
    }
}
