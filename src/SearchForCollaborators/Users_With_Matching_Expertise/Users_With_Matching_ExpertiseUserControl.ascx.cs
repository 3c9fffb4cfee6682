/*
 * Finds people whose profile interests or skills share a taxonomy term with the current user,
 * lists them in a grid, and lets the user email a collaboration request to one of them. A second
 * grid tracks the requests the user has sent. On first load ShowAllGrid builds a full-text query
 * from the user's profile, runs it, binds the results without the user, then binds the
 * request-status grid. Choosing a person opens a panel filled with the sender's own details.
 * Sending inserts a request row, fills a mail template that carries an accept link, mails it and
 * clears the row's Deleted flag. CurrentUserId, ToUserID and ToUserName are kept in view state so
 * that postback handlers can read values set on earlier requests.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Server.Search;
using Microsoft.Office.Server.Search.Query;
using System.Data;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint.Taxonomy;
using System.IO;
namespace SearchForCollaborators.Users_With_Matching_Expertise
{
    public partial class Users_With_Matching_ExpertiseUserControl : UserControl
    {
        public string strCurrentUser = string.Empty;
        public int requestID = 0;
        ProfileSearchCommon objProfileSearchCommon = new ProfileSearchCommon();
        /// <summary>
        /// Trimmed login of the current user, stored by QueryForSearchMatchingProfile on first load
        /// and null until then. It is used as the mail sender and to filter the user out of the
        /// search results.
        /// </summary>
        public string CurrentUserId
        {
            get
            {
                if (ViewState["UserFrm"] == null)
                {
                    return null;
                }
                else
                {
                    return ViewState["UserFrm"].ToString();
                }

            }
            set
            {
                ViewState["UserFrm"] = value;
            }
        }
        public string ToUserName
        {
            get
            {
                if (ViewState["ToUserName"] == null)
                {
                    return null;
                }
                else
                {
                    return ViewState["ToUserName"].ToString();
                }
            }
            set
            {
                ViewState["ToUserName"] = value;
            }
        }
        /// <summary>
        /// Recipient id taken from the chosen row's CommandArgument. SendMail uses it as the To
        /// address, so it has to be a valid mail address or MailAddress throws.
        /// </summary>
        public string ToUserID
        {
            get
            {
                if (ViewState["UserId"] == null)
                {
                    return null;
                }
                else
                {
                    return ViewState["UserId"].ToString();
                }
            }
            set
            {
                ViewState["UserId"] = value;
            }
        }

        /// <summary>
        /// Clears the status labels on every request. The search runs only on first load, and
        /// postbacks rely on grid view state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                lblMsg.Text = "";
                lblStatusShow.Text = "";
                lblShowMailStatus.Text = "";
                
                if (!IsPostBack)
                {
                    ShowAllGrid();
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Re-runs the whole search, because the result table is not kept between requests. This
        /// also rebinds the request-status grid.
        /// </summary>
        protected void gvMatchedProfileUsers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gvMatchedProfileUsers.PageIndex = e.NewPageIndex;
            ShowAllGrid();
        }

        /// <summary>
        /// Expects a LinkButton sender whose CommandArgument is "id,name". For example, "u1,Name
        /// One" gives ToUserID "u1" and ToUserName "Name One". An argument without a comma throws
        /// at userID[1], before the try.
        /// </summary>
        protected void gvMatchedProfileUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            LinkButton lnkbtn = (LinkButton)sender;
            string[] userID = lnkbtn.CommandArgument.Split(',');
            ToUserID = userID[0];
            ToUserName = userID[1];
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb CurrentWeb = currentSite.OpenWeb())
                {
                    try
                    {
                        txtMessage.Text = "";
                        string strCurrentUserID = string.Empty;
                        SPServiceContext serviceContext = SPServiceContext.GetContext(currentSite);
                        UserProfileManager upm = new UserProfileManager(serviceContext);
                        strCurrentUserID = SPContext.Current.Web.CurrentUser.LoginName;
                        UserProfile userProfile = upm.GetUserProfile(strCurrentUserID);
                        // Missing profile values become "Not Mentioned ". ConstructMailFormat
                        // later copies these labels into the mail template.
                        if (userProfile["PreferredName"].Value != null)
                        {
                            lblUserName.Text = userProfile["PreferredName"].Value.ToString();
                        }
                        else
                        {
                            lblUserName.Text = "Not Mentioned ";
                        }
                        if (userProfile["WorkEmail"].Value != null)
                        {
                            lblEmail.Text = userProfile["WorkEmail"].Value.ToString();
                        }
                        else
                        {
                            lblEmail.Text = "Not Mentioned ";
                        }
                        if (userProfile["CellPhone"].Value != null)
                        {
                            lblContactNo.Text = userProfile["CellPhone"].Value.ToString();
                        }
                        else
                        {
                            lblContactNo.Text = "Not Mentioned ";
                        }
                        if (ToUserID != null)
                        {
                            lblSendTo.Text = ToUserID;
                        }
                        else
                        {
                            lblSendTo.Text = "Not Find ";
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // The panel is shown even if the profile lookup failed inside the try.
            pnlSendRequestUserDetail.Visible = true;
        }

        protected void gvShowRequestStatus_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gvShowRequestStatus.PageIndex = e.NewPageIndex;
            ShowRequestStatus(CurrentUserId);
        }

        /// <summary>
        /// The checkbox carries its RequestID in an attribute set by RowDataBound. Checking it
        /// soft-deletes that request and rebinds the grid; unchecking does nothing. An empty
        /// attribute makes Convert.ToInt64 throw a FormatException.
        /// </summary>
        protected void gvShowRequestStatus_CheckedChanged(object sender, EventArgs e)
        {
            lblStatusShow.Text = null;
            lblShowMailStatus.Text = "";
            CheckBox chk = (CheckBox)sender;
            string RequestID = chk.Attributes["RequestID"];
            if (chk.Checked)
            {
                objProfileSearchCommon.RequestStatusDeleteRow(Convert.ToInt64(RequestID));
                ShowRequestStatus(CurrentUserId);
                lblStatusShow.Text = null;
            }
        }

        protected void gvShowRequestStatus_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView drView = (DataRowView)e.Row.DataItem;
                CheckBox chkDelete = (CheckBox)e.Row.FindControl("chkDelete");
                // Appending "" turns the value into a string, and DBNull becomes empty. WebControl
                // attributes are kept in view state, so the value is still available when
                // CheckedChanged runs on postback.
                chkDelete.Attributes.Add("RequestID", drView["RequestID"] + "");
            }
        }

        /// <summary>
        /// Order matters here. ConstructMailFormat inserts the request row and returns its id
        /// before the mail is sent, and only a successful send clears that row's Deleted flag. The
        /// finally hides the panel even when an exception escapes.
        /// </summary>
        protected void btnSendMail_Click(object sender, ImageClickEventArgs e)
        {
            lblStatusShow.Text = "";
            string subject = "Request to make collabration on Fabrikam";
            try
            {
                string strBody = string.Empty;
                long id = 0;
                ConstructMailFormat(out id, out strBody);
                // CurrentUserId is the From address and ToUserID is the To address.
                if (objProfileSearchCommon.SendMail(ToUserID, CurrentUserId, subject, strBody))
                {
                    lblShowMailStatus.Text = "Your request has been successfully sent.";
                    lblShowMailStatus.ForeColor = System.Drawing.Color.Green;
                    objProfileSearchCommon.RequestAgainRow(id);
                }
                else
                {
                    lblShowMailStatus.Text = "Your request could not be submitted, Please try again.";
                    lblShowMailStatus.ForeColor = System.Drawing.Color.Red;
                }

            }
            finally
            {
                pnlSendRequestUserDetail.Visible = false;
            }
        }

        protected void btnCancel_Click(object sender, ImageClickEventArgs e)
        {
            pnlSendRequestUserDetail.Visible = false;
        }

        /// <summary>
        /// Hides the send panel and binds the requests sent by reqFrom. If the first table is
        /// empty, a notice is shown instead.
        /// </summary>
        private void ShowRequestStatus(string reqFrom)
        {
            pnlSendRequestUserDetail.Visible = false;
            DataSet ds1 = objProfileSearchCommon.GetRequestStatus(reqFrom);
            gvShowRequestStatus.DataSource = ds1;
            gvShowRequestStatus.DataBind();
            if (ds1.Tables[0].Rows.Count == 0)
            {
                lblStatusShow.Text = "You don't have any request status to show.";
            }
        }
        #region  "Search User"
        /// <summary>
        /// Builds a FullTextSqlQuery over the People scope from the current user's SPS-Interests
        /// and SPS-Skills taxonomy terms. Terms from both fields share one parenthesised OR group.
        /// For example, interests {A} and skills {B} give AND ( Contains(Interests, '"A"') OR
        /// Contains(Skills, '"B"') ). Exceptions are swallowed, and the outputs take whatever had
        /// been built.
        /// </summary>
        protected void QueryForSearchMatchingProfile(out int countTerms, out StringBuilder searchQuery)
        {
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb CurrentWeb = currentSite.OpenWeb())
                {
                    StringBuilder sbMatchingProfiles = new StringBuilder();
                    SPServiceContext serviceContext = SPServiceContext.GetContext(currentSite);
                    UserProfileManager upm = new UserProfileManager(serviceContext);
                    string strCurrentUserID = SPContext.Current.Web.CurrentUser.LoginName;
                    UserProfile userProfile = upm.GetUserProfile(strCurrentUserID);
                    string strInterests = string.Empty;
                    string strExpertise = string.Empty;
                    int ctr = 1;
                    try
                    {
                        // Sets the view-state value that BindMatchingProfileGrid,
                        // ShowRequestStatus and the send handler read later.
                        CurrentUserId = objProfileSearchCommon.TrimCurrentUserID(strCurrentUserID);
                        if (userProfile["UserName"].Value != null)
                        {
                            sbMatchingProfiles.Append("SELECT PreferredName,Interests,Skills,UserName ");
                            sbMatchingProfiles.Append("FROM SCOPE() ");
                            sbMatchingProfiles.Append("WHERE \"SCOPE\" = 'People' ");

                            Term[] trmCollection = userProfile["SPS-Interests"].GetTaxonomyTerms();
                            if (trmCollection != null)
                            {
                                foreach (Term trmterm in trmCollection)
                                {
                                    if (trmterm != null)
                                    {
                                        // The first term of either field opens the group with "AND
                                        // (", and every later term, including all skills after any
                                        // interest, adds OR. Single quotes are doubled so that a
                                        // name containing an apostrophe stays inside the quoted
                                        // literal.
                                        if (ctr == 1)
                                            sbMatchingProfiles.Append("AND ( Contains(Interests, '\"" + trmterm.Name.Replace("'", "''") + "\"') ");
                                        else
                                            sbMatchingProfiles.Append("OR Contains(Interests, '\"" + trmterm.Name.Replace("'", "''") + "\"') ");
                                        ctr = ctr + 1;
                                    }
                                }
                            }

                            Term[] trmExpertiseCollection = userProfile["SPS-Skills"].GetTaxonomyTerms();
                            if (trmExpertiseCollection != null)
                            {
                                foreach (Term trmterm in trmExpertiseCollection)
                                {
                                    if (trmterm != null)
                                    {
                                        if (ctr == 1)
                                            sbMatchingProfiles.Append("AND ( Contains(Skills, '\"" + trmterm.Name.Replace("'", "''") + "\"') ");
                                        else
                                            sbMatchingProfiles.Append("OR Contains(Skills, '\"" + trmterm.Name.Replace("'", "''") + "\"') ");
                                        ctr = ctr + 1;
                                    }
                                }
                            }

                            // ctr starts at 1 and goes up by one per term, so here it equals terms
                            // + 1. With no terms it becomes 0, which tells ShowAllGrid to skip the
                            // search.
                            if (ctr > 1)
                                sbMatchingProfiles.Append(")");
                            else
                                ctr = 0;
                        }
                    }
                    catch
                    {

                    }
                    searchQuery = sbMatchingProfiles;
                    countTerms = ctr;
                }
            }
        }

        /// <summary>
        /// Runs the query for relevant results only, capped at 5000 rows, and returns the table
        /// even when it is empty. For an empty result, cntTerms above 1 means terms were in the
        /// query, so the no-match message is shown; otherwise the empty-profile message is shown.
        /// </summary>
        protected Microsoft.Office.Server.Search.Query.ResultTable ExecuteSearchQuery(StringBuilder searchQuery, int cntTerms)
        {
            FullTextSqlQuery query = new FullTextSqlQuery(SPContext.Current.Site);

            //Set the query text
            query.QueryText = searchQuery.ToString();

            query.ResultTypes = ResultType.RelevantResults;
            query.RowLimit = 5000;

            ResultTableCollection RTC = query.Execute();

            //get the relevant results
            ResultTable relevantResults = RTC[ResultType.RelevantResults];
            if (relevantResults.TotalRows == 0)
            {
                if (cntTerms > 1)
                    lblMsg.Text = "No matching search results were found.";
                else
                    lblMsg.Text = "The Interests and Expertise field in your profile is empty. Please add information to these fields to enable you to see people with similar expertise and interests. Leave these fields blank if you do not want to be identified by others.";
                return relevantResults;
            }
            else
            {
                return relevantResults;
            }
        }
        /// <summary>
        /// Copies search rows into a DataTable for the grid. Ordinals 0 to 3 follow the SELECT list
        /// PreferredName, Interests, Skills, UserName, and Skills goes into the Expertise column.
        /// Rows whose UserName exactly equals CurrentUserId are skipped.
        /// </summary>
        protected void BindMatchingProfileGrid(Microsoft.Office.Server.Search.Query.ResultTable relevantResults)
        {
            DataTable userProfile = new DataTable("UserProfile");
            DataColumn dcPreferredName = new DataColumn("PreferredName");
            DataColumn dcInterests = new DataColumn("Interests");
            DataColumn dcExpertise = new DataColumn("Expertise");
            DataColumn dcuserName = new DataColumn("UserName");
            userProfile.Columns.Add(dcPreferredName);
            userProfile.Columns.Add(dcInterests);
            userProfile.Columns.Add(dcExpertise);
            userProfile.Columns.Add(dcuserName);
            //showing results for each record that was found:
            string[] valueStringInterest;
            string[] valueStringExpertise;
            string strUserName;
            string strUser = string.Empty;
            while (relevantResults.Read())
            {
                strUser = relevantResults.GetValue(3).ToString();
                DataRow dr = userProfile.NewRow();
                if (strUser != CurrentUserId)
                {
                    if (relevantResults.GetString(0) != null)
                    {
                        dr["PreferredName"] = relevantResults.GetString(0);
                    }
                    
                    var objInterests = relevantResults.GetValue(1);
                    if (objInterests != DBNull.Value)
                    {
                        try
                        {
                            string InterestValue = "";
                            // Multi-valued properties come back as string[] and are joined with
                            // commas, so {"C#","SQL"} becomes "C#,SQL". A value of another type
                            // fails the cast and leaves the cell empty.
                            valueStringInterest = (string[])objInterests;
                            for (int i = 0; i <= valueStringInterest.Length - 1; i = i + 1)
                            {
                                InterestValue += valueStringInterest[i] + ",";
                            }
                            InterestValue = InterestValue.TrimEnd(new char[] { ',' });
                            dr["Interests"] = InterestValue;
                        }
                        catch
                        {

                        }
                    }
                    var objExpertise = relevantResults.GetValue(2);
                    if (objExpertise != DBNull.Value)
                    {
                        try
                        {
                            string ExpertiseValue = "";
                            valueStringExpertise = (string[])objExpertise;
                            for (int i = 0; i <= valueStringExpertise.Length - 1; i = i + 1)
                            {
                                ExpertiseValue += valueStringExpertise[i] + ",";
                            }
                            ExpertiseValue = ExpertiseValue.TrimEnd(new char[] { ',' });
                            dr["Expertise"] = ExpertiseValue;
                        }
                        catch
                        {

                        }
                    }
                    var objUserName = relevantResults.GetValue(3);
                    if (objUserName != null)
                    {
                        try
                        {
                            strUserName = objUserName.ToString();
                            dr["UserName"] = strUserName;
                        }
                        catch
                        {

                        }
                    }
                    userProfile.Rows.Add(dr);
                }
            }

            gvMatchedProfileUsers.DataSource = userProfile;
            gvMatchedProfileUsers.DataBind();
        }

        #endregion
        /// <summary>
        /// Entry point for the search. With no terms (ctrTerms 0) it shows the empty-profile
        /// message, and neither grid is bound.
        /// </summary>
        protected void ShowAllGrid()
        {
            int ctrTerms = 0;
            StringBuilder sbSearchQry = null;
            QueryForSearchMatchingProfile(out ctrTerms, out sbSearchQry);
            if (ctrTerms > 0)
            {
                Microsoft.Office.Server.Search.Query.ResultTable relevantResults = ExecuteSearchQuery(sbSearchQry, ctrTerms);
                BindMatchingProfileGrid(relevantResults);
                ShowRequestStatus(CurrentUserId);
            }
            else
                lblMsg.Text = "The Interests and Expertise field in your profile is empty. Please add information to these fields to enable you to see people with similar expertise and interests. Leave these fields blank if you do not want to be identified by others.";
        }
        /// <summary>
        /// Inserts the request row first to get its id, then fills the HTML template with the
        /// sender's details, the message, the recipient's name, the id and an accept link. If the
        /// template file is missing, the body is empty but the row still exists.
        /// </summary>
        protected void ConstructMailFormat(out long requestID, out string mailBody)
        {
            string[] strNewUrl = null;
            string strUrl = string.Empty;
            string strCurUrl = string.Empty;
            string strBody = string.Empty;
            strUrl = SPContext.Current.Web.Url;
            strNewUrl = strUrl.Split('/');
            if (strNewUrl.Length > 2)
            {
                strCurUrl = "http://" + strNewUrl[2] + "/my";
            }
            long id = objProfileSearchCommon.InsertRequest(0, ToUserID, CurrentUserId);
            // from, status and requestID are the query keys that the Status Update control reads
            // when the recipient accepts.
            string strBodyJoin = strCurUrl + "/_layouts/StatusUpdate/Status Update.aspx?from=" + lblUserName.Text + "&status=Accepted" + "&requestID=" + id;

            string strMailPath = Server.MapPath("~/_layouts/UsersWithMatchingExpertise/SendRequestEmailFormat.htm");
            if (File.Exists(strMailPath))
            {
                StreamReader sReader;
                sReader = new StreamReader(strMailPath);
                strBody = sReader.ReadToEnd();
                sReader.Dispose();

                strBody = strBody.Replace("@@@@User", lblUserName.Text.Trim());
                strBody = strBody.Replace("@@@@Email", lblEmail.Text.Trim());
                strBody = strBody.Replace("@@@@ContactNo", lblContactNo.Text.Trim());
                strBody = strBody.Replace("@@@@MsgBody", txtMessage.Text.Trim());
                strBody = strBody.Replace("@@@@SendTo", ToUserName.Trim());
                strBody = strBody.Replace("@@@@RequestID", id.ToString());
                strBody = strBody.Replace("@@@@AcceptLink", strBodyJoin);
            }

            mailBody = strBody;
            requestID = id;
        }
    }
}
