// Stand-in for the two common libraries: GARNETO.Common's business log, which writes one row of
// T_BUSINESSLOG (businesslog.sql) in the caller's transaction, and the HZQR.Common namespace, of
// which the plug-in calls nothing.
using SuperMap.RealEstate.ServiceModel;

namespace GARNETO.Common.Common
{
    public static class BusinessHelper
    {
        /// <summary>
        /// 记录业务日志: one row holding every argument
        /// </summary>
        public static void RecordBusinessLog(Transaction Transaction, int LOG_TYPE, int BILL_ID, string TABLE_NAME,
            string OWNER_NAME, string LOG_TEXT, int VALUE1, int VALUE2)
        {
            using (var command = Transaction.CreateCommand(@"INSERT INTO T_BUSINESSLOG (LOG_TYPE,BILL_ID,TABLE_NAME,
                    OWNER_NAME,LOG_TEXT,VALUE1,VALUE2) VALUES (@LOG_TYPE,@BILL_ID,@TABLE_NAME,@OWNER_NAME,@LOG_TEXT,@VALUE1,@VALUE2)"))
            {
                command.Parameters.AddWithValue("LOG_TYPE", LOG_TYPE);
                command.Parameters.AddWithValue("BILL_ID", BILL_ID);
                command.Parameters.AddWithValue("TABLE_NAME", TABLE_NAME);
                command.Parameters.AddWithValue("OWNER_NAME", OWNER_NAME);
                command.Parameters.AddWithValue("LOG_TEXT", LOG_TEXT);
                command.Parameters.AddWithValue("VALUE1", VALUE1);
                command.Parameters.AddWithValue("VALUE2", VALUE2);
                command.ExecuteNonQuery();
            }
        }
    }
}

namespace HZQR.Common
{
    /// <summary>
    /// Keeps the namespace that two usings of the plug-in name; nothing in it is called.
    /// </summary>
    internal static class Placeholder
    {
    }
}
