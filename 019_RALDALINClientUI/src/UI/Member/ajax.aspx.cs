/*
 * JSON endpoints for uploading ERP members for the logged-in shop. Two methods list members that
 * are uploaded or not yet uploaded. Two start syncing, either every member or one chosen member.
 * One resets failed vip cards. Each method reads the shop id from LoginUser and opens that shop's
 * database with DataBaseHelper.GetDB, passing the id as a string. The shop's member business
 * object comes from SyncFactory.GetMember. Each method answers through WebHelper.ResponseWrite
 * with a serialized anonymous object. The list calls return code 0 or -1, and the sync and reset
 * calls return code 1.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Member;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using System;
using System.Web;
using System.Web.SessionState;

namespace RALDALIN.Client.UI.UI.Member
{
    public class ajax : BaseHandler
    {
        /// <summary>
        /// The override has an empty body, so the request logic in this class sits in the public
        /// methods below.
        /// </summary>
        public override void handler(HttpContext context) { }
        #region erp会员上传
        public void GetErpMemberList()
        {
            int shopId = LoginUser.getLoginShopId;
            // Filters come straight from request parameters. pageCurrent becomes pageIndex, and
            // the page size is fixed at 15 rows.
            var query = new MemberListPageQuery()
            {
                shopId = shopId,
                ErpVipCardNo = Infrastructure.WebHelper.GetRequestParam("ErpVipCardNo"),
                ErpBtypeNo = Infrastructure.WebHelper.GetRequestParam("ErpNo"),
                ErpBtypeName = Infrastructure.WebHelper.GetRequestParam("ErpName"),
                pageIndex = Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(),
                pageSize = 15,
            };
            var DB = DataBaseHelper.GetDB(shopId.ToString());
            var localMemberBusiness = SyncFactory.GetMember(shopId.ToString());
            object result = null;
            try
            {
                // Any exception raised by the query becomes code -1 with its message, so the
                // caller still receives JSON. On success, code is 0 and msg holds the list.
                var list = localMemberBusiness.GetUploadedList(DB, query);
                result = new
                {
                    code = 0,
                    msg = list
                };
            }
            catch (Exception ex)
            {
                result = new { code = -1, msg = ex.Message };
            }

            Infrastructure.WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        public void GetErpMemberNotList()
        {
            int shopId = LoginUser.getLoginShopId;
            var query = new MemberListPageQuery()
            {
                shopId = shopId,
                ErpVipCardNo = Infrastructure.WebHelper.GetRequestParam("ErpVipCardNo"),
                ErpBtypeNo = Infrastructure.WebHelper.GetRequestParam("ErpNo"),
                ErpBtypeName = Infrastructure.WebHelper.GetRequestParam("ErpName"),
                SelectType = Infrastructure.WebHelper.GetRequestParam("selectType").ToInt32IfNullOrEmpty(0),
                pageIndex = Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(),
                pageSize = 15,
            };
            var DB = DataBaseHelper.GetDB(shopId.ToString());
            var localMemberBusiness = SyncFactory.GetMember(shopId.ToString());
            object result = null;
            try
            {
                var list = localMemberBusiness.GetNotUploadList(DB, query);
                result = new
                {
                    code = 0,
                    msg = list
                };
            }
            catch (Exception ex)
            {
                result = new { code = -1, msg = ex.Message };
            }

            Infrastructure.WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }

        public void SynErpMember()
        {
            var cfg = this.GetRaldalinConfig();
            // Bulk sync runs only when the shop config has isSyncMember above 0. Otherwise nothing
            // runs, yet the reply below is still code 1.
            if (cfg.extCfg.isSyncMember > 0)
            {
                var syncMember = new SyncMember(cfg);
                syncMember.TimeCallBack(cfg);
            }
            Infrastructure.WebHelper.ResponseWrite(new { code = 1 }.GetJsonByObj(), true);
        }

        public void SynErpSingleMember()
        {
            long? raldalinId = Infrastructure.WebHelper.GetRequestParam("id").ToInt32();
            long? erpId = Infrastructure.WebHelper.GetRequestParam("erpVipCardId").ToInt32();
            // The call is refused only when both ids parse to 0. If one id is set, the other keeps
            // whatever its parse returned and goes into the MemberQuery as is.
            if (raldalinId == 0 && erpId == 0)
            {
                // Unlike the list methods, this method does not catch the ApiException, so
                // handling is left to the caller of the method.
                throw new ApiException("请选择要同步的会员");
            }
            int shopId = LoginUser.getLoginShopId;

            var DB = DataBaseHelper.GetDB(shopId.ToString());

            var localMemberBusiness = SyncFactory.GetMember(shopId.ToString());
            var query = new MemberQuery() { RaldalinVipCardRelationsId = raldalinId, ErpVipCardId = erpId };
            // A null result means no unsynced relation matched the ids, and the user is asked to
            // refresh.
            var r = localMemberBusiness.GetNotSyncRelation(DB, shopId, query);
            if (r == null)
            {
                throw new ApiException("该会员卡不存在，请刷新重试");
            }
            var cfg = this.GetRaldalinConfig();
            var syncMember = new SyncMember(cfg);
            // The found relation is passed to AddMember together with the shop database and the
            // current config.
            syncMember.AddMember(DB, cfg, r);
            Infrastructure.WebHelper.ResponseWrite(new { code = 1 }.GetJsonByObj(), true);
        }

        public void ResetAllErpMember()
        {
            int shopId = LoginUser.getLoginShopId;
            var dB = DataBaseHelper.GetDB(shopId.ToString());
            var d = new RaldalinVipCardDal();
            // The reset covers every failed vip card of the shop in one call, with no id filter.
            d.ResetAllFailedVipCard(dB, shopId);
            Infrastructure.WebHelper.ResponseWrite(new { code = 1 }.GetJsonByObj(), true);
        }
        #endregion


    }
}
