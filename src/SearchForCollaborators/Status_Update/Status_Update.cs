using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.ComponentModel;
namespace SearchForCollaborators.Status_Update
{
    [ToolboxItemAttribute(false)]
    public class Status_Update : WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SearchForCollaborators/Status Update/Status UpdateUserControl.ascx";

        /// <summary>
        /// Loads the user control from _ascxPath. The path must match where the .ascx is deployed,
        /// or LoadControl throws.
        /// </summary>
        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }
}
