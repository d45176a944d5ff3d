<%@ Control Language="C#" Inherits="controls_module_bodyMap" %>
<%@ Implements Interface="framework_business.ISurfaceControlBase" %>
<script runat="server">
    // In a surface form the form shows the stored parts (SetupBodyParts) and saves the parts marked in hfBodyParts.
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false) { }
    public void SaveControlData(ref oSurfaceFieldData fieldData) { fieldData.surfaceFieldValueChar = hfBodyParts.Value; }
    // A later post of the form (the form sets the parts up only when it opens an item) shows the parts as they were posted.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        if (IsPostBack && Visible)
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "SetupBodyParts", "SetupBodyParts('" + HttpUtility.JavaScriptStringEncode(hfBodyParts.Value) + "','1');", true);
    }
</script>
<div class="body-map">
    <asp:HiddenField ID="hfBodyParts" runat="server" />
    <svg width="160" height="320" viewBox="0 0 160 320" role="img" aria-label="Body map">
        <circle id="bodyHead" cx="80" cy="30" r="24" fill="#eee" stroke="#555" />
        <rect id="bodyTorso" x="50" y="58" width="60" height="110" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyLeftArm" x="22" y="62" width="24" height="100" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyRightArm" x="114" y="62" width="24" height="100" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyLeftLeg" x="52" y="172" width="26" height="140" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyRightLeg" x="82" y="172" width="26" height="140" rx="10" fill="#eee" stroke="#555" />
    </svg>
</div>
<script type="text/javascript">
    // Marks the parts a body map field holds (the form passes its value: part names such as "head,leftArm"); in a form
    // (mode '1') a click marks or clears a part, and the marked parts go into the field the save reads.
    function SetupBodyParts(value, mode) {
        var parts = $.grep((value || '').split(','), function (part) { return part != ''; });
        var show = function () {
            $('.body-map [id^=body]').each(function () { $(this).attr('fill', $.inArray(this.id.charAt(4).toLowerCase() + this.id.substring(5), parts) >= 0 ? '#d9534f' : '#eee'); });
            $('#<%= hfBodyParts.ClientID %>').val(parts.join(','));
        };
        show();
        if (mode == '1')
            $('.body-map [id^=body]').css('cursor', 'pointer').off('click.body').on('click.body', function () {
                var part = this.id.charAt(4).toLowerCase() + this.id.substring(5), i = $.inArray(part, parts);
                if (i >= 0) parts.splice(i, 1); else parts.push(part);
                show();
            });
    }
</script>
