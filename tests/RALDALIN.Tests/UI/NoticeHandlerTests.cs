using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using RALDALIN.SDK.HH;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The ERP push endpoints (notice/hh, ixsavan, cm) keep each pushed change in their local notice
    /// store for the sync to consume, and answer "success".
    /// </summary>
    public class NoticeHandlerTests
    {
        private const string Item = "[{\"operatortype\":\"1\",\"addtime\":\"2024-05-01 10:00:00\",\"cmode\":\"P\",\"typeid\":\"P9\"}]";

        /// <summary>The hh push is AES-encrypted with the push key (CBC, PKCS7, base64).</summary>
        private static string HhEncrypt(string text)
        {
            // Key and IV are 16 UTF-8 bytes each, giving AES-128. They must match what the hh
            // endpoint decrypts with.
            using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Encoding.UTF8.GetBytes("PUSH_AES_KEY_16B"), IV = Encoding.UTF8.GetBytes("PUSH_AES_IV_16BY") })
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static TheoryData<IHttpHandler, NoticeSQLiteHelper, string, string> Pushes => new TheoryData<IHttpHandler, NoticeSQLiteHelper, string, string>
        {
            { new global::RALDALIN.Client.UI.notice.hh(), new HHSQLiteHelper(),
              HhEncrypt("{\"mode\":\"base\",\"database\":\"dbH\",\"customername\":\"c\",\"data\":" + HttpUtility.JavaScriptStringEncode(Item, true) + "}"), "P9" },
            { new global::RALDALIN.Client.UI.notice.ixsavan(), new IxsaVanSQLiteHelper(),
              "{\"mode\":\"1\",\"database\":\"dbI\",\"customername\":\"c\",\"data\":" + Item + "}", "P9" },
            { new global::RALDALIN.Client.UI.notice.cm(), new RENMETRALiteHelper(), "{\"typeid\":\"P7\"}", "P7" },
        };

        [Theory]
        [MemberData(nameof(Pushes))]
        public void Push_is_stored_as_a_notice_with_its_items(IHttpHandler handler, NoticeSQLiteHelper store, string body, string typeId)
        {
            Directory.CreateDirectory(UiSite.AppData);
            // The unique mark in the query string ends up in RawUrl, which finds this push among
            // all notices in the shared store.
            var mark = Guid.NewGuid().ToString("N");

            Assert.Equal("success", UiSite.Run(handler, "/notice/push.ashx", "t=" + mark, null, body));

            // One very large page so the pushed notice is surely included.
            var notice = store.GetNotice(new HHNoticeQuery { pageIndex = 1, pageSize = 100000 }).data.Single(n => n.RawUrl.Contains(mark));
            Assert.Equal(EHHPushModel.@base, notice.PushType);
            Assert.Equal(typeId, store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = notice.Id }).Single().TypeId);
            // An empty body is refused with an error instead of "success".
            Assert.Equal("错误信息：body为空", UiSite.Run(handler, "/notice/push.ashx", "", null, ""));
        }
    }
}
