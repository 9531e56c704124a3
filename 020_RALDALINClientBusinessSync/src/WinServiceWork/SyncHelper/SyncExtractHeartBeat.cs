/*
 * Sends a periodic heartbeat for one shop to the service API and, when the reply carries a new
 * extraction config, saves that config locally so that later extraction runs use it. TimeCallBack
 * builds an API client from the shop config and reads the current extraction config. It then packs
 * the shop identity, the current time, the local IP and MAC address, and that config's update time
 * into a heartbeat object. The object is serialized to JSON, AES-encrypted with the app secret and
 * key, and posted. Failures and exceptions are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncExtractHeartBeat : BaseServiceWork
    {
        public SyncExtractHeartBeat(object _data) : base(_data)
        {
        }

        /// <summary>
        /// Expects an RaldalinConfig as obj; any other type throws InvalidCastException here, outside
        /// the try block.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            try
            {
                //初始化公共接口
                RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                //读取抽取配置信息
                var extractConfig = WinServiceWork.SyncUtils.ExtractRedoHelper.ReadExtractConfig(cfg);
                // 请求API心跳接口
                var extractHeartBeat = new ExtractHeartBeat
                {
                    shopId = cfg.shopID,
                    shopName = cfg.shopName,
                    lastRequest = DateTime.Now,
                    requestIP = WebHelper.GetAddressIP(),
                    requestMac = new HttpRequestBase().GetMacByNetworkInterface(),
                    extractConfigUpdateTime = extractConfig?.extractConfigUpdateTime
                };
                // The request carries two form fields: an IsEncrypt flag of "1" and the encrypted
                // heartbeat JSON under HeartBeat. extractConfigUpdateTime is null when no local
                // config could be read, because it comes through a null-conditional.
                var paramsHeartBeat = new Dictionary<string, string>();
                paramsHeartBeat.Add("IsEncrypt", "1");
                paramsHeartBeat.Add("HeartBeat", EncryptHelper.EncryptAES(extractHeartBeat.GetJsonByObj(), cfg.appSecret, cfg.appKey));
                var resultHeartBeat = api.ExtractHeartBeatV2(paramsHeartBeat);
                // A failed heartbeat is only logged; the config step below runs only when the
                // heartbeat succeeded.
                if (resultHeartBeat == null || resultHeartBeat.code != 0)
                {
                    WriteLog(cfg, "心跳包同步失败", resultHeartBeat?.message, null);
                }
                //返回有下发的结果时更新客户端对应的抽取配置文件后下一次请求才会使用新的抽单配置进行抽单
                if (resultHeartBeat != null && resultHeartBeat.code == 0 && !(resultHeartBeat.result is bool))
                {
                    // A result that is a bool is skipped. Any other successful result is
                    // round-tripped through JSON to turn it into a shopExtractConfig, which then
                    // overwrites the local extraction config file.
                    var newExtractConfig = resultHeartBeat.result.GetJsonByObj().ParseFormJson<shopExtractConfig>();
                    WinServiceWork.SyncUtils.ExtractRedoHelper.WriteExtractConfig(newExtractConfig, cfg);
                }
            }
            catch (Exception err)
            {
                // Exceptions from building the payload, from the API call or from reading or
                // writing the config file end here, so none of them leave this callback.
                WriteLog(cfg, "心跳包同步异常", err.Message, err);
            }
        }
    }
}
