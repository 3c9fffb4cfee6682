namespace SearchForCollaborators.Status_Update
{
    public partial class Status_UpdateUserControl
    {
        protected global::System.Web.UI.WebControls.Label lblFrom;

        protected global::System.Web.UI.WebControls.LinkButton lnkJoin;

        protected global::System.Web.UI.WebControls.LinkButton lnkReject;
    }
}
