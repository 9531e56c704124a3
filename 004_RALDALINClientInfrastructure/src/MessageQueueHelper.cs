using System.Messaging;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 消息队列通用操作
    /// </summary>
    public class MessageQueueHelper
    {
        #region 公有通用

        /// <summary>
        /// 判断指定MQ是否存在
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        /// <returns>如果 path 参数指定的消息队列已存在，则为 true；否则为 false。</returns>
        public static bool Exists(string path)
        {
            // MSMQ path, for example @".\private$\name" for a local private queue.
            return MessageQueue.Exists(path);
        }

        /// <summary>
        /// 创建消息队列
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        /// <returns>由 path 参数指定的新的消息队列所引用的 MSMQ MessageQueue。</returns>
        public static MessageQueue Create(string path)
        {
            // Defaults to a transactional queue. MSMQ then accepts sends to it only inside a
            // transaction.
            return Create(path, true);
        }
        /// <summary>
        /// 创建消息队列
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        /// <param name="isTansaction">消息队列如果存在，则为 true；否则为 false。</param>
        /// <returns>由 path 参数指定的新的消息队列所引用的 MSMQ MessageQueue。</returns>
        public static MessageQueue Create(string path, bool isTansaction)
        {
            // 不存在时创建，存在时直接返回
            if (!Exists(path))
            {
                // isTansaction applies only when the queue is created here.
                return MessageQueue.Create(path, isTansaction);
            }

            // An existing queue is opened as it is, keeping its own transactional setting whatever
            // isTansaction says.
            return new MessageQueue(path);
        }

        #region 私有消息队列

        /// <summary>
        /// 创建一个私有消息队列
        /// </summary>
        /// <param name="messageQueueName">消息队列名字</param>
        /// <returns>由 path 参数指定的新的消息队列所引用的 MSMQ MessageQueue。</returns>
        public static MessageQueue CreatePrivateMQ(string messageQueueName)
        {
            // ".\private$\" targets a private queue on the local machine. The name is appended
            // unchanged.
            return Create(@".\private$\" + messageQueueName);
        }

        /// <summary>
        /// 创建一个私有消息队列
        /// </summary>
        /// <param name="messageQueueName">消息队列名字</param>
        /// <param name="isTansaction">消息队列如果存在，则为 true；否则为 false。</param>
        /// <returns>由 path 参数指定的新的消息队列所引用的 MSMQ MessageQueue。</returns>
        public static MessageQueue CreatePrivateMQ(string messageQueueName, bool isTansaction)
        {
            return Create(@".\private$\" + messageQueueName, isTansaction);
        }

        #endregion

        /// <summary>
        /// 获取指定的消息队列
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        /// <returns>如果指定的队列存在，则返回路径指定的队列；否则，返回默认队列。</returns>
        public static MessageQueue GetMessageQueue(string path)
        {
            if (Exists(path))
            {
                return new MessageQueue(path);
            }

            // A missing queue gives an instance with no Path, so callers must assign one or check
            // Exists before using it.
            return new MessageQueue();
        }

        #region 私有消息队列

        /// <summary>
        /// 获取私有消息队列
        /// </summary>
        /// <param name="messageQueueName">消息队列名字</param>
        /// <returns>如果指定的队列存在，则返回路径指定的队列；否则，返回默认队列。</returns>
        public static MessageQueue GetPrivateMQ(string messageQueueName)
        {
            return GetMessageQueue(@".\private$\" + messageQueueName);
        }

        #endregion

        /// <summary>
        /// 清除指定队列
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        public static void Clear(string path)
        {
            if (Exists(path))
            {
                MessageQueue mq = new MessageQueue(path);
                // Purge removes every message in the queue. A missing queue is skipped without
                // error.
                mq.Purge();
            }
        }

        #region 私有消息队列

        /// <summary>
        /// 清除指定队列
        /// </summary>
        /// <param name="messageQueueName">消息队列名字</param>
        public static void ClearByPrivate(string messageQueueName)
        {
            Clear(@".\private$\" + messageQueueName);
        }

        #endregion

        /// <summary>
        /// 删除指定队列
        /// </summary>
        /// <param name="path">消息队列的路径。</param>
        public static void Delete(string path)
        {
            if (Exists(path))
            {
                // Deleting a queue that does not exist is a no-op, not an error.
                MessageQueue.Delete(path);
            }
        }

        #region 私有消息队列

        /// <summary>
        /// 删除指定队列
        /// </summary>
        /// <param name="messageQueueName">消息队列名字</param>
        public static void DeleteByPrivate(string messageQueueName)
        {
            Delete(@".\private$\" + messageQueueName);
        }

        #endregion
        #endregion

    }
}
