/*
 * Code-behind for a SharePoint layouts application page that hosts the matching-expertise user
 * control declared in its markup. Page_Load adds no behaviour of its own.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace SearchForCollaborators.Layouts.SearchForCollaborators
{
    public partial class Users_With_Matching_Expertise : LayoutsPageBase
    {
        protected UserControl UserControlMatchingExpertise;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
