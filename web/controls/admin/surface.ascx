<%@ Control Language="C#" Inherits="controls_admin_surface" %>
<%@ Register TagPrefix="surface" Namespace="framework_business" Assembly="App" %>
<%@ Register TagPrefix="uc" TagName="surfaceLookups" Src="~/controls/admin/surfaceLookups.ascx" %>
<%@ Register TagPrefix="uc" TagName="surfaceGrids" Src="~/controls/admin/surfaceGrids.ascx" %>
<%@ Register TagPrefix="uc" TagName="surfaceLookupCategories" Src="~/controls/admin/surfaceLookupCategories.ascx" %>
<asp:UpdatePanel ID="upSurface" runat="server" UpdateMode="Conditional">
    <Triggers>
        <asp:PostBackTrigger ControlID="lnkUpload" />
        <asp:PostBackTrigger ControlID="lnkExportTemplate" />
        <asp:PostBackTrigger ControlID="lnkExport" />
    </Triggers>
    <ContentTemplate>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSurfaceList" runat="server">
            <asp:Button ID="btnNewSurface" runat="server" Text="New surface app" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewSurface_Click" />
            <table class="table table-condensed">
                <tr><th>Surface app</th><th>Name</th><th>Active</th><th></th></tr>
                <asp:Repeater ID="rptSurfaceList" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Server.HtmlEncode(Eval("surface").ToString()) %></td><td><%# Server.HtmlEncode(Eval("name").ToString()) %></td><td><%# (bool)Eval("isActive") ? "yes" : "no" %></td>
                            <td><asp:LinkButton ID="lnkEdit" runat="server" Text="edit" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" />
                                <asp:LinkButton ID="lnkRemove" runat="server" Text="deactivate" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" /></td></tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlSurfaceApp" runat="server" Visible="false">
            <div class="row">
                <div class="form-group col-md-4"><label>Surface app</label><input type="text" id="txtSurface" runat="server" class="form-control" /></div>
                <div class="col-md-8">
                    <asp:CheckBox ID="chkActive" runat="server" Text="Active" /> <asp:CheckBox ID="chkModal" runat="server" Text="Modal" /> <asp:CheckBox ID="chkPublished" runat="server" Text="Published" />
                    <asp:CheckBox ID="chkDefaultToForm" runat="server" Text="Default to form" /> <asp:CheckBox ID="chkIsWizzard" runat="server" Text="Wizard" />
                    <asp:CheckBox ID="chkIsDisableRequired" runat="server" Text="Disable required" /> <asp:CheckBox ID="chkLinkUser" runat="server" Text="Link user" />
                    <asp:CheckBox ID="chkCapitalize" runat="server" Text="Capitalize input" /> <asp:CheckBox ID="chkCustomActionOnSave" runat="server" Text="Custom action on save (job card)" />
                    <asp:CheckBox ID="chkIsComparable" runat="server" Text="Comparable" AutoPostBack="true" OnCheckedChanged="chkIsComparable_CheckedChanged" />
                    <asp:CheckBox ID="chkIsLinkedSurface" runat="server" Text="Linked surfaces" AutoPostBack="true" OnCheckedChanged="chkIsLinkedSurface_CheckedChanged" />
                </div>
                <div id="divColumnCount" runat="server" visible="false" class="form-group col-md-2"><label>Columns</label><asp:TextBox ID="txtColumnCount" runat="server" CssClass="form-control" /></div>
                <div id="divLinkedSurfaces" runat="server" visible="false" class="form-group col-md-4"><label>Linked surfaces</label>
                    <surface:SurfaceListBox ID="lstLinkedSurfaces" runat="server" SelectionMode="Multiple" CssClass="form-control" />
                    <asp:LinkButton ID="lnkLinkFilter" runat="server" Text="link filters" CausesValidation="false" OnClick="lnkLinkFilter_Click" /></div>
            </div>
            <div class="form-inline">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
                <asp:LinkButton ID="lnkPreview" runat="server" Text="preview" CausesValidation="false" OnClick="lnkPreview_Click" />
                <asp:Label ID="lblPipe" runat="server" Text="|" Visible="false" />
                <asp:LinkButton ID="btnGrid" runat="server" Text="grid options" CausesValidation="false" Visible="false" OnClick="btnGrid_Click" />
                | <telerik:RadAsyncUpload ID="radDataUpload" runat="server" OnFileUploaded="radDataUpload_FileUploaded" />
                <asp:LinkButton ID="lnkUpload" runat="server" Text="import data" CausesValidation="false" OnClick="lnkUpload_Click" />
                <asp:LinkButton ID="lnkExportTemplate" runat="server" Text="export template" CausesValidation="false" OnClick="lnkExportTemplate_Click" />
                <asp:LinkButton ID="lnkExport" runat="server" Text="export data" CausesValidation="false" OnClick="lnkExport_Click" />
            </div>
            <asp:Panel ID="pnlResultExport" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultExport" runat="server" /></asp:Panel>
            <asp:UpdatePanel ID="upSurfaceFields" runat="server" UpdateMode="Conditional">
                <Triggers><asp:PostBackTrigger ControlID="btnSaveSurfaceField" /></Triggers>
                <ContentTemplate>
                    <asp:Panel ID="pnlResultSurfaceField" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultSurfaceField" runat="server" /></asp:Panel>
                    <asp:Button ID="btnNewField" runat="server" Text="New field" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewField_Click" />
                    <asp:Panel ID="pnlSurfaceFields" runat="server">
                        <div class="form-inline">
                            <asp:DropDownList ID="ddTabs" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddTabs_SelectedIndexChanged" />
                            <asp:DropDownList ID="ddGroups" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddGroups_SelectedIndexChanged" />
                        </div>
                        <table class="table table-condensed">
                            <tr><th>Display</th><th>Name</th><th>Type</th><th>Sequence</th><th>Active</th><th></th></tr>
                            <asp:Repeater ID="rptSurfaceFields" runat="server" OnItemDataBound="rptSurfaceFields_ItemDataBound">
                                <ItemTemplate>
                                    <tr><td><%# Server.HtmlEncode(Eval("surfaceFieldDisplay").ToString()) %></td><td><%# Server.HtmlEncode(Eval("surfaceFieldName").ToString()) %></td>
                                        <td><asp:Label ID="lblFieldType" runat="server" Text='<%# Eval("surfaceFieldTypeId") %>' /></td><td><%# Eval("sequence") %></td><td><%# (bool)Eval("isActive") ? "yes" : "no" %></td>
                                        <td><asp:LinkButton ID="lnkEditField" runat="server" Text="edit" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEditField_Click" />
                                            <asp:LinkButton ID="lnkRemoveField" runat="server" Text="delete" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemoveField_Click" /></td></tr>
                                </ItemTemplate>
                            </asp:Repeater>
                        </table>
                    </asp:Panel>
                    <asp:Panel ID="pnlSurfaceField" runat="server" Visible="false" CssClass="row">
                        <div class="form-group col-md-4"><label>Field type</label><asp:DropDownList ID="ddFieldTypes" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFieldTypes_SelectedIndexChanged" /></div>
                        <div class="form-group col-md-4"><label>Display text</label><input type="text" id="txtDisplay" runat="server" class="form-control" /></div>
                        <div id="parentGroup" runat="server" class="form-group col-md-4"><label>Parent</label><asp:DropDownList ID="ddParentFields" runat="server" CssClass="form-control" /></div>
                        <div class="form-group col-md-2"><label>Sequence</label><asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" /></div>
                        <div class="form-group col-md-2"><label>Grid sequence</label><asp:DropDownList ID="ddGridSequence" runat="server" CssClass="form-control" /></div>
                        <div class="form-group col-md-4"><label>Access level</label><asp:DropDownList ID="ddAccessLevel" runat="server" CssClass="form-control" /></div>
                        <div id="controlSizeGroup" runat="server" class="form-group col-md-2"><label>Control size</label><asp:DropDownList ID="ddFieldSize" runat="server" CssClass="form-control">
                            <asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem>
                            <asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem></asp:DropDownList></div>
                        <div id="labelSizeGroup" runat="server" class="form-group col-md-2"><label>Label size</label><asp:DropDownList ID="ddLabelSize" runat="server" CssClass="form-control">
                            <asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem>
                            <asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem></asp:DropDownList></div>
                        <div id="lengthGroup" runat="server" class="form-group col-md-2"><asp:Label ID="lblMaxLength" runat="server" Text="Max Length" /><input type="text" id="txtLength" runat="server" class="form-control" /></div>
                        <div id="placeholderGroup" runat="server" class="form-group col-md-4"><label>Placeholder</label><input type="text" id="txtPlaceholder" runat="server" class="form-control" /></div>
                        <div id="lookupGroup" runat="server" class="form-group col-md-4"><asp:Label ID="lblLookupCat" runat="server" Text="Picklist Category" />
                            <asp:DropDownList ID="ddLookupCategory" runat="server" CssClass="form-control" />
                            <asp:LinkButton ID="btnManagePicklists" runat="server" Text="picklists" CausesValidation="false" OnClick="btnManagePicklists_Click" /></div>
                        <div id="moduleLookupGroup" runat="server" class="form-group col-md-4"><label>Picklist module</label><asp:DropDownList ID="ddModuleLookup" runat="server" CssClass="form-control" /></div>
                        <div id="validationTypeGroup" runat="server" class="form-group col-md-4"><label>Validation type</label><asp:DropDownList ID="ddlValidationType" runat="server" CssClass="form-control" /></div>
                        <div id="surfaceApp" runat="server" class="form-group col-md-4"><label>Surface app</label><asp:DropDownList ID="ddSurfaceApps" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddSurfaceApps_SelectedIndexChanged" /></div>
                        <div id="surfaceAppFields" runat="server" class="form-group col-md-4"><label>Surface field</label><asp:DropDownList ID="ddSurfaceAppFields" runat="server" CssClass="form-control" /></div>
                        <div id="rowLimitGroup" runat="server" class="form-group col-md-2"><label>Row limit</label><input type="text" id="txtRowLimit" runat="server" class="form-control" /></div>
                        <div id="content" runat="server" class="form-group col-md-4"><label>Content</label><asp:DropDownList ID="ddContent" runat="server" CssClass="form-control" /></div>
                        <div id="compositeGroup" runat="server" class="form-group col-md-4"><label>Composite</label><asp:DropDownList ID="ddComposite" runat="server" CssClass="form-control" /></div>
                        <div id="dateTypeGroup" runat="server" class="form-group col-md-4"><label>Date type</label><asp:DropDownList ID="ddSurfaceDateType" runat="server" CssClass="form-control" /></div>
                        <div id="defaultDataCurrent" runat="server" class="form-group col-md-4"><asp:Label ID="lblDefaultCurrent" runat="server" Text="Default" />
                            <asp:CheckBox ID="chkDefaultCurrent" runat="server" Text="Current" /> <asp:TextBox ID="dtDefaultDate" runat="server" CssClass="form-control" placeholder="dd/mm/yyyy" /></div>
                        <div id="labelSurfaceGroup" runat="server" class="form-group col-md-4"><label>Label source</label><asp:DropDownList ID="ddLabelSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddLabelSurface_SelectedIndexChanged" /></div>
                        <div id="labelSourceGroup" runat="server" class="form-group col-md-4"><label>Source field</label><asp:DropDownList ID="ddLabelSource" runat="server" CssClass="form-control" /></div>
                        <div id="labelStaticGroup" runat="server" visible="false" class="form-group col-md-4"><label>Static text</label><asp:TextBox ID="txtStaticLabel" runat="server" CssClass="form-control" /></div>
                        <div id="mapFieldsGroup" runat="server" class="form-group col-md-4"><asp:LinkButton ID="btnMapFields" runat="server" Text="map fields" CausesValidation="false" OnClick="btnMapFields_Click" /></div>
                        <div id="controlsGroup" runat="server" class="form-group col-md-4"><label>Control</label>
                            <asp:DropDownList ID="ddControls" runat="server" CssClass="form-control" AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="ddControls_SelectedIndexChanged"><asp:ListItem Value="0" Text="select..." /></asp:DropDownList></div>
                        <div id="controlsImageMapGroup" runat="server" class="form-group col-md-4"><label>Image</label><telerik:RadAsyncUpload ID="radImageMapUpload" runat="server" />
                            <asp:Image ID="imgImageMapPreview" runat="server" Visible="false" Width="120" /></div>
                        <div id="divConfidentialNotes" runat="server" class="form-group col-md-4"><asp:CheckBox ID="chkIsConfidential" runat="server" Text="Confidential" /></div>
                        <div id="isControlled" runat="server" class="form-group col-md-2"><asp:CheckBox ID="chkIsControlled" runat="server" Text="Auto number" AutoPostBack="true" OnCheckedChanged="chkIsControlled_CheckedChanged" /></div>
                        <div id="controlledValue" runat="server" class="form-group col-md-2"><label>Last number</label><input type="text" id="txtControlledValue" runat="server" class="form-control" /></div>
                        <div id="controlText" runat="server" class="form-group col-md-4"><label>Control text</label><input type="text" id="txtControlText" runat="server" class="form-control" /></div>
                        <div id="isAutoPostback" runat="server" class="form-group col-md-2"><asp:CheckBox ID="chkIsAutoPostback" runat="server" Text="Auto postback" /></div>
                        <div id="actionTypeGroup" runat="server" class="form-group col-md-4"><label>Action type</label><asp:DropDownList ID="ddActionTypes" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddActionTypes_SelectedIndexChanged" /></div>
                        <div id="actionGroup" runat="server" class="form-group col-md-4"><label>Action</label><asp:DropDownList ID="ddActions" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddActions_SelectedIndexChanged" /></div>
                        <div id="actionSourceGroup" runat="server" class="form-group col-md-4"><label>Source</label><asp:DropDownList ID="ddActionSource" runat="server" CssClass="form-control" /></div>
                        <div id="actionSourceGroup2" runat="server" class="form-group col-md-4"><asp:Label ID="lblddActionSource2" runat="server" Text="Source" /><asp:DropDownList ID="ddActionSource2" runat="server" CssClass="form-control" /></div>
                        <div id="actionValueGroup" runat="server" class="form-group col-md-4"><label id="lblActionValue" runat="server">Value</label><asp:TextBox ID="txtActionValue" runat="server" CssClass="form-control" /></div>
                        <div id="lookupCalcSurfaceGroup" runat="server" visible="false" class="form-group col-md-4"><label>Lookup surface</label><asp:DropDownList ID="ddLookupCalcSurface" runat="server" CssClass="form-control" /></div>
                        <div id="aggregationSurfaceGroup" runat="server" visible="false" class="form-group col-md-4"><label>Aggregation surface</label><asp:DropDownList ID="ddAggregationSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddAggregationSurface_SelectedIndexChanged" /></div>
                        <div id="fieldAggregationGroup" runat="server" visible="false" class="form-group col-md-4"><label>Fields</label><surface:SurfaceListBox ID="lstFieldAggregation" runat="server" SelectionMode="Multiple" CssClass="form-control" /></div>
                        <div id="stylingTextColourGroup" runat="server" visible="false" class="form-group col-md-6 form-inline"><label>Text colour</label>
                            <asp:DropDownList ID="ddStylingTextColourRule" runat="server" CssClass="form-control"><asp:ListItem Value="Less Than">Less Than</asp:ListItem></asp:DropDownList>
                            <asp:TextBox ID="txtStylingTextColourValue" runat="server" CssClass="form-control" />
                            <asp:DropDownList ID="ddStylingTextColourColour" runat="server" CssClass="form-control"><asp:ListItem>Red</asp:ListItem><asp:ListItem>Orange</asp:ListItem><asp:ListItem>Green</asp:ListItem><asp:ListItem>Blue</asp:ListItem></asp:DropDownList></div>
                        <div class="col-md-12">
                            <asp:CheckBox ID="chkActiveField" runat="server" Text="Active" /> <span id="validationGroup" runat="server"><asp:CheckBox ID="chkRequired" runat="server" Text="Required" /></span>
                            <span id="divGridActive" runat="server"><asp:CheckBox ID="chkGridActive" runat="server" Text="Grid" /></span>
                            <span id="divIsGrouped" runat="server"><asp:CheckBox ID="chkIsGrouped" runat="server" Text="Grouped" /></span>
                            <span id="divFilter" runat="server"><asp:CheckBox ID="chkFilter" runat="server" Text="Filter" /></span>
                            <span id="divComparable" runat="server"><asp:CheckBox ID="chkComparable" runat="server" Text="Comparable" /></span>
                            <span id="divUnique" runat="server"><asp:CheckBox ID="chkUnique" runat="server" Text="Unique" /></span>
                            <span id="divBulkUpdate" runat="server"><asp:CheckBox ID="chkBulkUpdate" runat="server" Text="Bulk update" /></span>
                            <span id="divCurrency" runat="server"><asp:CheckBox ID="chkCurrency" runat="server" Text="Currency" /></span>
                        </div>
                        <div class="col-md-12">
                            <span id="divHiddenField" runat="server"><asp:CheckBox ID="chkHiddenField" runat="server" Text="Hidden" /></span>
                            <span id="divHiddenWizzard" runat="server"><asp:CheckBox ID="chkHiddenWizzard" runat="server" Text="Hidden from wizard" /></span>
                            <span id="divHiddenView" runat="server"><asp:CheckBox ID="chkHiddenView" runat="server" Text="Hidden from view" /></span>
                            <span id="divHiddenForm" runat="server"><asp:CheckBox ID="chkHiddenForm" runat="server" Text="Hidden from form" /></span>
                            <span id="divReadOnlyField" runat="server"><asp:CheckBox ID="chkReadOnlyField" runat="server" Text="Read only" /></span>
                            <span id="divIsCloneable" runat="server"><asp:CheckBox ID="chkIsCloneable" runat="server" Text="Cloneable" /></span>
                            <span id="divAlternateView" runat="server"><asp:CheckBox ID="chkAlternateView" runat="server" Text="Alternate view" /></span>
                            <span id="divLabelHidden" runat="server"><asp:CheckBox ID="chkLabelHidden" runat="server" Text="Label hidden" /></span>
                            <span id="divGroupDefaultCollapsed" runat="server"><asp:CheckBox ID="chkGroupDefaultCollapsed" runat="server" Text="Collapsed" /></span>
                            <span id="divNewLine" runat="server"><asp:CheckBox ID="chkNewLine" runat="server" Text="New line" /></span>
                            <span id="divBottomBorder" runat="server"><asp:CheckBox ID="chkBottomBorder" runat="server" Text="Bottom border" /></span>
                            <span id="divFullBorder" runat="server"><asp:CheckBox ID="chkFullBorder" runat="server" Text="Full border" /></span>
                            <span id="divSummaryGrid" runat="server"><asp:CheckBox ID="chkSummaryGrid" runat="server" Text="Summary grid" /></span>
                            <asp:CheckBox ID="chkVerticalHeader" runat="server" Text="Vertical header" />
                        </div>
                        <div class="col-md-12">
                            <asp:Button ID="btnSaveSurfaceField" runat="server" Text="Save field" CssClass="btn btn-primary" OnClick="btnSaveSurfaceField_Click" />
                            <asp:Button ID="btnCancelSurfaceField" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancelSurfaceField_Click" />
                        </div>
                    </asp:Panel>
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
<div class="modal fade" id="modLoookups"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <uc:surfaceLookups ID="surfaceLookups1" runat="server" />
    <asp:Button ID="btnLookCat" runat="server" Text="Categories" CssClass="btn btn-default" CausesValidation="false" OnClick="btnLookCat_Click" />
    <asp:Button ID="btnClosePicklist" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClosePicklist_Click" />
