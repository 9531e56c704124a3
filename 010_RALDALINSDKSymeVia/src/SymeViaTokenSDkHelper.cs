/*
 * Caches tokens per shop ID in a static dictionary shared by every instance, and fetches new ones
 * through a SymeViaTokenSDK built from the login user. All three operations take one static lock,
 * so callers for any shop wait on each other, and a stale token is fetched once instead of once
 * per racing caller. SymeViaSDK calls GetToken for each request and RemoveToken when a response
 * signals expiry.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.SDK.SymeVia.Result;
using System;
using System.Collections.Concurrent;

namespace RALDALIN.SDK.SymeVia
{
    public class SymeViaTokenSDkHelper
    {
        private SymeViaLoginUser loginUser;

        private SymeViaTokenSDK sdk;

        private static readonly object _locker = new object();

        /// <summary>
        /// Keyed only by shop ID: two users with the same shop ID but different databases share one
        /// entry.
        /// </summary>
        private static readonly ConcurrentDictionary<int, SymeViaTokenResult> _tokenDic =
            new ConcurrentDictionary<int, SymeViaTokenResult>();

        public SymeViaTokenSDkHelper(SymeViaLoginUser currentUser)
        {
            if (currentUser == null)
            {
                throw new SymeViaException("当前星河商贸专版用户信息不存在");
            }
            loginUser = currentUser;
            sdk = new SymeViaTokenSDK(currentUser.apiUrl, currentUser.database, currentUser.shopId, currentUser.appId, currentUser.secret);
        }

        public string GetToken()
        {
            lock (_locker)
            {
                var shopId = this.loginUser.shopId;
                SymeViaTokenResult token = null;
                // Refetch when the entry is absent, blank, or within one hour of ExpireTime; for
                // example, with ExpireTime 12:00 any call after 11:00 gets a new token.
                if (!_tokenDic.TryGetValue(shopId, out token) ||
                    string.IsNullOrWhiteSpace(token.Token) ||
                    DateTime.Now > token.ExpireTime.ToDateTimeIfNullOrEmpty(DateTime.Now).AddHours(-1))
                {
                    if (token == null)
                        token = new SymeViaTokenResult();

                    // An exception from the fetch leaves the cache unchanged and propagates out of
                    // the lock.
                    token = sdk.GetToken();
                    _tokenDic.AddOrUpdate(shopId, token, (k, v) =>
                    {
                        _tokenDic[k] = token;
                        return token;
                    });
                }
                return token.Token;
            }
        }

        /// <summary>
        /// 刷新ToKen，并替换原来有效的ToKen
        /// </summary>
        public string RefreshToken()
        {
            lock (_locker)
            {
                var shopId = this.loginUser.shopId;
                // Fetches unconditionally, replacing any cached token regardless of its age.
                var token = sdk.GetToken();
                _tokenDic.AddOrUpdate(shopId, token, (k, v) =>
                {
                    _tokenDic[k] = token;
                    return token;
                });
                return token.Token;
            }
        }

        public void RemoveToken()
        {
            lock (_locker)
            {
                var shopId = this.loginUser.shopId;
                SymeViaTokenResult token = null;
                // Removing a shop that has no cached entry does nothing.
                _tokenDic.TryRemove(shopId, out token);
            }
        }
    }
}
