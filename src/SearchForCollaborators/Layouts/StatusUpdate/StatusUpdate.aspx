<%@ Page Language="C#" AutoEventWireup="true" Inherits="SearchForCollaborators.Layouts.StatusUpdate.Status_Update" %>
<%@ Register TagPrefix="SearchForCollaborators" TagName="StatusUpdate" Src="~/_CONTROLTEMPLATES/SearchForCollaborators/Status Update/Status UpdateUserControl.ascx" %>
<html>
<head runat="server">
    <title>Status Update</title>
</head>
<body>
    <form id="form1" runat="server">
        <SearchForCollaborators:StatusUpdate ID="userControlStatusUpdate" runat="server" />
    </form>
</body>
</html>
