/*
 * Reads the btype customer tree and this shop's customer matching state from the ERP database
 * through an IDataBase and returns entity lists. The tree methods run one query built from a
 * parent ID and a few filters. GetRaldalinCustomerRelations and GetCustomerCanNot instead load
 * page size, selection, filters and sort onto the same IDataBase object, then call
 * GetResultToTable, so those settings must be in place before that call. QFHelper.IsReaderShop
 * switches between a retail POS terminal scope and a typeid prefix '0' scope, and
 * GetCustomFieldData finds custom fields for a bill type mapped by GetGroupID.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using CustomField = RALDALIN.Client.Model.CustomField;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 销售奇门配置
    /// </summary>
    public class Config : Base.Config
    {
        /// <summary>
        /// 根据父级获取商户信息（父级为00000时，为root顶级节点）
        /// </summary>
        /// <param name="db">数据库接口</param>
        /// <param name="parid">父级</param>
        /// <returns>返回客户列表</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passes onlyType as false, so both category nodes and leaf customers under the parent
            // are returned.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// 获取一级商户信息
        /// </summary>
        /// <param name="db">数据库接口</param>
        /// <param name="parid">父级</param>
        /// <param name="onlyType">只要类型客户</param>
        /// <returns>返回客户列表</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Registered before the SQL text is chosen, because both branches read @parid.
            db.AddInParam("parid", parid);
            string sql = "";
            // Both queries keep rows that are not unit type 1, have a typeid starting with '0',
            // are not deleted and are not stopped; the "00000" branch only adds parid!='root'.
            if (parid != "00000")
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>'1' and left(typeid,1)='0' and  deleted=0 and StopSale=0 and parid=@parid";
            }
            else
            {
                sql = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>'1' and left(typeid,1)='0' and  deleted=0 and StopSale=0 and parid=@parid and parid!='root'";
            }
            // sonnum counts child nodes, so sonnum>0 keeps only category nodes that have children.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取子匹配后的客户信息
        /// </summary>
        /// <param name="db">数据库访问类</param>
        /// <param name="erpNo">销售客户资料值（必须，为空返回空）</param>
        /// <param name="shopId">平台店铺编号</param>
        /// <returns>返回匹配的客户列表</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // total and pagecount are filled by GetResultToTable but not used; the page is fixed
            // at 1 with 10 rows, so at most ten customers come back.
            var total = 0;
          int  pagesize = 10, pagecount, pagecurrent = 1;

            // 分页大小
            db.PageSize = pagesize;

            // The LEFT JOIN keeps every matching btype row whether or not it has a relation for
            // this shop; unmatched rows come back with null qc columns such as ID and
            // EcShopStoreID.
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopId, "b.rec");

            db.AddFilter("deleted=0");//未删除
            db.AddFilter("sonnum=0");//基础类型

            // Same unit-type and typeid prefix '0' scope as GetBtypeInfoListByParID, but without
            // its StopSale filter.
            db.AddFilter("b.ifUnitType<>1");
            db.AddFilter("left(b.typeid,1)='0'");

            //查询栏位
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";

            // With an empty erpNo no usercode filter is added, so the call returns the first ten
            // leaf customers.
            if (!string.IsNullOrEmpty(erpNo))
            {
                db.AddWhereByTextBox("b.usercode", erpNo, QueryOperator.Equal);
            }

            return db.GetResultToTable(pagecurrent, out pagecount, out total).ToEntitiyList<RaldalinCustomerRelations>();

        }
        /// <summary>
        /// 获取客户对照不成功列表（包含新增，修改，删除,失败列表)
        /// </summary>
        /// <param name="ErpCustomerNo">原系统客户编号</param>
        /// <param name="ErpCustomerName">原系统客户名称</param>
        /// <param name="ReasonType">原因类型 1：新增,2：修改，3：删除</param>
        /// <param name="shopID">调用平台编号</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="rowCount">总记录数</param>
        /// <returns>返回客户对照</returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
           // Example: "1,3" splits to ["1","3"], so only the new and deleted blocks are added to
           // the union.
           string[] arrReaSonType = ReasonType.Split(',');
            // An empty or "0" filter, or an empty item, selects all reasons, as in
            // Customer2.GetCustomerCanNot. Here, unlike there, the new and changed blocks do not
            // apply the RaldalinCustomerSelect scope.
            bool flag = arrReaSonType.Length == 0 || arrReaSonType.Contains("0") || arrReaSonType.Contains("");

            StringBuilder unionSql = new StringBuilder();
            StringBuilder bWheresql = new StringBuilder();
            // The scope held in bWheresql goes into the new, changed and duplicate-code blocks,
            // both in their main filter and in the duplicate-count subquery; the deleted and
            // failed blocks do not use it.
            if (QFHelper.IsReaderShop(db, shopID))
            {
                //零售POS，为终端类型
                bWheresql.Append(" and left(b.typeid,1)<>'0' and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)");
            }
            else
            {
                //门市POS，为基本客户类型
                bWheresql.Append(" and left(b.typeid,1)='0'");
            }

            // New: leaf rows with no relation and no failure record for this shop, not stopped,
            // whose usercode is unique in scope; e.g. two leaf rows both coded A01 give a g1 row
            // with num 2, so both are left out here and appear in block 4 instead.
            if (flag || arrReaSonType.Contains("1")) //新增
            {
                unionSql.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>1 and b.StopSale=0
                and g1.usercode is null  {1}
               ", shopID, bWheresql);
            }
            // Changed: rows that already have a relation but whose name, code, AR total or AP
            // total differ from it; totals compare with nulls as 0, so a null ARTotal against a
            // YsTotal of 0 is not a change.
            if (flag || arrReaSonType.Contains("2")) //修改
            {
                // UNION ALL goes only between blocks, so whichever block comes first gets no
                // leading separator; every block returns the same twelve columns in the same
                // order.
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>1 and b.StopSale=0
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null  {1}", shopID, bWheresql);
            }
            // Deleted: relation rows for this shop with no failure record whose btype row is
            // missing, deleted, a category or stopped; those conditions sit in the join, so any of
            // them leaves b.rec null and the row qualifies.
            if (flag || arrReaSonType.Contains("3")) //删除
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec  and  b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);

               
            }
            // Duplicate codes: one row per leaf usercode used more than once in scope; ID and name
            // come from TOP 1 subqueries over all btype rows with that code, with no deleted or
            // scope filter.
            if (flag || arrReaSonType.Contains("4"))//编号重复
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 {0} GROUP BY b.UserCode HAVING count(1) > 1", bWheresql));
            }
            // Failures: every failure record of this shop with its stored message; btype is
            // left-joined, so code and name are null when the btype row no longer exists.
            if (flag || arrReaSonType.Contains("5"))// 失败记录
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                 b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where qpf.shopID={0}
                ", shopID);
            }



            List<RaldalinCustomerRelations> list =new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y, so the code and name filters, the sort and the
            // paging act on all blocks together.
            db.AddSelect(string.Format("({0}) y", unionSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.StartLike);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.StartLike);
            }

            // Reasons 1 to 5 sort the blocks in their build order; rows sharing a reason get no
            // order here.
            db.SortColumnNames = "y.Reason asc";
            // rowCount is handed back to the caller as the total; the page count is discarded.
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            list = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }

        /// <summary>
        /// 一级商户信息并获取客户列表（实体化集合)
        /// </summary>
        /// <param name="db">数据库访问类</param>
        /// <param name="queryParam">分页基本参数</param>
        /// <param name="parid">父级客户类型:00000时查获所有类型，返回客户类型时，查该类型下所有客户类型</param>
        /// <param name="onlyType">只要类型客户</param>
        /// <returns>返回客户列表</returns>
        public override PageResult<List<BtypeInfo>> GetBtypeInfoPageListByParID(IDataBase db, QueryPageParam queryParam, string parid, bool onlyType)
        {
            // Runs one unpaged query; queryParam supplies only shopId, and the result reports a
            // single page whose size equals the row count.
            PageResult<List<BtypeInfo>> result = new PageResult<List<BtypeInfo>>();
            bool isReaderShop = QFHelper.IsReaderShop(db, queryParam.shopId);//是否零售Pos标志
            db.AddInParam("parid", parid);
            StringBuilder sql = new StringBuilder(1000);
          
            // Unlike GetBtypeInfoListByParID, the base query has no typeid prefix filter; the
            // scope is added by the branches below.
            if (parid != "00000")
            {
                sql.Append("select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>'1' and  deleted=0 and StopSale=0 and parid=@parid");
            }
            else
            {
                sql.Append("select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype where ifUnitType<>'1' and  deleted=0 and StopSale=0 and parid=@parid and parid!='root'");
            }
            // onlyType with a retail POS shop keeps category nodes whose typeid does not start
            // with '0'; onlyType alone keeps category nodes of any prefix; a retail shop alone
            // keeps terminals linked to PosInfo rows that are not deleted; otherwise prefix '0'.
            if (onlyType && isReaderShop) //零售pos且只要类型
            {
                sql.Append(" and sonnum>0 and left(typeid,1)<>'0'");
            }
            else  if (onlyType)
            {
                sql.Append(" and sonnum>0");
            }
            else if (isReaderShop)//零售pos要终端
            {
                sql.Append(" and left(typeid,1)<>'0' and Rec in (select PosToBTypeRec from PosInfo where deleted=0)");
            }
            else   //门市回传
            {
                sql.Append(" and left(typeid,1)='0' ");
            }
            List<BtypeInfo> list = db.GetEntityList<BtypeInfo>(sql.ToString());
            result.data = list;
            // Example: 37 rows give pageCount 1, rowCount 37 and pageSize 37.
            result.pageCount = 1;
            result.rowCount = result.data.Count;
            result.pageSize = result.rowCount;
            return result;
        }

        /// <summary>
        /// Returns null when the bill type maps to no group, otherwise the visible Xw_Vsf custom
        /// fields of that group with their captions.
        /// </summary>
        public override List<CustomField.CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            string tablename = GetGroupID(billType);
            // GetGroupID gives "0" for an unlisted bill type; the blank test also covers an
            // override that returns an empty value.
            if ((tablename.IsNullOrWhiteSpace() || tablename == "0"))
            {
                return null;
            }

            // The group ID is placed into the text directly; GetGroupID as written here yields
            // only digit strings.
            var cmdText = "select  a.ControlName AS DataField,a.DisplayCaption AS Label from Xw_VSFCustomFields a inner join Xw_CustomFields b on a.GroupID=b.GroupID and a.ControlName=b.ControlName where a.GroupID=" + tablename + " and a.ControlName like 'Xw_Vsf%' and b.ControlName like 'Xw_Vsf%' and b.Visible=1";
            var query = db.GetEntityList<CustomField.CustomFieldData>(cmdText);

            return query;
        }

        /// <summary>
        /// Maps a bill type to its custom-field group ID, returning "0" for any type not listed;
        /// e.g. "6" gives "6", "300" gives "1003", and "12" gives "0", which makes
        /// GetCustomFieldData return null. Being virtual, a subclass can change the mapping.
        /// </summary>
        public virtual string GetGroupID(string billType) {
            string GroupIDActually = "0";
            switch (billType)
            {
                case "11":
                case "6":
                case "34":
                case "45":            //X11	零售销售	M11   X6	批发销售 M6   X34	配货出库 M34  X45	入库 M45
                    GroupIDActually = billType;
                    break;
                case "300":           //Y300	商品盘点 模拟为 X301： 1003
                    GroupIDActually = "1003";
                    break;
                case "301":           //Y301	商品报溢 模拟为 X300： 1002
                    GroupIDActually = "1002";
                    break;
            }
            return GroupIDActually;
        }
    }
}
