/*
 * Drives the running site over HTTP with Browser, reading SITE_URL, SITE_DIR and MAIL_LOG from the
 * environment. It checks the matching-expertise page, the request panel and its mail, paging of
 * both grids, and the status page's Join and Reject links. Tests that need a known request list
 * first empty the signed-in user's requests and seed rows with ListRequest, because all tests
 * share one database. The two tests with a Category trait pass only in a run where the mail sink
 * or the database is stopped.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace SearchForCollaborators.Tests
{
    // Through the site that "bash site.sh test" starts, signed in as alice@fabrikam.com.
    public class SiteTests
    {
        /// <summary>
        /// Both URLs are fixed once when the class loads, so SITE_URL must be set before then.
        /// </summary>
        static readonly string SiteUrl = Environment.GetEnvironmentVariable("SITE_URL");
        static readonly string MatchingExpertiseUrl = SiteUrl + "/_layouts/SearchForCollaborators/Users_With_Matching_Expertise.aspx";
        ProfileSearchCommon objProfileSearchCommon = new ProfileSearchCommon();

        static Browser OpenRequestPanel(string preferredName)
        {
            Browser browser = new Browser().Open(MatchingExpertiseUrl);
            // Posting back the target of the link that shows the person's name opens the request
            // panel for that person.
            return browser.PostBack(browser.Link(preferredName), "");
        }

        static string SendRequest(string preferredName, string message)
        {
            // The log's length before the send marks where the new mail starts; a 1200-long log
            // before the send means the text from index 1200 on is returned.
            long mailLength = new FileInfo(Environment.GetEnvironmentVariable("MAIL_LOG")).Length;
            Browser browser = OpenRequestPanel(preferredName);
            // Click adds the image button's .x and .y fields, which is how the button's click
            // reaches the page, and puts the message under txtMessage's full field name.
            browser.Click("btnSendMail", browser.Field("txtMessage"), message);
            Assert.Contains("color:Green;\">Your request has been successfully sent.", browser.Html);
            return File.ReadAllText(Environment.GetEnvironmentVariable("MAIL_LOG")).Substring((int)mailLength);
        }

        static string AcceptLink(string mail)
        {
            // Gives an empty string when the mail has no accept link from Alice Wong; callers take
            // the request id after the last '=', so requestID=42 gives 42.
            return Regex.Match(mail, "href=\"(http://[^\"]+/my/_layouts/StatusUpdate/Status Update.aspx\\?from=Alice Wong&status=Accepted&requestID=\\d+)\"").Groups[1].Value;
        }

        // The row of the requests list that shows the request
        static string RequestRow(string html, long requestID)
        {
            // Singleline lets the lazy match run across line breaks up to the first closing row
            // tag; the quote after the id keeps 4 from matching RequestID="42", and a row that is
            // not rendered yields an empty string.
            return Regex.Match(html, "RequestID=\"" + requestID + "\">.*?</tr>", RegexOptions.Singleline).Value;
        }

        void ClearRequests()
        {
            // Deletes each request GetRequestStatus lists for the signed-in user; the cast to long
            // needs the column as Int64, or unboxing throws.
            foreach (DataRow row in objProfileSearchCommon.GetRequestStatus("alice@fabrikam.com").Tables[0].Rows)
                objProfileSearchCommon.RequestStatusDeleteRow((long)row["RequestID"]);
        }

        long ListRequest(string to)
        {
            long id = objProfileSearchCommon.InsertRequest(0, to, "alice@fabrikam.com");
            // RequestsTests shows that an inserted request is not listed until RequestAgainRow
            // runs on it.
            objProfileSearchCommon.RequestAgainRow(id);
            return id;
        }

        [Fact]
        public void ListsThePeopleWhoseInterestsOrSkillsMatchButNotTheUser()
        {
            string html = new Browser().Open(MatchingExpertiseUrl).Html;
            Assert.Contains("Bob Smith</a>", html);
            Assert.Contains("<td>machine learning</td><td>C#</td>", html);
            Assert.DoesNotContain("Alice Wong", html);
            Assert.DoesNotContain("Frank Miller", html);
            Assert.DoesNotContain("Grace Kim", html);
        }

        [Fact]
        public void ProfileWithoutInterestsOrSkillsGetsTheEmptyFieldMessage()
        {
            string profilesFile = Path.Combine(Environment.GetEnvironmentVariable("SITE_DIR"), "App_Data", "UserProfiles.xml");
            string profiles = File.ReadAllText(profilesFile);
            try
            {
                XDocument document = XDocument.Parse(profiles);
                // Removing the SPS- properties of the first Profile leaves it with no interests or
                // skills; the asserted message shows it is the signed-in user's profile.
                document.Root.Elements("Profile").First().Elements().Where(property => property.Name.LocalName.StartsWith("SPS-")).Remove();
                document.Save(profilesFile);
                Assert.Contains("The Interests and Expertise field in your profile is empty.", new Browser().Open(MatchingExpertiseUrl).Html);
            }
            finally
            {
                // Restoring the saved text in finally keeps later tests on the original profiles
                // even when the assertion fails.
                File.WriteAllText(profilesFile, profiles);
            }
        }

        [Fact]
        public void GridsShowTheirNextPage()
        {
            ClearRequests();
            // Six listed requests overflow the status grid's first page, and the earliest one is
            // expected on page 2, not page 1.
            long first = ListRequest(Guid.NewGuid() + "@fabrikam.com");
            for (int i = 0; i < 5; i++)
                ListRequest(Guid.NewGuid() + "@fabrikam.com");
            Browser browser = new Browser().Open(MatchingExpertiseUrl);
            Assert.Empty(RequestRow(browser.Html, first));

            // Page$2 is the GridView paging argument; the target is the grid's unique name inside
            // the UserControlMatchingExpertise control.
            browser.PostBack("UserControlMatchingExpertise$gvMatchedProfileUsers", "Page$2");
            Assert.Contains("Erin Lee</a>", browser.Html);
            Assert.DoesNotContain("Bob Smith</a>", browser.Html);

            // Posted from the page the first paging returned, so the second grid pages from that
            // state.
            browser.PostBack("UserControlMatchingExpertise$gvShowRequestStatus", "Page$2");
            Assert.Contains("Pending", RequestRow(browser.Html, first));
        }

        [Fact]
        public void RequestPanelShowsTheUserAndThePersonAndCancelClosesIt()
        {
            Browser browser = OpenRequestPanel("Carol Diaz");
            Assert.Contains("lblUserName\">Alice Wong<", browser.Html);
            Assert.Contains("lblEmail\">alice@fabrikam.com<", browser.Html);
            Assert.Contains("lblContactNo\">555-0101<", browser.Html);
            Assert.Contains("lblSendTo\">carol@fabrikam.com<", browser.Html);

            browser.Click("btnCancel");
            Assert.DoesNotContain("pnlSendRequestUserDetail", browser.Html);
        }

        [Fact]
        public void SendMailsTheFilledTemplateAndListsTheRequest()
        {
            string mail = SendRequest("Bob Smith", "Shall we hike?");
            // The mail carries the recipient's address and name, the message as its own paragraph
            // and the sender's contact number.
            Assert.Contains("To: bob@fabrikam.com", mail);
            Assert.Contains("Dear Bob Smith,", mail);
            Assert.Contains("<p>Shall we hike?</p>", mail);
            Assert.Contains("Contact number: 555-0101", mail);
            string link = AcceptLink(mail);
            // The id read from the accept link must also appear as the request number in the mail
            // body.
            long id = long.Parse(link.Substring(link.LastIndexOf('=') + 1));
            Assert.Contains("Request number: " + id, mail);

            string row = RequestRow(new Browser().Open(MatchingExpertiseUrl).Html, id);
            Assert.Contains("bob@fabrikam.com", row);
            Assert.Contains("Pending", row);
        }

        [Fact]
        [Trait("Category", "MailSinkStopped")]
        public void WithTheMailSinkStoppedSendFailsAndTheRequestStaysOutOfTheList()
        {
            // Emptied first, so the no-requests message can only mean that the failed send left
            // nothing listed.
            ClearRequests();
            Browser browser = OpenRequestPanel("Bob Smith");
            browser.Click("btnSendMail", browser.Field("txtMessage"), "Hello");
            Assert.Contains("color:Red;\">Your request could not be submitted, Please try again.", browser.Html);
            Assert.Contains("You don't have any request status to show.", new Browser().Open(MatchingExpertiseUrl).Html);
        }

        [Fact]
        public void TickingARequestTakesItOutOfTheList()
        {
            ClearRequests();
            Browser browser = new Browser().Open(MatchingExpertiseUrl);
            Assert.Contains("You don't have any request status to show.", browser.Html);

            ListRequest("dave@fabrikam.com");
            browser.Open(MatchingExpertiseUrl);
            string checkBox = browser.Field("chkDelete");
            // The checkbox's field name serves as the event target and, with the value on, as the
            // ticked field, as a checkbox that posts itself back does.
            browser.PostBack(checkBox, "", checkBox, "on");
            Assert.DoesNotContain("dave@fabrikam.com", browser.Html);
        }

        [Fact]
        public void AcceptLinkShowsTheSenderAndJoinAcceptsTheRequest()
        {
            string link = AcceptLink(SendRequest("Carol Diaz", "Shall we build a model?"));
            Browser browser = new Browser().Open(link);
            Assert.Contains("lblFrom\">Alice Wong</span>", browser.Html);

            browser.PostBack(browser.Link("Join"), "");
            Assert.Contains("alert('Thanks for joining.');window.location.replace('/_forms/default.aspx');", browser.Html);
            Assert.Contains("Accepted", RequestRow(new Browser().Open(MatchingExpertiseUrl).Html, long.Parse(link.Substring(link.LastIndexOf('=') + 1))));

            // %26 decodes to &, which the label shows HTML-encoded as &amp;, so the from value
            // appears as text, not markup.
            Assert.Contains("lblFrom\">Alice Wong (R&amp;D)</span>", new Browser().Open(link.Replace("from=Alice Wong", "from=Alice Wong (R%26D)")).Html);
        }

        [Fact]
        public void RejectRejectsTheRequest()
        {
            string link = AcceptLink(SendRequest("Dave O'Brien", "Chess at lunch?"));
            Browser browser = new Browser().Open(link);
            browser.PostBack(browser.Link("Reject"), "");
            Assert.Contains("alert('Thanks for your time.');", browser.Html);
            Assert.Contains("Rejected", RequestRow(new Browser().Open(MatchingExpertiseUrl).Html, long.Parse(link.Substring(link.LastIndexOf('=') + 1))));
        }

        [Fact]
        [Trait("Category", "DatabaseStopped")]
        public void WithTheDatabaseStoppedJoinAndRejectThankNoOne()
        {
            // With the database stopped any request id serves; neither Join nor Reject may answer
            // with an alert.
            Browser browser = new Browser().Open(SiteUrl + "/_layouts/StatusUpdate/Status Update.aspx?from=Alice Wong&status=Accepted&requestID=1");
            Assert.DoesNotContain("alert(", browser.PostBack(browser.Link("Join"), "").Html);
            Assert.DoesNotContain("alert(", browser.PostBack(browser.Link("Reject"), "").Html);
        }

        [Fact]
        public void StatusPageWithoutQueryStringChangesNothing()
        {
            Browser browser = new Browser().Open(SiteUrl + "/_layouts/StatusUpdate/Status Update.aspx");
            // Without a query string, Join only renders the invitation again, with no thank-you
            // alert.
            browser.PostBack(browser.Link("Join"), "");
            Assert.Contains("invites you to collaborate", browser.Html);
            Assert.DoesNotContain("alert(", browser.Html);
        }

        [Fact]
        public void WebPartsPageHostsBothControlsWorking()
        {
            Browser browser = new Browser().Open(SiteUrl + "/WebParts.aspx");
            // WebParts.aspx shows the status page's invitation text and the matching list, and the
            // Bob Smith link there opens the request panel.
            Assert.Contains("invites you to collaborate", browser.Html);

            browser.PostBack(browser.Link("Bob Smith"), "");
            Assert.Contains("lblSendTo\">bob@fabrikam.com<", browser.Html);
        }
    }
}
