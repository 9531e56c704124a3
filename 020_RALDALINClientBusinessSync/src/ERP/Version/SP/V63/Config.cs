/*
 * Reads and lists records from an accounting database for a shop-sync client: partner (btype),
 * product (ptype), stock and employee rows looked up by parent id, id or rec, the config ids built
 * from those lookups, and pages that match shop-side entities to those records. Almost every
 * method works through the passed IDataBase by staging state on it (parameters, select source,
 * filters, column list, page size, sort) and then running one executing call, so the staging calls
 * must come before GetEntity, GetEntityList or GetResultToTable. GetErpType chains the rec-based
 * lookups and stops at the first one that fails. The "can not" lists join one SELECT per reason
 * code with union ALL, wrap the result as a derived table y, and hand it to the paging helper.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V63
{
    public class Config : IConfig
    {
        /// <summary>
        /// 会计账套
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The connection goes to the server's master database, not to a company database, so
            // the account-set list comes from one server-wide table. Each row's dbname becomes ZT
            // and fullname becomes ZTName. An empty table gives an empty list, not null.
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "select * from dbo.GraspcwZt;";
            DataTable data = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                ZTModel info = new ZTModel();
                info.ZT = data.Rows[i]["dbname"].ToString();
                info.ZTName = data.Rows[i]["fullname"].ToString();
                list.Add(info);
            }
            return list;
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Same query as the three-argument overload with onlyType false, so no bsonnum filter
            // is added.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // The parameter is registered on db before the SQL text is built, and it must be in
            // place before GetEntityList runs the statement that refers to @parid.
            db.AddInParam("parid", parid);
            string sqlWhere = "";
            // When parid is exactly "00000", the query also requires parid!='0'; any other value
            // uses plain equality. Both branches drop rows with deleted set.
            if (parid != "00000")
            {
                sqlWhere = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where "
                           + "  deleted=0  "
                           + "  and parid=@parid";
            }
            else
            {
                sqlWhere = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where "
                           + "  deleted=0  "
                           + "  and parid=@parid and parid!='0'";
            }
            // The child-count condition is appended after either branch. For example, parid
            // "00000" with onlyType true ends in "parid=@parid and parid!='0' and bsonnum>0".
            if (onlyType)
            {
                sqlWhere += " and bsonnum>0 ";
            }

            return db.GetEntityList<BtypeInfo>(sqlWhere);
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            // This lookup by btypeid has no deleted filter, unlike GetBtypeInfoByBrec, so a
            // deleted partner is still returned here.
            string sqlwhere = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where btypeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sqlwhere);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so no psonnum condition is applied.
            return GetPtypeInfoListByParID(db, parid, false);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sqlWhere = "";
            // Same split as the partner list: "00000" adds parid!='0', and every other parid is
            // compared by equality only.
            if (parid != "00000")
            {
                sqlWhere = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0" + " and parid=@parid";
            }
            else
            {
                sqlWhere = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0"
                           + " and parid=@parid and parid!='0'";
            }
            if (onlyType)
            {
                // Keeps only products with psonnum greater than zero when onlyType is set.
                sqlWhere += " and psonnum>0";
            }

            return db.GetEntityList<PtypeInfo>(sqlWhere);

        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // Has no deleted filter, unlike GetPtypeInfoByPrec, which requires deleted=0.
            string sqlwhere = "select Ptypeid,Pusercode,Pfullname,psonnum as Soncount,parid,Prec from Ptype where ptypeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sqlwhere);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Stock has no onlyType overload, so every non-deleted child of parid is returned
            // whatever its ksonnum.
            db.AddInParam("parid", parid);
            string sqlWhere = "";
            if (parid != "00000")
            {
                sqlWhere = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where " + "  deleted=0  "
                           + "  and parid=@parid";
            }
            else
            {
                sqlWhere = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where " + "  deleted=0  "
                           + "  and parid=@parid" + " and parid!='0'";
            }
            return db.GetEntityList<KtypeInfo>(sqlWhere);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            // Looks up by ktypeid without a deleted filter; GetKtypeInfoByKrec is the variant that
            // skips deleted stock.
            string sqlWhere = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where ktypeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sqlWhere);
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // The inner select takes the top(1) mapping row for this shop and shop-side storage
            // id, so only one mapping is consulted even if several exist. Its ErpStorageID is
            // matched against stock.Krec. If there is no mapping, the IN list is empty and no
            // stock row is found.
            string sql = @"select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock 
                      where Krec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sqlWhere = "";
            if (parid != "00000")
            {
                // Same parent-id rule as the partner and stock lists; employees have no onlyType
                // variant.
                sqlWhere = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where " + "  deleted=0  "
                           + "  and parid=@parid";
            }
            else
            {
                sqlWhere = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where " + "  deleted=0  "
                           + "  and parid=@parid and " + " parid!='0'";
            }
            return db.GetEntityList<EtypeInfo>(sqlWhere);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            // By etypeid with no deleted filter; the rec-based lookup below is the one GetErpType
            // uses.
            string sqlwhere = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where etypeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sqlwhere);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            // Requires deleted=0, so GetErpType treats a deleted employee the same as a missing
            // one and returns null.
            string sqlwhere = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where erec=@erec and deleted=0";
            return db.GetEntity<EtypeInfo>(sqlwhere);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            // Requires deleted=0; GetErpType needs a hit here with Soncount 0 before it goes on to
            // the employee lookup.
            string sqlwhere = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where krec=@krec and deleted=0";
            return db.GetEntity<KtypeInfo>(sqlwhere);
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            // Requires deleted=0; this is the first lookup in GetErpType, so a missing or deleted
            // partner stops the whole chain.
            string sqlwhere = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec=@brec and deleted=0 ";
            return db.GetEntity<BtypeInfo>(sqlwhere);
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // ErpKWIds comes from RaldalinProductRelations with no shop condition, so a relation
            // row of any shop can supply it. The left join keeps the product even when there is no
            // relation row, and ErpKWIds is then null.
            string sqlwhere = @"select 
                                a.ptypeid,a.pusercode,a.pfullname,a.psonnum as Soncount,a.parid,a.prec,
                                b.ErpKWIds 
                        from ptype a 
                        left join RaldalinProductRelations b on a.prec=b.ErpProductId
                        where a.prec=@prec and a.deleted=0";
            return db.GetEntity<PtypeInfo>(sqlwhere);
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, int shopId, string prec)
        {
            // The shop overload ignores the ErpKWIds stored in the relation table and builds the
            // list from kwdetail/kwtype instead.
            db.AddInParam("shopId", shopId);
            db.AddInParam("prec", prec);
            // STUFF(...,1,1,'') removes the leading comma that the FOR XML PATH('') concatenation
            // produces. For example, kwrec values 3 and 7 give ",3,7", which becomes "3,7". A
            // product with no kwdetail rows gets NULL.
            string sqlwhere = @"select 
                            a.ptypeid,a.pusercode,a.pfullname,a.psonnum as Soncount,a.parid,a.prec,
                            temp.kwids as ErpKWIds 
                        from ptype a 
                        left join RaldalinProductRelations b on a.prec=b.ErpProductId and b.ShopId=@shopId
                        left join 
                        (
                            select stuff(
		                                (
			                                select ','+convert(varchar,b.kwrec) 
			                                FROM kwdetail a 
			                                inner join kwtype b on a.KWtypeid=b.kwtypeid   
			                                WHERE ptypeId = p.ptypeId and a.KWtypeid=b.kwtypeid 
			                                order by b.kwrec 
			                                for xml path('')
		                                ),1,1,'') as kwids ,
		                                p.prec
                            from ptype p
                        ) temp on a.prec=temp.prec
                        where a.prec=@prec and a.deleted=0";
            return db.GetEntity<PtypeInfo>(sqlwhere);
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string parid)
        {
            return null;
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// 获取仓库类型,职员  往来单位类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // The model is filled in step by step and dropped whenever a check fails, so the
            // caller gets either a fully resolved model or null.
            RaldalinConfigErp model = new RaldalinConfigErp();
            // Order of checks: partner, stock, then employee, each looked up by its rec from cfg.
            // Each must exist, be undeleted and have Soncount 0. For example, a Brec whose record
            // has Soncount 2 returns null before Krec is ever queried.
            var btype = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null || btype.Soncount != 0)
            {
                return null;
            }

            model.BTypeId = btype.BtypeID;
            var ktype = GetKtypeInfoByKrec(db, cfg.Krec);
            if (ktype == null || ktype.Soncount != 0)
            {
                return null;
            }

            model.KTypeId = ktype.KtypeID;
            var employee = GetEmployeeInfoByErec(db, cfg.Erec);
            if (employee == null || employee.Soncount != 0)
            {
                return null;
            }

            model.ETypeId = employee.EtypeID;

            // When extCfg is null or dlyFeePrec is empty, the delivery-fee id becomes an empty
            // string instead of failing the whole config.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // If the delivery-fee product record is missing or deleted, GetPtypeInfoByPrec
                // returns null and so does this method.
                var ptype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (ptype == null)
                    return null;
                model.DlyFeePTypeId = ptype.PtypeID;
            }
            else
            {
                model.DlyFeePTypeId = "";
            }

            // AtypeId is set only when ExtInfo holds an entry keyed by
            // EnumIdentification.ExpressSfee with a non-empty KeyValue. The lookup object comes
            // from SyncFactory, keyed by the shop id as a string. If the lookup finds nothing,
            // AtypeId is "". If the entry is absent, AtypeId is left untouched.
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                var extCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExpressSfee.ToString());
                if (extCfg != null && !string.IsNullOrEmpty(extCfg.KeyValue))
                {
                    var atypeModel = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, extCfg.KeyValue);
                    model.AtypeId = atypeModel != null ? atypeModel.aTypeId : "";
                }
            }

            // These two ids are fixed values, whatever is in cfg.
            model.DTypeId = "";
            model.STypeId = "00001";
            return model;
           
        }


        #region 往来单位关系
        /// <summary>
        /// 往来单位关系表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The keys must match the names GetProductWhereByDcWhere reads. ParID is not added
            // here, so this overload never applies the parent-prefix filter.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo",ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            List<RaldalinCustomerRelations> list = GetRaldalinCustomerRelations(db, query);
            // The paged overload writes the row count into query, and it is copied back to the out
            // parameter afterwards.
            rowCount = query.rowCount;
            return list;
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The where fragment must be built before the query runs because building it registers
            // @ErpNo and @ErpName on db. The fragment uses the aliases b and qc, so it only fits
            // SQL that uses those aliases. The shop id is formatted into the join condition, so
            // partners without a relation for this shop still appear with null qc columns.
            string sqlWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.brec as ErpBtypeID,
                                b.busercode as ErpBtypeNo,
                                b.bfullname as ErpBtypeName,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID={0}
                            where deleted=0 and bsonnum=0 {1}",query.shopId,sqlWhere);
            // The full select becomes the derived table y, which the paging helper pages as one
            // source together with y.ErpBtypeID.
            db.AddSelect($"({sql})y","y.ErpBtypeID");
            db.PageSize = query.pageSize;
            // The first out value is stored as the row count and the second as the page count, the
            // same order the other methods use, whatever the local names suggest.
            var dt = db.GetResultToTable(query.pageIndex, out int pageIndex, out int pageSize);
            query.rowCount = pageIndex;
            query.pageCount = pageSize;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string,string> dicWhere)
        {
            // Null or empty input returns an empty string, so the caller's SQL stays unchanged.
            if(dicWhere==null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            string relationsType = null;
            string parID = null;

            StringBuilder sqlSb = new StringBuilder();
            // The value is wrapped in % on both sides for a contains match: "A01" becomes "%A01%"
            // and matches any code holding A01. Whitespace-only input adds no condition.
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                sqlSb.Append(" and b.busercode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sqlSb.Append(" and b.bfullname like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps partners that already have a relation row and "2" keeps those without
                // one; any other value adds no condition.
                switch (relationsType)
                {
                    case "1":
                        sqlSb.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sqlSb.Append(" and qc.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                // Prefix match on parid. The length is written into the SQL text and the value is
                // passed as a parameter. For example, "ABC" gives left(b.parid,3)=@ParID, which
                // matches any parid starting with ABC.
                sqlSb.Append($" and left(b.parid,{parID.Length})=@ParID");
            }
            return sqlSb.ToString();
        }
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // Always reads the first page of at most 10 rows, and the row count is thrown away, so
            // at most 10 matches come back.
            int pageCurrent = 1;
            int pageSize = 10;
            int rowCount = 0;
            db.PageSize = pageSize;
            // The shop id sits in the LEFT JOIN condition, so every non-deleted btype row with
            // bsonnum 0 is kept, and its qc columns are null when there is no relation for this
            // shop.
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopId,
                "b.brec");
            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");
            db.ColumnNames =
                @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.brec as ErpBtypeID,
            b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            // Uses QueryOperator.Equal for an exact code match, unlike the contains-style searches
            // elsewhere.
            db.AddWhereByTextBox("b.busercode", erpNo, QueryOperator.Equal);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // top(1) means only one relation row is used per shop user id. Definput is returned in
            // EtypeID, and no deleted filter is applied to btype.
            string sql = $@"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId,
            OrderIndexResult order)
        {
            // Resolves the partner from the order's userID for the given shop only.
            var model = GetErpBtypeByEcShopUserId(db, shopId, order.userID);
            return model;
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's relation rows whose ErpBtypeID has no btype row at all. A btype
            // marked deleted still has its brec, so its relation is kept.
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        #endregion
        #region 网店往来单位可匹配
        /// <summary>
        /// 网店往来单位可匹配
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> members = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The shop condition is in the ON clause and qc is the left side. Relation rows of
            // other shops still come through with null b columns, and the b.brec filter below then
            // drops them, so only this shop's relations that point at an existing btype remain.
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.brec is not null");
            db.ColumnNames = "b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.busercode", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpCustomerName);
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        #region 网店往来单位不可匹配
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is split on commas. An empty string gives one "" token, and it or any "0"
            // token selects all reasons. For example, "1,3" builds only the new and deleted
            // branches. A null ReasonType throws on Split.
            string[] reasonSet = ReasonType.Split(',');
            bool isSearchAll = (reasonSet.Length == 0 || reasonSet.Contains("0") || reasonSet.Contains(""));
            StringBuilder sbSql = new StringBuilder();
            if (isSearchAll||reasonSet.Contains("1"))
            {
                // Reason 1 (new): live, not stopped btype with bsonnum 0, with no relation and no
                // failure row for this shop, and with no other live bsonnum=0 btype sharing its
                // code. Every branch must give the same nine columns in the same order, because
                // union ALL pairs columns by position.
                sbSql.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
               ", shopID);
                
            }
            if (isSearchAll||reasonSet.Contains("2"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 2 (changed): a relation exists, but the name, code or AR/AP totals differ
                // from the copy stored in the relation row. isnull maps missing totals to 0, so
                // NULL against 0 does not count as a change.
                sbSql.AppendFormat(
                    @" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                ", shopID);
                
            }
            if (isSearchAll || reasonSet.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted): this shop's relation rows with no undeleted btype. Code and
                // name come from the relation row because no btype row is joined, and the totals
                // are set to 0.
                sbSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={0}", shopID);

            }
            if (isSearchAll || reasonSet.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                    // Reason 4 is not tied to the shop and has no {0} placeholder, which is why it
                    // uses Append. Any placeholder added here would need AppendFormat. It reports
                    // each duplicated code and each duplicated name once. The id and the other
                    // field come from a top 1 subquery with no order by and no deleted filter, so
                    // any matching row may be chosen.
                    sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bUserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeID,
                (select top 1 b1.bUserCode from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeNo,
                b.bFullName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bFullName HAVING count(1) > 1");
            }

            if (isSearchAll || reasonSet.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 5 lists this shop's failure rows with their stored message. The left join
                // keeps failures whose btype no longer exists, with null code and name.
                sbSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                 where qpf.shopID={0}
                ", shopID);
            }

            // The builder is empty only when no token is "0", "" or 1 through 5, for example "7".
            // The method then returns null, not an empty list, and sets rowCount to 0.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinCustomerRelations> members = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sbSql.ToString()}) y",
                "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            }
            // Sorting by Reason groups the rows in the order 1 to 5. No Reason IN filter is added
            // here, so the branch selection above is the only reason filter.
            db.SortColumnNames = "y.Reason asc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        #region 往来单位关系
        /// <summary>
        /// 往来单位关系表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> members = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            // The same left-join shape as the customer list, against the supplier relation table.
            // RelationsType "1" and "2" keep related and unrelated rows, and any other value lists
            // both.
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "b.brec");
            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");

            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.brec as ErpBtypeID,
b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            // These searches are added even when ErpNo or ErpName is empty, unlike the guarded
            // calls in the other list methods.
            db.AddWhereByTextBox("b.busercode", ErpNo);
            db.AddWhereByTextBox("b.bfullname", ErpName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Same top(1) resolution as the shop-user lookup, but read from the supplier relation
            // table and without the Definput column.
            string sql = $@"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Removes this shop's supplier relations whose btype row is gone entirely. Rows only
            // marked deleted keep their relation.
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        #endregion

        #region 网店往来单位不可匹配
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasonSet = ReasonType.Split(',');
            // Token rules are the same as for customers: "" or "0" means all reasons.
            bool isSearchAll = (reasonSet.Length == 0 || reasonSet.Contains("0") || reasonSet.Contains(""));
            StringBuilder sbSql = new StringBuilder();
            if (isSearchAll || reasonSet.Contains("1"))
            {
                // Supplier reason 1 also drops partners whose full name is shared with another
                // live bsonnum=0 btype, which is stricter than the customer version, and it does
                // not filter on isStop. Branches here have eight columns, with no phone column.
                sbSql.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )
               ", shopID);
            }
            if (isSearchAll || reasonSet.Contains("2"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                    // Reason 2 compares name, code and totals. It carries the same code and name
                    // uniqueness conditions as reason 1, so duplicated partners appear only under
                    // reason 4.
                    sbSql.AppendFormat(@" 
                --修改
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0} 
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null  
                and (b.bfullname!= qc.ErpBtypeName Or b.busercode!=qc.ErpBtypeNo or  isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )

                ", shopID);
                
            }
            if (isSearchAll || reasonSet.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 3 takes code and name from the relation row because the btype is missing
                // or deleted.
                sbSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0 and qc.shopID ={0} 
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);

            }
            if (isSearchAll || reasonSet.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                    // The duplicate code and duplicate name groups ignore the shop, so every shop
                    // sees the same reason 4 rows.
                    sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.busercode = b.busercode) as ErpBtypeID,
                b.busercode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.busercode = b.busercode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0  GROUP BY b.busercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeID,
                (select top 1 b1.busercode from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeNo,
                b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bfullname HAVING count(1) > 1");
            }

            if (isSearchAll || reasonSet.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // The failure list keeps the stored message, and the left join tolerates a missing
                // btype.
                sbSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec
                 where   qpf.shopID={0} 
                ", shopID);
            }

            // Returns null with rowCount 0 when no branch was selected.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinSupplierRelations> members = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sbSql.ToString()}) y",
                "y.ErpBtypeID");

            // Applied only when not listing all reasons and every token parses as an integer. For
            // example, "1,3" adds "y.Reason in (1,3)", while "1,x" adds no Reason filter.
            if (!isSearchAll && reasonSet.All(x => int.TryParse(x, out _)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }
        #endregion
        #region 网店往来单位可匹配
        /// <summary>
        /// 网店往来单位可匹配
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinSupplierRelations> members = new List<RaldalinSupplierRelations>();
            db.PageSize = pageSize;
            // The shop id is in the ON clause with qc as the left side, so the b.brec filter is
            // what limits the rows to this shop's relations that point at an existing btype.
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.brec is not null");
            db.ColumnNames = "b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.busercode", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpSupplierName);
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }
        #endregion

        #region 职员关系表
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> members = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            // Employees are matched by erec. Only undeleted employees with esonnum 0 are listed,
            // and RelationsType "1" and "2" keep related and unrelated rows.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");

            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName);
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // top(1) means one relation row decides the employee. Department is returned in
            // DtypeID, and no deleted filter is applied.
            string sql = @"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion

        #region 网店职员不可匹配
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same reason-token handling as the customer and supplier lists.
            string[] reasonSet = ReasonType.Split(',');
            bool isSearchAll = (reasonSet.Length == 0 || reasonSet.Contains("0") || reasonSet.Contains(""));
            StringBuilder sbSql = new StringBuilder();
            if (isSearchAll || reasonSet.Contains("1"))
            {
                // Employee reason 1 removes duplicates through the g1 and g2 left joins. A code or
                // full name that occurs more than once among live esonnum=0 employees finds a
                // match, and the "is null" checks then drop it. For example, two employees with
                // code E1 give g1.num 2, so both are left out here and show up under reason 4. The
                // branches have six columns.
                sbSql.AppendFormat(@" select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.eusercode is null and g2.efullname is null
               ", shopID);
            }
            if (isSearchAll || reasonSet.Contains("2"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 2 compares only the full name and code with the relation row, since
                // employees carry no totals. It uses the same g1 and g2 duplicate exclusion.
                sbSql.AppendFormat(@" 
                --修改
                select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.efullname!= qc.ErpEtypeName Or b.eUsercode!=qc.ErpEtypeNo)
                and g1.eusercode is null and g2.efullname is null", shopID);
            }
            if (isSearchAll || reasonSet.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 3 lists this shop's relation rows with no undeleted employee, using the
                // code and name kept in the relation row.
                sbSql.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eRec and b.deleted=0 and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.eRec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isSearchAll || reasonSet.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Duplicate codes and duplicate names are reported once each, without regard to
                // the shop. The id comes from a top 1 subquery with no order by.
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.ERec from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeID,
                b.eUsercode as ErpEtypeNo,
                (select top 1 b1.efullname from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.eUsercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.ERec from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeID,
                (select top 1 b1.eUserCode from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeNo,
                b.efullname as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.efullname HAVING count(1) > 1");
            }

            if (isSearchAll || reasonSet.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // This shop's failure rows with their stored message. Code and name are null when
                // the employee row is gone.
                sbSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eRec
                 where  qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinEmployeeRelations> members = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({sbSql.ToString()}) y",
                "y.ErpEtypeID");

            // The Reason IN filter is added only for a numeric, non-"all" selection, for example
            // "2,5" becomes "y.Reason in (2,5)".
            if (!isSearchAll && reasonSet.All(x => int.TryParse(x, out _)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }

            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }
        #endregion

        #region 可匹配职员关系表
        /// <summary>
        /// 网店职员可匹配
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeRelations> members = new List<RaldalinEmployeeRelations>();
            db.PageSize = pageSize;
            // Relies on the same ON-clause shop condition plus the b.eRec filter to keep only this
            // shop's relations that point at an existing employee.
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eRec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");
            db.AddFilter("b.eRec is not null");
            db.ColumnNames = "b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName ";
            if (!string.IsNullOrEmpty(ErpEmployeeNo))
            {
                db.AddWhereByTextBox("b.eUsercode", ErpEmployeeNo);
            }
            if (!string.IsNullOrEmpty(ErpEmployeeName))
            {
                db.AddWhereByTextBox("b.efullname", ErpEmployeeName);
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }
        #endregion

        #region 职员关系表
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinEmployeeSalesManRelations> members = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            // The same layout as the employee relation list, but joined to the salesman relation
            // table, so an employee can have a separate salesman mapping per shop.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");

            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName);
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves one employee through the top(1) salesman relation row for this shop, and
            // maps Department to DtypeID.
            string sql = @"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion

        #region 仓储关系表
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // The shop-side storage ids are turned into the text of the IN list by
            // ToJoinSqlString. The shop id is inserted as a quoted literal, not as a parameter.
            string pk = kids.ToJoinSqlString<string>(); 
            // The WHERE condition a.ErpStorageID=k.krec drops relation rows with no matching
            // stock, so the left join behaves like an inner join. ERPType receives the stock's
            // ktypeid.
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.ktypeid as ERPType
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.krec and shopID='{0}'
                where a.ErpStorageID=k.krec and
                EcShopStorageID in({1}) and shopID='{2}'", cfg.shopID, pk, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
        #endregion
    }
}
