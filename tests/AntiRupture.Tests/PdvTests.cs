/*
 * Sends rupture and award reports from a pharmacy screen opened through a map info window. Each
 * test checks the screen the app returns to, and reads the stored records back through Query using
 * the seed account ids.
 */
using System.Linq;
using Xunit;

namespace AntiRupture.Tests
{
    public class PdvTests : AppTest
    {
        [Fact]
        public void RuptureRecordsTheChosenProductsAndTurnsTheMarkerRed()
        {
            Login();
            // Tapping product rows 0 and 2 selects them, and row 2 then shows [x].
            var pdv = Do("info 0", "item pdv_product_list 0", "item pdv_product_list 2");
            Assert.Contains("pdv_account_name TextView \"Drogaria Santo Amaro\"", pdv);
            Assert.Contains("pdv_last_report TextView \"No report for this pharmacy yet.\"", pdv);
            Assert.Contains("row 2: [x] | *Novalgex 500 mg 20 comprimidos*", pdv);
            Assert.Contains("marker 0 red -23.6208,-46.6985", Do("tap pdv_send_rupture_button"));
            // Single throws unless exactly one rupture record exists for ACC-001, so the report
            // must have been stored once.
            var report = Query("select Id, Owner_Name from Activity Where Account_Id = 'ACC-001' AND Record_Type_Name = 'Pharmacy_Call__c'").Single();
            Assert.Equal("João Silva", (string)report["Owner_Name"]);
            // Ordering by name makes the comparison with the two chosen products independent of
            // insertion order.
            var products = Query("select Product_Name from Activity_Product Where Activity_Id = '" + report["Id"] + "' order by Product_Name");
            Assert.Equal(new[] { "Cardiovyx 25 mg 30 comprimidos", "Novalgex 500 mg 20 comprimidos" }, products.Select(p => (string)p["Product_Name"]));
        }

        [Fact]
        public void AwardIsRecordedAndTurnsTheMarkerGreen()
        {
            Login();
            var pdv = Do("info 2");
            Assert.Contains("pdv_account_name TextView \"Drogaria Alto da Boa Vista\"", pdv);
            Assert.Contains("pdv_last_report TextView \"Last report: Award on", pdv);
            Assert.Contains("marker 2 green -23.614,-46.705", Do("tap pdv_send_award_button"));
            // Two award records are expected: the one already shown as the last report, plus the
            // one just sent.
            Assert.Equal(2, Query("select Id from Activity Where Account_Id = 'ACC-003' AND Record_Type_Name = 'Award_Call__c'").Count);
        }

        [Fact]
        public void RuptureWithoutProductsIsNotSent()
        {
            Login();
            var alert = Do("info 0", "tap pdv_send_rupture_button");
            Assert.Contains("message TextView \"Select at least one missing product before reporting the rupture.\"", alert);
            Assert.StartsWith("[PDVViewActivity]", Do("tap btnYes"));
            // No activity of any record type may exist for ACC-001 after the refused send.
            Assert.Empty(Query("select Id from Activity Where Account_Id = 'ACC-001'"));
        }
    }
}
