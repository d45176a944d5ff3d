<%@ Control Language="C#" Inherits="controls_module_diagnosis" %>
<asp:UpdatePanel ID="upDiagnosis" runat="server" UpdateMode="Conditional"><ContentTemplate>
<div id="divDiagnosis" runat="server" class="row diagnosis"></div>
</ContentTemplate></asp:UpdatePanel>