</div></div></div></div>
<div class="modal fade" id="modLookupCategories"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <uc:surfaceLookupCategories ID="surfaceLookupCategories1" runat="server" />
    <asp:Button ID="btnCloseCategory" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCloseCategory_Click" />
</div></div></div></div>
<div class="modal fade" id="modGridOptions"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <uc:surfaceGrids ID="surfaceGrids1" runat="server" />
    <asp:Button ID="btnCloseGridOptions" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCloseGridOptions_Click" />
</div></div></div></div>
<div class="modal fade" id="modMapFields"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <p>The areas of the image or diagram are mapped to the surface's fields by their names.</p>
    <asp:Button ID="btnClose" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClose_Click" />
</div></div></div></div>
<div class="modal fade" id="modLinkFilters"><div class="modal-dialog"><div class="modal-content"><div class="modal-body"><asp:UpdatePanel ID="upLinkFilters" runat="server"><ContentTemplate>
    <asp:GridView ID="grdLinkFilters" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed" OnRowDataBound="grdLinkFilters_RowDataBound">
        <Columns>
            <asp:TemplateField HeaderText="Linked surface"><ItemTemplate><asp:Label ID="lblId" runat="server" Visible="false" /><asp:Label ID="lblLinkedSurface" runat="server" /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Filter field"><ItemTemplate><asp:DropDownList ID="ddlLinkedFilterField" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddlLinkedFilterField_SelectedIndexChanged" /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Values"><ItemTemplate><surface:SurfaceListBox ID="lstLinkedFilterValue" runat="server" SelectionMode="Multiple" CssClass="form-control" /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Button ID="btnSaveLinkFilters" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveLinkFilters_Click" />
</ContentTemplate></asp:UpdatePanel></div></div></div></div>
