using System;
using Npgsql;
using SuperMap.RealEstate.Enums;
using SuperMap.RealEstate.SaleStore.Plugins;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;

namespace SaleStore.Tests
{
    /// <summary>
    /// The database that db/start.sh fills, and the engine's part: each test sets up rows with ids
    /// of its own, in a committed transaction of their own.
    /// </summary>
    static class Db
    {
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("SALESTORE_DB") ??
            "Host=localhost;Database=salestore;Username=salestore;Password=salestore";

        public static object Value(string Sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(Sql, connection))
                    return command.ExecuteScalar();
            }
        }

        public static void Execute(string Sql)
        {
            Value(Sql);
        }

        public static long Count(string FromWhere)
        {
            return (long)Value("SELECT COUNT(*) FROM " + FromWhere);
        }

        public static ProInst ProInst(int OperationType, int ProInstId, Transaction Transaction)
        {
            return new ProInst { ProInst_ID = ProInstId, Operation_Type = (Operation_Type)OperationType, Transaction = Transaction };
        }

        /// <summary>
        /// Calls a handler as the engine does: through its interface, on a transaction of its own that
        /// is committed on true and rolled back on false or on an exception.
        /// </summary>
        public static bool Run(Func<IWorkFlowProInstDataAction, Func<ProInst, bool>> Handler, int OperationType, int ProInstId,
            SaleStoreProInst Plugin = null)
        {
            using (Transaction transaction = new Transaction(ConnectionString))
            {
                bool result = Handler(Plugin ?? new SaleStoreProInst())(ProInst(OperationType, ProInstId, transaction));
                if (result)
                    transaction.Commit();
                else
                    transaction.Rollback();
                return result;
            }
        }
    }
}
