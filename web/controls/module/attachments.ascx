<%@ Control Language="C#" Inherits="controls_module_attachments" %>
<asp:UpdatePanel ID="upAttachments" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Repeater ID="rptAttachments" runat="server">
<HeaderTemplate><ul class="list-unstyled attachments"></HeaderTemplate>
<ItemTemplate><li><i class="fa fa-paperclip"></i> <%# Server.HtmlEncode(Eval("display").ToString()) %> <small><%# Eval("dateSaved", "{0:dd/MM/yyyy HH:mm}") %></small></li></ItemTemplate>
<FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
</ContentTemplate></asp:UpdatePanel>
<script type="text/javascript">
    // Clears the file inputs of the upload dialogs when they close.
    function TaskFileUploadCancel() { $('.modal input[type=file]').val(''); }
</script>
