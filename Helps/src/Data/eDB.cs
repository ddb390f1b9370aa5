/*
 * Builds one ADO.NET connection from the "DataBase" connection string and its provider, then runs
 * SQL text through it. The run method opens the connection when needed and gives a new command to
 * a callback. Afterwards it closes the connection only if run opened it, so a caller that called
 * Open first keeps one connection across calls. getDataTable, Execute, getValue and eTable.Add all
 * go through run.
 */
using System.Configuration;
using System.Data.Common;

namespace WELTETIA.Data
{
    public class eDB
    {
        private DbProviderFactory factory;
        public DbConnection Connection;

        /// <summary>
        /// A missing "DataBase" entry leaves settings null, so the constructor throws. The
        /// connection is created here but not opened.
        /// </summary>
        public eDB()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["DataBase"];
            factory = DbProviderFactories.GetFactory(settings.ProviderName);
            Connection = factory.CreateConnection();
            Connection.ConnectionString = settings.ConnectionString;
        }

        public void Open()
        {
            if (Connection.State != System.Data.ConnectionState.Open) Connection.Open();
        }

        internal T run<T>(string sql, System.Func<DbCommand, T> action)
        {
            // The state is taken before Open so that finally can restore it. A connection that was
            // already open stays open, and one opened here is closed even if action throws.
            bool opened = Connection.State == System.Data.ConnectionState.Open;
            Open();
            try
            {
                using (DbCommand cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return action(cmd);
                }
            }
            finally
            {
                if (!opened) Connection.Close();
            }
        }

        public System.Data.DataTable getDataTable(string sql)
        {
            return run(sql, cmd =>
            {
                System.Data.DataTable table = new System.Data.DataTable();
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(table);
                return table;
            });
        }

        public int Execute(string sql)
        {
            return run(sql, cmd => cmd.ExecuteNonQuery());
        }

        public string getValue(string sql)
        {
            // Convert.ToString turns both null (no rows) and DBNull into an empty string, so those
            // two cases cannot be told apart.
            return run(sql, cmd => System.Convert.ToString(cmd.ExecuteScalar()));
        }
    }

    public class eDataBase : eDB
    {
    }

    public class eTable
    {
        private string tableName;
        private eDB db;
        public System.Collections.Generic.Dictionary<string, object> Fields = new System.Collections.Generic.Dictionary<string, object>();
        public string ID;

        public eTable(string tableName, eDB db)
        {
            this.tableName = tableName;
            this.db = db ?? new eDB();
        }

        public void Add()
        {
            // The table's first column is found through an empty query ("where 1=0" returns no
            // rows) and gets the new GUID. Storing it in Fields puts it in the insert below.
            ID = System.Guid.NewGuid().ToString();
            Fields[db.getDataTable("select * from " + tableName + " where 1=0").Columns[0].ColumnName] = ID;
            // Columns and parameters are both built from Fields.Keys in the same order: keys Name
            // and ID give "(Name,ID) values (@Name,@ID)". Null values are sent as DBNull.
            db.run("insert into " + tableName + " (" + string.Join(",", Fields.Keys) + ") values (@" + string.Join(",@", Fields.Keys) + ")", cmd =>
            {
                foreach (System.Collections.Generic.KeyValuePair<string, object> field in Fields)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@" + field.Key;
                    parameter.Value = field.Value ?? System.DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                return cmd.ExecuteNonQuery();
            });
        }
    }
}
