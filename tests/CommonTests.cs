/*
 * Checks the plug-in both directly and through the engine's interfaces. It covers the activity
 * hooks, the lookup of the running process by process id, copying and deleting approvals, an
 * operation type with no case, and a failed archive. Tests that call the plug-in's methods
 * directly open their own Transaction and commit only when the rows must stay.
 */
using System;
using SuperMap.RealEstate.SaleStore.Plugins;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;
using Xunit;

namespace SaleStore.Tests
{
    /// <summary>
    /// The act hooks, the lookup of the running record, the approval helpers and the
    /// handlers' errors.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void ActHooksLetTheStepGoAhead()
        {
            IWorkFlowActInstDataAction act = new SaleStoreProInst();
            ProInst proInst = Db.ProInst(200100, 5999, null);

            // Every hook returns true, even for a process id with no running row and a null
            // transaction.
            Assert.True(act.OverRuling(proInst) && act.OverRuled(proInst) && act.Transferring(proInst) &&
                act.Transfered(proInst) && act.TurnOvering(proInst) && act.TurnOvered(proInst));
        }

        [Fact]
        public void LookupFindsTheRunningRecordAndAnUnknownProcessThrows()
        {
            Db.Execute("INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES (501, 5501, NULL, NULL)");
            SaleStoreProInst plugin = new SaleStoreProInst();
            using (Transaction transaction = new Transaction(Db.ConnectionString))
            {
                // The instance method and ProInstHelper both find running row 501 from process id
                // 5501.
                Assert.Equal(501, plugin.GetPropertyProinst(Db.ProInst(200100, 5501, transaction)).SALESTOREPROINST_ID);
                Assert.Equal(501, ProInstHelper.GetPropertyProinst(Db.ProInst(200100, 5501, transaction)).SALESTOREPROINST_ID);

                ProInst unknown = Db.ProInst(200100, 5999, transaction);
                // Process id 5999 has no running row, so the lookup throws with this message, and
                // so does each handler.
                Assert.Equal("无法获取ProInst实例对象！", Assert.Throws<Exception>(() => plugin.GetPropertyProinst(unknown)).Message);
                Assert.Throws<Exception>(() => ProInstHelper.GetPropertyProinst(unknown));
                Assert.Throws<Exception>(() => plugin.EndProcess(unknown));
                Assert.Throws<Exception>(() => plugin.PutInStorage(unknown));
                Assert.Throws<Exception>(() => plugin.DeleteProcess(unknown));
            }
        }

        [Fact]
        public void ApprovalsAreCopiedIntoStorageThenDeleted()
        {
            Db.Execute(@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES (511, 5511, NULL, NULL);
                INSERT INTO SALESTORE_RUNNING.T_APPROVED VALUES (511, 511), (512, 511)");
            SaleStoreProInst plugin = new SaleStoreProInst();
            using (Transaction transaction = new Transaction(Db.ConnectionString))
            {
                var record = plugin.GetPropertyProinst(Db.ProInst(200100, 5511, transaction));
                // Approvals are copied before the running rows are deleted, and both steps happen
                // in the one transaction committed below.
                plugin.PutInStorageCommonInfo(record);
                plugin.DeleteCommonInfo(record);
                transaction.Commit();
            }

            // Both approval ids, 511 and 512, are in storage.
            Assert.Equal("511,512", Db.Value("SELECT string_agg(APPROVED_ID::TEXT, ',' ORDER BY 1) FROM SALESTORE_STORAGE.T_APPROVED WHERE SALESTOREPROINST_ID = 511"));
            Assert.Equal(0, Db.Count("SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = 511"));
        }

        [Fact]
        public void AnOperationTypeWithNoCaseThrowsAndChangesNothing()
        {
            // These two running rows must survive the failed calls.
            Db.Execute(@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES (521, 5521, NULL, NULL);
                INSERT INTO SALESTORE_RUNNING.T_APPROVED VALUES (521, 521)");

            // The plug-in handles no case for type 200400, so each of the three handlers throws
            // this message.
            foreach (Func<IWorkFlowProInstDataAction, Func<ProInst, bool>> handler in new Func<IWorkFlowProInstDataAction, Func<ProInst, bool>>[] {
                p => p.EndProcess, p => p.PutInStorage, p => p.DeleteProcess })
                Assert.Equal("Plugins尚未配置", Assert.Throws<Exception>(() => Db.Run(handler, 200400, 5521)).Message);

            // 1 + 1 = 2 rows remain, so none of the handlers deleted anything.
            Assert.Equal(2, Db.Count("SALESTORE_RUNNING.T_SALESTOREPROINST WHERE SALESTOREPROINST_ID = 521") +
                Db.Count("SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = 521"));
        }

        [Fact]
        public void AFailedArchiveRollsBackAndItsMessagesAddUp()
        {
            // A storage row with key 531 already exists, so archiving process 531 runs into a
            // duplicate key.
            Db.Execute(@"INSERT INTO SALESTORE_RUNNING.T_SALESTOREPROINST VALUES (531, 5531, NULL, NULL);
                INSERT INTO SALESTORE_STORAGE.T_SALESTOREPROINST VALUES (531, 5531, NULL, NULL)");
            SaleStoreProInst plugin = new SaleStoreProInst();

            // The plug-in returns false instead of throwing, and Db.Run rolls the transaction
            // back.
            Assert.False(Db.Run(p => p.PutInStorage, 200100, 5531, plugin));
            string first = plugin.ErrorString;
            Assert.False(Db.Run(p => p.PutInStorage, 200100, 5531, plugin));

            Assert.Contains("duplicate key", first);
            // The same plug-in object appends each error text, so two failures give the text
            // twice.
            Assert.Equal(first + first, plugin.ErrorString);
            // No business log or stock log survives the rollback.
            Assert.Equal(0, Db.Count("T_BUSINESSLOG WHERE BILL_ID = 531") + Db.Count("SALESTORE_STORAGE.T_STOCKLOG WHERE BILL_ID = 531"));
        }
    }
}
