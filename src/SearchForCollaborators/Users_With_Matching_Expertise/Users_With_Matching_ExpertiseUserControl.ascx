<%@ Control Language="C#" AutoEventWireup="true" Inherits="SearchForCollaborators.Users_With_Matching_Expertise.Users_With_Matching_ExpertiseUserControl" %>
<h3>People with matching interests and expertise</h3>
<asp:Label ID="lblMsg" runat="server" />
<asp:GridView ID="gvMatchedProfileUsers" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="3"
    OnPageIndexChanging="gvMatchedProfileUsers_PageIndexChanging">
    <Columns>
        <asp:TemplateField HeaderText="Name">
            <ItemTemplate>
                <asp:LinkButton ID="lnkUser" runat="server" Text='<%# Eval("PreferredName") %>'
                    CommandArgument='<%# Eval("UserName") + "," + Eval("PreferredName") %>' OnClick="gvMatchedProfileUsers_SelectedIndexChanged" />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="Interests" HeaderText="Interests" />
        <asp:BoundField DataField="Expertise" HeaderText="Expertise" />
    </Columns>
</asp:GridView>
<asp:Label ID="lblNote" runat="server" Text="Click a name to send that person a collaboration request." />
<asp:UpdatePanel ID="upSendRequestUserDetail" runat="server">
    <ContentTemplate>
        <asp:Panel ID="pnlSendRequestUserDetail" runat="server" Visible="false">
            <h4>Send a collaboration request</h4>
            From: <asp:Label ID="lblUserName" runat="server" /><br />
            E-mail: <asp:Label ID="lblEmail" runat="server" /><br />
            Contact number: <asp:Label ID="lblContactNo" runat="server" /><br />
            To: <asp:Label ID="lblSendTo" runat="server" /><br />
            Message:<br />
            <asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /><br />
            <asp:ImageButton ID="btnSendMail" runat="server" AlternateText="Send" OnClick="btnSendMail_Click" />
            <asp:ImageButton ID="btnCancel" runat="server" AlternateText="Cancel" OnClick="btnCancel_Click" />
        </asp:Panel>
        <asp:Label ID="lblShowMailStatus" runat="server" />
    </ContentTemplate>
</asp:UpdatePanel>
<h3>Your requests</h3>
<asp:Label ID="lblStatusShow" runat="server" />
<asp:GridView ID="gvShowRequestStatus" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="5"
    OnPageIndexChanging="gvShowRequestStatus_PageIndexChanging" OnRowDataBound="gvShowRequestStatus_RowDataBound">
    <Columns>
        <asp:TemplateField HeaderText="Delete">
            <ItemTemplate>
                <asp:CheckBox ID="chkDelete" runat="server" AutoPostBack="true" OnCheckedChanged="gvShowRequestStatus_CheckedChanged" />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="RequestedTo" HeaderText="Requested to" />
        <asp:BoundField DataField="Status" HeaderText="Status" />
        <asp:BoundField DataField="RequestedOn" HeaderText="Requested on" />
    </Columns>
</asp:GridView>
