/*
 * Maps online-shop customers and suppliers to ERP partner rows (AA_Partner, AA_PartnerEntity) and
 * reads user-defined bill fields, overriding the V130 configuration. A customer is resolved
 * through the relation table first. Failing that, it is matched by configured keys or created
 * through the JalveVan SDK, and the new relation is saved before the same lookup runs again. The
 * supplier methods build paged queries by setting PageSize, AddSelect, AddFilter, ColumnNames and
 * search filters on the shared IDataBase object, then calling GetResultToTable. Every direct query
 * binds its parameters with AddInParam on that same object just before running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.SDK.JalveVan.Model;
using APIResult = RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    /// <summary>
    /// Inherits V130.Config; members not overridden here keep the V130 behaviour.
    /// </summary>
    public class Config : V130.Config
    {
        /// <summary>
        /// Looks up the relation row for EcShopStoreID = order.userID in this shop and returns the
        /// AA_Partner row it points to. When no relation exists, auto-matching runs only if the
        /// AUTO_CUSTOMER_CREATE_CUSTOMERID setting has a non-empty value. Otherwise null tells the
        /// caller that no customer is mapped.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, APIResult.OrderIndexResult order)
        {
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar(50)) as BtypeID,idpartnerclass as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar(50)) as EtypeId,cast(idsaledepartment  as varchar(50)) as DtypeId
                        from AA_Partner where ID in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";

            db.AddInParam("userid", order.userID);
            db.AddInParam("shopID", shopId);
            BtypeInfo rtn = db.GetEntity<BtypeInfo>(sql);
            // A hit through the relation table ends the lookup without calling the shop API.
            if (rtn != null)
                return rtn;

            RaldalinExtConfig extInfo = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AUTO_CUSTOMER_CREATE_CUSTOMERID.ToString());
            if (extInfo == null || string.IsNullOrEmpty(extInfo.KeyValue))
                return null;

            // GetBtypeInfo ends by calling this method again, so a matched or newly created
            // partner is returned through the same relation query as a normal hit.
            return GetBtypeInfo(db, config, extInfo, order, shopId);
        }

        /// <summary>
        /// Tries to bind the order's shop user to an existing partner using the match keys named in
        /// the setting's KeyValue, and creates a partner when none match. It then saves the
        /// relation and re-reads it. Returns null when creation or saving fails.
        /// </summary>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, APIResult.OrderIndexResult order, int shopId)
        {
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
                return null;
            //0- 不创建，1- 手机号码 2-用户账号 3-客户全称 
             BtypeInfo s_btypeInfo = null;

            //查询网店信息
            APIResult.StoreModel rtnStore = GetShopBTypeInfo(config, order);

            // {0} receives one match condition. Candidates must be partner type 211 or 228, not
            // disabled, and not already related to this shop, so this path never binds one ERP
            // partner to two shop users of the same shop.
            string sql = @"select 
                        Id as Brec,cast(Id as varchar(50)) as BtypeID,idpartnerclass as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar(50)) as EtypeId,cast(idsaledepartment  as varchar(50)) as DtypeId
                        from AA_Partner b
                      WHERE {0} and b.partnerType IN(211,228) and b.disabled=0 and b.disabled=0 and 
                     NOT EXISTS(select id from raldalin_sys_data..RaldalinCustomerRelations where erpbtypeId=b.Id and shopId=@shopId)";
            // KeyValue is searched as text for each enum name, so one setting can enable several
            // keys. Phone is tried first, then full name, then account, and each later step runs
            // only while nothing has matched. Example: a KeyValue naming only the full-name and
            // account options skips the phone step even when the store has a Tel.
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.收货人手机号码.ToString(), StringComparison.Ordinal) > -1 && rtnStore != null && !string.IsNullOrEmpty(rtnStore.Tel))
            {
                // shopId is bound again for every candidate query because each one builds and runs
                // its own statement.
                string sqlBase = string.Format(sql, "b.customeraddressphone=@Mobile");
                db.AddInParam("Mobile", rtnStore.Tel);
                db.AddInParam("shopId", shopId);
                s_btypeInfo = db.GetEntity<BtypeInfo>(sqlBase);
            }

            if (s_btypeInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.用户全称.ToString(), StringComparison.Ordinal) > -1)
                {
                    // The full name comes from order.userName, not from the store record, so this
                    // step can run even when the store lookup returned null.
                    string sqlBase = string.Format(sql, "b.name = @FullName");
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    s_btypeInfo = db.GetEntity<BtypeInfo>(sqlBase);
                }
            }
            if (s_btypeInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.用户账号.ToString(), StringComparison.Ordinal) > -1 && rtnStore != null && !string.IsNullOrEmpty(rtnStore.storeNo))
                {
                    // Matches the partner code against the shop's store number.
                    string sqlBase = string.Format(sql, "b.code=@userCode");
                    db.AddInParam("userCode", rtnStore.storeNo);
                    db.AddInParam("shopId", shopId);
                    s_btypeInfo = db.GetEntity<BtypeInfo>(sqlBase);
                }
            }

            // No existing partner matched, so one is created. InsertBType throws when the store
            // cannot be fetched, so a null result here comes from a failed create call.
            if (s_btypeInfo == null)
            {
                //不存在就添加记录
                rtnStore = InsertBType(db, config, order, rtnStore);

                if (rtnStore == null)
                    return null;

                // Only BUserCode, BFullName and Brec from this object feed the relation record
                // below. The value returned to the caller comes from the final re-query.
                s_btypeInfo = new BtypeInfo()
                {
                    Brec = rtnStore.storeID,
                    BtypeID2 = order.dlyCorpCode,
                    BUserCode = rtnStore.storeNo,
                    BFullName = order.userName,
                    Soncount = order.itemsQty.ToInt32IfNull()
                };
            }
            //当前添加记录
            Business.Sync.RALDALIN.RaldalinDal raldalinDal = new RALDALIN.RaldalinDal();
            // Binds the shop user to the chosen partner for this shop. EcShopStoreNo takes the
            // partner code, which for a created partner equals the store number.
            RaldalinCustomerRelations customerRelations = new RaldalinCustomerRelations()
            {
                ErpBtypeNo = s_btypeInfo.BUserCode,
                ErpBtypeName = s_btypeInfo.BFullName,
                ErpBtypeID = s_btypeInfo.Brec.ToString(),
                EcShopStoreID = order.userID.ToInt(),
                EcShopStoreName = order.userName,
                EcShopStoreNo = s_btypeInfo.BUserCode,
                shopID = shopId
            };
            // If the relation cannot be saved, null is returned instead of a partner that has no
            // relation row.
            if (!raldalinDal.SetStoreRelations(db, customerRelations, ""))
                return null;
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }


        /// <summary>
        /// 获取店铺信息
        /// </summary>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private APIResult.StoreModel GetShopBTypeInfo(RaldalinConfig config, APIResult.OrderIndexResult order)
        {
            // Asks the shop API for the order user's store record, as page 1 with a page size of 1
            // filtered by storeId.
            SDK.RaldalinServiceAPI api = new SDK.RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["storeId"] = order.userID;
            param["page"] = "1";
            param["pageSize"] = "1";
            APIResult.CoreAPIResult<APIResult.StoreResult> fullinfo1 = api.GetStoreList(param);
            // A negative result code yields null, which both callers treat as "no store data".
            if(fullinfo1.code<0)
            {
                return null;
            }
            // FirstOrDefault gives null when the returned list is empty.
            return fullinfo1.result.storeList.FirstOrDefault();
        }

        private APIResult.StoreModel InsertBType(IDataBase db, RaldalinConfig config, APIResult.OrderIndexResult order, APIResult.StoreModel rtnStore)
        {
            // Reuses the store record GetBtypeInfo already fetched. The API is called again only
            // when that record is null.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
            }
            //这个时候如果访问接口还未空 说明此时授权的时候是对应店铺的户头单据
            if (rtnStore == null)
                throw new BusinessException("查询客户信息失败，非对应户头单据或者客户信息未同步。", -1);


            SDK.JalveVan.JalveVanSDK2 sdk = RaldalinConfigHelper.GetSDK(db, config.shopID);
            //空就添加信息
            //添加客户档案
            RaldalinExtConfig extInfo = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AUTO_DOWNLOAD_CUSTOMER_CLASSID.ToString());
            // Stays an empty string when no class is configured, and is sent that way.
            string PartnerClassNo = "";
            if (extInfo != null && !string.IsNullOrEmpty(extInfo.KeyValue))
            {
                //根据ID 查询 客户类型code
                db.AddInParam("classId", extInfo.KeyValue);
                PartnerClassNo = db.GetString("select top 1 Code from AA_PartnerClass where id=@classId");
            }

            // Payload for the new partner: the code and name come from the shop store, the phone
            // is sent as customerAddress, and the bank list carries a fixed parentcode.
            string jsonStr = new
            {
                partner = new
                {
                    code = rtnStore.storeNo,
                    name = rtnStore.storeName,
                    partnerclasslist = new
                    {
                        code = PartnerClassNo
                    },
                    partnerBankList = new
                    {
                        parentcode = "01"
                    },
                    customerAddress = rtnStore.Tel
                }
            }.GetJsonByObj();
            // PartnerCreate returns text. A non-empty response containing "message" is treated as
            // a failure and gives null, which GetBtypeInfo passes on as null.
            string RtnAdd = sdk.PartnerCreate(jsonStr);
            if (!RtnAdd.IsNullOrEmpty() && RtnAdd.Contains("message"))
            {
                return null;
            }
            // The new partner is read back by its code, with its class joined when it has one.
            string sqlGetBtype = @"SELECT a.id AS BtypeID, p.id AS ParID,a.code AS BUserCode,a.name AS BFullName 
                FROM AA_Partner a LEFT JOIN AA_PartnerClass p ON a.idpartnerclass=p.id WHERE a.code=@storeNo";
            // The new partner is found by the store number used as its code.
            db.AddInParam("storeNo", rtnStore?.storeNo);
            DataRow dr = db.GetDataRow(sqlGetBtype);
            // storeID is overwritten with the new partner's id, and GetBtypeInfo uses it as Brec
            // when saving the relation.
            if (rtnStore != null) rtnStore.storeID = dr["BtypeID"].ToString();
            return rtnStore;

        }

      
        /// <summary>
        /// Pages enabled partners of type 226 or 228 together with their supplier relation for this
        /// shop, if any.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The LEFT JOIN keeps every such partner. The qc columns are null when the partner has
            // no relation in this shop, and the RelationsType filters test exactly that. b.id is
            // the key passed to the paging builder.
            db.AddSelect("AA_PartnerEntity b LEFT JOIN raldalin_sys_data..RaldalinSupplierRelations qc on b.id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.id");
            db.AddFilter("disabled=0");
            db.AddFilter("( partnerType=226 or partnerType=228 )");
            // "1" keeps only related suppliers and "2" only unrelated ones. Any other value lists
            // all.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }


            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.id as ErpBtypeID,
b.code as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";


            db.AddWhereByTextBox("b.code", ErpNo);
            db.AddWhereByTextBox("b.name", ErpName);
            int recordCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out recordCount).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Returns the supplier partner bound to EcShopSupplierID in this shop. The column aliases
        /// line up with BtypeInfo's properties.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db,  int shopID, string supplierId)
        {
            string sql = @"  
                    select id btypeid,code busercode,name bfullname,0 as Soncount,idpartnerclass parid,id Brec from AA_PartnerEntity where id in (
                   select top(1) ErpBtypeID from raldalin_sys_data..RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID
                ) ";


            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();

        }

   

        /// <summary>
        /// Lists suppliers that need syncing as a union of up to five reason sets. Each row is
        /// tagged with a Reason number and a message, and the union is paged as one table.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] types = ReasonType.Split(',');
            // Example: "1,3" gives ["1","3"] with isAll false, so only sets 1 and 3 are built. ""
            // splits to [""], and "0,2" contains "0"; both make isAll true.
            bool isAll = (types.Length == 0 || types.Contains("0") || types.Contains(""));

            StringBuilder sql = new StringBuilder();
           
            // Reason 1 covers suppliers with no relation and no failure record in this shop,
            // excluding any whose code or name is shared by another enabled partner.
            if (isAll || types.Contains("1"))//没有建立关系的供应商
            {
                sql.AppendFormat(string.Format(@" select b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,
                0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from AA_PartnerEntity b 
                LEFT JOIN {0}RaldalinSupplierRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3}
                where b.disabled=0 and (b.partnerType=226 or b.partnerType=228) and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and Not EXISTS(select code from AA_PartnerEntity where disabled=0  and code = b.code and b.id!=id )
				and Not EXISTS(select code from AA_PartnerEntity where disabled=0  and name = b.name and b.id!=id )
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            // Reason 2 covers related suppliers whose current name or code differs from the values
            // stored in the relation, or whose stored totals are not zero.
            if (isAll || types.Contains("2"))  //修改的供应商
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(string.Format(@" 
                --修改
                select b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,
                0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from AA_PartnerEntity b 
                LEFT JOIN {0}RaldalinSupplierRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3} 
                where b.disabled=0 and (b.partnerType=226 or b.partnerType=228) and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null  
                and (b.name!= qc.ErpBtypeName Or b.code!=qc.ErpBtypeNo or  isnull(0,0)!=isnull(qc.YsTotal,0) or isnull(0,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select code from AA_PartnerEntity where disabled=0 and code=b.code and b.id!=id )
				and Not EXISTS(select code from AA_PartnerEntity where disabled=0 and name=b.name and b.id!=id )

                ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID), shopID);
            }

            // Reason 3 covers relations in this shop whose partner no longer exists as an enabled
            // partner of type 226 or 228.
            if (isAll || types.Contains("3"))   //删除的供应商
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from {0}RaldalinSupplierRelations qc LEFT JOIN AA_PartnerEntity b on qc.ErpBtypeID = b.id  and  b.disabled=0 and qc.shopID ={1} and (b.partnerType=226 or b.partnerType=228)
                left join {2}RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.id is NULL and qpf.ErpBtypeID is null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID), shopID);
            }

            // Reason 4 lists one row per duplicated code and one per duplicated name among enabled
            // supplier-type partners, regardless of shop. The id and the other column come from
            // the first matching row.
            if (isAll || types.Contains("4"))  //重复的供应商
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.Append(@" 
               --编号重复
                select(select top 1 b1.id from AA_PartnerEntity b1 where b1.code = b.code) as ErpBtypeID,
                b.code as ErpBtypeNo,
                (select top 1 b1.name from AA_PartnerEntity b1 where b1.code = b.code) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from AA_PartnerEntity b
                where b.disabled = 0  and (b.partnerType=226 or b.partnerType=228) GROUP BY b.code HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.id from AA_PartnerEntity b1 where b1.name = b.name) as ErpBtypeID,
                (select top 1 b1.code from AA_PartnerEntity b1 where b1.name = b.name) as ErpBtypeNo,
                b.name as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from AA_PartnerEntity b
                where b.disabled = 0  and (b.partnerType=226 or b.partnerType=228) GROUP BY b.name HAVING count(1) > 1");
            }



            // Reason 5 lists this shop's failure records, with the partner's code and name when it
            // still exists.
            if (isAll || types.Contains("5"))  //失败的列表
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from {0}RaldalinSupplierFail qpf
                 left join AA_PartnerEntity b on qpf.ErpBtypeID=b.id
                 where   qpf.shopID={1} 
                ", "raldalin_sys_data..", shopID), shopID);
            }



            // Reached when no known reason number was requested. The result is null with rowCount
            // 0, and no query runs.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Wrapping the union as derived table y lets paging, the Reason filter and the search
            // boxes apply to the combined rows.
            db.AddSelect(string.Format("({0}) y", sql.ToString()), "y.ErpBtypeID");

            // Applies only to an explicit list. Only tokens made entirely of digits go into the IN
            // clause, so "1,3" becomes "y.Reason in (1,3)".
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && !isAll)
            {
                string reasons = string.Join(",", types.Where(t => t.Length > 0 && t.All(char.IsDigit)).ToArray());
                if (reasons.Length > 0)
                    db.AddFilter("y.Reason in (" + reasons + ")");
            }

            db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);

            int recordCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out recordCount).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Pages this shop's supplier relations whose partner still exists with type 226 or 228.
        /// The "b.id is not null" filter turns the LEFT JOIN into matched rows only.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinSupplierRelations qc LEFT JOIN AA_PartnerEntity b on b.id=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.id is not null");
            db.AddFilter("( b.partnerType=226 or b.partnerType=228 )");
            db.ColumnNames = @"b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.code", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.name", ErpSupplierName);
            }
            int recordCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out recordCount).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Reads a partner class, not a partner, by id. Its own id fills Brec, BtypeID and ParID,
        /// and disabled classes give no row.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string classId)
        {
            db.AddInParam("classId", classId);
            string sql = @"select Id as Brec,cast(Id as varchar(50)) as BtypeID,id as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from AA_PartnerClass where disabled=0  and id=@classId";
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override List<CustomFieldData> GetCustomFieldDataBody(IDataBase db, string billType, RaldalinConfig cfg)
        {
            return GetCustomFieldData(db, billType, cfg, false);
        }

        public override List<CustomFieldData> GetCustomFieldDataHeader(IDataBase db, string billType, RaldalinConfig cfg)
        {
            return GetCustomFieldData(db, billType, cfg, true);
        }

        /// <summary>
        /// Fetches the user-defined fields for a bill title from the SDK and returns them as field
        /// name and label pairs.
        /// </summary>
        private List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType, RaldalinConfig cfg, bool isHeader)
        {
            SDK.JalveVan.JalveVanSDK2 sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID);
            UserDefinedQueryParam dic = new UserDefinedQueryParam() { voucherTitle = billType };
            var query = sdk.QueryUserdefInfo(dic.GetJsonByObj()).ParseFormJson<ResultBase<UserDefinedQueryResult>>();
            // Any code other than the empty string is treated as an API failure and raised with
            // the API's message.
            if (query.code != "")
                throw new Exception("API 查询异常," + query.message);
           

            List<CustomFieldData> fieldDatas = new List<CustomFieldData>();


            // A missing or empty field list gives an empty list, not null.
            if (query.data == null || query.data.userdefineInfo == null
                              || !query.data.userdefineInfo.Any())
                return fieldDatas;


            // Fields whose parent is "header" belong to the header. Every other field, including
            // one with a null parent, belongs to the body.
            foreach (var custom in query.data.userdefineInfo.Where(n => (isHeader && n.parent == "header") || (!isHeader && n.parent != "header")).ToList())
            {
                CustomFieldData fieldData = new CustomFieldData()
                {
                    DataField = custom.fieldName,
                    Label = custom.fieldTitle,
                };
                fieldDatas.Add(fieldData);
            }


            return fieldDatas;
        }

        public override List<CustomFieldData> GetBillCustomBillTypes(IDataBase db)
        {
            // The same text goes in DataField and Label for each of the two fixed bill types.
            List<CustomFieldData> FieldDatas = new List<CustomFieldData>()
            {
                new CustomFieldData()
                {
                    DataField = "销货单",
                    Label = "销货单",
                },
                new CustomFieldData()
                {
                    DataField = "进货单",
                    Label = "进货单",
                },
            };
            return FieldDatas;
        }
    }
}
