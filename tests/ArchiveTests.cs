/*
 * Runs one archive-then-remove scenario for each of two operation types. It checks the rows that
 * PutInStorage writes and that EndProcess or DeleteProcess removes.
 */
using Xunit;

namespace SaleStore.Tests
{
    /// <summary>
    /// Receive (200100) and prepare (200200) processes are archived, then ended or deleted.
    /// </summary>
    public class ArchiveTests
    {
        [Fact]
        public void ReceiveProcessIsArchivedThenEnded()
        {
            // EndProcess finishes this case. The logs expected are business type 204000 and stock
            // type 4000.
            ArchiveThenRemove(200100, 101, "T_RECEIVECOMMODITY", "RECEIVECOMMODITY_ID", "RECEIVE_COUNT", 204000, 4000, false);
        }

        [Fact]
        public void PrepareProcessIsArchivedThenDeleted()
        {
            ArchiveThenRemove(200200, 201, "T_PREPARECOMMODITY", "PREPARECOMMODITY_ID", "PREPARECOUNT", 202000, 2000, true);
        }

        private static void ArchiveThenRemove(int OperationType, int Id, string Table, string Key, string Count,
            int BusinessLog, int StockLog, bool Delete)
        {
            // The process id is Id + 5000, so Id 101 gives 5101. The two goods rows hold counts 5
            // and 3.
            Db.Execute($@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES ({Id}, {Id + 5000}, NULL, NULL);
                INSERT INTO SALESTORE_RUNNING.T_APPROVED VALUES ({Id}, {Id});
                INSERT INTO SALESTORE_RUNNING.{Table} ({Key}, SALESTOREPROINST_ID, {Count}) VALUES ({Id}, {Id}, 5), ({Id + 1}, {Id}, 3)");

            Assert.True(Db.Run(p => p.PutInStorage, OperationType, Id + 5000));

            // The sum 5 + 3 = 8 shows that both goods rows reached storage.
            Assert.Equal(8m, Db.Value($"SELECT SUM({Count}) FROM SALESTORE_STORAGE.{Table} WHERE SALESTOREPROINST_ID = {Id}"));
            Assert.Equal(1, Db.Count($"SALESTORE_STORAGE.T_APPROVED WHERE SALESTOREPROINST_ID = {Id}"));
            Assert.Equal(1, Db.Count($"SALESTORE_STORAGE.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = {Id} AND ENDDATE IS NOT NULL"));
            Assert.Equal(1, Db.Count($"T_BUSINESSLOG WHERE LOG_TYPE = {BusinessLog} AND BILL_ID = {Id}"));
            // The bill gets exactly one stock-log row even though it has two goods rows.
            Assert.Equal(1, Db.Count($"SALESTORE_STORAGE.T_STOCKLOG WHERE STOCKLOG_TYPE = {StockLog} AND BILL_ID = {Id}"));

            Assert.True(Delete ? Db.Run(p => p.DeleteProcess, OperationType, Id + 5000) : Db.Run(p => p.EndProcess, OperationType, Id + 5000));

            // A sum of zero means no running process, approval or goods row is left.
            Assert.Equal(0, Db.Count($"SALESTORE_RUNNING.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = {Id}") +
                Db.Count($"SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = {Id}") +
                Db.Count($"SALESTORE_RUNNING.{Table} WHERE SALESTOREPROINST_ID = {Id}"));
        }
    }
}
