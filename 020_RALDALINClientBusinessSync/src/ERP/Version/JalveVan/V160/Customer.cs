/*
 * Looks up ERP customers (AA_Partner rows) for e-shop stores, creates new customers through the
 * JalveVan SDK, and pages, reads and writes the stored raw e-shop customer records.
 * Store-to-customer lookups go through raldalin_sys_data..RaldalinCustomerRelations, filtered by
 * shop. The phone, name and code lookups read AA_Partner on its own. Values are mostly bound with
 * db.AddInParam on the same db object before the single query call that uses them. Batch methods
 * give each item its own index-suffixed parameter name, so one SQL text can carry many values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    /// <summary>
    /// Overrides of the V130 customer lookups, creation and paging for V160, reading ERP customers
    /// from AA_Partner and the shop links from raldalin_sys_data..RaldalinCustomerRelations.
    /// </summary>
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130.Customer
    {
        #region 读取爱商业客户ID
        /// <summary>
        /// 读取爱商业客户Id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, Int32 shopId, String userId)
        {
            // The subquery takes one relation row for the store and shop with top(1) and no ORDER
            // BY, so if several relations match, which ErpBtypeID is used is not fixed. The column
            // aliases map onto BtypeInfo: btypeid2 and soncount are constant 0, and STypeID and
            // KTypeId are empty strings.
            String sql = @"
                select cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId 
                from AA_Partner b where
                id in (select top(1) ErpBtypeID from  raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";

            // The parameter names match the @userId and @shopID placeholders in the SQL above;
            // they must be added before GetEntity runs the query.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 读取爱商业客户Id 多个ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, Int32 shopId, String userIds)
        {
            if (string.IsNullOrWhiteSpace(userIds))
            {
                // An empty or whitespace-only list returns null rather than an empty list, so
                // callers must check for null.
                return null;
            }
            // The comma list is turned into integers by ToIntList, so only numbers are joined
            // straight into the IN clause below. For example, "12,15" becomes IN(12,15).
            List<int> ids = userIds.ToIntList(',', true);
            // Unlike the single lookup, this joins every relation row, so a store with two
            // relations in the shop yields two rows. EcShopStoreID is returned so that callers can
            // match rows back to store ids.
            String sql = @"
                select cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId,
                    qr.EcShopStoreID
                from AA_Partner b 
                inner join raldalin_sys_data..RaldalinCustomerRelations qr on qr.ErpBtypeID=b.id
                where qr.shopID=@shopID and qr.EcShopStoreID in(" + ids.ToJoinString(',') + "); ";

            db.AddInParam("shopID", shopId);
            return db.GetEntityList<BtypeRelations>(sql);
        }
        #endregion

        #region 读取爱商业客户编号

        /// <summary>
        /// 读取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">客户与订单编码规则：平台ID，即69201</param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, Int32 shopId, String userCode)
        {
            // Same shape as the id lookup but matches on the store number (EcShopStoreNo), again
            // taking only one relation with top(1).
            String sql = @"
                select cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId
                from AA_Partner b where
                id in (select top(1) ErpBtypeID from  raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreNo=@userCode and shopID=@shopID ); ";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 批量获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userCodes">多个客户编号</param>
        /// <returns></returns>
        public override List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, Int32 shopID, string userCodes)
        {
            // Codes are bound as parameters, not concatenated, because they are strings. For
            // example, "A01,B02" gives @UserCode_0 = A01 and @UserCode_1 = B02, and then
            // IN(@UserCode_0,@UserCode_1).
            List<String> codes = userCodes.ToStringList(',');
            List<String> paraNas = new List<string>();

            for (int i = 0; i < codes.Count; i++)
            {
                string userCode = string.Format("UserCode_{0}", i);
                db.AddInParam(userCode, codes[i]);
                paraNas.Add("@" + userCode);
            }

            String sql = @"
                select cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId 
                from AA_Partner b
                inner join raldalin_sys_data..RaldalinCustomerRelations qr on qr.ErpBtypeID=b.id
                where qr.shopID=@shopID and qr.EcShopStoreNo in(" + paraNas.ToJoinString(',') + "); ";

            // shopID is added after the loop; only the name matters, because the SQL refers to it
            // as @shopID.
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeInfo>(sql);
        }
        #endregion

        #region 根据注册手机号，获取下单用户ERP信息
        /// <summary>
        /// 根据注册手机号，获取下单用户ERP信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, Int32 shopID, String mobile)
        {
            // Only enabled partners (disabled=0) whose customeraddressphone equals the mobile
            // match; with top 1 and no ORDER BY, any one of several matches may be returned.
            String sql = @"select top 1 cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId 
                      FROM AA_Partner b 
                      WHERE b.disabled=0 and b.disabled=0 and b.customeraddressphone=@Mobile ";

            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        #endregion

        #region 根据客户名称，获取下单用户ERP信息
        /// <summary>
        /// 根据客户名称，获取下单用户ERP信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="name">客户名称</param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, Int32 shopID, String name)
        {
            // The match is an exact equality on b.name, not a LIKE, so the name must match in
            // full.
            String sql = @"select top 1 cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId 
                      FROM AA_Partner b 
                    WHERE b.disabled=0 and b.disabled=0 and b.name = @FullName";

            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 根据客户编码，获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, Int32 shopID, String userCode)
        {
            // This query reads AA_Partner, like the other lookups here.
            String sql = @"select top 1 cast(b.Id as varchar(50)) as btypeid,0 as btypeid2,b.Code as busercode,b.Name as bfullname,0  soncount,b.idpartnerclass as parid,b.id as Brec,cast(idsaleman  as varchar(50)) etypeid,
                '' as STypeID,cast(idsaledepartment  as varchar(50)) as DtypeID,'' as KTypeId 
                      FROM AA_Partner b 
                     WHERE b.disabled=0 and b.disabled=0 and b.code=@userCode";

            // The code is compared exactly against b.code among enabled partners only.
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        #endregion

        #region 往爱商业添加新客户

        /// <summary>
        /// 往爱商业添加新客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            //获取爱商业SDK
            JalveVanSDK2 jalveVanSDK2 = RaldalinConfigHelper.GetSDK(db, config.shopID, true);

            //获取扩展参数
            RaldalinExtConfig raldalinExt = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PartnerClassId.ToString());
            // The partner class code stays empty unless the config has a PartnerClassId extension
            // with a value; in that case the id is turned into its AA_PartnerClass code for the
            // create payload. The payload sends that code as a one-element array, partner type
            // "01", and the store number, name and phone.
            String partnerClass = "";
            if (raldalinExt != null && !string.IsNullOrEmpty(raldalinExt.KeyValue))
            {
                db.AddInParam("PartnerClassId", raldalinExt.KeyValue);
                partnerClass = db.GetString("select top 1 Code from AA_PartnerClass where id=@PartnerClassId");
            }

            //新增客户
            String agrs = new
            {
                PartnerData = new
                {
                    Code = rtnStore.storeNo,
                    Name = rtnStore.storeName,
                    PartnerClassId = new[] { partnerClass }, //客户分类 
                    PartnerType = new[] { "01" },//合作类型
                    CustomerAddressPhone = rtnStore.Tel
                }
            }.GetJsonByObj();

            // The anonymous object is serialized with GetJsonByObj and sent to the ERP through the
            // SDK's PartnerCreate.
            String reslut = jalveVanSDK2.PartnerCreate(agrs);

            // A non-empty response containing "message" is treated as a failure and yields null; a
            // null or empty response is treated as success.
            if (!reslut.IsNullOrEmpty() && reslut.Contains("message"))
            {
                return null;
            }
            else
            {
                // After creation, the new partner is reread by its code (the store number) to
                // obtain the ERP id, joined to its class.
                var sql = @"SELECT a.id AS BtypeID, p.id AS ParID,a.code AS BUserCode,a.name AS BFullName 
                FROM AA_Partner a LEFT JOIN AA_PartnerClass p ON a.idpartnerclass=p.id WHERE a.code=@storeNo";

                db.AddInParam("storeNo", rtnStore?.storeNo);
                DataRow dr = db.GetDataRow(sql);
                if (rtnStore!=null){
                    // BtypeID from the first row is stored as a string in ErpId, which is how
                    // callers learn the new customer's id.
                    rtnStore.ErpId = dr["BtypeID"].ToString();
                }
                return rtnStore;
            }
        }
        #endregion

        #region 往爱商业添加新客户

        /// <summary>
        /// 往爱商业添加新客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, RaldalinCustomerRelations relation)
        {
            // This adapts a relation row to the order/store overload, so creation follows a single
            // path.
            OrderIndexResult order = new OrderIndexResult()
            {
                userName = relation.EcShopStoreName,
                addMobile = relation.ErpBtypeTel
            };

            // Number, name and phone are copied from the relation.
            StoreModel rtnStore = new StoreModel()
            {
                storeNo = relation.EcShopStoreNo,
                storeName = relation.EcShopStoreName,
                Tel = relation.ErpBtypeTel
            };

            // The result is null when the SDK reports a failure; otherwise it is the same store
            // object with ErpId filled in.
            return this.AddBtype(db, config, order, rtnStore);
        }
        #endregion

        /// <summary>
        /// 获取同步到订单平台的原始客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinEcShopOriginalCustomer>> GetEcShopOriginalCustomerList(IDataBase db, QueryPageParam query)
        {
            // A missing query and a non-positive shopId both raise ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException(nameof(query));
            }

            string customerId = null, sqlWhere = null, sql = null;
            StringBuilder sbWhere = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(query.keyword)) //关键字
            {
                // The keyword either equals the customer number or is contained in the name. For
                // example, "abc" binds @Keyword_like = "%abc%".
                sbWhere.Append(" and (EcShopCustomerNo = @Keyword or EcShopCustomerName like @Keyword_like) ");
                db.AddInParam("Keyword", query.keyword);
                db.AddInParam("Keyword_like", "%" + query.keyword + "%");
            }

            if (query.dicWhere != null)
            {
                // The optional EcShopCustomerIds entry is a comma list that narrows the results to
                // those ids.
                if (query.dicWhere.TryGetValue("EcShopCustomerIds", out customerId))
                {
                    if (!string.IsNullOrWhiteSpace(customerId))
                    {
                        var customerIds = customerId.Split(',').ToList();

                        // Blank entries and duplicates are dropped before binding. For example,
                        // "5,,5,7" becomes ["5","7"], bound as @EcShopCustomerId_0 and
                        // @EcShopCustomerId_1.
                        customerIds.RemoveAll(i => string.IsNullOrWhiteSpace(i));

                        customerIds = customerIds.Distinct().ToList();

                        if (customerIds.Any())
                        {
                            List<string> idParams = new List<string>();
                            for (int j = 0; j < customerIds.Count; j++)
                            {
                                string paramName = string.Format("EcShopCustomerId_{0}", j);
                                db.AddInParam(paramName, customerIds[j]);
                                idParams.Add("@" + paramName);
                            }
                            sbWhere.Append(" and p.EcshopCustomerId in (" + idParams.ToJoinString(',') + ")");
                        }
                    }
                }
            }

            sqlWhere = sbWhere.ToString();

            // shopId is an int and is interpolated directly; the optional filters are appended
            // after it, each starting with " and".
            sql = $"select * from raldalin_sys_data..RaldalinEcShopOriginalCustomer p where ShopId={query.shopId} {sqlWhere}";

            // The filtered query is given to the paging helper as derived table y, with y.Id as
            // its key column.
            db.AddSelect($"({sql}) y", "y.Id");
            db.PageSize = query.pageSize;

            int rowCount, pageCount;
            // The total row and page counts come back through out parameters and are also written
            // onto query, so the caller's object carries them.
            DataTable dtResult = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return new PageResult<List<RaldalinEcShopOriginalCustomer>>
            {
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount,
                data = dtResult.ToEntitiyList<RaldalinEcShopOriginalCustomer>()
            };
        }
      
        /// <summary>
        /// 根据门店ID 获取客户原始店铺信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecShopCustomerId"></param>
        /// <returns></returns>
        public override RaldalinEcShopOriginalCustomer GetEcShopOriginalCustomer(IDataBase db, int shopId, string ecShopCustomerId)
        {
            // Returns the single stored raw record for the shop and the e-shop customer id.
            string sql = @"select * from raldalin_sys_data..RaldalinEcShopOriginalCustomer where ShopId=@ShopId and EcShopCustomerId=@EcShopCustomerId;";

            db.AddInParam("ShopId", shopId);

            db.AddInParam("EcShopCustomerId", ecShopCustomerId);

            return db.GetEntity<RaldalinEcShopOriginalCustomer>(sql);
        }

        protected override bool _InsertEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            StringBuilder sbSql = new StringBuilder(1000);

            // All rows share one @ShopId, taken from the first item, so every item is inserted
            // under that shop.
            db.AddInParam("ShopId", list.FirstOrDefault().ShopId);

            // One insert statement is built per item, with parameters suffixed by its index. For
            // example, two items use @EcShopCustomerId_0 and @EcShopCustomerId_1. The whole batch
            // runs in one ExecSQL call.
            for (int i = 0; i < list.Count; i++)
            {
                sbSql.Append($@"insert into raldalin_sys_data..RaldalinEcShopOriginalCustomer (
                                ShopId,
                                EcShopCustomerId,
                                EcShopCustomerNo,
                                EcShopCustomerName,
                                OriginalInfo
                            ) values (
                                @ShopId,
                                @EcShopCustomerId_{i},
                                @EcShopCustomerNo_{i},
                                @EcShopCustomerName_{i},
                                @OriginalInfo_{i}
                            );");

                db.AddInParam($"EcShopCustomerId_{i}", list[i].EcShopCustomerId);

                db.AddInParam($"EcShopCustomerNo_{i}", list[i].EcShopCustomerNo);

                db.AddInParam($"EcShopCustomerName_{i}", list[i].EcShopCustomerName);

                db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
            }

            return db.ExecSQL(sbSql.ToString());
        }

        protected override bool _UpdateEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            StringBuilder sbSql = new StringBuilder(1000);

            for (int i = 0; i < list.Count; i++)
            {
                // Only items with an Id above zero produce an update. The suffix is still the list
                // index, so items 0 and 2 bind @Id_0 and @Id_2. UpdateTime comes from the server
                // clock, and ShopId and EcShopCustomerId are left unchanged.
                if (list[i].Id > 0)
                {
                    sbSql.Append($@"update raldalin_sys_data..RaldalinEcShopOriginalCustomer set
                                EcShopCustomerNo=@EcShopCustomerNo_{i},
                                EcShopCustomerName=@EcShopCustomerName_{i},
                                OriginalInfo=@OriginalInfo_{i},
                                UpdateTime=GETDATE()
                             where Id=@Id_{i};");

                    db.AddInParam($"Id_{i}", list[i].Id);

                    db.AddInParam($"EcShopCustomerNo_{i}", list[i].EcShopCustomerNo);

                    db.AddInParam($"EcShopCustomerName_{i}", list[i].EcShopCustomerName);

                    db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
                }
            }

            // All the collected update statements run as one batch.
            return db.ExecSQL(sbSql.ToString());
        }
    }

}
