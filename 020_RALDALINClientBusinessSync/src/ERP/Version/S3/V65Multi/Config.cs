/*
 * Points the V50 basic-data lookups at the ledger database selected on the incoming connection.
 * Each override checks db.MultiDb.DB. The product, customer-relation, unmatched-customer and
 * department-list calls throw a BusinessException when no ledger is selected. The business-unit,
 * warehouse, employee and single-record lookups fall back to db itself. GetCustomerCan alone
 * queries db directly.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Config
    {
        /// <summary>
        /// 获取EC可对应的ERP商品编号基础列表
        /// </summary>
        /// <param name="db">数据库事物</param>
        /// <param name="query">查询参数</param>
        /// <returns>返回商品列表</returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)
        {
            // The query object is unpacked into ParId and OnlyType for the base three-argument
            // overload.
            if(db.MultiDb == null || db.MultiDb.DB == null )
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetPtypeInfoListByParID(db.MultiDb.DB, query.ParId, query.OnlyType);
        }

        /// <summary>
        /// 获取供应商客户基础列表
        /// </summary>
        /// <param name="parid">供应商客户父ID</param>
        /// <returns>供应商客户列表</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // The two-argument form fixes onlyType to false. Because of base., it reaches the
                // V50 three-argument method directly and skips this class's override of it, which
                // needs no ledger check since the database is already chosen.
                return base.GetBtypeInfoListByParID(db, parid, false);
            }
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, false);
        }

        /// <summary>
        /// 获取供应商客户基础列表
        /// </summary>
        /// <param name="parid">供应商客户父ID</param>
        /// <param name="onlyType">true只取类型 false 取明细</param>
        /// <returns>供应商客户列表</returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // In both branches this overload passes onlyType on to the base method.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid,onlyType);
            }
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid,onlyType);
        }

        /// <summary>
        /// 获取仓库基础列表
        /// </summary>
        /// <param name="parid">仓库ID</param>
        /// <returns>仓库列表</returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Warehouse, employee and single-record lookups below all use this same fallback
                // to db.
                return base.GetKtypeInfoListByParID(db, parid);
            }
            return base.GetKtypeInfoListByParID(db.MultiDb.DB, parid);
        }

        /// <summary>
        /// 获取员工基础列表
        /// </summary>
        /// <param name="parid">员工父ID</param>
        /// <returns>负责人列表</returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoListByParID(db, parid);
            }
            return base.GetEmployeeInfoListByParID(db.MultiDb.DB, parid);
        }
        
        /// <summary>
        /// 根据erec获取负责人信息
        /// </summary>
        /// <param name="erec">负责人erec</param>
        /// <returns>负责人信息</returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoByErec(db,erec);
            }
            return base.GetEmployeeInfoByErec(db.MultiDb.DB, erec);
        }

        /// <summary>
        /// 根据brec获取供应商客户
        /// </summary>
        /// <param name="brec">供应商erec</param>
        /// <returns>供应商客户信息</returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoByBrec(db, brec);
            }
            return base.GetBtypeInfoByBrec(db.MultiDb.DB, brec);
        }

        /// <summary>
        /// 根据krec获取仓库
        /// </summary>
        /// <param name="krec">仓库erec</param>
        /// <returns>仓库信息</returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoByKrec(db, krec);
            }
            return base.GetKtypeInfoByKrec(db.MultiDb.DB, krec);
          
        }

        /// <summary>
        /// 根据drec获取部门
        /// </summary>
        /// <param name="drec">部门erec</param>
        /// <returns>部门信息</returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetDtypeInfoByDrec(db, drec);
            }
            return base.GetDtypeInfoByDrec(db.MultiDb.DB, drec);
        }

        /// <summary>
        /// 获取客户关系列表
        /// </summary>
        /// <param name="db">数据库事物</param>
        /// <param name="query">查询条件</param>
        /// <returns>返回客户列表</returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Customer-relation reads, deletes and unmatched lists cannot run without a ledger
                // and stop here.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinCustomerRelations(db.MultiDb.DB, query);
        }

        /// <summary>
        /// 清除该店铺的所有标识为 ErpCustomerFlag = 1 的客户信息
        /// </summary>
        /// <param name="db">数据库事物</param>
        /// <param name="shopId">数据来源店铺ID</param>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            // shopId is passed unchanged, so only rows in the selected ledger's database are
            // affected.
            base.GetErpDeleteRaldalinCustomerRelations(db.MultiDb.DB, shopId);
        }
        /// <summary>
        /// 客户对象——全部可以使用的客户（未对应）
        /// </summary>
        /// <param name="ErpCustomerNo">供应商编码</param>
        /// <param name="ErpCustomerName">供应商名称</param>
        /// <param name="ReasonType">原因类型</param>
        /// <param name="shopID">店铺ID</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            // rowCount is filled by the base call inside the ledger database.
            return base.GetCustomerCanNot(db.MultiDb.DB, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
            
        }


        /// <summary>
        /// 原末级供应商，往前端界面传能关联的客户，返回的数据也是客户对象
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Unlike the other members, this runs on db itself, because
            // RaldalinMultiCustomerRelations spans all ledgers and carries dbName per row. shopID is
            // an int, so concatenating it cannot inject text. The text filters go through
            // parameters instead.
            StringBuilder subSql = new StringBuilder(@"select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                            where qc.shopID=" + shopID);
            // Null or empty filters are skipped, so with both empty every row for the shop is
            // paged.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddInParam("ErpCustomerNo", ErpCustomerNo);
                subSql.Append(" and qc.ErpBtypeNo=@ErpCustomerNo");
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                // The % wrapping makes this a substring match: "abc" becomes "%abc%", which
                // matches any name containing abc. The number filter above needs an exact match.
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
                subSql.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // The filtered query becomes derived table y for the paging helper, with y.ErpBtypeID
            // passed as its column argument. The parameters added above stay on db for this query.
            db.AddSelect("(" + subSql + ") y", "y.ErpBtypeID");
            // PageSize must be set before GetResultToTable. That call returns one page and the
            // total in rowCount, and the page count is discarded.
            db.PageSize = pageSize;
            int iPageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out iPageCount);
            // ErpBtypeID, ErpBtypeNo, ErpBtypeName and dbName are mapped onto
            // RaldalinCustomerRelations.
            List<RaldalinCustomerRelations> cusList = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return cusList;
        }

        /// <summary>
        /// 获取部门基础列表
        /// </summary>
        /// <param name="parid">部门父ID</param>
        /// <returns>部门列表</returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // GetDtypeInfoByDrec falls back to db, but the department list throws instead.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetDtypeInfoListByParID(db.MultiDb.DB, parid);
        }
    }
}
