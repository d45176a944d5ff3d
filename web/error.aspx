<%@ Page Language="C#" MasterPageFile="~/site.master" Title="Error" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <div class="alert alert-danger">Something went wrong. The error has been logged. <a href="/home">Back to the home page</a></div>
</asp:Content>
