/*
 * Drives the plug-in's store-sale handlers against the PostgreSQL test database through Db.Run,
 * which commits on true and rolls back otherwise. Each test seeds rows with SetUp under its own
 * ids and runs one handler. It then reads the outcome with Archived, Seller or direct queries that
 * flatten rows into strings with concat_ws and string_agg, so one Assert.Equal checks many columns
 * at once. The ids differ between tests (Id and Id + 1, from 301 to 353), so no test reads
 * another's rows.
 */
using SuperMap.RealEstate.SaleStore.Plugins;
using Xunit;

namespace SaleStore.Tests
{
    /// <summary>
    /// Store-sale processes (200300), whose running delivery is reversed into the seller's
    /// storage when PROINT_NEXTID is set.
    /// </summary>
    public class StoreSaleTests
    {
        /// <summary>
        /// A process with a back row, an approval and one delivery of two details: 12 of stock Id
        /// (state 8000, with a back row) and 4 of stock Id + 1 (state 2000, without one).
        /// </summary>
        private static void SetUp(int Id, bool NextId)
        {
            // NextId writes 1 or NULL into the process row's third column, and the second column
            // is Id + 5000, the id each test hands to the handler; the seeded back row takes the
            // negative id -Id, which keeps it outside the sequence range that the first test
            // checks.
            Db.Execute($@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES ({Id}, {Id + 5000}, {(NextId ? "1" : "NULL")}, NULL);
                INSERT INTO SALESTORE_RUNNING.T_APPROVED VALUES ({Id}, {Id});
                INSERT INTO SALESTORE_RUNNING.T_BACKCOMMODITY (BACKCOMMODITY_ID, SALESTOREPROINST_ID, BACK_COUNT) VALUES ({Id}, {Id}, 2);
                INSERT INTO SELLER_STORAGE.T_GOODSSTOCK (GOODSSTOCK_ID, SELLER_ID, WAREHOUSE_ID, SELLERCOMMODITY_ID, SURPLUS_STOCK,
                    MOVING_AVERAGEPRICE, MOVING_PURCHASEPRICE, OTHER_COUNT, GOODSSTOCK_STATE)
                    VALUES ({Id}, {Id}, 1, {Id}, 20, 3.50, 3.00, 0, 8000), ({Id + 1}, {Id}, 1, {Id + 1}, 30, 2.00, 1.50, 1, 2000);
                INSERT INTO SELLER_STORAGE.T_GOODSSTOCK_BACK (GOODSSTOCK_BACK_ID, GOODSSTOCK_ID, TOTAL_COUNT, SURPLUS_STOCK,
                    SURPLUS_TAXPRICE, SURPLUS_PRICE) VALUES (-{Id}, {Id}, 5, 5, 17.5, 15);
                INSERT INTO SELLER_RUNNING.T_GOODSDELIVER (GOODSDELIVER_ID, SALESTOREPROINST_ID) VALUES ({Id}, {Id});
                INSERT INTO SELLER_RUNNING.T_GOODSDELIVERDETAIL (GOODSDELIVERDETAIL_ID, GOODSDELIVER_ID, GOODSSTOCK_ID, SERVERPART_ID,
                    SERVERPARTSHOP_ID, DELIVER_COUNT, DELIVER_TOTALCOUNT, DELIVER_PRICE, DELIVER_SELLPRICE, SALESTOREPROINST_ID)
                    VALUES ({Id}, {Id}, {Id}, 7, 70, 12, 12, 42, 60, {Id}), ({Id + 1}, {Id}, {Id + 1}, 8, 80, 4, 4, 8, 12, {Id})");
        }

        /// <summary>
        /// Business log 203000, stock log 3000, the back row, the approval and the ended process: 5 when all are archived.
        /// </summary>
        private static long Archived(int Id)
        {
            // After a successful PutInStorage each of the five counts is expected to be 1, so 5
            // means all were archived and 0 means none; a storage process row whose ENDDATE is
            // NULL is not counted.
            return Db.Count($"T_BUSINESSLOG WHERE LOG_TYPE = 203000 AND BILL_ID = {Id}") +
                Db.Count($"SALESTORE_STORAGE.T_STOCKLOG WHERE STOCKLOG_TYPE = 3000 AND BILL_ID = {Id}") +
                Db.Count($"SALESTORE_STORAGE.T_BACKCOMMODITY WHERE SALESTOREPROINST_ID = {Id}") +
                Db.Count($"SALESTORE_STORAGE.T_APPROVED WHERE SALESTOREPROINST_ID = {Id}") +
                Db.Count($"SALESTORE_STORAGE.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = {Id} AND ENDDATE IS NOT NULL");
        }

        /// <summary>
        /// Archived details, headers, seller stock logs and back rows, then each stock row's OTHER_COUNT/GOODSSTOCK_STATE.
        /// </summary>
        private static object Seller(int Id)
        {
            // Returns five space-separated fields; stock logs are matched by SELLER_ID because
            // SetUp gives both stock rows the seller id Id.
            return Db.Value($@"SELECT concat_ws(' ', (SELECT COUNT(*) FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = {Id}),
                (SELECT COUNT(*) FROM SELLER_STORAGE.T_GOODSDELIVER WHERE SALESTOREPROINST_ID = {Id}),
                (SELECT COUNT(*) FROM SELLER_STORAGE.T_STOCKLOG WHERE SELLER_ID = {Id}),
                (SELECT COUNT(*) FROM SELLER_STORAGE.T_GOODSSTOCK_BACK WHERE GOODSSTOCK_ID IN ({Id}, {Id + 1})),
                (SELECT string_agg(OTHER_COUNT || '/' || GOODSSTOCK_STATE, ',' ORDER BY GOODSSTOCK_ID) FROM SELLER_STORAGE.T_GOODSSTOCK WHERE SELLER_ID = {Id}))");
        }

        [Fact]
        public void PutInStorageReversesTheDeliveryIntoSellerStorage()
        {
            SetUp(301, true);

            // Traced: stock 301's back row goes from 5/5/17.5/15 to 17/17/59.50/51.00 by adding
            // 12, 42 and 36, and the header's -50 and -72 are -(42 + 8) and -(60 + 12).
            Assert.True(Db.Run(p => p.PutInStorage, 200300, 5301));

            // details negated, costs at the stock row's moving prices (12 at 3.50 gives -42.00)
            Assert.Equal("-12 -12 -42 -60 -42.00 -36.00 0 9; -4 -4 -8 -12 -8.00 -6.00 0 9", Db.Value(@"SELECT string_agg(concat_ws(' ',
                DELIVER_COUNT, DELIVER_TOTALCOUNT, DELIVER_PRICE, DELIVER_SELLPRICE, DELIVER_TAXCOST, DELIVER_COST, LAST_COUNT, STORAGE_STATE),
                '; ' ORDER BY GOODSDELIVERDETAIL_ID) FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = 301"));
            // one header, with the negated sums and the distinct service areas and shops of its details
            Assert.Equal("-50 -72 4000 t 7,8 70,80", Db.Value(@"SELECT string_agg(concat_ws(' ', ACTUAL_TAXAMOUNT, ACTUAL_AMOUNT,
                DELIVER_STATE, PROINST_ENDDATE IS NOT NULL, SERVERPART_IDS, SERVERPARTSHOP_IDS), '; ')
                FROM SELLER_STORAGE.T_GOODSDELIVER WHERE SALESTOREPROINST_ID = 301"));
            // the remaining stock before the change, under 9000 and the delivery's id
            Assert.Equal("1 301 20 301; 1 302 30 301", Db.Value(@"SELECT string_agg(concat_ws(' ', WAREHOUSE_ID, SELLERCOMMODITY_ID,
                OVERPLUSCOUNT, BILL_ID), '; ' ORDER BY SELLERCOMMODITY_ID) FROM SELLER_STORAGE.T_STOCKLOG WHERE STOCKLOG_TYPE = 9000 AND SELLER_ID = 301"));
            // OTHER_COUNT grows by the delivered count; 8000 becomes 1000, 2000 stays
            Assert.Equal("2 1 2 2 12/1000,5/2000", Seller(301));
            // the existing back row grows; stock 302 gets one from the sequence, with reason 3000
            Assert.Equal("301 17 17 59.50 51.00 3.50 3.00 f; 302 4 4 8.00 6.00 2.00 1.50 3000 t", Db.Value(@"SELECT string_agg(concat_ws(' ',
                GOODSSTOCK_ID, TOTAL_COUNT, SURPLUS_STOCK, SURPLUS_TAXPRICE, SURPLUS_PRICE, MOVING_AVERAGEPRICE, MOVING_PURCHASEPRICE, REASON_TYPE,
                GOODSSTOCK_BACK_ID BETWEEN 1 AND (SELECT last_value FROM SELLER_STORAGE.SEQ_GOODSSTOCK_BACK)), '; ' ORDER BY GOODSSTOCK_ID)
                FROM SELLER_STORAGE.T_GOODSSTOCK_BACK WHERE GOODSSTOCK_ID IN (301, 302)"));
            // Archiving happens alongside the seller reversal; the same count is expected without
            // NextId below.
            Assert.Equal(5, Archived(301));
        }

        [Fact]
        public void PutInStorageSumsTwoDetailsOfOneStockItem()
        {
            SetUp(351, true);
            // A third detail, for stock 352 and with no service area or shop, gives 352 a
            // delivered total of 4 + 6 = 10, so its new back row holds 10 × 2.00 = 20.00 and 10 ×
            // 1.50 = 15.00.
            Db.Execute(@"INSERT INTO SELLER_RUNNING.T_GOODSDELIVERDETAIL (GOODSDELIVERDETAIL_ID, GOODSDELIVER_ID, GOODSSTOCK_ID,
                DELIVER_COUNT, DELIVER_TOTALCOUNT, DELIVER_PRICE, DELIVER_SELLPRICE, SALESTOREPROINST_ID) VALUES (353, 351, 352, 6, 6, 12, 18, 351)");

            Assert.True(Db.Run(p => p.PutInStorage, 200300, 5351));

            // the stock log holds stock 352's 30 once, and its new back row sums both details (4 + 6 at 2.00 and 1.50)
            Assert.Equal("30", Db.Value("SELECT string_agg(OVERPLUSCOUNT::text, ',') FROM SELLER_STORAGE.T_STOCKLOG WHERE SELLERCOMMODITY_ID = 352"));
            Assert.Equal("10 10 20.00 15.00", Db.Value(@"SELECT string_agg(concat_ws(' ', TOTAL_COUNT, SURPLUS_STOCK, SURPLUS_TAXPRICE,
                SURPLUS_PRICE), '; ') FROM SELLER_STORAGE.T_GOODSSTOCK_BACK WHERE GOODSSTOCK_ID = 352"));
        }

        [Fact]
        public void PutInStorageWithoutNextIdLeavesTheSellerAlone()
        {
            SetUp(311, false);

            Assert.True(Db.Run(p => p.PutInStorage, 200300, 5311));

            // Without NextId the seller rows keep their seeded values: no archived details,
            // headers or logs, only the seeded back row, and 0/8000 and 1/2000.
            Assert.Equal("0 0 0 1 0/8000,1/2000", Seller(311));
            Assert.Equal(5, Archived(311));
        }

        [Fact]
        public void PutInStorageThatFailsRollsEverythingBack()
        {
            SetUp(321, true);
            // A storage process row with id 321 already exists, so archiving the same id fails on
            // its duplicate key; its ENDDATE is NULL, so Archived does not count it.
            Db.Execute("INSERT INTO SALESTORE_STORAGE.T_SALESTOREPROINST VALUES (321, 5321, 1, NULL)");
            SaleStoreProInst plugin = new SaleStoreProInst();

            // The instance is passed in so that its ErrorString can be read after the false result
            // and the rollback.
            Assert.False(Db.Run(p => p.PutInStorage, 200300, 5321, plugin));

            Assert.Contains("duplicate key", plugin.ErrorString);
            // Seller matches the untouched seed, so no seller change outlives the rollback.
            Assert.Equal("0 0 0 1 0/8000,1/2000", Seller(321));
            Assert.Equal(0, Archived(321));
        }

        [Fact]
        public void EndAndDeleteRemoveTheDeliveriesOnlyWithNextId()
        {
            SetUp(331, true);
            SetUp(341, false);

            // EndProcess runs on the process with NextId and DeleteProcess on the one without, so
            // the two running removals are checked together.
            Assert.True(Db.Run(p => p.EndProcess, 200300, 5331));
            Assert.True(Db.Run(p => p.DeleteProcess, 200300, 5341));

            foreach (int id in new[] { 331, 341 })
                Assert.Equal(0, Db.Count($"SALESTORE_RUNNING.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = {id}") +
                    Db.Count($"SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = {id}") +
                    Db.Count($"SALESTORE_RUNNING.T_BACKCOMMODITY WHERE SALESTOREPROINST_ID = {id}"));
            // With NextId the running delivery, one header and two details, is removed; without it
            // all three rows remain, hence 3.
            Assert.Equal(0, Db.Count("SELLER_RUNNING.T_GOODSDELIVER WHERE GOODSDELIVER_ID = 331") +
                Db.Count("SELLER_RUNNING.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = 331"));
            Assert.Equal(3, Db.Count("SELLER_RUNNING.T_GOODSDELIVER WHERE GOODSDELIVER_ID = 341") +
                Db.Count("SELLER_RUNNING.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = 341"));
        }
    }
}
