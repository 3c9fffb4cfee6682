/*
 * Handles the page opened from the accept link in a request mail. The query string supplies from,
 * status and requestID, and Page_Load shows the sender's name. The join or reject link sets the
 * Status column of the matching aspnet_Request_Status row, then registers a script that shows an
 * alert and redirects to /_forms/default.aspx. Exceptions in these handlers are swallowed.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Linq;


namespace SearchForCollaborators.Status_Update
{
    public partial class Status_UpdateUserControl : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string strReqFrom = Request.QueryString["from"];
                // HTML-encoded because the name comes straight from the query string.
                lblFrom.Text = HttpUtility.HtmlEncode(strReqFrom);
            }
            catch
            {
 
            }
        }

        /// <summary>
        /// Sets Status on every row whose RequestID matches. If no row matches, SubmitChanges has
        /// nothing to write.
        /// </summary>
        protected void UpdateResponse(int requestID, string Status)
        {
                    
          using (DataContext db = new DataContext(ConfigurationManager.ConnectionStrings["AspNetSqlMembershipProvider"].ConnectionString))            
            {
                var res = from result in db.GetTable<RequestStatus>()
                        where result.RequestID == requestID
                          select result;

                foreach (RequestStatus rs in res)
                {
                    rs.Status = Status;                   
                }
                db.SubmitChanges();
            }
        }

        protected void lnkJoin_Click(object sender, EventArgs e)
        {
            try
            {
                string Status = Request.QueryString["status"];
                // Acts only when both keys are present and status is exactly "Accepted". Any other
                // status value does nothing.
                if (Request.QueryString["status"] != null && Request.QueryString["requestID"] != null)
                {
                    string script = "";
                    if (Status == "Accepted")
                    {
                        script = "<script language='javascript'>";
                        script += "alert('Thanks for joining.');";
                        script += "window.location.replace('/_forms/default.aspx');";
                        script += "</script>";
                        // The update runs before the script is registered, so a parse or database
                        // failure, caught below, produces no alert or redirect. int.Parse throws
                        // on a non-numeric id or one outside the int range.
                        UpdateResponse(int.Parse(Request.QueryString["requestID"]), Status);
                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MyScript", script);
                    }
                }
            }
            catch
            {

            }
        }

        protected void lnkReject_Click(object sender, EventArgs e)
        {
            try
            {

                // Always writes "Rejected". The status key only has to be present in the query
                // string; its value is not checked.
                string Status = "Rejected";
                if (Request.QueryString["status"] != null && Request.QueryString["requestID"] != null)
                {
                    string script = "";

                    script = "<script language='javascript'>";
                    script += "alert('Thanks for your time.');";
                    script += "window.location.replace('/_forms/default.aspx');";
                    script += "</script>";
                    UpdateResponse(int.Parse(Request.QueryString["requestID"]), Status);

                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MyScript", script);

                }
            }
            catch
            {

            }
        }
    }
}
