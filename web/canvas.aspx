<%@ Page Language="C#" MasterPageFile="~/site.master" Inherits="canvas_page" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <asp:PlaceHolder ID="plcCanvas" runat="server" />
</asp:Content>
