<%@ Control Language="C#" Inherits="controls_module_medicalSymptoms" %>
<asp:Label ID="hfSymptoms" runat="server" Visible="false" /><asp:Label ID="hfTrauma" runat="server" Visible="false" />
<p><asp:Label ID="lblSymptomHeading" runat="server" /></p>
<asp:GridView ID="grdSymptoms" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" GridLines="None" OnRowDataBound="grdSymptoms_RowDataBound">
<Columns>
    <asp:TemplateField HeaderText="Symptom"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><%# Server.HtmlEncode(Eval("symptom").ToString()) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Past"><ItemTemplate><asp:RadioButton ID="optPast" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Current"><ItemTemplate><asp:RadioButton ID="optCurrent" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Never"><ItemTemplate><asp:RadioButton ID="optNever" runat="server" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<div id="divTrauma" runat="server"><h5>Has your child experienced any of these events?</h5>
<asp:GridView ID="grdTrauma" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" GridLines="None" OnRowDataBound="grdTrauma_RowDataBound">
<Columns>
    <asp:TemplateField HeaderText="Event"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><%# Server.HtmlEncode(Eval("traumaticEvent").ToString()) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Yes"><ItemTemplate><asp:RadioButton ID="optYes" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="No"><ItemTemplate><asp:RadioButton ID="optNo" runat="server" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView></div>
<div class="form-group"><label><asp:Label ID="lblDrugHeading" runat="server" /></label><textarea id="txtDrugsTaken" runat="server" class="form-control" rows="3"></textarea></div>
