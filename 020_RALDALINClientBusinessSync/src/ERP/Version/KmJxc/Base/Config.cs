/*
 * Supplies fixed placeholder records for the KmJxc version of the ERP configuration interface
 * instead of reading the ERP database. Customer, delivery, employee and warehouse lookups return
 * one hard-coded record with "000"-style codes. Product, supplier, ERP type and the shop-user
 * customer lookup return null or empty lists. The lookup methods never read their database handle
 * or key arguments, so each call gets the same answer for any key. Only two methods do real work:
 * one appends customer filter clauses and their parameters to a shared database handle, and the
 * other decodes an encoded string into SQL Server connection details.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class Config : IConfig
    {
        #region 科迈科迈进销存T1
        /// <summary>
        /// Returns an empty account-set list whatever server, user and password are passed; no
        /// connection is attempted.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>();
        }

        #endregion

        #region 客户

        /// <summary>
        /// Returns a BtypeInfo with default property values for any brec, not the filled-in record
        /// that the list and order-based lookups build.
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
        /// Forwards with onlyType false; the three-argument overload ignores both parid and
        /// onlyType, so the result is the same either way.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Always a one-element list holding the fixed customer record, so a caller walking
            // customers by parent ID sees a single entry regardless of parid.
            return new List<BtypeInfo>()
            {
                new BtypeInfo()
                {
                    Brec= "0",
                    Erec = 0,
                    BFullName = "科迈进销存",
                    BUserCode = "000",
                    BtypeID = "000",
                    BtypeID2 = "000",
                    BtypeID3 = "000"

                }
            };
        }

        /// <summary>
        /// Every order from every shop maps to the same fixed customer record, built anew on each
        /// call so a caller can change it without affecting later calls.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            return new BtypeInfo()
            {
                Brec = "0",
                Erec = 0,
                BFullName = "科迈进销存",
                BUserCode = "000",
                BtypeID = "000",
                BtypeID2 = "000",
                BtypeID3 = "000"
            };
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary yields an empty fragment and adds no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo, ErpName, RelationsType, ParID;
            StringBuilder sb = new StringBuilder();

            // Blank or whitespace values are skipped like missing keys; the value is wrapped in %
            // signs for a contains match.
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
                // "1" keeps customers that have a joined qc row and "2" those without one; any
                // other value adds nothing.
                switch (RelationsType)
                {
                    case "1":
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

                // Prefix match on inId: if class @ParID has inId "0102", customers in classes with
                // inId "0102" or "010203" match. The one parameter serves both subqueries.
                sb.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return sb.ToString();

        }


        /// <summary>
        /// Both overloads return an empty list, so no customer relations exist in this version,
        /// whether paged or looked up by ERP number.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            return new List<RaldalinCustomerRelations>();
        }

        #endregion

        #region 配送通路

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {

            // Fixed delivery record, returned for any drec.
            return new DtypeInfo
            {
                Drec = "0",
                DFullName = "科迈进销存",
                DtypeID = "0001",
                DUserCode = "0001"
            };
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {

            return new DtypeInfo()
            {
                Drec = "0",
                DFullName = "科迈进销存",
                DtypeID = "000",
                DUserCode = "000"
            };
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<DtypeInfo>()
            {
                new DtypeInfo()
                {
                    Drec = "0",
                    DFullName = "科迈进销存",
                    DtypeID = "000",
                    DUserCode = "000"

                }
            };
        }

        #endregion

        #region 员工
        /// <summary>
        /// The single employee lookups fill in both the employee and the department fields; the
        /// list version below sets only the employee fields.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            return new EtypeInfo()
            {
                Erec = "0",
                EFullName = "科迈进销存",
                EUserCode = "000",
                DFullName = "科迈进销存",
                DUserCode = "000"
            };
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            return new EtypeInfo()
            {
                Erec = "0",
                EFullName = "科迈进销存",
                EUserCode = "000",
                DFullName = "科迈进销存",
                DUserCode = "000"
            };
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            return new List<EtypeInfo>()
            {
                new EtypeInfo()
                {
                    Erec = "0",
                    EUserCode = "000",
                    EFullName = "科迈进销存"
                }
            };
        }

        /// <summary>
        /// Unlike the order-based overload, this lookup returns null, so callers must check for
        /// null before using the result.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            return null;
        }

        #endregion

        #region 采购、（采购入策略）


        /// <summary>
        /// Returns null for any config; callers must handle a missing ERP type.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            return null;
        }


        #endregion

        #region 仓库

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // Fixed warehouse record with an empty ParID and Soncount 0. All four warehouse
            // lookups, including the shop-storage mapping, return records with this same content.
            return new KtypeInfo()
            {
                KtypeID = "000",
                KUserCode = "000",
                Soncount = 0,
                ParID = "",
                Krec = "0",
                KFullName = "科迈进销存"
            };
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            return new KtypeInfo()
            {
                KtypeID = "000",
                KUserCode = "000",
                Soncount = 0,
                ParID = "",
                Krec = "0",
                KFullName = "科迈进销存"
            };
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return new KtypeInfo()
            {
                KtypeID = "000",
                KUserCode = "000",
                Soncount = 0,
                ParID = "",
                Krec = "0",
                KFullName = "科迈进销存"
            };
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<KtypeInfo>()
            {
                new KtypeInfo()
                {
                    KtypeID = "000",
                    KUserCode = "000",
                    Soncount = 0,
                    ParID = "",
                    Krec = "0",
                    KFullName = "科迈进销存"
                }
            };
        }

        #endregion

        #region 商品

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            // Every product lookup returns null, the list overloads included, so callers must test
            // for null before iterating.
            return null;
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            return null;
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            return null;
        }

        #endregion

        #region 供应商（供应商信息、供应商档案）

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        /// <summary>
        /// rowCount is set to 0 because an out parameter must be assigned before returning; the
        /// page itself is null, not an empty list.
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

        #endregion

        #region 配置
        public override DBServerInfo GetDBInfoByEncodeStr(string encodeStr)
        {
            // The decoded inner address and inner port become the server and port of the returned
            // details.
            YHHDBInfoResult resultModel = new YHHDBDeryptHelper().HHComDecrypt(encodeStr);
            // The type is always SqlServer and DBName is left empty, so these details name a
            // server but no database.
            return new DBServerInfo()
            {
                DBType = FactoryDBType.SqlServer.ToString(),
                DBName = "",
                DBServer = resultModel.InnerAddress,
                DBUser = resultModel.DbUser,
                DBPsw = resultModel.Password,
                Port = resultModel.InnerPort
            };
        }
        #endregion
    }
}
