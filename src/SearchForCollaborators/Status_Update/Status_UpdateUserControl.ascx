<%@ Control Language="C#" AutoEventWireup="true" Inherits="SearchForCollaborators.Status_Update.Status_UpdateUserControl" %>
<h3>Collaboration request</h3>
<p><asp:Label ID="lblFrom" runat="server" /> invites you to collaborate on Fabrikam.</p>
<p>
    <asp:LinkButton ID="lnkJoin" runat="server" Text="Join" OnClick="lnkJoin_Click" />
    <asp:LinkButton ID="lnkReject" runat="server" Text="Reject" OnClick="lnkReject_Click" />
</p>
