/*
 * Backs a SharePoint layouts page that hosts a status-update user control; the code-behind adds no
 * load logic and opens the page to anonymous visitors.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Taxonomy;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Web.Script.Serialization;

namespace SearchForCollaborators.Layouts.StatusUpdate
{
    public class Status_Update : LayoutsPageBase
    {
        #region HTML Control Declarations

        protected System.Web.UI.UserControl userControlStatusUpdate;
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returning true tells LayoutsPageBase not to require an authenticated user before it
        /// renders this page.
        /// </summary>
        protected override bool AllowAnonymousAccess
        {
            get
            {
                return true;
            }
        }

    }
}
