/*
 * Calls ProfileSearchCommon directly against the database, without the site. It checks that
 * TrimCurrentUserID reduces a forms claims login to its address. It also checks that a request
 * shows in its sender's status list only between RequestAgainRow and RequestStatusDeleteRow.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace SearchForCollaborators.Tests
{
    public class RequestsTests
    {
        ProfileSearchCommon objProfileSearchCommon = new ProfileSearchCommon();

        [Fact]
        public void TrimCurrentUserIDKeepsTheAddressOfAFormsLogin()
        {
            Assert.Equal("alice@fabrikam.com", objProfileSearchCommon.TrimCurrentUserID("i:0#.f|aspnetsqlmembershipprovider|alice@fabrikam.com"));
        }

        [Fact]
        public void RequestIsListedOnlyOnceShownAndUntilDeleted()
        {
            // A new GUID address on each run keeps rows left by earlier runs out of this sender's
            // list.
            string from = Guid.NewGuid() + "@fabrikam.com";
            long id = objProfileSearchCommon.InsertRequest(0, "bob@fabrikam.com", from);
            Assert.Empty(objProfileSearchCommon.GetRequestStatus(from).Tables[0].Rows);

            objProfileSearchCommon.RequestAgainRow(id);
            DataRow row = objProfileSearchCommon.GetRequestStatus(from).Tables[0].Rows.Cast<DataRow>().Single();
            // The column must come back as Int64, since a boxed int would not equal the long id.
            Assert.Equal(id, row["RequestID"]);
            Assert.Equal("bob@fabrikam.com", row["RequestedTo"]);
            Assert.Equal("Pending", row["Status"]);

            objProfileSearchCommon.RequestStatusDeleteRow(id);
            Assert.Empty(objProfileSearchCommon.GetRequestStatus(from).Tables[0].Rows);
        }
    }
}
