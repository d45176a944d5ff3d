<%@ Control Language="C#" Inherits="controls_module_featuredProducts" %>
<div class="row">
    <asp:Repeater ID="rptFeaturedProducts" runat="server">
        <ItemTemplate>
            <div class="col-md-3">
                <h4><asp:LinkButton ID="lnkViewProduct" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkViewProduct_Click"><%# Server.HtmlEncode(Eval("name").ToString()) %></asp:LinkButton></h4>
                <asp:LinkButton ID="lnkViewRange" runat="server" CommandArgument='<%# Eval("categoryId") %>' OnClick="lnkViewRange_Click">View the range</asp:LinkButton>
            </div>
        </ItemTemplate>
    </asp:Repeater>
</div>
