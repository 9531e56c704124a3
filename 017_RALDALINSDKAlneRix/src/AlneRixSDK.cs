/*
 * Wraps the remote order interface. The constructor requires a non-blank URL, user name and token.
 * AddOrder validates its input, stamps the stored credentials onto it and posts it to the addOrder
 * endpoint, returning the parsed reply.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.AlneRix.Param;
using RALDALIN.SDK.AlneRix.Model;
using System;

namespace RALDALIN.SDK.AlneRix
{
    /// <summary>
    /// 好帮你SDK
    /// </summary>
    public class AlneRixSDK:AlneRixHttpRequestBase
    {
        public AlneRixSDK(String apiUrl, String userName, String token)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new ArgumentNullException("apiUrl");
            }
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException("userName");
            }
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentNullException("token");
            }
            this.APIUrl = apiUrl;
            this.UserName = userName;
            this.Token = token;

        }

        public ResultAddOrder AddOrder(ParamAddOrder model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // Only nulls are rejected here, so an empty goods list is still posted.
            if (model.bill==null)
            {
                throw new ArgumentNullException("bill");
            }
            if (model.goodsjson==null)
            {
                throw new ArgumentNullException("goodsjson");
            }
            // Any credentials the caller set are overwritten, so every order is sent under this
            // instance's user and token.
            model.username = this.UserName;
            model.token = this.Token;
            return this.SumbitToServer<ResultAddOrder>("sales/interface/addOrder.do", model);
        }
    }
}
