/*
 * Points product, business-unit, warehouse, employee, department and customer-relation lookups at
 * the account database in db.MultiDb.DB. Two behaviours coexist. The product-list and
 * customer-relation methods throw a BusinessException when that database is missing. The Btype,
 * Ktype, employee and Dtype lookups fall back to the connection they were given. GetCustomerCan
 * does neither: it pages RaldalinMultiCustomerRelations on the passed db with SQL of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Config : CMSQIIV215.Config
    {
        /// <summary>
        /// 查询物价父类id下子项物价列表
        /// </summary>
        /// <param name="query">物价父类id下物价列表</param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)
        {
            // Unlike the lookups below, a missing account database is an error here rather than a
            // fallback.
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // The query object is unpacked into ParId and OnlyType for the base overload that
            // takes them separately.
            return base.GetPtypeInfoListByParID(db.MultiDb.DB, query.ParId, query.OnlyType);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Without an account database, the lookup runs on the passed connection instead of
            // failing.
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetBtypeInfoListByParID(db, parid,false);
            // This calls base directly with onlyType false, so the three-argument override below
            // is not re-entered.
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid,false);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid,bool onlyType)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetBtypeInfoListByParID(db, parid, onlyType);
            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, onlyType);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetKtypeInfoListByParID(db, parid);
            return base.GetKtypeInfoListByParID(db.MultiDb.DB, parid);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetEmployeeInfoListByParID(db, parid);
            return base.GetEmployeeInfoListByParID(db.MultiDb.DB, parid);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetEmployeeInfoByErec(db, erec);
            return base.GetEmployeeInfoByErec(db.MultiDb.DB, erec);
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetBtypeInfoByBrec(db, brec);
            return base.GetBtypeInfoByBrec(db.MultiDb.DB, brec);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetKtypeInfoByKrec(db, krec);
            return base.GetKtypeInfoByKrec(db.MultiDb.DB, krec);
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                return base.GetDtypeInfoByDrec(db, drec);
            return base.GetDtypeInfoByDrec(db.MultiDb.DB, drec);
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetRaldalinCustomerRelations(db.MultiDb.DB, query);
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
             // Nothing is returned; the base method's work is only redirected to the account
             // database.
             base.GetErpDeleteRaldalinCustomerRelations(db.MultiDb.DB, shopId);
        }

        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetCustomerCanNot(db.MultiDb.DB, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The relation table is read from db itself, not db.MultiDb.DB. shopID is an int
            // formatted straight into the SQL, while the two text filters are added as parameters.
            StringBuilder sb = new StringBuilder(string.Format(@"select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                            where qc.shopID={0}", shopID));
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // The customer number is an exact match and is applied only when it is non-empty.
                db.AddInParam("ErpCustomerNo", ErpCustomerNo);
                sb.Append(" and qc.ErpBtypeNo=@ErpCustomerNo");
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                // The name is wrapped in % for a contains match: 'abc' becomes '%abc%' and so
                // matches 'xabcx'.
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
                sb.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // The filtered select becomes derived table y and is handed to the paging helper
            // together with column y.ErpBtypeID.
            db.AddSelect(string.Format("({0}) y", sb), "y.ErpBtypeID");
            // PageSize has to be set before GetResultToTable runs. That call pages by pageCurrent
            // and reports the total row count through rowCount. The page count it returns is
            // discarded.
            db.PageSize = pageSize;
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
