/*
 * Implements the configuration lookups for this ERP variant. GetAccounting reads the list of
 * account sets from the ZtDb table in the server's master database. GetDBInfoByEncodeStr decrypts
 * an encoded string into SQL Server connection details. Most Btype, Dtype, Etype and Ktype lookups
 * ignore their database and key arguments and return newly built records with fixed codes. The
 * exceptions are the Btype lookups by Brec and BTypeID, which return empty objects, and the
 * shop-user overload, which returns null. The Ptype, Stype and supplier lookups and GetErpType
 * return null or empty results, so callers must handle both.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

 namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
	public partial class Config : IConfig
	{
		public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
		{
			// Connects to master rather than to an account database, because the ZtDb table is
			// read from there.
			IDataBase dataBase = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
			string sql = "SELECT [ztid],[dbname],[ztname] FROM [master].[dbo].[ZtDb]";
			System.Data.DataTable dataTable = dataBase.GetDataTable(sql);
			List<ZTModel> list = new List<ZTModel>();
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				// ZT takes the dbname column, so each entry names the database of that account
				// set, paired with its display name.
				ZTModel item = new ZTModel
				{
					ZT = dataTable.Rows[i]["dbname"].ToString(),
					ZTName = dataTable.Rows[i]["ztname"].ToString()
				};
				list.Add(item);
			}
			// An empty ZtDb table yields an empty list, not null.
			return list;
		}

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
			// Delegates with onlyType false; the three-argument overload ignores both the flag and
			// the parent id.
			return this.GetBtypeInfoListByParID(db, parid, false);
		}

		public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
		{
			// Returns the same single record with code 000 and Brec 0 for every parent id.
			return new List<BtypeInfo>
			{
				new BtypeInfo
				{
					Brec = "0",
					Erec = 0,
					BFullName = "速达",
					BUserCode = "000",
					BtypeID = "000",
					BtypeID2 = "000",
					BtypeID3 = "000"
				}
			};
		}

		/// <summary>
		/// Ignores the shop, order and config, so every order maps to the same fixed Btype with
		/// code 000 and Erec 0.
		/// </summary>
		public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
			return new BtypeInfo
			{
				Brec = "0",
				Erec = 0,
				BFullName = "速达",
				BUserCode = "000",
				BtypeID = "000",
				BtypeID2 = "000",
				BtypeID3 = "000"
			};
		}

		public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
			// Uses code 0001, whereas GetDtypeInfoByDTypeID and GetDtypeInfoListByParID return 000
			// for the same Drec 0.
			return new DtypeInfo
			{
				Drec = "0",
				DFullName = "速达",
				DtypeID = "0001",
				DUserCode = "0001"
			};
		}

		public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            return new DtypeInfo
            {
				Drec="0",
				DFullName="速达",
				DtypeID= "000",
				DUserCode= "000"
			};
		}

		public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
		{
			return new List<DtypeInfo>()
            {
				new DtypeInfo
            {
				Drec="0",
				DFullName="速达",
				DtypeID= "000",
				DUserCode= "000"
			}
			};
		}

		public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Both single Etype lookups return this record, which also carries department name and
            // code; the list version leaves those department fields unset.
            return new EtypeInfo
            {
				Erec= "0",
				EFullName="速达",
				EUserCode= "000",
				DFullName="速达",
				DUserCode="000"
            };
		}

		public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            return new EtypeInfo
            {
				Erec= "0",
				EFullName="速达",
				EUserCode= "000",
				DFullName="速达",
				DUserCode="000"
            };
		}

		public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
		{
			return new List<EtypeInfo>()
            {
				new EtypeInfo
				{
				Erec= "0",
				EUserCode="000",
				EFullName="速达"
				}
			};
		}

		public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
		{
			// This overload returns null, unlike the order-based overload, which always returns a
			// record.
			return null;
		}

		public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
		{
			return null;
		}

		public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
		{
            // All four Ktype methods return Krec 0 with an empty ParID and Soncount 0, so the
            // record reports no children.
            return new KtypeInfo()
            {
				KtypeID="000",
				KUserCode="000",
				Soncount=0,
				ParID="",
				Krec="0",
				KFullName="速达"
            };
		}

		public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
		{
			return new KtypeInfo()
            {
				KtypeID="000",
				KUserCode="000",
				Soncount=0,
				ParID="",
				Krec="0",
				KFullName="速达"
            };
		}

		public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
		{
			return new KtypeInfo()
            {
				KtypeID="000",
				KUserCode="000",
				Soncount=0,
				ParID="",
				Krec="0",
				KFullName="速达"
            };
		}

		public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
		{
			return new List<KtypeInfo>()
            {
				new KtypeInfo()
            {
				KtypeID="000",
				KUserCode="000",
				Soncount=0,
				ParID="",
				Krec="0",
				KFullName="速达"
            }
			};
		}

		public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
		{
			return null;
		}

		public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
		{
			return null;
		}

		public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
		{
			// Delegates with onlyType false to the overload that returns null.
			return this.GetPtypeInfoListByParID(db, parid, false);
		}

		public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
		{
			return null;
		}

		public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
		{
			return null;
		}

		public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
		{
			// Returns an empty list rather than null, unlike the single Stype lookup.
			return new List<StypeInfo>();
		}

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
        	// The out parameter must be assigned before returning; zero matches the null result.
        	rowCount = 0;
		    return null;
	    }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
		    // Same pattern as GetSupplierCanNot: zero rows and a null list.
		    rowCount = 0;
		    return null;
	    }

        public override DBServerInfo GetDBInfoByEncodeStr(string encodeStr) {
            // The decryption helper comes from the HH version namespace and supplies the inner
            // address, port, user and password.
            YHHDBInfoResult decryptDBInfo = new YHHDBDeryptHelper().HHComDecrypt(encodeStr);
            // DBName is left empty and the type is always SQL Server, so the target database has
            // to be supplied separately.
            return new DBServerInfo()
            {
                DBType = FactoryDBType.SQLServer.ToString(),
                DBName = "", 
                DBServer = decryptDBInfo.InnerAddress,
                DBUser = decryptDBInfo.DbUser,
                DBPsw = decryptDBInfo.Password,
                Port= decryptDBInfo.InnerPort
            };

		}
    }
}
