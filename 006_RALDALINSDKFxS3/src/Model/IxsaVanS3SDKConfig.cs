using System;

namespace RALDALIN.SDK.FxS3.Model
{
    /// <summary>
    /// 富客11平台配置文件
    /// </summary>
    public class IxsaVanS3SDKConfig
    {
        /// <summary>
        ///富客平台API接口地址
        /// </summary>
        public string APIUrl { get; set; }

        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 客户端调用方身份ID
        /// </summary>
        public string APPID { get; set; }

        /// <summary>
        /// 客户端调用方身份密钥
        /// </summary>
        public string AppSecret { get; set; }

        /// <summary>
        /// 服务器方公钥
        /// </summary>
        public string ServerPublicKey { get; set; }

        /// <summary>
        /// 服务器方私钥
        /// </summary>
        public string ServerPrivateKey { get; set; }

        /// <summary>
        /// 客户端公钥
        /// </summary>
        public string ClientPublicKey { get; set; }

        /// <summary>
        /// 客户端私钥
        /// </summary>
        public string ClientPrivatekey { get; set; }

        /// <summary>
        /// AES密钥, 加密传输数据,需要转换
        /// </summary>
        public string AESKey { get; set; }

        /// <summary>
        /// Not read by the IxsaVanS3SDK constructor. Only APIUrl, Token, APPID, AppSecret,
        /// ServerPublicKey and AESKey reach the client.
        /// </summary>
        public string DBName { get; set; }

        /// <summary>
        /// The SDK sends Token without checking this date, so watching expiry is left to whoever
        /// holds the config.
        /// </summary>
        public DateTime TokenExpireDate { get; set; }

    }
}
