// Stand-in for NDbfReaderEx (a reader of dBase/FoxPro .dbf tables), which NuGet does not serve.
// It holds only what RALDALIN.Client.Infrastructure's DBFHelper calls: DbfTable.Open(path, encoding)
// and AsDataTable(). It reads the dBase table layout for real: the header (record count, header and
// record length), the 32-byte field descriptors up to the 0x0D terminator, then the fixed-length
// records, skipping those flagged deleted ('*').
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace NDbfReaderEx
{
    /// <summary>An open .dbf table.</summary>
    public sealed class DbfTable : IDisposable
    {
        private readonly FileStream _stream;
        private readonly Encoding _encoding;
        private readonly List<Field> _fields = new List<Field>();
        private readonly int _recordCount;
        private readonly int _headerLength;
        private readonly int _recordLength;

        private sealed class Field
        {
            public string Name;
            public char Type;
            public int Offset;
            public int Length;
            public int Decimals;
        }

        private DbfTable(string path, Encoding encoding)
        {
            // Without an encoding, text fields are read in the system's default code page.
            _encoding = encoding ?? Encoding.Default;
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                byte[] header = ReadExactly(32);
                _recordCount = BitConverter.ToInt32(header, 4);
                _headerLength = BitConverter.ToUInt16(header, 8);
                _recordLength = BitConverter.ToUInt16(header, 10);

                int offset = 1; // byte 0 of every record is the deletion flag
                while (_stream.Position + 32 <= _headerLength)
                {
                    int first = _stream.ReadByte();
                    if (first == 0x0D || first < 0)
                    {
                        break;
                    }
                    byte[] descriptor = new byte[32];
                    descriptor[0] = (byte)first;
                    Array.Copy(ReadExactly(31), 0, descriptor, 1, 31);

                    int nameEnd = Array.IndexOf(descriptor, (byte)0, 0, 11);
                    var field = new Field
                    {
                        Name = Encoding.ASCII.GetString(descriptor, 0, nameEnd < 0 ? 11 : nameEnd).Trim(),
                        Type = char.ToUpperInvariant((char)descriptor[11]),
                        Offset = offset,
                        Length = descriptor[16],
                        Decimals = descriptor[17]
                    };
                    offset += field.Length;
                    _fields.Add(field);
                }
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        /// <summary>Opens the table at <paramref name="path"/>; text fields are decoded with <paramref name="encoding"/>.</summary>
        public static DbfTable Open(string path, Encoding encoding)
        {
            return new DbfTable(path, encoding);
        }

        /// <summary>Reads every record that is not deleted into a DataTable, one column per field.</summary>
        public DataTable AsDataTable()
        {
            var table = new DataTable(Path.GetFileNameWithoutExtension(_stream.Name));
            foreach (Field field in _fields)
            {
                table.Columns.Add(field.Name, ColumnType(field));
            }

            _stream.Position = _headerLength;
            for (int i = 0; i < _recordCount; i++)
            {
                byte[] record = ReadExactly(_recordLength);
                if (record[0] == (byte)'*')
                {
                    continue;
                }
                DataRow row = table.NewRow();
                for (int c = 0; c < _fields.Count; c++)
                {
                    row[c] = ReadValue(_fields[c], record) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static Type ColumnType(Field field)
        {
            switch (field.Type)
            {
                case 'N':
                case 'F':
                    return typeof(decimal);
                case 'D':
                    return typeof(DateTime);
                case 'L':
                    return typeof(bool);
                case 'I':
                    return typeof(int);
                default:
                    return typeof(string);
            }
        }

        private object ReadValue(Field field, byte[] record)
        {
            if (field.Type == 'I')
            {
                return BitConverter.ToInt32(record, field.Offset);
            }

            string text = _encoding.GetString(record, field.Offset, field.Length);
            switch (field.Type)
            {
                case 'N':
                case 'F':
                    text = text.Trim();
                    decimal number;
                    return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
                case 'D':
                    DateTime date;
                    return DateTime.TryParseExact(text.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
                case 'L':
                    switch (text.Trim().ToUpperInvariant())
                    {
                        case "T":
                        case "Y":
                            return true;
                        case "F":
                        case "N":
                            return false;
                        default:
                            return null;
                    }
                default:
                    return text.TrimEnd(' ', '\0');
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("The .dbf file ends before its header says it does");
                }
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
