/*
 * Handles each message the UDP client raises. Types starting with "sys." go to SysHandler. Other
 * messages need content and a target shop, whose database and config are loaded before the order
 * or pay handler runs. Those handlers sync the order or bill locally and, for some outcomes, reply
 * by rewriting the same message object and sending it back through the client that raised it.
 */
using RALDALIN.Message;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Socket;
using RALDALIN.Socket.Message;
using RALDALIN.Client.Receiver.Sys;

namespace RALDALIN.Client.Receiver
{
    public class msRecive
    {
        /// <summary>
        /// Both keys are mixed into the hash that confirm builds.
        /// </summary>
        public const string clientSocketKey = "YOUR_CLIENT_SOCKET_KEY";
        public const string clientSocketAppKey = "YOUR_CLIENT_SOCKET_APP_KEY";

        public void OnMessageHandler(RALDALIN.Socket.Message.Message msg, object sender)
        {
            // Any exception, including a failed cast of sender or a database error, ends in the
            // catch below and is only logged.
            try
            {
                if (!string.IsNullOrEmpty(msg.tp) && msg.tp.ToLower().StartsWith("sys."))
                {
                    writeLog("系统接收消息:" + msg.tp + " " + msg.ctx);
                    var sys = new SysHandler();
                    sys.OnMessageHandler(msg, sender);
                    return;
                }

                // msg.t names the shop and selects its database; a message missing it or its
                // content is dropped without a log entry.
                if (string.IsNullOrEmpty(msg.ctx) || string.IsNullOrEmpty(msg.t)) return;

                var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(msg.t);
                if (!db.CheckConnection()) return;

                var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, msg.t);
                // sender must be the UdpClient that raised the event, and replies go back through
                // it.
                var raldalinSocket = (UdpClient)sender;

                switch (msg.tp.ToLower())
                {
                    case "order":
                        orderHander(db, raldalinConfig, raldalinSocket, msg);
                        break;
                    case "pay":
                        payHander(db, raldalinConfig, raldalinSocket, msg);
                        break;
                    case "deletesku":
                        break;
                    default:
                        writeLog("接收消息:" + msg.tp + " " + msg.ctx);
                        break;
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message);
            }
        }

        public void orderHander(RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RALDALIN.Client.Model.RaldalinConfig raldalinConfig, UdpClient raldalinSocket, RALDALIN.Socket.Message.Message msgData)
        {
            // Orders are ignored unless the shop's config enables order sync.
            if (!raldalinConfig.isSyncOrder)
                return;

            var handlerState = SyncOrderDownLoadByNoHelper.orderHander(db, raldalinConfig, msgData.ctx);
            if (handlerState == SyncOrderDownLoadByNoState.orderNotExists)
            {
                // The reply reuses the incoming message: from becomes the shop, target becomes
                // "0", type becomes Clear, and the content is kept. For example, t "12" with ctx
                // "A1" becomes f "12", t "0", ctx "A1".
                msgData.f = msgData.t;
                msgData.t = "0";
                msgData.tp = MessageType.Clear.ToString();
                msgData.ctx = msgData.ctx;
                confirm(raldalinSocket, msgData);
            }

            if (handlerState == SyncOrderDownLoadByNoState.orderDelete)
            {
                writeLog(string.Format("店铺{0}删除订单:{1}", raldalinConfig.shopID, msgData.ctx));
            }
        }

        public void deleteSKu(RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RALDALIN.Client.Model.RaldalinConfig raldalinConfig, UdpClient raldalinSocket, RaldalinMessage msgData)
        {
            //网关发送商品变更信息 ,客户端收到消息后关联关系的商品信息设置为已经删除
            //根据stui_id 和 店铺id 来处理
            RaldalinDal dal = new RaldalinDal();
            // msgContent is a comma-separated id list, and each id closes that shop's product
            // relations; the addressing is then swapped as in the replies, but nothing is sent
            // here.
            var ids = msgData.msgContent.Split(',');
            foreach (var id in ids)
            {
                dal.CloseProductRelationsBySkuId(db, id, msgData.shopId);
            }
            msgData.fromId = msgData.shopId;
            msgData.shopId = "0";
        }

        public void confirm(UdpClient raldalinSocket, RALDALIN.Socket.Message.Message msg)
        {
            // The hash input is from, content, app key and key, joined in that order; the message
            // is sent as it arrived.
            string msg_md5 = string.Format("{0}{1}{2}{3}", msg.f, msg.ctx, clientSocketAppKey, clientSocketKey);
            msg_md5 = GetMD5(msg_md5);
            //发送消息
            raldalinSocket.sendMsg(msg);
        }

        public string GetMD5(string encryptString)
        {
            // Hashes the UTF-8 bytes and returns BitConverter's hex with the dashes removed, which
            // is 32 uppercase hex characters.
            byte[] result = Encoding.GetEncoding("UTF-8").GetBytes(encryptString);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string encryptResult = BitConverter.ToString(md5.ComputeHash(result)).Replace("-", "");
            encryptResult.ToLower();
            return encryptResult;
        }

        public void payHander(RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RALDALIN.Client.Model.RaldalinConfig raldalinConfig, UdpClient raldalinSocket, RALDALIN.Socket.Message.Message msgData)
        {
            // Pay messages are handled only when the config has an ExtInfo entry keyed by
            // ABillIdentification with a non-empty value; a null ExtInfo also returns.
            if (raldalinConfig.ExtInfo?.Find(x => x.KeyWord == Model.EnumIdentification.ABillIdentification.ToString() && !String.IsNullOrEmpty(x.KeyValue)) == null)
                return;
            var payResult = new SyncABill(raldalinConfig).getPayByNo(raldalinConfig, msgData.ctx, "1");
            if (payResult == null) return;
            // Only payStatus "1" writes the bill and acknowledges; other statuses leave the
            // message unanswered.
            if (payResult.payStatus == "1")
            {
                //写入账单
                List<Model.APIResult.PayListItemResult> dataList = new List<Model.APIResult.PayListItemResult>();
                dataList.Add(payResult);
                new SyncABill(raldalinConfig).insertIntoDb(dataList, raldalinConfig, 0);

                //ack
                msgData.f = msgData.t;
                msgData.t = "0";
                msgData.tp = MessageType.Finish.ToString();
                msgData.ctx = payResult.payNo;
                confirm(raldalinSocket, msgData);
            }
        }

        // 写日志
        private void writeLog(string info)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "推送服务";
            log.Content.AppendNewLine(info);
            log.WriteLog(LogType.Default);
        }
    }
}
