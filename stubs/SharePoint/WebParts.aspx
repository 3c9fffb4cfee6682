<%@ Page Language="C#" %>
<%-- Stands in for a SharePoint page to which a person added both web parts: it creates each part as SharePoint does and,
     as a zone renders a part inside its own chrome, renders what the part loads (Mono can't render a WebPart's own tag).
     Mono's Part hides Control.Controls: the controls a part adds are in ((Control)part).Controls. --%>
<script runat="server">
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Zone.Controls.Add(new SearchForCollaborators.Users_With_Matching_Expertise.Users_With_Matching_Expertise { ID = "UsersWithMatchingExpertise" });
        Zone.Controls.Add(new SearchForCollaborators.Status_Update.Status_Update { ID = "StatusUpdate" });
        Zone.SetRenderMethodDelegate((writer, zone) =>
        {
            foreach (Control part in zone.Controls)
                foreach (Control control in part.Controls)
                    control.RenderControl(writer);
        });
    }
</script>
<html>
<head runat="server">
    <title>Search For Collaborators</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:PlaceHolder ID="Zone" runat="server" />
    </form>
</body>
</html>
