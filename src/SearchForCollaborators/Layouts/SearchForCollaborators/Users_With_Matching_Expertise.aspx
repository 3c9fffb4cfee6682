<%@ Page Language="C#" AutoEventWireup="true" Inherits="SearchForCollaborators.Layouts.SearchForCollaborators.Users_With_Matching_Expertise" %>
<%@ Register TagPrefix="SearchForCollaborators" TagName="UsersWithMatchingExpertise" Src="~/_CONTROLTEMPLATES/SearchForCollaborators/Users With Matching Expertise/Users With Matching ExpertiseUserControl.ascx" %>
<html>
<head runat="server">
    <title>Users With Matching Expertise</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <SearchForCollaborators:UsersWithMatchingExpertise ID="UserControlMatchingExpertise" runat="server" />
    </form>
</body>
</html>
