namespace SearchForCollaborators.Users_With_Matching_Expertise
{
    public partial class Users_With_Matching_ExpertiseUserControl
    {
        protected global::System.Web.UI.WebControls.Label lblMsg;

        protected global::System.Web.UI.WebControls.GridView gvMatchedProfileUsers;

        protected global::System.Web.UI.WebControls.Label lblNote;

        protected global::System.Web.UI.UpdatePanel upSendRequestUserDetail;

        protected global::System.Web.UI.WebControls.Panel pnlSendRequestUserDetail;

        protected global::System.Web.UI.WebControls.Label lblUserName;

        protected global::System.Web.UI.WebControls.Label lblContactNo;

        protected global::System.Web.UI.WebControls.Label lblEmail;

        protected global::System.Web.UI.WebControls.Label lblSendTo;

        protected global::System.Web.UI.WebControls.TextBox txtMessage;

        protected global::System.Web.UI.WebControls.ImageButton btnSendMail;

        protected global::System.Web.UI.WebControls.ImageButton btnCancel;

        protected global::System.Web.UI.WebControls.Label lblShowMailStatus;

        protected global::System.Web.UI.WebControls.Label lblStatusShow;

        protected global::System.Web.UI.WebControls.GridView gvShowRequestStatus;
    }
}
