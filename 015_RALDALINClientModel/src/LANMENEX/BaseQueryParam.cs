namespace RALDALIN.Client.Model.LANMENEX
{
    public class BaseQueryParam
    {
        public string startDate { get; set; }

        public string endDate { get; set; }

        /// <summary>
        /// Auto-property holding the value behind pageIndex; it starts at 1 until it is set, and
        /// only the setter clamps it.
        /// </summary>
        private int _pageIndex
        {
            get;
            set;
        } = 1;
        public int pageIndex
        {
            get
            {
                return this._pageIndex;
            }
            set
            {
                // Values below 1 become 1, for example 0 or -3 give 1.
                this._pageIndex = value < 1 ? 1 : value;
            }
        }

        private int _pageSize = 50;

        public int pageSize
        {
            get
            {
                return this._pageSize;
            }
            set
            {
                // Anything outside 1 to 50 becomes 50, so 0 or 100 give 50 while 20 stays 20.
                this._pageSize = value < 1 || value > 50 ? 50 : value;
            }
        }
    }
}
