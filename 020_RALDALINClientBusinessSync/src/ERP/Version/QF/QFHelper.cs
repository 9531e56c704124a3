/*
 * Static helpers for the QF integration: they translate between QF order-type codes and
 * EnumUpOrderType values (code, description and reverse lookup), decide a shop's download mode
 * from its stored config, and build the import-failure message for a result code. All lookups
 * share the one static dictionary, so adding a code there changes the output of UpOrderCode,
 * UpOrderName and GetErpVchType together.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF
{
    public class QFHelper
    {
        /// <summary>
        /// Keys are QF order-type codes as strings; codes 17 and 21 both map to the same value, so
        /// the reverse lookup is not one-to-one.
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>
        {
            { "301", EnumUpOrderType.销售报价单 },
            { "34", EnumUpOrderType.销售订单 },
            { "6", EnumUpOrderType.销售出库单 },
            { "300", EnumUpOrderType.销售报价变更单 },
            { "11", EnumUpOrderType.销售变更单 },
            { "45", EnumUpOrderType.销售订单变更单 },
            { "17", EnumUpOrderType.出库换货变更单 },
            { "21", EnumUpOrderType.出库换货变更单 },
            { "91", EnumUpOrderType.现款零售出库 },
            { "92", EnumUpOrderType.调拨出库单 },
            { "14", EnumUpOrderType.换货出库单 },
            { "9", EnumUpOrderType.其他出库 },
            { "16", EnumUpOrderType.出入库变更单 },
            { "402", EnumUpOrderType.出库临时单 }
        };

        /// <summary>
        /// 判断客户端是标记模式还是关联模式
        /// </summary>
        /// <returns></returns>
        public static bool IsReaderShop(IDataBase db, int shopId)
        {
            // Reads the config fresh on each call; nothing is cached between calls.
            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig _cfgObj;
            _cfgObj = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            bool source;
            // 标记模式 and both 自适应 modes give true, while 关联模式 and any other value give false.
            switch (_cfgObj.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.标记模式:
                    source = true;
                    break;
                case DownLoadOrderTypeEnum.关联模式:
                    source = false;
                    break;
                case DownLoadOrderTypeEnum.自适应模式:
                    source = true;
                    break;
                case DownLoadOrderTypeEnum.自适应模式2:
                    source = true;
                    break;
                default:
                    source = false;
                    break;
            }
            return source;
        }

        public static string UpOrderCode(string orderCode)
        {
            // ContainsKey throws ArgumentNullException for a null code, as Dictionary does for
            // null keys.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                // A known code becomes the enum's integer value as text; an unknown code passes
                // through unchanged, so callers cannot tell a mapped code from an unmapped one by
                // its form.
                return ((int)(_EnumUpOderType[orderCode])).ToString();
            }
            else
            {
                return orderCode;
            }
        }

        public static string UpOrderName(string orderCode)
        {
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                // Known codes return the enum member's description text; unknown codes are
                // returned as given.
                return Infrastructure.EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            else
            {
                return orderCode;
            }
        }

        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
                // When several codes map to the given type, as with codes 17 and 21, the first one is returned.
                if (_EnumUpOderType.ContainsValue(enumUp))
                {
                    // Returns an empty string when no code maps to the value.
                    return _EnumUpOderType.First(x => x.Value == enumUp).Key;
                }
                else { return ""; }
        }

        public static string GetAddOrderIndexErrorMeg(int code)
        {
            string strLog = "订单导入失败";
            // Only -10 gets the credit-limit explanation; every other code yields the base message
            // alone.
            if (code == -10)
            {
                strLog = strLog + "，订单金额已大于信用额度，请检查该用户的信用额度！";
            }
            return strLog;
        }
    }
}
