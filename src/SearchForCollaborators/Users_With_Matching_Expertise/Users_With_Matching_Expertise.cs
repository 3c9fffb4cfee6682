using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.ComponentModel;
namespace SearchForCollaborators.Users_With_Matching_Expertise
{
    [ToolboxItemAttribute(false)]
    public class Users_With_Matching_Expertise : WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SearchForCollaborators/Users With Matching Expertise/Users With Matching ExpertiseUserControl.ascx";

        /// <summary>
        /// Loads the user control from _ascxPath. The path must match the deployed .ascx location,
        /// or LoadControl throws.
        /// </summary>
        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }

    }
}
