using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DBF;
using Xunit;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    public class DBFHelperTests
    {
        public class Product
        {
            public string CODE { get; set; }
            public string NAME { get; set; }
            public string QTY { get; set; }
        }

        /// <summary>A dBase III table: CODE C(6), NAME C(10), QTY N(5,0); the second record is deleted.</summary>
        private static byte[] Table()
        {
            // Each record is a deletion flag byte and then the fields padded to 6, 10 and 5
            // characters, so it is 22 bytes long.
            var fields = new[] { Tuple.Create("CODE", 'C', 6), Tuple.Create("NAME", 'C', 10), Tuple.Create("QTY", 'N', 5) };
            var rows = new[] { " P001  Pen           3", "*P002  Old           1", " P003  Ink          12" };
            int recordLength = 1 + fields.Sum(f => f.Item3);
            // The version byte, then three bytes that the reader skips.
            var bytes = new List<byte> { 0x03, 126, 1, 1 };
            bytes.AddRange(BitConverter.GetBytes(rows.Length));
            // Header length is 32 + 32 per field + 1 for the 0x0D terminator: 32 + 96 + 1 = 129.
            bytes.AddRange(BitConverter.GetBytes((ushort)(32 + 32 * fields.Length + 1)));
            bytes.AddRange(BitConverter.GetBytes((ushort)recordLength));
            // Pads the fixed header to 32 bytes: 4 + 4 + 2 + 2 = 12, plus 20.
            bytes.AddRange(new byte[20]);
            foreach (var f in fields)
            {
                var d = new byte[32];
                Encoding.ASCII.GetBytes(f.Item1).CopyTo(d, 0);
                d[11] = (byte)f.Item2;
                d[16] = (byte)f.Item3;
                bytes.AddRange(d);
            }
            bytes.Add(0x0D);
            foreach (string r in rows)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(r));
            }
            // End-of-file marker after the records; the reader stops after the record count and
            // never reads it.
            bytes.Add(0x1A);
            return bytes.ToArray();
        }

        [Fact]
        public void GetData_ReadsEveryLiveRecordIntoTheModel()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Table());
                List<Product> products = DBFHelper.GetData<Product>(file);
                // P002 starts with '*', so it is deleted and must not appear.
                Assert.Equal(new[] { "P001|Pen|3", "P003|Ink|12" }, products.Select(p => p.CODE + "|" + p.NAME + "|" + p.QTY));
            }
            finally { File.Delete(file); }
        }
    }
}
