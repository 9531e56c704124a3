/*
 * Routes the base Config lookups (Ptype, Btype, Ktype, employee, Dtype and customer-relation
 * queries) to the selected child account database. Each override checks db.MultiDb and passes
 * db.MultiDb.DB to the matching base method, so the caller hands in the master connection and the
 * base code runs against the child. The Ptype and customer-relation calls throw a
 * BusinessException when no child is set. The Btype, Ktype, employee and Dtype lookups fall back
 * to the passed db instead. GetCustomerCan does not delegate and builds its own paged query on the
 * passed db.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215.Config
    {
        #region 获取商品类别
        /// <summary>
        /// Unpacks ParId and OnlyType from the query into the base overload; unlike the Btype
        /// lookups below, a missing child account is an error here, not a fallback.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, QueryPtypeInfoListParam query)//获取商品类别
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }

            return base.GetPtypeInfoListByParID(db.MultiDb.DB, query.ParId, query.OnlyType);
        }
        #endregion

        #region 获取往来单位类别档案
        /// <summary>
        /// Without a child account the base lookup runs on db itself, so a single-account
        /// connection still works; onlyType is always false on this overload.
        /// </summary>
        public override List<global::RALDALIN.Client.Model.BtypeInfo> GetBtypeInfoListByParID(IDataBase db, String parid)//获取往来单位类别档案
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid, false);
            }

            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, false);
        }
        public override List<global::RALDALIN.Client.Model.BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoListByParID(db, parid, onlyType);
            }

            return base.GetBtypeInfoListByParID(db.MultiDb.DB, parid, onlyType);
        }
        #endregion

        #region 获取仓库
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, String parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoListByParID(db, parid);
            }

            return base.GetKtypeInfoListByParID(db.MultiDb.DB, parid);
        }
        #endregion

        #region 获取业务员接口
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, String parid)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoListByParID(db, parid);
            }

            return base.GetEmployeeInfoListByParID(db.MultiDb.DB, parid);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetEmployeeInfoByErec(db, erec);
            }
            return base.GetEmployeeInfoByErec(db.MultiDb.DB, erec);
        }
        #endregion

        #region 商品详情
        /// <summary>
        /// Same fallback rule as the list lookups: the child database when one is selected,
        /// otherwise db.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, String brec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetBtypeInfoByBrec(db, brec);
            }
            return base.GetBtypeInfoByBrec(db.MultiDb.DB, brec);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetKtypeInfoByKrec(db, krec);
            }
            return base.GetKtypeInfoByKrec(db.MultiDb.DB, krec);
        }
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, String drec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetDtypeInfoByDrec(db, drec);
            }
            return base.GetDtypeInfoByDrec(db.MultiDb.DB, drec);
        }
        #endregion

        #region 往来单位客户管理
        /// <summary>
        /// The next three customer-relation calls require a child account and throw
        /// BusinessException with code -1 when db.MultiDb or its DB is null.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinCustomerRelations(db.MultiDb.DB, query);
        }
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            base.GetErpDeleteRaldalinCustomerRelations(db.MultiDb.DB, shopId);

        }
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, String ErpCustomerNo, String ErpCustomerName, String ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetCustomerCanNot(db.MultiDb.DB, ErpCustomerNo, ErpCustomerName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);

        }
        /// <summary>
        /// Queries RaldalinMultiCustomerRelations on db itself, not the child database, and keeps
        /// only rows whose ErpBtypeID still exists as a Btype Rec for this shop.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, String ErpCustomerNo, String ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // shopID is an int, so formatting it into the SQL text adds only an integer literal;
            // the optional filters below go in as named parameters.
            StringBuilder sheresql = new StringBuilder(
                string.Format(@"select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                                join Btype b on qc.ErpBtypeID=b.Rec
                            where qc.shopID={0}", shopID));
            // Customer number is matched exactly, while a name is wrapped in % signs for a
            // substring LIKE match, e.g. "Li" becomes %Li%.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddInParam("ErpCustomerNo", ErpCustomerNo);
                sheresql.Append(" and qc.ErpBtypeNo=@ErpCustomerNo");
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
                sheresql.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // The filtered query is wrapped as derived table y and handed to AddSelect together
            // with y.ErpBtypeID; the parameters added above must already be on db when the page is
            // fetched.
            db.AddSelect(string.Format("({0}) y", sheresql), "y.ErpBtypeID");
            db.PageSize = pageSize;
            int recordCount;
            // rowCount goes back to the caller while the separate recordCount output is discarded;
            // each row maps to a RaldalinCustomerRelations.
            return db.GetResultToTable(pageCurrent, out rowCount, out recordCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion
    }
}
