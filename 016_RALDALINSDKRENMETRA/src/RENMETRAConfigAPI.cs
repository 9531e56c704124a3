/*
 * Builds two signed configuration requests, one for a signing string and one for a customer's API
 * address, and sends them through the base class to the gateway URL set in the constructor. Each
 * method stamps the request with the current time and an 11-digit random string. It then signs a
 * dictionary of selected fields with SercretKey through SignHelper.GetSignature and deserializes
 * the reply into ResutConfigBase. With the inherited RawJson post type, the parameter object goes
 * out as a JSON POST body.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.RENMETRA.Enum;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA
{
    public class RENMETRAConfigAPI : RENMETRAHttpRequestBase
    {
        public RENMETRAConfigAPI()
		{
            APIUrl = "http://api.cmgrasp.com/CMGraspApi/GateWay";
		}

        /// <summary>
        /// 获取签名字符串接口
        /// </summary>
        /// <returns></returns>
        public ResutConfigBase GetSignKey()
        {
            // One timestamp is captured so that the InvalidTime sent (yyyy-MM-dd HH:mm:ss) and the
            // InvalidTime signed (yyyyMMddHHmmss) describe the same instant. Only the signed copy
            // uses the compact format.
            var dtNow = DateTime.Now;
            var _param = new ParamGetSignKey
            {
                MethodName = "graspcm.cmapi.getsignstr",
                AppKey = AppKey,
                InvalidTime = dtNow.ToString("yyyy-MM-dd HH:mm:ss"),
                RandamStr = SignHelper.Get11bitRandomNumber()
            };
            var dic = new Dictionary<string, string>();
            dic.Add("AppKey", _param.AppKey);
            dic.Add("InvalidTime", dtNow.ToString("yyyyMMddHHmmss"));
            dic.Add("RandamStr", _param.RandamStr);
            _param.SignStr = SignHelper.GetSignature(dic, SercretKey);
            var thenBack = SumbitToServer<ResutConfigBase>(_param);
            return thenBack;
        }

        /// <summary>
        /// 获取API信息
        /// </summary>
        /// <param name="userId">人员ID</param>
        /// <param name="dbname">账套名</param>
        /// <returns></returns>
        public ResutConfigBase GetApiInfo(string userId,string dbname)
        {
            var dtNow = DateTime.Now;
            var _param = new ParamGetApiInfo
            {
                MethodName = "graspcm.cmapi.getcustomerapiurl",
                AppKey = AppKey,
                UserId = userId,
                InvalidTime = dtNow.ToString("yyyy-MM-dd HH:mm:ss"),
                RandamStr = SignHelper.Get11bitRandomNumber(),
                DbName = dbname
            };
            // Only AppKey, UserId, InvalidTime and RandamStr go into the signature. DbName is sent
            // with the request but is not part of what is signed.
            var dic = new Dictionary<string, string>();
            dic.Add("AppKey", _param.AppKey);
            dic.Add("UserId", _param.UserId);
            dic.Add("InvalidTime", dtNow.ToString("yyyyMMddHHmmss"));
            dic.Add("RandamStr", _param.RandamStr);
            _param.SignStr = SignHelper.GetSignature(dic, SercretKey);
            var thenBack = SumbitToServer<ResutConfigBase>(_param);
            return thenBack;
        }

    }
}
