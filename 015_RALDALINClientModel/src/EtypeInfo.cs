/*
 * Holds one employee's IDs, code, name and tree position together with department, S-type and
 * K-type references, and pairs it with a comparer that treats two employees as equal only when
 * both carry the same non-blank EtypeID.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class EtypeInfo
    {
        /// <summary>
        /// 员工ID
        /// </summary>
        public string EtypeID { get; set; }

        /// <summary>
        /// 员工编号
        /// </summary>
        public string Erec { get; set; }

        /// <summary>
        /// 拼音码
        /// </summary>
        public string EUserCode { get; set; }

        /// <summary>
        /// 员工姓名
        /// </summary>
        public string EFullName { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public int Soncount { get; set; }

        /// <summary>
        /// 上级ID
        /// </summary>
        public string ParID { get; set; }

        /// <summary>
        /// 部门ID
        /// </summary>
        public string Did { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string Drec { get; set; }

        /// <summary>
        /// 部门Id
        /// </summary>
        public string DtypeID { get; set; }

        /// <summary>
        /// 部门拼音码
        /// </summary>
        public string DUserCode { get; set; }
        
        /// <summary>
        /// 部门名称
        /// </summary>
        public string DFullName { get; set; }
        
        public string StypeId { get; set; }

        public string StypeNo { get; set; }

        public string StypeName { get; set; }

        public string KtypeId { get; set; }

        /// <summary>
        /// 官方商城员工Id
        /// </summary>
        public string EcShopEmployeeID { get; set; }
    }

    public class EtypeInfoComparer : IEqualityComparer<EtypeInfo>
    {
        public bool Equals(EtypeInfo x, EtypeInfo y)
        {
            // Null on either side means not equal, and that includes the case where both are null.
            if (x == null || y == null)
            {
                return false;
            }

            // Blank or whitespace IDs never match, so such records stay distinct even when
            // compared with themselves.
            if (String.IsNullOrWhiteSpace(x.EtypeID) || String.IsNullOrWhiteSpace(y.EtypeID))
            {
                return false;
            }

            // String == compares ordinally, so IDs that differ only in letter case count as
            // different employees.
            return x.EtypeID == y.EtypeID;
        }

        /// <summary>
        /// Every employee hashes to 0, so hash-based callers such as HashSet or Distinct put all
        /// items in one bucket and settle equality through Equals alone.
        /// </summary>
        public int GetHashCode(EtypeInfo obj)
        {
            return 0;
        }
    }
}
