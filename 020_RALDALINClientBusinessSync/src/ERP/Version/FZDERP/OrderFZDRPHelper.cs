/*
 * Links ERP bill codes and order data to platform settings and lists customer sync differences for
 * one shop. A static map from ERP bill codes to EnumUpOrderType drives the code, name and reverse
 * lookups. GetOrderErpCfg fills an ERP config with an employee and department. It takes them from
 * the order's salesman if one is found, or else from the supplier/customer record, and it may also
 * point that record's outbound warehouse at the mapped ERP warehouse. GetCustomerCanNot builds one
 * SQL union of up to five difference categories. It then pages it through the stateful IDataBase
 * query builder, so its calls there must happen in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDRP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDERP
{
   public class OrderFZDRPHelper
    {
       /// <summary>
       /// Keys are ERP bill codes and values are platform enum members. Every lookup below reads
       /// only this map, so adding a code here makes it known to all of them. Key comparison uses
       /// the default case-sensitive string comparer.
       /// </summary>
       public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
       {  {"JH001",EnumUpOrderType.Act_PurchaseIn_Bill              //            = 100001 ,  10 订单-采购入库单（审核）
          } ,{"JH002",EnumUpOrderType.Act_PurchaseInReturn_Bill     //       =100002 ,  60  订单-采购退货单（审核）
          } ,{"JH111",EnumUpOrderType.QUERY_PurchaseIn_ReceiptBill   //        =100111 ,  61  批发-销售退货单   
          } ,{"JH112",EnumUpOrderType.QUERY_PurchaseIn_RReceiptBill  //        =100112 , 62  批发-采购退货单  新增 
          } ,{"PF101",EnumUpOrderType.Act_Sell_Bill                  //            = 200101 ,  11 批发-销售出库单（审核），
          } ,{"PF102",EnumUpOrderType.Act_Sell_Return_Bill           //           = 200102 ,  20 批发-销售退货单（审核），
          } ,{"PF011",EnumUpOrderType.ReceiptBill                    //           = 200011 ,  61    批发-采购入库单
          } ,{"PF012",EnumUpOrderType.RReceiptBill                   //         =200012, 62 批发-采购退货单   
          } ,{"DB301",EnumUpOrderType.Act_Exp_Transfer_Bill          //               =300301 ,  21   仓库调拨单（审核）
          } ,{"YK025",EnumUpOrderType.Act_AdjustExp_Bill             //               =300025 ,    25 损溢-损益单（审核） ，
          } ,{"PD024",EnumUpOrderType.Act_StocktakingCover_Bill      // 库存盘点 ,    30 盘点-盘点覆盖
          } ,{"YC301",EnumUpOrderType.Act_Transfer_Out_Bill          //               =300501
          }
        };
       /// <summary>
       /// 获取平台配置编码
       /// </summary>
       /// <param name="orderCode"></param>
       /// <returns></returns>
       public static string UpOrderCode(string orderCode)
       {
           // A known code becomes the enum's integer value as a string. An unknown code is
           // returned unchanged, so callers receive the ERP code itself. A null code makes
           // ContainsKey throw ArgumentNullException.
           if (_EnumUpOderType.ContainsKey(orderCode))
           {
               return ((int)_EnumUpOderType[orderCode]).ToString();
           }
           return orderCode;
       }
       /// <summary>
       /// 获取平台配置名称
       /// </summary>
       /// <param name="orderCode"></param>
       /// <returns></returns>
       public static string UpOrderName(string orderCode)
       {
           if (_EnumUpOderType.ContainsKey(orderCode))
           {
               // A known code becomes the description that EnumHelper gives for its enum member.
               // An unknown code is returned unchanged.
               return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
           }
           return orderCode;
       }
       /// <summary>
       /// 若定的接口是枚举类型。
       /// </summary>
       /// <param name="enumUp"></param>
       /// <returns></returns>
       public static string GetErpVchType(EnumUpOrderType enumUp)
       {
           // Reverse lookup. When no entry has this value, FirstOrDefault yields a default pair
           // whose Key is null, and ?? turns that into an empty string.
           return _EnumUpOderType.Where(p => p.Value == enumUp).FirstOrDefault().Key ?? "";
       }
       /// <summary>
       /// 单据类型
       /// </summary>
       /// <param name="orderCode"></param>
       /// <returns></returns>
       public static string UploadBillCode(string orderCode)
       {
           // Same mapping and pass-through as UpOrderCode.
           if (_EnumUpOderType.ContainsKey(orderCode))
           {
               return ((int)_EnumUpOderType[orderCode]).ToString();
           }
           return orderCode;
       }

       /// <summary>
       /// 根据销售员或导购员编号查询员工所属的部门信息
       /// </summary>
       /// <param name="db"></param>
       /// <param name="erpcfg"></param>
       /// <param name="btype"></param>
       /// <param name="cfg"></param>
       /// <param name="order"></param>
       /// <returns></returns>
       public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, FZDRPBtypeInfo btype, RaldalinConfig cfg, OrderIndexResult order)
       {
           // Passes the order's salesman and storage IDs to the overload below. erpcfg is changed
           // in place as well as returned.
           erpcfg = GetOrderErpCfg(db, erpcfg, btype, cfg, order.salesmanID, order.StorageId);
           return erpcfg;
       }

       /// <summary>
       /// 根据销售员或导购员编号查询员工所属的部门信息
       /// </summary>
       /// <param name="db"></param>
       /// <param name="erpcfg"></param>
       /// <param name="btype"></param>
       /// <param name="cfg"></param>
       /// <param name="salesmanID"></param>
       /// <param name="StorageId"></param>
       /// <returns></returns>
       public static RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, FZDRPBtypeInfo btype, RaldalinConfig cfg, string salesmanID, string StorageId)
       {
           EtypeInfo etypeInfo = null;
           // An empty salesman ID or "0" means none, so the lookup is skipped and only the btype
           // fallback can set the employee.
           if (!string.IsNullOrEmpty(salesmanID) && salesmanID.Trim() != "0")
           {
               etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopSalesManId(db, cfg.shopID, salesmanID);
               if (etypeInfo == null)
               {
                   // If the ID does not match a salesman, it is tried as an employee ID.
                   etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, salesmanID);
               }
               // The employee is accepted only when Soncount is 0. Any other match is discarded at
               // the else branch so that the btype fallback below still runs.
               if (etypeInfo != null && etypeInfo.Soncount == 0)
               {
                   erpcfg.ETypeId = etypeInfo.EtypeID;
                   erpcfg.EtypeInfo = etypeInfo;
                   // A department ID of "0" counts as none, so DTypeId becomes empty and DtypeInfo
                   // null.
                   if (!string.IsNullOrEmpty(etypeInfo.DtypeID) && etypeInfo.DtypeID != "0")
                   {
                       //如果有部门信息取部门信息
                       erpcfg.DTypeId = etypeInfo.DtypeID;
                       erpcfg.DtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetDtypeInfoByDTypeID(db, etypeInfo.DtypeID);
                   }
                   else
                   {
                       //如果没有部门信息不存储
                       erpcfg.DTypeId = "";//销售类型，向工作人员中获取，如果没有从供应链或配置中取
                       erpcfg.DtypeInfo = null;
                   }
               }
               else
               {
                   etypeInfo = null;
               }
           }
           //说明没有查到对应的营业员信息，取供应链上的营业员
           if (btype != null)
           {
               // Runs only when no usable employee came from the salesman ID. If btype.EtypeID is
               // also empty or "0", erpcfg's employee and department are left as they were passed
               // in.
               if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID))
               {
                   if (!string.IsNullOrEmpty(btype.EtypeID) && btype.EtypeID != "0")
                   {
                       erpcfg.ETypeId = btype.EtypeID;
                       // The fallback EtypeInfo is built from btype fields rather than loaded, so
                       // only these four members are set.
                       erpcfg.EtypeInfo = new EtypeInfo()
                       {
                           Erec = btype.Erec.ToString(),
                           EtypeID = btype.EtypeID,
                           EFullName = btype.EFullName,
                           EUserCode = btype.EUserCode
                       };
                       if (!string.IsNullOrEmpty(btype.DtypeID) && btype.DtypeID != "0")
                       {
                           erpcfg.DTypeId = btype.DtypeID;
                           erpcfg.DtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetDtypeInfoByDTypeID(db, btype.DtypeID);
                       }
                       else
                       {
                           erpcfg.DTypeId = "";//销售类型，向工作人员中获取，如果没有从供应链或配置中取
                           erpcfg.DtypeInfo = null;
                       }
                   }
               }
           }
           //更具对应仓库更新仓库信息
           if (btype != null && !string.IsNullOrEmpty(StorageId) && OrderImportUtil.isMatchWarehouse(cfg))
           {
               List<string> kidsStore = new List<string>();
               kidsStore.Add(StorageId);
               //取得仓库的对应关系
               List<RaldalinStorageRelations> listStoreCfg = GetStorageRelationsByEcshopKID(db, cfg, btype.OutChannelId, kidsStore);
               btype.OutKtypeId = listStoreCfg != null && listStoreCfg.Count > 0 ? listStoreCfg.FirstOrDefault().ErpStorageID.ToString() : btype.OutKtypeId;
           }

           return erpcfg;
       }
       /// <summary>
       /// 查询仓库配置关系
       /// </summary>
       /// <param name="db"></param>
       /// <param name="cfg"></param>
       /// <param name="cnlId"></param>
       /// <param name="kids"></param>
       /// <returns></returns>
       public static List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, string cnlId, List<string> kids)
       {
           // The storage IDs are joined into text for the IN list. shopID, that list and cnlId are
           // all formatted straight into the statement. Only relations whose ERP warehouse exists
           // in Warehouse under channel cnlId are returned.
           string strKids = kids.ToJoinSqlString();
           string strSql2 = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.WhsId
                from RaldalinStorageRelations  a
                inner join Warehouse k on a.ErpStorageID=k.WhsId and a.shopID={0}
                where a.EcShopStorageID in({1}) and k.CnlId={2}", cfg.shopID, strKids, cnlId);
           return db.GetEntityList<RaldalinStorageRelations>(strSql2);
       }

       /// <summary>
       /// 获取客户错误数据
       /// </summary>
       /// <returns></returns>
       public static QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(
           IDataBase db, int shopID, string ReasonType, string ErpCustomerNo, string ErpCustomerName,
           int pageIndex, int pageSize, string partSqlWhere = "")
       {
           // ReasonType is a comma list of categories 1 to 5. A "0" or empty entry selects all of
           // them, so "" runs every branch, while "1,3" runs only the new and deleted queries.
           string[] arrReasonType = ReasonType.Split(',');
           bool noReasonType = arrReasonType.Length == 0 || arrReasonType.Contains("0") || arrReasonType.Contains("");
           StringBuilder strSql = new StringBuilder();//1 cfg.ErpCustomerNo错误        
           // Reason 1 (new): leaf customers with ppt 'D' that have no relation row and no failure
           // row for this shop. Customers whose code is shared by another leaf customer are left
           // out, since reason 4 reports them. partSqlWhere is appended only here and in the
           // reason 4 queries.
           if (noReasonType || arrReasonType.Contains("1"))
           {
               strSql.Append(string.Format(@" select b.CtmId as ErpBtypeID,b.CtmCode as ErpBtypeNo,b.CtmName as ErpBtypeName,
                0 as YsTotal ,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.tel as ErpBtypeTel,addr as Address,b.Remark
                from Customer b
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CtmId and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CtmId and qpf.shopID={1} 
                where b.ppt='D' and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and not EXISTS (select CtmCode from Customer b1 where  b1.sonnum=0 and b1.CtmCode=b.CtmCode and b1.CtmId!=b.CtmId) 
                {2}", shopID, shopID, partSqlWhere)
               );
           }
           //2 修改
           if (noReasonType || arrReasonType.Contains("2"))
           {
               // The separator is added only after an earlier branch, so the first selected branch
               // starts the statement.
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }
               // Reason 2 (changed): related customers whose current name or code differs from the
               // stored relation, excluding duplicate codes and those with a failure row.
               strSql.Append(string.Format(@" 
                --修改
                select b.CtmId as ErpBtypeID,b.CtmCode as ErpBtypeNo,b.CtmName as ErpBtypeName,
                0 as YsTotal ,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.tel as  ErpBtypeTel,addr as Address,b.Remark
                from Customer b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CtmId and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CtmId and qpf.shopID={1} 
                where b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null 
                and (b.CtmName!= qc.ErpBtypeName Or b.CtmCode!=qc.ErpBtypeNo )
                and not EXISTS (select CtmCode from Customer b1 where b1.sonnum=0  and b1.CtmCode=b.CtmCode and b1.CtmId!=b.CtmId)
                ", shopID, shopID));
           }
           //3 删除
           if (noReasonType || arrReasonType.Contains("3"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }
               // Reason 3 (deleted): relation rows for this shop whose ERP customer no longer
               // exists and that have no failure row. The shop filter appears in both the join and
               // the WHERE clause.
               strSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,'' as Address,'' as Remark
                from RaldalinCustomerRelations qc 
                LEFT JOIN Customer b on qc.ErpBtypeID = b.CtmId and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.CtmId is NULL and qpf.ErpBtypeID is null and qc.shopID ={2}
                ", shopID, shopID, shopID));
           }
           //4 编号重复
           if (noReasonType || arrReasonType.Contains("4"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }
               // Reason 4 covers two queries that both report Reason 4: codes shared by more than
               // one leaf customer, and names shared by more than one. Each group is represented
               // by an ID, name or code taken from a top 1 subquery. The message column tells the
               // two apart.
               strSql.Append(" " +
                           @"
               --编号重复
                select(select top 1 b1.ctmId from Customer b1 where b1.CtmCode = b.CtmCode) as ErpBtypeID,
                b.CtmCode as ErpBtypeNo,
                (select top 1 b1.CtmName from Customer b1 where b1.CtmCode = b.CtmCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel,'' as Address,'' as Remark
                 from Customer b
                where  b.sonnum = 0  " + partSqlWhere + @" GROUP BY b.CtmCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.ctmId from Customer b1 where b1.CtmName = b.CtmName) as ErpBtypeID,
                (select top 1 b1.CtmCode from Customer b1 where b1.CtmName = b.CtmName) as ErpBtypeNo,
                b.CtmName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel,'' as Address,'' as Remark
                 from Customer b
                where b.sonnum = 0  " + partSqlWhere + @" GROUP BY b.CtmName HAVING count(1) > 1"
                           );
           }
           //5 查询失败的列表
           if (noReasonType || arrReasonType.Contains("5"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }
               // Reason 5 lists this shop's failure rows with their stored message. The left join
               // leaves the code and name null when the customer no longer exists.
               strSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.CtmCode as ErpBtypeNo,b.CtmName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel,'' as Address,'' as Remark
                 from RaldalinCustomerFail qpf
                 left join Customer b on qpf.ErpBtypeID=b.CtmId
                 where qpf.shopID={0}
                ", shopID));
           }
           // The builder keeps state between calls. PageSize, the derived-table select keyed on
           // y.ErpBtypeID, the filters and the sort must all be set before GetResultToTable runs
           // the query.
           db.PageSize = pageSize;
           db.AddSelect(string.Format("({0}) y", strSql.ToString()), "y.ErpBtypeID");
           if (!string.IsNullOrEmpty(ErpCustomerNo))
           {
               // The optional code and name filters apply to the combined rows of every selected
               // category, using the builder's Circle operator.
               db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Circle);
           }
           if (!string.IsNullOrEmpty(ErpCustomerName))
           {
               db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Circle);
           }
           // Sorting by Reason groups the rows by category in order 1 to 5 across the pages.
           db.SortColumnNames = "y.Reason asc";
           int pageCount;
           int totalCount;

           // GetResultToTable fills the total row and page counts through its out parameters, and
           // these go into the result along with the requested page index and size.
           List<RaldalinCustomerRelations> list = db.GetResultToTable(pageIndex, out totalCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
           return new QueryListResult<RaldalinCustomerRelations>
           {
               count = totalCount,
               list = list,
               pageindex = pageIndex,
               pagesize = pageSize,
               pagecount = pageCount
           };
       }


    }
}
