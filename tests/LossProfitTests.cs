using Xunit;

namespace SaleStore.Tests
{
    /// <summary>
    /// Loss/profit processes (200301) change the shops' stock unless a completed stock
    /// check of the shop came after them.
    /// </summary>
    public class LossProfitTests
    {
        /// <summary>
        /// A process with an approval and one loss/profit row of 2026-01-10 for each given count, on
        /// stock row Id + i of shop Id + i (10 in stock, state 2000).
        /// </summary>
        private static void SetUp(int Id, params int[] Counts)
        {
            string sql = $@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES ({Id}, {Id + 5000}, NULL, NULL);
                INSERT INTO SALESTORE_RUNNING.T_APPROVED VALUES ({Id}, {Id});";
            for (int i = 0; i < Counts.Length; i++)
                sql += $@"INSERT INTO SALESTORE_STORAGE.T_SERVERPARTSTOCK VALUES ({Id + i}, 40, {Id + i}, 10, 0, 2000);
                    INSERT INTO SALESTORE_RUNNING.T_LOSSPROFITGOODS (LOSSPROFITGOODS_ID, SERVERPARTSTOCK_ID, SALESTOREPROINST_ID,
                        LOSSPROFIT_COUNT, LOSSPROFIT_DATE) VALUES ({Id + i}, {Id + i}, {Id}, {Counts[i]}, '2026-01-10');";
            Db.Execute(sql);
        }

        private static object Stock(int Id)
        {
            return Db.Value($@"SELECT string_agg(concat_ws('/', OVERPLUSCOUNT, OTHERCOUNT, OPERATE_STATE), ' ' ORDER BY SERVERPARTSTOCK_ID)
                FROM SALESTORE_STORAGE.T_SERVERPARTSTOCK WHERE SERVERPARTSTOCK_ID BETWEEN {Id} AND {Id + 9}");
        }

        [Fact]
        public void PutInStorageChangesStockUnlessALaterCompletedCheckOfTheShop()
        {
            // 401: no check; 402: a completed check after; 403: only checks that do not count; 404: a
            // completed check on the same day; 405: its stock row is gone
            SetUp(401, -3, 5, 2, 4, 6);
            Db.Execute(@"DELETE FROM SALESTORE_STORAGE.T_SERVERPARTSTOCK WHERE SERVERPARTSTOCK_ID = 405;
                INSERT INTO SALESTORE_STORAGE.T_CHECKCOMMODITY VALUES (401, 40, 402, '2026-01-15', 1, 1000),
                    (402, 40, 490, '2026-01-15', 1, 1000), (403, 41, 403, '2026-01-15', 1, 1000), (404, 40, 403, '2026-01-15', 1, 2000),
                    (405, 40, 403, '2026-01-15', 1, 3000), (406, 40, 403, '2026-01-15', 1, 9999), (407, 40, 403, '2026-01-15', 0, 1000),
                    (408, 40, 403, '2026-01-09', 1, 1000), (409, 40, 404, '2026-01-10', 1, 1000)");

            Assert.True(Db.Run(p => p.PutInStorage, 200301, 5401));

            Assert.Equal("7/-3/1000 10/0/1000 12/2/1000 10/0/1000", Stock(401));
            Assert.Equal(5, Db.Count("SALESTORE_STORAGE.T_LOSSPROFITGOODS WHERE SALESTOREPROINST_ID = 401"));
            Assert.Equal(1, Db.Count("SALESTORE_STORAGE.T_APPROVED WHERE SALESTOREPROINST_ID = 401"));
            Assert.Equal(1, Db.Count("SALESTORE_STORAGE.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = 401 AND ENDDATE IS NOT NULL"));
            Assert.Equal(5, Db.Count("SALESTORE_RUNNING.T_LOSSPROFITGOODS WHERE SALESTOREPROINST_ID = 401"));
        }

        [Fact]
        public void EndRemovesTheRunningRowsAndDeleteAlsoReleasesTheStock()
        {
            SetUp(411, 1);
            SetUp(421, 1);

            Assert.True(Db.Run(p => p.EndProcess, 200301, 5411));
            Assert.True(Db.Run(p => p.DeleteProcess, 200301, 5421));

            Assert.Equal("10/0/2000", Stock(411));
            Assert.Equal("10/0/1000", Stock(421));
            foreach (int id in new[] { 411, 421 })
                Assert.Equal(0, Db.Count($"SALESTORE_RUNNING.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = {id}") +
                    Db.Count($"SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = {id}") +
                    Db.Count($"SALESTORE_RUNNING.T_LOSSPROFITGOODS WHERE SALESTOREPROINST_ID = {id}"));
        }
    }
}
