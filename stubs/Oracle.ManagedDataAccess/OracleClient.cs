// Stand-in for Oracle.ManagedDataAccess.Client (the Oracle managed ADO.NET provider), which NuGet
// does not serve for net48. It holds only what RALDALIN.Client.Infrastructure's OracleHelper uses:
// OracleClientFactory.Instance and the connection, command (with BindByName), parameter and data
// adapter that the factory hands out. There is no Oracle wire protocol here and no Oracle server on
// this machine: OracleConnection.Open always fails with OracleException, so every query through
// OracleHelper ends in the helper's own error path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>Provider factory handed to DbHelper.</summary>
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        private OracleClientFactory() { }

        public override DbConnection CreateConnection() { return new OracleConnection(); }
        public override DbCommand CreateCommand() { return new OracleCommand(); }
        public override DbParameter CreateParameter() { return new OracleParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new OracleDataAdapter(); }
    }

    /// <summary>Error raised by this provider.</summary>
    [Serializable]
    public class OracleException : DbException
    {
        public OracleException(string message) : base(message) { }
    }

    /// <summary>Connection that keeps its settings but cannot reach a server.</summary>
    public sealed class OracleConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private ConnectionState _state = ConnectionState.Closed;

        public OracleConnection() { }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? string.Empty; }
        }

        /// <summary>The "Data Source" entry of the connection string (host/service).</summary>
        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                object value;
                return builder.TryGetValue("Data Source", out value) ? Convert.ToString(value) : string.Empty;
            }
        }

        public override string Database { get { return string.Empty; } }
        public override string ServerVersion { get { return string.Empty; } }
        public override ConnectionState State { get { return _state; } }

        /// <summary>
        /// Unlike the real provider, which connects to the server named in the connection string,
        /// this stub always throws OracleException, so State never becomes Open.
        /// </summary>
        public override void Open()
        {
            throw new OracleException("No Oracle client in this build (stand-in): cannot connect to '" + DataSource + "'");
        }

        public override void Close() { _state = ConnectionState.Closed; }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("Oracle has no database switch on a connection");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("The connection is not open");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand { Connection = this };
        }
    }

    /// <summary>Command; it only runs on an open connection, which this build never has.</summary>
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        /// <summary>Bind parameters by name (true) instead of by position.</summary>
        public bool BindByName { get; set; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        public override void Cancel() { }
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }

        /// <summary>
        /// These throw even on an open connection; the real command runs its statement on one.
        /// </summary>
        public override int ExecuteNonQuery() { throw NotOpen(); }
        public override object ExecuteScalar() { throw NotOpen(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { throw NotOpen(); }

        private Exception NotOpen()
        {
            return new InvalidOperationException("The connection is not open");
        }
    }

    /// <summary>Parameter: a plain holder of name, type, direction and value.</summary>
    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType() { DbType = DbType.String; }
    }

    /// <summary>Parameter list of an OracleCommand.</summary>
    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _items = new List<OracleParameter>();
        private readonly object _syncRoot = new object();

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return _syncRoot; } }

        public override int Add(object value)
        {
            _items.Add((OracleParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains(value as OracleParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf(value as OracleParameter); }

        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { _items.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { _items.Remove(value as OracleParameter); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }

        protected override DbParameter GetParameter(int index) { return _items[index]; }

        protected override DbParameter GetParameter(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0) throw new IndexOutOfRangeException(parameterName);
            return _items[index];
        }

        protected override void SetParameter(int index, DbParameter value) { _items[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    /// <summary>Data adapter; filling goes through the command and so needs an open connection.</summary>
    public sealed class OracleDataAdapter : DbDataAdapter
    {
    }
}
