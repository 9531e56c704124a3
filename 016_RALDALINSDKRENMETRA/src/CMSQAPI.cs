/*
 * Builds signed requests for a remote business API and posts them through the inherited
 * SumbitToServer. The constructor validates the configuration. If the server address is missing or
 * the cached lookup has expired, it fetches the address and request parameters through
 * RENMETRAConfigAPI, and it fetches a signing key when none is set. The public Add and Query
 * methods each fill one request model from ApiInfo and the inherited ManageName, then hand it to a
 * shared submit routine. That routine removes "sign", signs the remaining fields with
 * ApiInfo.SignKey and posts the request. When the result is null or its code is not positive, it
 * switches managename to NewManageName, signs again and submits once more. The obsolete
 * BasicDataAdd, BillAdd and MainQuery repeat this same retry flow for their own result types.
 */
using System.Collections.Generic;


using System.Security.Cryptography.X509Certificates;

using System.Security.Cryptography;

using System.Net.Security;


using System.Linq;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.SDK.RENMETRA.Model;

using RALDALIN.SDK.RENMETRA.ModelResult;

using RALDALIN.SDK.RENMETRA.ModelParam;

using System;



namespace RALDALIN.SDK.RENMETRA

{
    /// <summary>

    /// 财贸双全API接口客户端类

    /// </summary>

    public class CMSQAPI: RENMETRAHttpRequestBase

    {   

        /// <summary>

        /// 创建财贸双全API访问客户端

        /// </summary>

        /// <param name="apiInfo">财贸双全API配置信息</param>

        public CMSQAPI(RENMETRAApiInfo apiInfo)

        {

            // Validation runs before anything reads apiInfo, so a bad configuration fails here
            // rather than deep inside a lookup call.
            if (apiInfo == null)

            {

                throw new CMSQAPIException("财贸双全API配置不能为空");

            }



            // UserId and DBName are both checked up front because _getApiInfo passes them to the
            // remote lookup whenever the address must be refreshed.
            if (string.IsNullOrWhiteSpace(apiInfo.UserId))

            {

                throw new CMSQAPIException("客户账号为空");

            }



            // DBName is also copied into the dbname field of every request model built below, so a
            // blank value is rejected at construction.
            if (string.IsNullOrWhiteSpace(apiInfo.DBName))

            {

                throw new CMSQAPIException("数据库名称为空");

            }

            //初始化客户API通讯的配置

            this.PostType = RENMETRA.Enum.RENMETRAPostType.x_www_form_urlencoded;

            // This call can make remote calls and throw CMSQAPIException, so constructing a client
            // can fail on lookup errors, not only on missing fields.
            this._initApiInfo(apiInfo);

        }



        /// <summary>

        /// 财贸双全API客户端访问的配置

        /// </summary>

        public RENMETRAApiInfo ApiInfo { get; set; }

        

        /// <summary>
        /// Completes the configuration in place on the caller's apiInfo object, so a refreshed
        /// address, parameters and key stay on that object. A later client built from the same
        /// object can then skip the remote lookups until ExpirationTime passes. ApiInfo and APIUrl
        /// are assigned last, after every lookup has succeeded.
        /// </summary>
        private void _initApiInfo(RENMETRAApiInfo apiInfo)

        {

            // structureType is copied before any lookup, so it is set even if a later lookup
            // throws.
            this.structureType = apiInfo.structureType;

            // A refresh happens when the address is blank or the expiry lies in the past. A
            // missing ExpirationTime is given a fallback of one second before now, which compares
            // as earlier than now and so forces a refresh. A stored expiry in the future, with an
            // address present, skips the lookup entirely.
            if (string.IsNullOrWhiteSpace(apiInfo.ApiServerAddress) || apiInfo.ExpirationTime.ToDateTimeIfNull(DateTime.Now.AddSeconds(-1))<DateTime.Now)

            {

                // The lookup result has already been checked by _getApiInfo, so the address and
                // ApiParam copied below are non-blank.
                var gerApiInfo = this._getApiInfo(apiInfo.UserId, apiInfo.DBName);

                apiInfo.ApiServerAddress = gerApiInfo.ApiServerAddress;

                apiInfo.ApiParam = gerApiInfo.ApiParam;

                apiInfo.GraspCloudMobile = gerApiInfo.GraspCloudMobile;

                // The result's GraspCloudServerId feeds ApiInfo.GraspCloudServerID, and every
                // request's serviceid is read from it.
                apiInfo.GraspCloudServerID = gerApiInfo.GraspCloudServerId;

                // The lookup is cached for one day. A refresh at time T stores T plus 24 hours as
                // text in "yyyy-MM-dd HH:mm:ss" form, and the check above parses it back later.
                apiInfo.ExpirationTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");

            }

            // The sign key is handled apart from the expiry check. A key that is already present
            // is reused even when the address is refreshed.
            if (string.IsNullOrWhiteSpace(apiInfo.SignKey))

            {

                apiInfo.SignKey = this._getSignKey();

            }



            // APIUrl receives the resolved server address. It is set only after the refresh above,
            // so it never gets the blank value that triggered a lookup.
            this.ApiInfo = apiInfo;

            this.APIUrl = apiInfo.ApiServerAddress;

        }



