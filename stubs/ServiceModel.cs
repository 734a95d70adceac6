// Stand-in for the framework's data access, on PostgreSQL through Npgsql: a transaction on one
// connection, and the business-object base that maps a class's public properties to the columns of
// its table. SQL given as text runs as it is, but for the three Oracle-only forms of the plug-in's
// SQL, which ToPostgreSql rewrites just before a statement runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Npgsql;

namespace SuperMap.RealEstate.ServiceModel
{
    /// <summary>
    /// One PostgreSQL connection and its open transaction
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly NpgsqlConnection Connection;
        private readonly NpgsqlTransaction DbTransaction;
        private bool Completed;

        public Transaction(string ConnectionString)
        {
            Connection = new NpgsqlConnection(ConnectionString);
            Connection.Open();
            DbTransaction = Connection.BeginTransaction();
        }

        internal NpgsqlCommand CreateCommand(string Sql)
        {
            return new NpgsqlCommand(Sql, Connection, DbTransaction);
        }

        public void Commit()
        {
            DbTransaction.Commit();
            Completed = true;
        }

        /// <summary>
        /// A second Rollback, or one after Commit, does nothing.
        /// </summary>
        public void Rollback()
        {
            if (!Completed)
                DbTransaction.Rollback();
            Completed = true;
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>
    /// A row of one table: its public properties of value or string type are the columns, matched
    /// by name without regard to case; the SQL that it writes itself takes values as parameters.
    /// </summary>
    public abstract class BusinessObject : IDisposable
    {
        private readonly string TableName;
        private readonly string KeyName;
        private readonly Dictionary<string, object> SearchParameters = new Dictionary<string, object>();

        protected BusinessObject(Transaction Transaction, string TableName, string KeyName)
        {
            this.Transaction = Transaction;
            this.TableName = TableName;
            this.KeyName = KeyName;
        }

        public Transaction Transaction { get; private set; }

        public int ExecuteNonQuery(string Sql)
        {
            return ExecuteNonQuery(Sql, null);
        }

        public int ExecuteNonQuery(string Sql, IDictionary<string, object> Parameters)
        {
            using (NpgsqlCommand command = CreateCommand(Sql, Parameters))
                return command.ExecuteNonQuery();
        }

        public DataTable ExecuteDataTable(string Sql, IDictionary<string, object> Parameters)
        {
            DataTable table = new DataTable();
            using (NpgsqlCommand command = CreateCommand(Sql, Parameters))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>
        /// SELECT * FROM the table, followed by the given clause
        /// </summary>
        public DataTable FillDataTable(string Where, IDictionary<string, object> Parameters)
        {
            return ExecuteDataTable("SELECT * FROM " + TableName + " " + Where, Parameters);
        }

        public void AddSearchParameter(string Name, object Value)
        {
            SearchParameters[Name] = Value;
        }

        /// <summary>
        /// Loads the first row whose columns equal the search parameters; false when there is none.
        /// </summary>
        public bool Search()
        {
            return Load("WHERE " + string.Join(" AND ", SearchParameters.Keys.Select(name => name + " = @" + name)) + " LIMIT 1",
                SearchParameters);
        }

        /// <summary>
        /// Loads the row of this object's key; false when there is none.
        /// </summary>
        public bool Select()
        {
            return Load("WHERE " + KeyName + " = @" + KeyName, KeyParameter());
        }

        /// <summary>
        /// Inserts the properties that hold a value, so that a column left null takes its default.
        /// </summary>
        public int Insert()
        {
            Dictionary<string, object> values = Columns().Where(p => p.GetValue(this) != null).ToDictionary(p => p.Name, p => p.GetValue(this));
            return ExecuteNonQuery("INSERT INTO " + TableName + " (" + string.Join(",", values.Keys) + ") VALUES (" +
                string.Join(",", values.Keys.Select(name => "@" + name)) + ")", values);
        }

        public int Update()
        {
            Dictionary<string, object> values = Columns().ToDictionary(p => p.Name, p => p.GetValue(this));
            return ExecuteNonQuery("UPDATE " + TableName + " SET " + string.Join(",", values.Keys.Select(name => name + " = @" + name)) +
                " WHERE " + KeyName + " = @" + KeyColumn().Name, values);
        }

        public int Delete()
        {
            return ExecuteNonQuery("DELETE FROM " + TableName + " WHERE " + KeyName + " = @" + KeyName, KeyParameter());
        }

        /// <summary>
        /// Copies the source's properties of the same name; the key only when IncludeKey is true.
        /// </summary>
        public void CopyFrom(BusinessObject Source, bool IncludeKey)
        {
            foreach (PropertyInfo property in Columns())
            {
                PropertyInfo sourceProperty = Source.Column(property.Name);
                if (sourceProperty != null && (IncludeKey || property != KeyColumn()))
                    property.SetValue(this, sourceProperty.GetValue(Source));
            }
        }

        /// <summary>
        /// Shares the transaction, which stays open.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Sets each property that has a column of the same name in the row.
        /// </summary>
        protected internal void LoadRow(DataRow Row)
        {
            foreach (DataColumn column in Row.Table.Columns)
            {
                PropertyInfo property = Column(column.ColumnName);
                if (property != null)
                    property.SetValue(this, Row.IsNull(column) ? null :
                        Convert.ChangeType(Row[column], Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
            }
        }

        private bool Load(string Where, IDictionary<string, object> Parameters)
        {
            DataTable table = FillDataTable(Where, Parameters);
            if (table.Rows.Count > 0)
                LoadRow(table.Rows[0]);
            return table.Rows.Count > 0;
        }

        private IEnumerable<PropertyInfo> Columns()
        {
            return GetType().GetProperties().Where(p => p.CanWrite && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)));
        }

        private PropertyInfo Column(string Name)
        {
            return Columns().FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        private PropertyInfo KeyColumn()
        {
            return Column(KeyName);
        }

        private Dictionary<string, object> KeyParameter()
        {
            return new Dictionary<string, object> { { KeyName, KeyColumn().GetValue(this) } };
        }

        private NpgsqlCommand CreateCommand(string Sql, IDictionary<string, object> Parameters)
        {
            NpgsqlCommand command = Transaction.CreateCommand(ToPostgreSql(Sql));
            if (Parameters != null)
                foreach (KeyValuePair<string, object> parameter in Parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// SYSDATE becomes LOCALTIMESTAMP, schema.sequence.NEXTVAL becomes NEXTVAL('schema.sequence'),
        /// and in UPDATE table alias SET alias.column the alias before the column is dropped.
        /// Nothing else is translated.
        /// </summary>
        private static string ToPostgreSql(string Sql)
        {
            Sql = Regex.Replace(Sql, @"\bSYSDATE\b", "LOCALTIMESTAMP", RegexOptions.IgnoreCase);
            Sql = Regex.Replace(Sql, @"\b(\w+\.\w+)\.NEXTVAL\b", "NEXTVAL('$1')", RegexOptions.IgnoreCase);
            return Regex.Replace(Sql, @"^(\s*UPDATE\s+\S+\s+(\w+)\s+SET\s+)\2\.", "$1", RegexOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// A business object whose FillCollection gives rows of its own class, each made with the
    /// class's constructor from another business object, so that it shares this transaction.
    /// </summary>
    public abstract class BusinessObject<T> : BusinessObject where T : BusinessObject
    {
        protected BusinessObject(Transaction Transaction, string TableName, string KeyName)
            : base(Transaction, TableName, KeyName)
        {
        }

        public List<T> FillCollection(string Where, IDictionary<string, object> Parameters)
        {
            List<T> collection = new List<T>();
            foreach (DataRow row in FillDataTable(Where, Parameters).Rows)
            {
                T item = (T)Activator.CreateInstance(typeof(T), this);
                item.LoadRow(row);
                collection.Add(item);
            }
            return collection;
        }
    }
}
