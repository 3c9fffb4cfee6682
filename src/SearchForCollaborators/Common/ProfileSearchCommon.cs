/*
 * Data and mail helpers for collaboration requests. LINQ to SQL updates set the Deleted flag on
 * aspnet_Request_Status rows, two stored procedures list and insert requests, and an SMTP helper
 * sends HTML mail. Every database call uses the AspNetSqlMembershipProvider connection string.
 * GetRequestStatus and InsertRequest share the ADO.NET fields, and each of them replaces those
 * fields on every call.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using Microsoft.SharePoint.WebControls;
using System.Net.Mail;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SearchForCollaborators
{
    class ProfileSearchCommon
    {
        #region "Variables"
        /// <summary>
        /// Shared by the stored-procedure methods. Each call assigns new connection, command and
        /// adapter instances, so nothing from an earlier call is reused.
        /// </summary>
        SqlConnection connection = new SqlConnection();
        SqlCommand command = null;
        DataSet dsID = null;
        SqlDataAdapter daID = null;

        #endregion

        #region "Method"
        /// <summary>
        /// Soft-deletes a request by setting Deleted = true on every row with this RequestID, and
        /// SubmitChanges writes the tracked changes. If no row matches, nothing is written.
        /// RequestAgainRow clears the same flag.
        /// </summary>
        public void RequestStatusDeleteRow(long requestID)
        {
            using (DataContext db = new DataContext(ConfigurationManager.ConnectionStrings["AspNetSqlMembershipProvider"].ConnectionString)) 
            {
                var res = from result in db.GetTable<RequestStatus>()
                          where result.RequestID == requestID
                          select result;

                foreach (RequestStatus rs in res)
                {
                    rs.Deleted = true;
                }
                db.SubmitChanges(); 
            }
        }      
        /// <summary>
        /// Runs aspnet_Users_ShowRequest for the given sender and returns its result sets in a new
        /// DataSet. Callers read Tables[0].
        /// </summary>
        public DataSet GetRequestStatus(string reqFrom)
        {
            connection = new SqlConnection(ConfigurationManager.ConnectionStrings["AspNetSqlMembershipProvider"].ConnectionString);
            command = new SqlCommand("aspnet_Users_ShowRequest", connection);
            command.Parameters.AddWithValue("@RequestedFrom", reqFrom);
            command.CommandType = CommandType.StoredProcedure;
            dsID = new DataSet();
            daID = new SqlDataAdapter(command);
            connection.Open();            
            daID.Fill(dsID);
            connection.Close();
            return dsID;
        }
        public long InsertRequest(long requestID, string toUserID, string currentUserID)
        {  
            connection = new SqlConnection(ConfigurationManager.ConnectionStrings["AspNetSqlMembershipProvider"].ConnectionString);
            command = new SqlCommand("aspnet_Users_InsertRequest", connection);
            command.Parameters.AddWithValue("@RequestedTo", toUserID);
            command.Parameters.AddWithValue("@RequestedFrom", currentUserID);
            command.Parameters.AddWithValue("@RequestID", requestID).Direction = ParameterDirection.Output;
            command.CommandType = CommandType.StoredProcedure;
            connection.Open();
            command.ExecuteNonQuery();
            connection.Close();
            // Output parameter values are filled only after the command has run, so this read must
            // come after ExecuteNonQuery.
            return  Convert.ToInt64(command.Parameters["@RequestID"].Value);

        }
        /// <summary>
        /// Returns the part after the last '|', so "x|user1" gives "user1". If there is no '|',
        /// LastIndexOf returns -1, Substring throws, and the catch returns the current SharePoint
        /// user's login name unchanged.
        /// </summary>
        public string TrimCurrentUserID(string currentUserId)
        {
            try
            {
                string strNewString = currentUserId.Substring(currentUserId.LastIndexOf('|'));
                char[] charsToTrim = { '|' };
                return strNewString.Trim(charsToTrim).Trim();
            }
            catch
            {
                return SPContext.Current.Web.CurrentUser.LoginName;
            }
        }
        /// <summary>
        /// Sends an HTML mail through an SmtpClient that takes its settings from the application's
        /// mail configuration, and returns false if Send throws. The MailAddress constructors sit
        /// outside the try, so an invalid address throws to the caller.
        /// </summary>
        public bool SendMail(string to, string from, string subject, string strbody)
        {
            bool isSend = true;
            MailMessage objEmail = new MailMessage();
            objEmail.From = new MailAddress(from);
            objEmail.To.Add(new MailAddress(to));
            objEmail.Subject = subject;
            objEmail.Body = strbody;
            objEmail.IsBodyHtml = true;
            SmtpClient smtp = new SmtpClient();
            try
            {
                smtp.Send(objEmail);
            }
            catch
            {
                isSend = false;
            }
            return isSend;

        }

        /// <summary>
        /// Clears the Deleted flag on every row with this RequestID. The send-mail handler calls it
        /// after a successful send.
        /// </summary>
        public void RequestAgainRow(long requestID)
        {
            using (DataContext db = new DataContext(ConfigurationManager.ConnectionStrings["AspNetSqlMembershipProvider"].ConnectionString))           
            {
                var res = from result in db.GetTable<RequestStatus>()
                          where result.RequestID == requestID
                          select result;

                foreach (RequestStatus rs in res)
                {
                    rs.Deleted = false;
                }
                db.SubmitChanges();
            }
            
        }
        #endregion
    }
}
