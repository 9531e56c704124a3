using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 随机辅助对象
    /// </summary>
    public class RandomHelper
    {
        private Random _random;

        public RandomHelper()
        {
            // Clock-seeded. Instances created very close together can yield the same sequence, so
            // reuse one instance.
            _random = new Random();
        }

        /// <summary>
        /// 获取指定范围的随机整数
        /// </summary>
        /// <param name="minNum">随机开始数</param>
        /// <param name="maxNum">随机结束数（不包括结束数）</param>
        /// <returns></returns>
        public int GetRandomInt(int minNum, int maxNum)
        {
            // maxNum is exclusive, and minNum greater than maxNum throws
            // ArgumentOutOfRangeException. GetRandomInt(0, 10) returns 0 to 9.
            return _random.Next(minNum, maxNum);
        }

        /// <summary>
        /// 获取一个0.0到1.0之间的随机数
        /// </summary>
        /// <returns></returns>
        public double GetRandomDouble()
        {
            return _random.NextDouble();
        }

        /// <summary>
        /// 重新洗牌
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        public void GetRandomArray<T>(T[] arr)
        {
            int len = arr.Length;

            // Swaps each position, from the last down, with a random position at or before it, in
            // place. An empty array is left untouched.
            for (int i = len - 1; i > 0; i--)
            {
                // i1 may equal i2, in which case that step changes nothing.
                int i1 = i;
                int i2 = GetRandomInt(0, i + 1);
                T tmp = arr[i1];

                arr[i1] = arr[i2];
                arr[i2] = tmp;
            }
        }
    }
}