        /// <summary>
        /// Turns the lookup response into a typed message and throws a CMSQAPIException at the
        /// first failed check. The checks run in order: a missing response or RetMsg, RetMsg that
        /// does not parse, a blank address, then a blank ApiParam.
        /// </summary>
        private ResultGetApiInfoRetMsg _getApiInfo(string userId, string dbname)

        {

            var apiConfig = new RENMETRAConfigAPI();

            var apiInfo = apiConfig.GetApiInfo(userId, dbname);

            // RetMsg holds a JSON string inside the response, so an empty RetMsg is treated the
            // same as no response at all.
            if (apiInfo == null || string.IsNullOrWhiteSpace(apiInfo.RetMsg))

            {

                throw new CMSQAPIException("获取Api地址失败");

            }

            var message = apiInfo.RetMsg.ParseFormJson<ResultGetApiInfoRetMsg>();

            if (message == null)

            {

                // The raw RetMsg text is put into the exception message so the unparseable payload
                // can be seen in the error.
                throw new CMSQAPIException("获取Api地址失败：返回RetMsg格式不正确。返回RegMsg字符串:" + apiInfo.RetMsg);

            }

            if (string.IsNullOrWhiteSpace(message.ApiServerAddress))

            {

                throw new CMSQAPIException("获取Api地址失败：客户Api地址为空");

            }


            // ApiParam is required because every request model copies it into apiparam.
            if (string.IsNullOrWhiteSpace(message.ApiParam))
            {
                throw new CMSQAPIException("获取Api地址失败：Api传入参数为空");
            }



            return message;

        }



        /// <summary>
        /// Fetches the signing key through the same config API, with the same two-step check: the
        /// outer response, then the parsed RetMsg.
        /// </summary>
        private string _getSignKey()

        {

            var apiConfig = new RENMETRAConfigAPI();

            var signKey = apiConfig.GetSignKey();

            if (signKey == null || string.IsNullOrWhiteSpace(signKey.RetMsg))

            {

                throw new CMSQAPIException("获取SignKey失败");

            }



            var message = signKey.RetMsg.ParseFormJson<ResultGetSignKeyRetMsg>();

            // A parsed message with a blank SignKey is rejected here, so _initApiInfo never stores
            // an empty key.
            if (message == null || string.IsNullOrWhiteSpace(message.SignKey))

            {

                throw new CMSQAPIException("获取SignKey失败：返回RetMsg格式不正确或SignKey为空");

            }



            return message.SignKey;

        }



        /// <summary>

        /// 提交数据到财贸双全的Api服务器

        /// </summary>

        /// <typeparam name="T"></typeparam>

        /// <param name="model">CMSQ标准Api需要提交的实体</param>

        /// <returns></returns>
        protected virtual RENMETRAResutBase<RENMETRAResultResponse> SumbitToCMServer<T>(T model) where T : RENMETRAParamBase

        {
            // The model's fields are turned into a dictionary, and that dictionary is what gets
            // signed. The same dictionary is reused for the retry further down.
            var signobj = model.ToDictionary();
            // The signature must not cover its own field, so any existing sign entry is removed
            // before signing.
            signobj.Remove("sign");
            // The signature is written back onto the model, so the posted model carries both the
            // fields and the signature computed from them.
            model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);

            ///提交数据到服务器，如果服务器管套名称不匹配，则使用新体套名称重新提交

