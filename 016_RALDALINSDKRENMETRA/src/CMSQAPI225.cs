/*
 * Overrides the submit, query and main-page query paths so that each request carries NewManageName
 * and is signed with ApiInfo.SignKey before SumbitToServer sends it. Each method turns the model
 * into a key/value dictionary, drops the sign entry, puts in the new manage name and signs that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using RALDALIN.SDK.RENMETRA.Model;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.SDK.RENMETRA
{
    public class CMSQAPI225 : CMSQAPI
    {

        public CMSQAPI225(RENMETRAApiInfo apiInfo) : base(apiInfo)
        {

        }

        /// <summary>
        /// 提交请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override RENMETRAResutBase<RENMETRAResultResponse> SumbitToCMServer<T>(T model)
        {
            var signDic = model.ToDictionary();
            // The sign entry is removed so the signature is not computed over its own earlier
            // value.
            signDic.Remove("sign");
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);

            model.managename = NewManageName;
            // The dictionary was taken before managename changed, so it is updated here too;
            // otherwise the signature would cover the old name while the model sends the new one.
            signDic["managename"] = NewManageName;
            // This is the signature that gets sent, so it must come after both the model and the
            // dictionary hold NewManageName.
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);


            return SumbitToServer<RENMETRAResutBase<RENMETRAResultResponse>>(model);
        }

        /// <summary>
        /// 提交查询请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override RENMETRAResultQueryBase<R> QueryToCMServer<T, R>(T model)
        {
            var signDic = model.ToDictionary();
            signDic.Remove("sign");
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);

            // Same order as in SumbitToCMServer: first set the name on the model and the
            // dictionary, then sign again.
            model.managename = NewManageName;
            signDic["managename"] = NewManageName;
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);

            return SumbitToServer<RENMETRAResultQueryBase<R>>(model);
        }

        /// <summary>
        ///  提交主页参数请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        [Obsolete]
        protected override RENMETRAResultQueryBase<T> MainQuery<T>(ParamMainQuery model)
        {
            var signDic = model.ToDictionary();
            signDic.Remove("sign");
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);

            // The same signing sequence, applied to a ParamMainQuery.
            model.managename = NewManageName;
            signDic["managename"] = NewManageName;
            model.sign = SignHelper.GetSignature(signDic, ApiInfo.SignKey);

            return SumbitToServer<RENMETRAResultQueryBase<T>>(model);
        }
    }
}
