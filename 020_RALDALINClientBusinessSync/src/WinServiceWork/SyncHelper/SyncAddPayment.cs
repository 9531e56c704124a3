/*
 * Pulls audited payment records for one shop from the RaldalinServiceAPI in a time window and
 * imports them through the shop's payment importer. TimeCallBack holds locker and a per-shop
 * running flag in SyncTag for the whole run. It builds the window with getBatch, fetches every
 * page with gePayments, writes a batch row with addBatch and passes the records to insertIntoDb,
 * which stores the import counts back on that row. Each window starts one second after the last
 * batch's end, so the batch rows chain the windows together.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
	public class SyncAddPayment : BaseServiceWork
	{
		public SyncAddPayment(object _data) : base(_data)
		{
		}

		public override void TimeCallBack(object obj)
		{
			// The whole run holds locker; with no finally block, the flag is cleared by hand on
			// each return path and in the catch.
			lock (locker)
			{
				// 新的线程到达, 先看 kkkc 有没有启动任务
				var config = (RaldalinConfig)obj;
				if (SyncTag.getSyncPaymentBillState(config.shopID))
				{
					return ;
				}
				try
				{
					// 启动 kkkc 任务
					SyncTag.setSyncPaymentBillState(true, config.shopID);

                    // Payments sync only when the shop's ExtInfo has a SyncPaymentBill entry with
                    // a non-empty value.
                    var ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SyncPaymentBill.ToString() && !string.IsNullOrEmpty(x.KeyValue));
                    if (ext != null)
			{
						var batchModel = getBatch(config);

						var models = gePayments(batchModel, config);
                        var cnt = models != null ? models.pays.Count : 0;
                        batchModel.DataCount = cnt; // update count
				        // A failed fetch writes no batch row, so the next run covers this window again.
				        if (null == models)
				        {
				            SyncTag.setSyncPaymentBillState(false, config.shopID);
				            return ;
				        }
				        batchModel = addBatch(config, batchModel);
                        // An ID below 1 means the batch row was not written, so the import is
                        // skipped.
                        if (null == models || batchModel.ID < 1)
                        {
                            SyncTag.setSyncPaymentBillState(false, config.shopID);
                            return ;
                        }
				        // Passing null for the importer lets insertIntoDb pick the shop's one from
				        // SyncFactory.
				        insertIntoDb(null, models.pays, config, batchModel.ID);
			        }

					// 开启任务完成
					SyncTag.setSyncPaymentBillState(false, config.shopID);
					return;
				}
				catch (Exception ex)
				{
					// 任务如果异常中断了, 也要能恢复信号
					SyncTag.setSyncPaymentBillState(false, config.shopID);
					ILog log = global::RALDALIN.Client.Infrastructure.LogHelper.GetLogger();
					log.Caption = "Winform服务之SyncAddPayment出错";
					log.Content.AppendNewLine(ex.Message);
					log.WriteLog(LogType.Error);
				}
			}
		}

		//获取上次同步流水的截至时间作为此次的开始时间
		public RaldalinPaymentJobbatch getBatch(RaldalinConfig cfg)
		{
			DateTime nowTime = DateTime.Now;
			IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
			RaldalinPaymentJobbatchDal ddal = new RaldalinPaymentJobbatchDal();
			var model = ddal.GetLastJob(db,cfg.shopID);
			if (null == model)
			{
				model = new RaldalinPaymentJobbatch();
				// With no earlier job the window starts at 1970-01-01, so the first run asks for
				// every audited payment up to the window end.
				model.BeginTime = DateTime.Parse("1970-01-01 00:00:00");
				model.EndTime = nowTime.AddSeconds(-5);
			}
			else
			{
				// A last end of 10:00:00 and a now of 10:05:00 give a window from 10:00:01 to
				// 10:04:55; the end always stays five seconds behind now.
				model.BeginTime = model.EndTime.AddSeconds(1);
				model.EndTime = nowTime.AddSeconds(-5);
			}
			return model;
		}

		public RaldalinPaymentJobbatch addBatch(RaldalinConfig cfg, RaldalinPaymentJobbatch model)
		{
			var db = DataBaseHelper.GetDB(cfg.shopID + "");
			var ddal = new RaldalinPaymentJobbatchDal();
			// The id that Add returns becomes model.ID, which TimeCallBack checks before
			// importing.
			var batchId = ddal.Add(db, cfg.shopID,model.BeginTime,model.EndTime, model.DataCount);
			model.ID = batchId;
			return model;
		}

        private PaymentListResult gePayments(RaldalinPaymentJobbatch batchModel, RaldalinConfig cfg)
		{
			// ok  contain all list
			var result = new PaymentListResult();
			result.pays = new List<PaymentsListItemResult>(); // must empty
			var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken,cfg.shopID);
			var dict = new Dictionary<string,string>();
			// Only records in the audit status are requested.
			dict["status"] = "audit"; // only sync audit状态的流水
			// add time
			dict["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
			dict["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");

            // 1 同步第一页
			dict["page"] = "1";
			// Pages hold 50 records; a failed request or non-zero code on any page aborts the
			// whole fetch.
			dict["pageSize"] = "50";
            CoreAPIResult<PaymentListResult> models = api.PaymentGetList(dict);
            if (models.code != 0)
            {
                return null;
            }

			if (null != models && models.code == 0 && models.result.pays != null)
			{
				result.pays.AddRange(models.result.pays);
			}
			result.total = models.result.total;
			var pageCount = models.result.pageCount;
            // With pageCount 1 the first page is the whole answer; a pageCount of 0 also skips the
            // loop below, which starts at 2.
            if (pageCount == 1)
            {
                return result; // 总页数就一页
            }
            // 2 通过总页数, 开始查询后续的页数
            for (var i = 2; i <= pageCount; i++)
			{
				dict["page"] = i.ToString(); // 切换到第n页
				// Each later page uses a new API client and appends to the same list; pageCount 3
				// fetches pages 2 and 3 here.
				models = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).PaymentGetList(dict);
				if (null == models || models.code != 0)
				{
					return null;
				}
				if (null != models && models.code == 0 && models.result.pays != null)
				{
					result.pays.AddRange(models.result.pays);
				}
			}
			return result;
		}

        //插入数据
        public ImportOrderResult insertIntoDb(IPayment dal,List<PaymentsListItemResult> Payments, RaldalinConfig cfg,int JobbatchId)
        {
            // Callers may pass their own importer; null selects the shop's one from SyncFactory.
            if (dal == null)
            {
                dal = SyncFactory.GetPayment(cfg.shopID.ToString());
            }
            var result = dal.ImportPayment(cfg, JobbatchId, Payments);
            if (null != result)
            {
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
                var payBatchDal = new RaldalinPaymentJobbatchDal();
                // The success, fail and exist counts are written to the batch row only when the
                // import returned a result.
                payBatchDal.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
            }
            return result;
        }
	}
}
