<%@ Control Language="C#" Inherits="controls_module_media" %>
<asp:UpdatePanel ID="upMedia" runat="server">
    <ContentTemplate>
        <asp:Panel ID="pnlMediaList" runat="server">
            <h3><asp:Label ID="lblMediaListTitle" runat="server" /></h3>
            <asp:Repeater ID="rptMediaList" runat="server">
                <ItemTemplate>
                    <div class="media-item">
                        <h4><%# Server.HtmlEncode(Eval("title").ToString()) %></h4>
                        <p><%# Server.HtmlEncode(Eval("introduction").ToString()) %></p>
                        <asp:LinkButton ID="lnkReadMore" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkReadMore_Click">Read more</asp:LinkButton>
                    </div>
                </ItemTemplate>
            </asp:Repeater>
        </asp:Panel>
        <asp:Panel ID="pnlMediaItem" runat="server" Visible="false">
            <asp:LinkButton ID="lnkBackToMediaList" runat="server" OnClick="lnkBackToMediaList_Click">Back to the list</asp:LinkButton>
            <asp:Image ID="imgBanner" runat="server" CssClass="img-responsive" />
            <h3><asp:Label ID="lblMediaTitle" runat="server" /></h3>
            <p><asp:Label ID="lblAuthor" runat="server" /> <asp:Label ID="lblMediaDate" runat="server" /></p>
            <asp:Image ID="imgMediaTumb" runat="server" />
            <p class="lead"><asp:Label ID="lblIntroduction" runat="server" /></p>
            <asp:Label ID="lblMediaDetail" runat="server" />
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
