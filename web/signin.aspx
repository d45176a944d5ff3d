<%@ Page Language="C#" MasterPageFile="~/site.master" Inherits="signin_page" Title="Sign in" %>
<%-- Stand-in for the program's sign-in, which is not part of this code: choose an active user. --%>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <div class="form-inline">
        <asp:DropDownList ID="ddUser" runat="server" CssClass="form-control" DataTextField="email" DataValueField="recId" />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" CssClass="btn btn-primary" OnClick="btnSignIn_Click" />
    </div>
</asp:Content>
