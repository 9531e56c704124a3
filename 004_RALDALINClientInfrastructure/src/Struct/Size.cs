using System;

namespace RALDALIN.Client.Infrastructure.Struct
{
    /// <summary>
    /// 尺寸（宽、高）
    /// </summary>
    [Serializable]
    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// 宽
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public double Height { get; set; }
    }
}
