<%@ Control Language="C#" Inherits="controls_module_medicalHistory" %>
<asp:UpdatePanel ID="upMedicalHistory" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Label ID="hfSpecifiedConditions" runat="server" Visible="false" /><asp:Label ID="hfFamily" runat="server" Visible="false" /><asp:Label ID="hfTreated" runat="server" Visible="false" />
<asp:Label ID="hfSocial" runat="server" Visible="false" /><asp:Label ID="hfPastCurrentData" runat="server" Visible="false" />
<p><asp:Label ID="lblConditions" runat="server" /></p>
<asp:GridView ID="grdSpecifiedConditions" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" GridLines="None" OnRowDataBound="grdSpecifiedConditions_RowDataBound">
<Columns>
    <asp:TemplateField HeaderText="Condition"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><%# Server.HtmlEncode(Eval("condition").ToString()) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Past"><ItemTemplate><asp:RadioButton ID="optPast" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Current"><ItemTemplate><asp:RadioButton ID="optCurrent" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Never"><ItemTemplate><asp:RadioButton ID="optNever" runat="server" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<div class="form-group"><label>Serious illnesses, operations or injuries</label><input type="text" id="txtHistorySeriousConditions" runat="server" class="form-control" /></div>
<div class="form-group"><label>Has anyone in the family had any of these conditions?</label>
<asp:CheckBoxList ID="familyConditions" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" CssClass="checkbox-inline">
    <asp:ListItem Value="Diabetes">Diabetes</asp:ListItem><asp:ListItem Value="Heart disease">Heart disease</asp:ListItem><asp:ListItem Value="Cancer">Cancer</asp:ListItem>
    <asp:ListItem Value="High blood pressure">High blood pressure</asp:ListItem><asp:ListItem Value="Arthritis">Arthritis</asp:ListItem>
</asp:CheckBoxList></div>
<div class="form-group"><label>Were they treated?</label>
<asp:RadioButtonList ID="familyTreated" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><asp:ListItem Value="Yes">Yes</asp:ListItem><asp:ListItem Value="No">No</asp:ListItem></asp:RadioButtonList></div>
<div class="form-group"><label>Hereditary conditions</label><input type="text" id="txtHistoryHereditaryConditions" runat="server" class="form-control" /></div>
<p><asp:Label ID="lblCurrent" runat="server" /></p>
<asp:GridView ID="grdPastCurrentConditions" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" GridLines="None" OnRowDataBound="grdPastCurrentConditions_RowDataBound">
<Columns>
    <asp:TemplateField HeaderText="Condition"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><%# Server.HtmlEncode(Eval("condition").ToString()) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Age at treatment"><ItemTemplate><asp:TextBox ID="txtTreatmentAge" runat="server" CssClass="form-control" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Type of care"><ItemTemplate><asp:TextBox ID="txtCareType" runat="server" CssClass="form-control" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Care giver"><ItemTemplate><asp:TextBox ID="txtCareGiver" runat="server" CssClass="form-control" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<div id="divSocialHistory" runat="server"><h5>Social history</h5>
<asp:GridView ID="grdSocialHistory" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" GridLines="None" OnRowDataBound="grdSocialHistory_RowDataBound">
<Columns>
    <asp:TemplateField HeaderText="Habit"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><%# Server.HtmlEncode(Eval("condition").ToString()) %>
        <span id="divCigarettes" runat="server"><asp:CheckBox ID="chkCigarettes" runat="server" Text="Cigarettes" /></span>
        <span id="divCigars" runat="server"><asp:CheckBox ID="chkCigars" runat="server" Text="Cigars" /></span>
        <span id="divPipe" runat="server"><asp:CheckBox ID="chkPipe" runat="server" Text="Pipe" /></span></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Daily"><ItemTemplate><asp:RadioButton ID="optDaily" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Weekends"><ItemTemplate><asp:RadioButton ID="optWeekends" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Occasionally"><ItemTemplate><asp:RadioButton ID="optOccassionally" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Never"><ItemTemplate><asp:RadioButton ID="optNever" runat="server" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView></div>
</ContentTemplate></asp:UpdatePanel>