            var result = this.SumbitToServer<RENMETRAResutBase<RENMETRAResultResponse>>(model);
            // A null response and any code of zero or below count as failure and trigger exactly
            // one retry. For example, code 0 or -1 retries, while code 1 returns at once.
            if (result == null || result.code <= 0)
            {
                // Only managename changes for the retry. Every other field stays as it was on the
                // first attempt.
                model.managename = this.NewManageName;

                // The dictionary entry is updated along with the model, so the new signature
                // covers the managename value that is actually sent.
                signobj["managename"] = this.NewManageName;
                model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);
                var result2 = this.SumbitToServer<RENMETRAResutBase<RENMETRAResultResponse>>(model);
                // When the retry yields null the first result is returned, so the caller can
                // receive null if both attempts returned null.
                if (result2 == null) return result;
                // A missing retry result falls back to the first attempt's result. The first attempt's message
                // and response entries are merged in only when the retry also fails and the first
                // attempt returned a non-blank message. For example, messages "B" and "A" become
                // "B;A".
                if (result2.code<= 0 && result!=null && !string.IsNullOrWhiteSpace(result.message))
                {
                    result2.message = result2.message + ";" + result.message;
                    result2.response.AddRange(result.response);
                }
                return result2;
            }
            // Reached only when the first attempt returned a positive code, so no second request
            // is made.
            return result;
        }



        /// <summary>
        /// Follows the same flow as SumbitToCMServer: sign, submit, and on a null result or a code
        /// of zero or below, resign with NewManageName and submit once more. It differs only in its
        /// generic result type, which lets each query choose its row type R.
        /// </summary>
        protected virtual RENMETRAResultQueryBase<R> QueryToCMServer<T, R>(T model) where T : RENMETRAParamBase

        {

            var signobj = model.ToDictionary();

            signobj.Remove("sign");

            model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);



            ///提交数据到服务器，如果服务器管套名称不匹配，则使用新体套名称重新提交

            var result = this.SumbitToServer<RENMETRAResultQueryBase<R>>(model);

            // A query counts as failed under the same rule as a submit: the result is null, or its
            // code is zero or below.
            if (result == null || result.code <= 0)

            {

                model.managename = this.NewManageName;



                // The managename entry in signobj is updated, and the signature is recomputed from
                // it, so the signature matches the resent model.
                signobj["managename"] = this.NewManageName;

                model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);

              var result2=  this.SumbitToServer<RENMETRAResultQueryBase<R>>(model);

                // A missing retry result falls back to the first attempt's result. Messages and responses from the first attempt are
                // merged only when both attempts fail and the first one carried a message.
                if (result2 == null) return result;
                if(result2.code<=0&& result !=null && !string.IsNullOrWhiteSpace(result.message))
                {
                    result2.message = result2.message + ";" + result.message;
                    result2.response.AddRange(result.response);
                }

                return result2;

             }

            // A successful first query is returned without a second request.
            return result;

        }


        /// <summary>
        /// 客户档案新增
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> CustomerAdd(ParamCustomerAdd customer)
        {
            // Basic-data adds use apitype "baseinfo" and actiontype "add". The basetype string
            // selects the kind of record, and the record itself travels as a JSON string in
            // baseinfodata. The customer add also sets rec to "0".
            var model = new ParamBasicDataAdd()
            {
               managename=this.ManageName,
               dbname=this.ApiInfo.DBName,
               actiontype= "add",
               rec="0",
               basetype= "customer",
               baseinfodata=customer.GetJsonByObj(),
               apiparam=this.ApiInfo.ApiParam,
               apitype= "baseinfo",
               mobile=this.ApiInfo.GraspCloudMobile,
               serviceid=this.ApiInfo.GraspCloudServerID,
            };
            // The call uses the shared sign-and-retry path, so a failure with ManageName is
            // retried under NewManageName.
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 供应商档案新增
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> SupplierAdd(ParamSupplierAdd supplier)
        {
            // Supplier records are sent the same way, with basetype "supplier". rec is not set, so
            // it keeps the model's default.
            var model = new ParamBasicDataAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                actiontype = "add",
                basetype = "supplier",
                baseinfodata = supplier.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "baseinfo",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 商品档案新增
        /// </summary>
        /// <param name="ptype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> ProductAdd(ParamProductAdd ptype)
        {
            // Product records use basetype "ptype". The same key names the product query further
            // down.
            var model = new ParamBasicDataAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                actiontype = "add",
                basetype = "ptype",
                baseinfodata = ptype.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "baseinfo",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }


        /// <summary>
        /// 提交基础资料到财贸双全API服务器

        /// </summary>

        /// <param name="model">财贸双全基础资料零结构的请求参数</param>

        /// <returns></returns>
        [Obsolete("请使用统一提交方法SumbitToCMServer")]

        protected virtual ResultBasicDataAdd BasicDataAdd(ParamBasicDataAdd model)

        {

            // Uses the same sign-and-retry flow as SumbitToCMServer, returning the
            // ResultBasicDataAdd type.
            var signobj = model.ToDictionary();

            signobj.Remove("sign");

            model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);



            ///提交数据到服务器，如果服务器管套名称不匹配，则使用新体套名称重新提交

            var result = this.SumbitToServer<ResultBasicDataAdd>(model);

            // A null result or a code of zero or below triggers the single retry under
            // NewManageName.
            if (result == null || result.code <= 0)

            {

                model.managename =this. NewManageName;



                signobj["managename"] = this.NewManageName;

                model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);

                var result2 = this.SumbitToServer<ResultBasicDataAdd>(model);

                // A missing retry result falls back to the first attempt's result. The first attempt's details are merged
                // only when both attempts fail.
                if (result2 == null) return result;
                if(result2.code <= 0 && result != null && !string.IsNullOrWhiteSpace(result.message))
                {
                    result2.message = result2.message + ";" + result.message;
                    result2.response.AddRange(result.response);
                }

                return result2;

            }

            return result;

        }

        /// <summary>
        /// 销售出货单新增
        /// </summary>
        /// <param name="saleOrder"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> SaleOrderAdd(ParamSaleOrderAdd saleOrder, int processtype = 6)
        {
            // Bill adds use apitype "process". The bill type goes in vchtype, as an ExpandBillAdd
            // member cast to int, and the bill body is JSON in billdata. vchcode 0 is sent here,
            // and processtype defaults to 6 unless the caller passes another value.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype= (int)ExpandBillAdd.DlyOrder,
                vchcode = 0,
                billdata = saleOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 销售出库单新增
        /// </summary>
        /// <param name="outOrder"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> OutOrderAdd(ParamOutOrderAdd outOrder,int vchcode,int processtype)
        {
            // Unlike most bill adds, the caller must supply both vchcode and processtype, and
            // interiorapi is set to 1.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype=(int)ExpandBillAdd.DlySale,
                vchcode = vchcode,
                billdata = outOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
                interiorapi = 1
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 销售收款单新增
        /// </summary>
        /// <param name="outOrder"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> SaleReceiptAdd(ParamSaleReceiptAdd outOrder,int processtype = 6,int vchcode=0)
        {
            // vchcode defaults to 0 but may be passed in, and processtype defaults to 6.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype =(int)ExpandBillAdd.DlyGathering,
                vchcode = vchcode,
                billdata = outOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 购货订单新增
        /// </summary>
        /// <param name="outOrder"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> BuyAdd(ParamBuyAdd outOrder, int processtype = 6)
        {
            // A purchase bill built like a sales order, with vchtype DlyBuy and vchcode fixed at
            // 0.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype=(int)ExpandBillAdd.DlyBuy,
                vchcode = 0,
                billdata = outOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }


        /// <summary>
        /// 质检单说明：dataside:这里传0
        /// </summary>
        /// <param name="outOrder"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> EvaluateAdd(ParamBuyAdd outOrder, int processtype = 6)
        {
            // Reuses ParamBuyAdd for the bill body but sends the literal vchtype 161 rather than
            // an ExpandBillAdd member.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = 161,
                vchcode = 0,
                billdata = outOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 销售退货订单新增
        /// </summary>
        /// <param name="returnOrder"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> ReturnOrderAdd(ParamSaleOrderReturn returnOrder, int processtype = 6)
        {
            // Sales returns use vchtype DlyReturn. The other fields follow the shared bill
            // pattern.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyReturn,
                vchcode = 0,
                billdata = returnOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 购货退货订单新增
        /// </summary>
        /// <param name="returnOrder"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> BuyReturnOrderAdd(ParamBuyOrderReturn returnOrder, int processtype = 6)
        {
            // Purchase returns use vchtype DlyReturnBuy and their own parameter type.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyReturnBuy,
                vchcode = 0,
                billdata = returnOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 其他入库订单新增
        /// </summary>
        /// <param name="inOrder"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> OtherInOrderAdd(ParamOtherInOrder inOrder, int processtype = 6)
        {
            // Other inbound bills use vchtype DlyQT.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyQT,
                vchcode = 0,
                billdata = inOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 其他出库订单新增
        /// </summary>
        /// <param name="outOrder"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> OtherOutOrderAdd(ParamOtherOutOrder outOrder, int processtype = 6)
        {
            // Other outbound bills use vchtype DlyQTOut.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyQTOut,
                vchcode = 0,
                billdata = outOrder.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 调拨单添加
        /// </summary>
        /// <param name="orderAdd"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> BuyTransferOrderAdd(ParamTransferOrderAdd orderAdd, int processtype = 6)
        {
            // Transfer bills use vchtype DlyAlloca.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyAlloca,
                vchcode = 0,
                billdata = orderAdd.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 拆并单添加
        /// </summary>
        /// <param name="orderAdd"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> DisAndAssOrderAdd(ParamTransferOrderAdd orderAdd, int processtype = 6)
        {
            // Takes the same ParamTransferOrderAdd as the transfer add, but sends vchtype
            // DlyCombine.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyCombine,
                vchcode = 0,
                billdata = orderAdd.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }


        /// <summary>
        /// 库存发货单添加
        /// </summary>
        /// <param name="stockDelivery"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> StockDeliveryAdd(ParamStockDeliveryAdd stockDelivery, int processtype = 6)
        {
            // Stock delivery bills use vchtype DlyHold.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyHold,
                vchcode = 0,
                billdata = stockDelivery.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 报损单添加
        /// </summary>
        /// <param name="reportAdd"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> LossReportAdd(ParamLossOrOverflowReportAdd reportAdd, int processtype = 6)
        {
            // Loss and overflow reports share ParamLossOrOverflowReportAdd and are told apart only
            // by vchtype. Loss reports use DlyReported.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyReported,
                vchcode = 0,
                billdata = reportAdd.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }


        /// <summary>
        /// 报溢单添加
        /// </summary>
        /// <param name="reportAdd"></param>
        /// <param name="processtype"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> ReportOverflowAdd(ParamLossOrOverflowReportAdd reportAdd, int processtype = 6)
        {
            // Overflow reports use vchtype DlyOverflow with the same parameter type as the loss
            // report.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = (int)ExpandBillAdd.DlyOverflow,
                vchcode = 0,
                billdata = reportAdd.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 推送单据
        /// </summary>
        /// <param name="vchtype"></param>
        /// <param name="processtype"></param>
        /// <param name="billdata"></param>
        /// <returns></returns>
        public RENMETRAResutBase<RENMETRAResultResponse> PushBIll(int vchtype, int processtype, string billdata)
        {
            // A generic bill push. The caller supplies vchtype, processtype and billdata already
            // serialized, so no object is converted here. Like OutOrderAdd, it sets interiorapi to
            // 1.
            var model = new ParamBillAdd()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                processtype = processtype,
                vchtype = vchtype,
                vchcode = 0,
                billdata = billdata,
                apiparam = this.ApiInfo.ApiParam,
                apitype = "process",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
                interiorapi = 1,
            };
            return SumbitToCMServer(model);
        }

        /// <summary>
        /// 提交单据到财贸双全API服务器

        /// </summary>

        /// <param name="model">财贸双全单据零结构的请求参数</param>

        /// <returns></returns>
        [Obsolete("请使用统一提交方法SumbitToCMServer")]
        protected virtual ResultBillAdd BillAdd(ParamBillAdd model)

        {

            // Uses the same sign-and-retry flow as SumbitToCMServer, typed as ResultBillAdd.
            var signobj = model.ToDictionary();

            signobj.Remove("sign");

            model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);



            ///提交数据到服务器，如果服务器管套名称不匹配，则使用新体套名称重新提交

            var result = this.SumbitToServer<ResultBillAdd>(model);

            // A null result or a code of zero or below triggers the single retry under
            // NewManageName.
            if (result == null || result.code <= 0)

            {

                model.managename = this.NewManageName;

                signobj["managename"] = this.NewManageName;

                model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);



                var result2 = this.SumbitToServer<ResultBillAdd>(model);
                // If the retry returns null, the first result is returned, which may itself be
                // null.
                if (result2 == null) return result;
                if (result2.code <= 0 && result != null && !string.IsNullOrWhiteSpace(result.message))
                {
                    result2.message = result2.message + ";" + result.message;

                    result2.response.AddRange(result.response);
                }

                return result2;

            }



            return result;

        }

        /// <summary>
        /// 查询客户档案
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRACustomer> CustomerQuery(ParamBasicDataQuery query)
        {
           // Queries use apitype "query". paramkey names the dataset, and the query filter goes as
           // a JSON string in paramjson.
           var model= new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "customer",
                paramjson =query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
           // The request goes through the obsolete MainQuery, which applies the same retry rule as
           // QueryToCMServer.
           return this.MainQuery<RENMETRACustomer>(model);
       }

        /// <summary>
        /// 查询商品档案
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRAProduct> ProductQuery(ParamBasicDataQuery query)
        {
           // Product queries use paramkey "ptype", the same key used as basetype when products are
           // added.
           var model = new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "ptype",
                paramjson = query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
           return this.MainQuery<RENMETRAProduct>(model);
       }

        /// <summary>
        /// 销售出库单查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRAOutOrder> OutOrderQuery(ParamBillQuery query)
        {
            // VchType is written onto the caller's query object before it is serialized, so any
            // value the caller set is replaced, and the object keeps DlySale afterwards.
            query.VchType =(int)ExpandBillAdd.DlySale;
            var model = new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "DlySaleData",
                paramjson = query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return this.MainQuery<RENMETRAOutOrder>(model);
        }

        /// <summary>
        /// 销售出货单查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRASaleOrder> SaleOrderQuery(ParamBillQuery query)
        {
            // The caller's VchType is again replaced, here with DlyOrder. The paramkey
            // "DlyOrderData" must match that bill type.
            query.VchType = (int)ExpandBillAdd.DlyOrder;
            var model = new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "DlyOrderData",
                paramjson = query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return this.MainQuery<RENMETRASaleOrder>(model);
        }

        /// <summary>
        /// 销售收款单查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRASaleReceipt> SaleReceiptQuery(ParamBillQuery query)
        {
            // VchType is forced to DlyGathering, paired with paramkey "DlyGatheringData".
            query.VchType = (int)ExpandBillAdd.DlyGathering;
            var model = new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "DlyGatheringData",
                paramjson = query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            return this.MainQuery<RENMETRASaleReceipt>(model);
        }

        /// <summary>
        /// 购货订单查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public RENMETRAResultQueryBase<RENMETRABuy> BuyQuery(ParamBillQuery query)
        {
            // VchType is forced to DlyBuy, paired with paramkey "DlyBuyData".
            query.VchType = (int)ExpandBillAdd.DlyBuy;
            var model = new ParamMainQuery()
            {
                managename = this.ManageName,
                dbname = this.ApiInfo.DBName,
                paramkey = "DlyBuyData",
                paramjson = query.GetJsonByObj(),
                apiparam = this.ApiInfo.ApiParam,
                apitype = "query",
                mobile = this.ApiInfo.GraspCloudMobile,
                serviceid = this.ApiInfo.GraspCloudServerID,
            };
            // This query calls QueryToCMServer directly, not MainQuery. Both send and retry the
            // same way.
            return this.QueryToCMServer<ParamMainQuery,RENMETRABuy>(model);
        }

        /// <summary>
        /// Works as a non-generic-parameter copy of QueryToCMServer: it signs the query, submits
        /// it, and retries once under NewManageName on a null result or a code of zero or below.
        /// </summary>
        [Obsolete("请使用统一查询方法QueryToCMServer")]
        /// <summary>
        /// 查询基础资料或单据到财贸双全API服务器

        /// </summary>

        /// <param name="model">财贸双全基础资料零或单据查询的请求参数</param>

        /// <returns></returns>

        protected virtual RENMETRAResultQueryBase<T> MainQuery<T>(ParamMainQuery model)

        {

            var signobj = model.ToDictionary();

            signobj.Remove("sign");

            model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);



            ///提交数据到服务器，如果服务器管套名称不匹配，则使用新体套名称重新提交

            var result = this.SumbitToServer<RENMETRAResultQueryBase<T>>(model);

            // A null result or a code of zero or below counts as failure and leads to the single
            // retry.
            if (result == null || result.code <= 0)

            {

                model.managename = this.NewManageName;



                signobj["managename"] = this.NewManageName;

                model.sign = SignHelper.GetSignature(signobj, this.ApiInfo.SignKey);

                var result2 = this.SumbitToServer<RENMETRAResultQueryBase<T>>(model);
                // If the retry returns null, the first result is returned, so null reaches the
                // caller only when both attempts returned null.
                if (result2 == null) return result;
                // A missing retry result falls back to the first attempt's result. The first attempt's message and responses are
                // appended only when both attempts fail.
                if (result2.code <= 0 && result != null && !string.IsNullOrWhiteSpace(result.message))
                {
                    result2.message = result2.message + ";" + result.message;
                    result2.response.AddRange(result.response);
                }
                return result2;

            }

            // A first result with a positive code is returned unchanged.
            return result;

        }

    }

}
