/*
 * Resolves the ERP account type for a bill's payment method and writes it into erpcfg.AtypeId,
 * using the shop's atype lookup from SyncFactory. The main overload tries the payment ID first and
 * falls back to the payment name. If neither lookup returns a model, AtypeId is left as it was.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
	public class A8ABillHelper
	{
		/// <summary>
		/// 账号类型设置
		/// </summary>
		/// <param name="erpcfg"></param>
		/// <param name="payName"></param>
		public static void InitAtypeId(IDataBase db, RaldalinConfig cfg,RaldalinConfigErp erpcfg, string payMannerID,string payName)
		{
			//特殊处理账户类型
			var atype = SyncFactory.GetAtype(cfg.shopID.ToString());
			AtypeModel atypeModel = null;
			if (!string.IsNullOrWhiteSpace(payMannerID))
			{
				atypeModel = atype.GetAtypeByEcshopPayId(db,cfg.shopID, payMannerID);
			}
			// The name lookup also runs when the ID matched a model whose aTypeId is empty. If
			// payName is blank, that model is still assigned below.
			if (atypeModel == null || string.IsNullOrEmpty(atypeModel.aTypeId))
			{
				if (!string.IsNullOrWhiteSpace(payName))
				{
					atypeModel = atype.GetAtypeByEcshopPayName(db, cfg.shopID, payName);
				}
			}
			//找不到则默认未设置
			if (atypeModel != null)
			{
				erpcfg.AtypeId = atypeModel.aTypeId;
			}
		}

		public static void InitAtypeId(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string ecshopPayId)
		{
			// Passing an empty name turns off the name fallback, so only the payment ID is
			// matched.
			InitAtypeId(db, cfg, erpcfg, ecshopPayId, "");
		}

		/// <summary>
		/// 账号类型设置
		/// </summary>
		/// <param name="erpcfg"></param>
		/// <param name="ecshopPayName"></param>
		public static void InitAtypeIdByEcName(IDataBase db, RaldalinConfig cfg,RaldalinConfigErp erpcfg, string ecshopPayName)
		{
			//特殊处理账户类型
			var atypeModel = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeByEcshopPayName(db, cfg.shopID, ecshopPayName);
			//找不到则默认未设置
			if (atypeModel == null)
			{
				return ;
			}
			erpcfg.AtypeId = atypeModel.aTypeId;
		}
	}
}
