/*
 * Fills an already-built surface form with one item's stored values and sets each control's
 * visibility, enabled state and selection. PopulateSurfaceForm reads the field definitions from
 * MainFieldTable and the item's stored value rows, then makes one pass over the definitions per
 * field type, finding each control in pnlSurfaceForm by a name derived from the field name. Each
 * pass that leaves a value in a control records the field's parent id in one shared pipe-delimited
 * string. At the end that string becomes toggle ids for controlled accordion groups, kept in
 * ViewState and sent to client script on postback, before tabs, button panels, attachments and
 * notes are set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// Populates every field type from two tables: definitions from MainFieldTable and stored
    /// values selected by _surfaceItem's surfaceId and recId. isNew, IsClone and an unfinished
    /// wizard decide whether read-only fields become editable; IsClone with each field's
    /// isCloneable flag decides whether stored values are copied. Controls must already exist under
    /// pnlSurfaceForm, because a field whose control FindControl cannot locate is skipped silently.
    /// Every pass resets its controls before filling them, so the method can run again for another
    /// item or after a postback without leaving old values behind.
    /// </summary>
    private void PopulateSurfaceForm( oSurfaceItem _surfaceItem, bool isNew )
    {
        // Set only inside the wizard branch near the end, and taken from SurfaceAppItem rather
        // than from _surfaceItem, so the two items can disagree on whether the wizard is complete.
        bool completedWizzard = false;

        try
        {
            // Field definitions: one row per field with its type, name, display text, parent group
            // id, flags such as isControlled, isReadOnly and isCloneable, and action settings. The
            // passes below filter it by surfaceFieldTypeId.
            var dtFields = this.MainFieldTable;

            // Criteria use a comma-separated column list paired by position with a comma-separated
            // value list. Here the pair is surfaceId and surfaceItemId, so only this item's stored
            // values come back. Each row carries a value in one of the typed columns (Char, Num,
            // Decimal, Date, Bool) and a lookup type that tells a field's own value (Parent) from
            // a value read through another field (Child).
            var dtFieldData = xData.GetTypedByCriteriaSpecificTable( "recId", typeof( oSurfaceFieldData ), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId );

            // Both tables are exposed as enumerables so each pass can run its own LINQ Where over
            // them. Every pass re-filters the whole table; nothing is indexed or cached between
            // passes.
            var fields = dtFields.AsEnumerable();

            var fieldData = dtFieldData.AsEnumerable();

            // When no user is in the session, this fresh oUser is what the access-level checks and
            // the wizard and tab branches read, so its default userType decides what an anonymous
            // visitor sees.
            var user = new oUser();

            if ( framework_library.utils.verifySession( "user" ) )
                user = ( oUser )Session[ "user" ];

            // lSetup.code is compared against fixed setup codes throughout the method to switch on
            // setup-specific branches. Code that runs only under one setup is always guarded by
            // such a comparison together with the SurfaceApp name or a field name.
            var lSetup = handler.ReturnSetup( false );

            // Under this setup and surface, the panel heading gets a fixed suffix. The label is
            // looked up by its ID and cast, so a control of another type with that ID would throw
            // into the catch block.
            if ( ( lSetup.code == "PROP-1" ) && ( SurfaceApp.name.Equals( "PropertyTenantLink" ) ) )
            {
                var labelCtrl = pnlSurfaceForm.FindControl( "lblPanelHeading" );
                if ( labelCtrl != null )
                {
                    var labelText = ( ( Label )labelCtrl ).Text;
                    ( ( Label )labelCtrl ).Text = labelText + " - PROPERTY NAME";
                }
            }

            /*
             * action list
             */
            var actionDivide = new oSurfaceAction();
            var actionLookup = new oSurfaceAction();
            var actionSum = new oSurfaceAction();

            // Scans every surface action row to find the record ids of the Divide and Lookup
            // numeric actions and the Sum decimal action. The numeric and decimal passes later
            // compare each field's action column against these recIds to decide whether the value
            // is computed and the control locked. An action missing from the table leaves its
            // object's recId at whatever a new oSurfaceAction holds.
            var dtActionChk = xData.GetTypedTable( "recId", typeof( oSurfaceAction ), "", "pal_" );

            foreach ( DataRow drActionChk in dtActionChk.Rows )
            {
                // int.Parse and bool.Parse in this loop throw on blank or malformed columns, and
                // the exception ends the whole population in the catch block.
                int actionType = int.Parse( drActionChk[ "actionType" ].ToString() );

                //divide
                if ( actionType == ( int )pActionType.Numeric )
                {
                    if ( drActionChk[ "action" ].ToString() == "Divide" )
                    {
                        actionDivide.action = drActionChk[ "action" ].ToString();
                        actionDivide.actionType = int.Parse( drActionChk[ "actionType" ].ToString() );
                        actionDivide.isActive = bool.Parse( drActionChk[ "isActive" ].ToString() );
                        actionDivide.recId = int.Parse( drActionChk[ "recId" ].ToString() );
                    }
                    else if ( drActionChk[ "action" ].ToString() == "Lookup" )
                    {
                        actionLookup.action = drActionChk[ "action" ].ToString();
                        actionLookup.actionType = int.Parse( drActionChk[ "actionType" ].ToString() );
                        actionLookup.isActive = bool.Parse( drActionChk[ "isActive" ].ToString() );
                        actionLookup.recId = int.Parse( drActionChk[ "recId" ].ToString() );
                    }
                }
                else if ( actionType == ( int )pActionType.Decimal )
                {
                    if ( drActionChk[ "action" ].ToString() == "Sum" )
                    {
                        actionSum.action = drActionChk[ "action" ].ToString();
                        actionSum.actionType = int.Parse( drActionChk[ "actionType" ].ToString() );
                        actionSum.isActive = bool.Parse( drActionChk[ "isActive" ].ToString() );
                        actionSum.recId = int.Parse( drActionChk[ "recId" ].ToString() );
                    }
                }

                // Stops scanning as soon as all three actions have a positive recId; until then
                // every row is checked, so a duplicate action name later in the table overwrites
                // an earlier match.
                if ( ( actionDivide.recId > 0 ) && ( actionLookup.recId > 0 ) && ( actionSum.recId > 0 ) )
                    break;
            }

            // Accumulates parent group ids of fields that end up with a value, each wrapped in
            // pipes, for example "|12||15|". The wrapping lets the Contains checks below match
            // whole ids: "|1|" is not found inside "|12|". Every pass appends an id only if it is
            // not already present.
            var expandSurfaceGroupAccordianIds = "";

            // Group headings of both accordion kinds are shown or hidden here before any field
            // inside them is filled.
            foreach ( DataRow groupHeads in fields.Where( groupHeads => groupHeads.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.AccordianGroup ) || groupHeads.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Accordian ) ).ToList() )
            {
                string name = groupHeads[ "surfaceFieldName" ].ToString();

                int type = int.Parse( groupHeads[ "surfaceFieldTypeId" ].ToString() );

                // A blank or non-numeric access level parses to 0, so the heading is shown to any
                // user whose userType is at least 0.
                int accessLevel = 0;
                int.TryParse( groupHeads[ "accessLevel" ].ToString(), out accessLevel );

                // The heading's wrapper is looked up as "divf" plus the field name; headings
                // without such a wrapper are left untouched.
                Control ctrl = pnlSurfaceForm.FindControl( "divf" + name );

                if ( ctrl != null )
                {
                    // Under this setup these two groups are skipped so their visibility is left to
                    // the radio-button pass, which shows one or the other depending on the
                    // injury-on-duty answer.
                    if ( ( lSetup.code == "SHOU-1" ) && ( ( name == "PatientInformation_EmployerDetailsInjuryonDuty" ) || ( name == "PatientInformation_MedicalAidIfapplicable" ) ) )
                    {
                        continue;
                    }

                    //GLOB
                    if ( ( lSetup.code == "GLOB-1" ) && ( type == ( int )pFieldType.AccordianGroup ) && ( _surfaceItem.isWizardCompleted == false ) )
                    {
                        // Under this setup, accordion groups stay hidden while the item's wizard
                        // is unfinished, whatever the user's level.
                        ctrl.Visible = false;
                    }
                    else
                    {
                        // Shown only when the user's type reaches the heading's access level; for
                        // example userType 2 against accessLevel 3 hides the group.
                        ctrl.Visible = ( user.userType >= accessLevel );
                    }
                }
            }

            //hidden, label, header labels
            foreach ( DataRow labels in fields.Where( labels => labels.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Label ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                string display = string.Empty;
                // Label fields are display-only: they get a caption and a value text, and their
                // value comes from audit columns, a static string or stored data depending on
                // relationalSurface.
                Boolean isControlled = false;
                Boolean isReadOnly = false;

                bool.TryParse( labels[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( labels[ "isReadOnly" ].ToString(), out isReadOnly );

                /*
                 * Populate controls
                 */
                var sId = int.Parse( labels[ "surfaceId" ].ToString() );
                var fName = labels[ "surfaceFieldName" ].ToString();
                var fDisplay = labels[ "surfaceFieldDisplay" ].ToString();
                var fValue = "";

                var fRelationalSurface = labels[ "relationalSurface" ].ToString();
                var fRelationalValues = labels[ "relationalValues" ].ToString();

                var fDefault = false;
                bool.TryParse( labels[ "defaultToCurrent" ].ToString(), out fDefault );

                var fComparable = false;
                bool.TryParse( labels[ "isComparable" ].ToString(), out fComparable );

                var fDateType = 0;
                int.TryParse( labels[ "surfaceDateTypeId" ].ToString(), out fDateType );

                var eActionType = 0;
                int.TryParse( labels[ "actionType" ].ToString(), out eActionType );

                var eAction = 0;
                int.TryParse( labels[ "action" ].ToString(), out eAction );

                var eActionSource = 0;
                int.TryParse( labels[ "actionSource" ].ToString(), out eActionSource );

                var fRecId = int.Parse( labels[ "recId" ].ToString() );

                // A read-only label is hidden by hiding its "srt" wrapper. That wrapper is
                // searched from this control rather than from pnlSurfaceForm, and the label's own
                // text is not touched.
                if ( isReadOnly )
                {
                    //do nothing - control is hidden
                    Control divCtrl = this.FindControl( "srt" + fName );
                    if ( divCtrl != null )
                        divCtrl.Visible = false;
                    continue;
                }

                // Shows the display name of the user who last updated the item, or of its creator
                // when updatedBy is 0; for example updatedBy 0 and createdBy 7 looks up user 7. If
                // several rows came back, the last one's name would remain.
                if ( fRelationalSurface == "user" )
                {
                    foreach ( ovUserShared sharedUser in xData.GetTypedByCriteriaSpecific( "recId", typeof( ovUserShared ), "recId", ( _surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy ).ToString() ) )
                    {
                        display = fDisplay;
                        fValue = sharedUser.userDisplay;
                    }
                }
                else if ( fRelationalSurface == "date" )
                {
                    // Dates at or before the cutoff in the code count as unset. The updated date
                    // wins when it is set, otherwise the created date is shown. "{0:g}" gives
                    // short date plus short time in the current culture.
                    if ( _surfaceItem.dateCreated > new DateTime( 1901, 1, 1 ) || _surfaceItem.dateUpdated > new DateTime( 1901, 1, 1 ) )
                    {
                        display = fDisplay;
                        fValue = string.Format( "{0:g}", ( ( _surfaceItem.dateUpdated > new DateTime( 1901, 1, 1 ) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated ) ) );
                    }
                }
                else if ( fRelationalSurface == "static" )
                {
                    // Static labels show the configured relationalValues text as is.
                    display = fDisplay;
                    fValue = fRelationalValues;
                }
                else
                {
                    display = fDisplay;

                    // Any other label shows the first stored Parent value for the field name; with
                    // no stored row the value stays blank.
                    foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                    {
                        fValue = d[ "surfaceFieldValueChar" ].ToString();
                        break;
                    }
                }

                //update values
                var lblCtrl = ( Label )pnlSurfaceForm.FindControl( "lbl" + fName + "Label" );

                // The caption label is "lbl" + name + "Label". Both branches above copy fDisplay
                // into display, so the caption text always comes from the field's display text.
                if ( lblCtrl != null )
                {
                    if ( !string.IsNullOrEmpty( fDisplay ) )
                        lblCtrl.Text = fDisplay;
                    else
                        lblCtrl.Text = display;
                }

                // The value label is "lbl" + name + "Value". Its text is replaced even when fValue
                // is empty, which clears whatever a previous item left there.
                var valCtrl = ( Label )pnlSurfaceForm.FindControl( "lbl" + fName + "Value" );

                if ( valCtrl != null )
                    valCtrl.Text = fValue;

                //populate property image
                if ( ( lSetup.code == "PROP-1" ) && ( SurfaceApp.name.Equals( "Properties" ) ) && ( fName.StartsWith( "PropertyProfile_PropertyImage" ) ) )
                {
                    // Replaces the caption label's text with an img tag showing the item's image
                    // attachment. The query asks for active, primary attachments of the image type
                    // for this module and item, ordered by sequence, and only the first row is
                    // used.
                    var moduleId = ( int )pNums.Module.Properties;
                    var entityId = _surfaceItem.recId;

                    // The five criteria columns are paired by position with the five comma-joined
                    // values: module, item id, active flag 1, image type and primary flag 1.
                    var attachment = xData.GetDynamicByCriteriaSpecific( "recId", typeof( oAttachment ), "moduleId, entityId, isActive, typeId, isPrimary", moduleId + "," + entityId + ",1," + ( ( int )pNums.AttachmentType.Image ) + ",1", "sequence" );
                    if ( attachment.TableIsValid() )
                    {
                        // The image path is built from the item id and the stored file name. Both
                        // src and alt go through HtmlAttributeEncode because Label.Text is
                        // rendered as raw HTML.
                        var imgSrc = "/upload/imageGallery/" + entityId + "/image/" + attachment.Rows[ 0 ][ "fileName" ].ToString();
                        var imgAlt = attachment.Rows[ 0 ][ "display" ].ToString();
                        var imgDiv = "<img src=\"" + HttpUtility.HtmlAttributeEncode( imgSrc ) + "\" alt=\"" + HttpUtility.HtmlAttributeEncode( imgAlt ) + "\">";

                        lblCtrl.Text = imgDiv;
                    }
                }
            }

            //textboxes
            foreach ( DataRow textboxes in fields.Where( textboxes => textboxes.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Text ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                Boolean isControlled = false;
                // Plain text boxes: stored value, clone rule, one setup lock, then enabled state
                // and group expansion.
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( textboxes[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( textboxes[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( textboxes[ "isCloneable" ].ToString(), out allowClone );

                // Starts from the configured state: editable only when the field is neither
                // read-only nor controlled.
                var isEnabled = !isReadOnly && !isControlled;

                // && binds tighter than ||, so this reads isNew || IsClone || (wizard app &&
                // wizard unfinished). In any of those cases read-only fields become editable, but
                // controlled fields stay locked. For example, an existing non-wizard item shown
                // normally keeps its read-only fields locked.
                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( textboxes[ "recId" ].ToString() );
                var fParentId = int.Parse( textboxes[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = textboxes[ "surfaceFieldName" ].ToString();

                // The text box carries the field name as its ID. The cast throws if a control of
                // another type has that ID.
                var ctrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( ctrl != null )
                {
                    // Clearing first means a field with no stored row shows blank instead of a
                    // value left by an earlier item or postback.
                    ctrl.Text = "";

                    // Stored values are copied unless this is a clone of a field that is not
                    // cloneable. The single & evaluates both sides but gives the same result as &&
                    // for bools.
                    if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            ctrl.Text = d[ "surfaceFieldValueChar" ].ToString();
                            break;
                        }
                    }

                    // Under this setup, fields with "Profiles" in their name on the
                    // DeviceManagement surface are always locked, overriding the rules above.
                    if ( lSetup.code == "STUD-1" && SurfaceApp.name == "DeviceManagement" && fName.Contains( "Profiles" ) )
                    {
                        isEnabled = false;
                    }

                    ctrl.Enabled = isEnabled;

                    // A non-empty box marks its parent group for expansion.
                    if ( ctrl.Text != "" )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //numerical text boxes
            foreach ( DataRow numboxes in fields.Where( numboxes => numboxes.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.NumericInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                Boolean isControlled = false;
                // Integer inputs: a controlled field shows the next number in sequence, and a Sum
                // field shows a database total; both are locked.
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( numboxes[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( numboxes[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( numboxes[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( numboxes[ "recId" ].ToString() );
                var fParentId = int.Parse( numboxes[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = numboxes[ "surfaceFieldName" ].ToString();
                // For a controlled field, controlledValue is the last number used; it is shown
                // incremented below.
                var fValue = numboxes[ "controlledValue" ].ToString();

                var eActionType = 0;
                int.TryParse( numboxes[ "actionType" ].ToString(), out eActionType );

                var eAction = 0;
                int.TryParse( numboxes[ "action" ].ToString(), out eAction );

                var eActionSource = 0;
                int.TryParse( numboxes[ "actionSource" ].ToString(), out eActionSource );

                var eActionValue = numboxes[ "actionValue" ].ToString();

                // Action columns parse to 0 when blank, which matches no action whose recId is
                // positive.
                var ctrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( ctrl != null )
                {
                    // Shows the next number after controlledValue, for example "41" becomes "42";
                    // a blank or non-numeric value parses to 0 and shows "1". A stored row read
                    // below overwrites this number unless this is a clone of a non-cloneable
                    // controlled field.
                    if ( isControlled )
                    {
                        int number = 0;
                        int.TryParse( fValue, out number );
                        number++;

                        ctrl.Enabled = false;
                        ctrl.Text = number.ToString();
                    }
                    else
                    {
                        ctrl.Text = "";
                    }

                    // Stored values load for a normal view, for a clone of a field that is not
                    // controlled, or for a cloneable field.
                    if ( ( !this.IsClone ) || ( this.IsClone && !isControlled ) || ( this.IsClone & allowClone ) )
                    {
                        // A field tied to the Sum action is recalculated from the database instead
                        // of read from its own stored row. actionValue must parse as an integer;
                        // otherwise the text keeps whatever the steps above set.
                        if ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) )
                        {
                            //the sum is taken from the database so that changes to downstream controls are included
                            var actionSource = 0;
                            // The aggregation receives the parsed actionValue, the field's
                            // actionSource and this item's recId. The total's fraction is
                            // truncated for this integer box: 12.75 shows as "12".
                            if ( int.TryParse( eActionValue, out actionSource ) )
                            {
                                var aggVal = xData.GetSurfaceAggregationSum( actionSource, eActionSource, _surfaceItem.recId );
                                ctrl.Text = Math.Truncate( aggVal ).ToString();
                            }
                        }
                        else
                        {
                            foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                            {
                                ctrl.Text = d[ "surfaceFieldValueNum" ].ToString();
                                break;
                            }
                        }
                    }

                    // Sum fields are always locked, even on new items, because their value is
                    // computed.
                    if ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) )
                        ctrl.Enabled = false;
                    else
                        ctrl.Enabled = isEnabled;

                    if ( ctrl.Text != "" )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //numerical decimal box
            foreach ( DataRow decboxes in fields.Where( decboxes => decboxes.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.NumericDecimalInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                Boolean isControlled = false;
                // Decimal inputs: one setup-specific calculated field, Sum fields, and stored
                // decimal values formatted through utils.returnFormattedDecimal.
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( decboxes[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( decboxes[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( decboxes[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( decboxes[ "recId" ].ToString() );
                var fParentId = int.Parse( decboxes[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = decboxes[ "surfaceFieldName" ].ToString();
                var fDisplay = decboxes[ "surfaceFieldDisplay" ].ToString();

                var eActionType = 0;
                int.TryParse( decboxes[ "actionType" ].ToString(), out eActionType );

                var eAction = 0;
                int.TryParse( decboxes[ "action" ].ToString(), out eAction );

                var eActionSource = 0;
                int.TryParse( decboxes[ "actionSource" ].ToString(), out eActionSource );

                var eActionValue = decboxes[ "actionValue" ].ToString();

                var ctrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( ctrl != null )
                {
                    // Cleared first so that the branches below which leave the text alone, such as
                    // a clone of a non-cloneable field, end up blank.
                    ctrl.Text = "";

                    // Under this setup, a field whose display text starts with this caption is
                    // computed by a stored procedure. It runs only when SurfaceAppItemId is
                    // non-zero, so on a new item the field falls through to nothing and stays
                    // blank and editable.
                    if ( ( lSetup.code == "STUD-1" ) && ( fDisplay.StartsWith( "Portion of Total Monthly Income" ) ) )
                    {
                        if ( SurfaceAppItemId != 0 )
                        {
                            var sParams = new List<oDynamicParam>();

                            var p1 = new oDynamicParam();
                            p1.paramDisplayName = "surfaceId";
                            p1.paramObject = _surfaceItem.surfaceId;
                            sParams.Add( p1 );

                            var p2 = new oDynamicParam();
                            p2.paramDisplayName = "surfaceItemId";
                            p2.paramObject = SurfaceAppItemId;
                            sParams.Add( p2 );

                            // The procedure receives the surface id and SurfaceAppItemId. The
                            // first column of its first row is formatted into the box; an empty
                            // result leaves it blank.
                            var dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceFieldData ), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", sParams );

                            if ( dt != null && dt.Rows.Count > 0 )
                            {
                                ctrl.Text = utils.returnFormattedDecimal( dt.Rows[ 0 ][ 0 ].ToString() );
                            }

                            // Locked only when the procedure ran, whether or not it returned a
                            // row.
                            isEnabled = false;
                        }
                    }
                    else if ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) )
                    {
                        //the sum is taken from the database so that changes to downstream controls are included
                        var actionSource = 0;
                        // Same database total as the integer Sum field, but kept with its fraction
                        // and formatted as a decimal.
                        if ( int.TryParse( eActionValue, out actionSource ) )
                        {
                            decimal aggVal = xData.GetSurfaceAggregationSum( actionSource, eActionSource, _surfaceItem.recId );
                            ctrl.Text = utils.returnFormattedDecimal( Convert.ToString( aggVal ) );
                        }
                    }
                    else if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        // Stored decimals go through the shared formatter; only the first matching
                        // row is used.
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            ctrl.Text = utils.returnFormattedDecimal( d[ "surfaceFieldValueDecimal" ].ToString() );
                            break;
                        }
                    }

                    // Sum fields are locked; the setup-specific calculated field is locked through
                    // isEnabled above.
                    if ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) )
                        ctrl.Enabled = false;
                    else
                        ctrl.Enabled = isEnabled;

                    if ( ctrl.Text != "" )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }

                }
            }

            //picklist
            foreach ( DataRow piclists in fields.Where( piclists => piclists.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Picklist ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                DropDownList ddlCtrl = null;
                // Drop-down picklists, whose items come from setup-specific stored procedures, a
                // relational object type, or items already on the control. Each picklist may have
                // a companion reason text box and required validator.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( piclists[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( piclists[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( piclists[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( piclists[ "recId" ].ToString() );
                var fParentId = int.Parse( piclists[ "parentId" ].ToString() );

                /*
                * Populate controls
                */
                var fName = piclists[ "surfaceFieldName" ].ToString();
                var fDisplay = piclists[ "surfaceFieldDisplay" ].ToString();
                // relationalObject holds a type name; an empty value or "0" means the picklist
                // keeps the items it already has.
                var fRelational = piclists[ "relationalObject" ].ToString();

                var lCategory = 0;
                int.TryParse( piclists[ "lookupCategory" ].ToString(), out lCategory );

                ddlCtrl = ( DropDownList )pnlSurfaceForm.FindControl( fName );
                // The optional reason box and its validator are found as "reason" and "req" plus
                // the field name; either may be absent.
                var reasonCtrl = ( TextBox )pnlSurfaceForm.FindControl( "reason" + fName );
                var reqCtrl = ( RequiredFieldValidator )pnlSurfaceForm.FindControl( "req" + fName );

                if ( reasonCtrl != null )
                    reasonCtrl.Text = "";

                if ( ddlCtrl != null )
                {
                    // Clears the selection so the stored value chosen below is the only one
                    // selected.
                    ddlCtrl.SelectedIndex = -1;

                    // Under this setup the relational binding in the else-branch is skipped for
                    // every picklist, and only the two caption-matched fields get new items.
                    if ( lSetup.code == "PROP-1" )
                    {
                        if ( ( SurfaceApp.name.Equals( "Tenants" ) ) && ( fDisplay.StartsWith( "Property Leased" ) ) )
                        {
                            var sParams = new List<oDynamicParam>();

                            var p1 = new oDynamicParam();
                            p1.paramDisplayName = "surfaceName";
                            p1.paramObject = "Properties";
                            sParams.Add( p1 );

                            // Fills the property picklist from a stored procedure; item text is
                            // the property name column and the value is the item id.
                            var dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceFieldData ), "sproc_PROP1_GetProperties", sParams );

                            if ( dt.TableIsValid() )
                            {
                                // Items are cleared only when more than one exists, so a lone
                                // existing item such as a placeholder stays first and the
                                // procedure's rows are appended after it.
                                if ( ddlCtrl.Items.Count > 1 )
                                    ddlCtrl.Items.Clear();

                                foreach ( DataRow dr in dt.Rows )
                                {
                                    var li = new ListItem();
                                    li.Text = dr[ "PropertyDetails_PropertyDetails_PropertyName" ].ToString();
                                    li.Value = dr[ "itemID" ].ToString();
                                    ddlCtrl.Items.Add( li );
                                }
                            }
                        }
                        else if ( ( SurfaceApp.name.Equals( "PropertyTenantLink" ) ) && ( fDisplay.StartsWith( "Name" ) ) )
                        {
                            var sParams = new List<oDynamicParam>();

                            var p1 = new oDynamicParam();
                            p1.paramDisplayName = "surfaceName";
                            p1.paramObject = "Tenants";
                            sParams.Add( p1 );

                            var dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceFieldData ), "sproc_PROP1_GetTenants", sParams );

                            if ( dt.TableIsValid() )
                            {
                                if ( ddlCtrl.Items.Count > 1 )
                                    ddlCtrl.Items.Clear();

                                foreach ( DataRow dr in dt.Rows )
                                {
                                    var li = new ListItem();
                                    li.Text = string.Format( "{0} {1}", dr[ "Tenants_TenantDetails_Name" ].ToString(), dr[ "Tenants_TenantDetails_Surname" ].ToString() );
                                    li.Value = dr[ "itemID" ].ToString();
                                    ddlCtrl.Items.Add( li );
                                }
                            }
                        }
                    }
                    else if ( ( fRelational.Length > 0 ) && ( fRelational != "0" ) )
                    {
                        // Resolves the relational type by name in the assembly that holds oModule.
                        // The oModule rows registered for that object name supply which columns
                        // become the value and the text; with several rows, the last one's
                        // settings are kept.
                        Type objectType = typeof( oModule ).Assembly.GetType( fRelational );

                        foreach ( DataRow dr in xData.GetTypedByCriteriaSpecificTable( "recId", typeof( oModule ), "objectName", fRelational ).Rows )
                        {
                            var dt = xData.GetTypedByCriteriaSpecificTable( "recId", objectType, "", "", "" );

                            ddlCtrl.DataSource = dt;
                            ddlCtrl.DataValueField = dr[ "valueField" ].ToString();
                            ddlCtrl.DataTextField = dr[ "displayField" ].ToString();
                        }

                        // Binds once after the loop. An empty result gets a lone "No available
                        // items" entry with value "0" and the picklist is locked; otherwise
                        // "Select" with value "0" is put first.
                        ddlCtrl.DataBind();

                        if ( ddlCtrl.Items.Count == 0 )
                        {
                            isEnabled = false;
                            ddlCtrl.Items.Insert( 0, new ListItem( "No available items", "0" ) );
                        }
                        else
                        {
                            ddlCtrl.Items.Insert( 0, new ListItem( "Select", "0" ) );
                        }
                    }

                    // Applies the stored selection unless this is a clone of a non-cloneable
                    // field. Every path through the loop breaks after the first stored row, so
                    // only that row is applied.
                    if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        var parentData = fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) );

                        // Count() runs the query once to choose between the stored-value path and
                        // the reason-box defaults; ToList() runs it again for the loop.
                        if ( parentData.Count() > 0 )
                        {
                            foreach ( var d in parentData.ToList() )
                            {
                                var valueText = d[ "surfaceFieldValueChar" ].ToString();

                                // Under this setup, on these surfaces, fields whose name ends in
                                // "Email" store the visible text rather than an id, so the item is
                                // matched by text and the rest of the loop is skipped.
                                if ( ( lSetup.code == "STUD-1" ) && ( ( SurfaceApp.name == "DeviceManagement" ) || ( SurfaceApp.name.StartsWith( "Mentorship" ) ) ) )
                                {
                                    if ( fName.EndsWith( "Email" ) )
                                    {
                                        if ( ddlCtrl.Items.FindByText( valueText ) != null )
                                            ddlCtrl.Items.FindByText( valueText ).Selected = true;

                                        break;
                                    }
                                }

                                // Relational picklists store the bound value in the Char column.
                                // The FindByValue guard matters because setting SelectedValue to a
                                // value not in the list throws.
                                if ( ( fRelational.Length > 0 ) && ( fRelational != "0" ) )
                                {
                                    //needed for relational
                                    if ( ddlCtrl.Items.FindByValue( valueText ) != null )
                                        ddlCtrl.SelectedValue = valueText;

                                    break;
                                }

                                // Lookup-based picklists store the chosen lookup id in
                                // surfaceFieldLookupID. A blank id parses to 0, which may select
                                // the "Select" entry.
                                var fValueId = 0;
                                int.TryParse( d[ "surfaceFieldLookupID" ].ToString(), out fValueId );

                                if ( ddlCtrl.Items.FindByValue( fValueId.ToString() ) != null )
                                    ddlCtrl.SelectedValue = fValueId.ToString();

                                // The reason box shows the stored Char text. It is visible when
                                // the picklist's lookup category has any lookup that wants a
                                // reason, and starts locked.
                                if ( reasonCtrl != null )
                                {
                                    reasonCtrl.Text = valueText;

                                    //reason is based on the lookup column flag
                                    var reasonCats = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "categoryId,wantsReason", lCategory + ",1" );

                                    if ( reasonCats != null && reasonCats.Count > 0 )
                                    {
                                        reasonCtrl.Visible = true;
                                        reasonCtrl.Enabled = false;

                                        // Loads the selected lookup itself. If it wants a reason,
                                        // the box is unlocked and the validator is pointed at it;
                                        // otherwise the box is locked and its text cleared, which
                                        // discards stored text for lookups that take no reason.
                                        foreach ( oSurfaceLookup lu in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "recId", fValueId.ToString() ) )
                                        {
                                            if ( lu.wantsReason )
                                            {
                                                reasonCtrl.Enabled = true;

                                                if ( reqCtrl != null )
                                                    reqCtrl.ControlToValidate = reasonCtrl.ID;
                                            }
                                            else
                                            {
                                                reasonCtrl.Enabled = false;
                                                reasonCtrl.Text = "";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        reasonCtrl.Visible = false;
                                    }
                                }

                                break;
                            }
                        }
                        else if ( reasonCtrl != null )
                        {
                            // No stored value: the reason box stays locked and is shown only if
                            // the category offers reason-taking lookups, so the layout matches a
                            // saved item.
                            reasonCtrl.Enabled = false;

                            var reasonCats = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "categoryId,wantsReason", lCategory + ",1" );

                            if ( reasonCats != null && reasonCats.Count > 0 )
                                reasonCtrl.Visible = true;
                            else
                                reasonCtrl.Visible = false;
                        }
                    }
                    else
                    {
                        // A clone of a non-cloneable picklist gets the same reason-box defaults as
                        // a field with no stored value.
                        if ( reasonCtrl != null )
                        {
                            reasonCtrl.Enabled = false;

                            var reasonCats = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "categoryId,wantsReason", lCategory + ",1" );

                            if ( reasonCats != null && reasonCats.Count > 0 )
                                reasonCtrl.Visible = true;
                            else
                                reasonCtrl.Visible = false;
                        }
                    }

                    // Applied after the binding above, so the "No available items" case, which set
                    // isEnabled to false, locks the control.
                    ddlCtrl.Enabled = isEnabled;

                    // A locked picklist also locks its reason box, even if the selected lookup
                    // wants a reason.
                    if ( reasonCtrl != null && ddlCtrl.Enabled == false )
                        reasonCtrl.Enabled = false;

                    // This one field name also runs SetPatientType after its value is set.
                    if ( fName == "PatientType_PatientType_PatientType" ) SetPatientType( fName );

                    // Only a real selection expands the group; the "Select" or "No available
                    // items" entry with value "0" does not.
                    if ( ( ddlCtrl.SelectedItem != null ) && ( ddlCtrl.SelectedIndex != -1 ) && ( ddlCtrl.SelectedValue != "0" ) )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }

                    // Picklists that post back also drive the show/hide toggles that depend on
                    // them, applied now with the loaded selection.
                    if ( ddlCtrl.AutoPostBack )
                        SetToggleViewActionVisibilityPicklist( ddlCtrl );
                }
            }

            //multichecklist
            foreach ( DataRow mpiclists in fields.Where( mpiclists => mpiclists.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.MultiChecklist ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                ListBox ddlCtrl = null;
                // Multi-select list boxes store their selected values as one comma-separated Char
                // value.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( mpiclists[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( mpiclists[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( mpiclists[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( mpiclists[ "recId" ].ToString() );
                var fParentId = int.Parse( mpiclists[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = mpiclists[ "surfaceFieldName" ].ToString();
                var fRelational = mpiclists[ "relationalObject" ].ToString();

                var lCategory = 0;
                int.TryParse( mpiclists[ "lookupCategory" ].ToString(), out lCategory );

                // The cast to ListBox throws if the control with this ID is of another type.
                ddlCtrl = ( ListBox )pnlSurfaceForm.FindControl( fName );

                if ( ddlCtrl != null )
                {
                    /*
                     * populate data table
                     */
                    if ( ( fRelational.Length > 0 ) && ( fRelational != "0" ) )
                    {
                        // Relational binding as for picklists, but without a placeholder entry and
                        // without locking an empty list.
                        Type objectType = typeof( oModule ).Assembly.GetType( fRelational );

                        foreach ( DataRow dr in xData.GetTypedByCriteriaSpecificTable( "recId", typeof( oModule ), "objectName", fRelational ).Rows )
                        {
                            var dt = xData.GetTypedByCriteriaSpecificTable( "recId", objectType, "", "", "" );

                            ddlCtrl.DataSource = dt;
                            ddlCtrl.DataValueField = dr[ "valueField" ].ToString();
                            ddlCtrl.DataTextField = dr[ "displayField" ].ToString();
                        }

                        ddlCtrl.DataBind();
                    }

                    // Starts with no selection so only stored values end up selected.
                    ddlCtrl.ClearSelection();

                    if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        // Unlike picklists, every stored row is applied, and each contributes all
                        // of its values. A stored "3,7" selects the items whose values are "3" and
                        // "7"; values with no matching item are ignored.
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            // The split keeps spaces, so "3, 7" yields " 7", which matches no item
                            // value "7".
                            foreach ( var li in d[ "surfaceFieldValueChar" ].ToString().Split( ',' ) )
                            {
                                foreach ( ListItem item in ddlCtrl.Items )
                                {
                                    if ( item.Value == li )
                                    {
                                        item.Selected = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    ddlCtrl.Enabled = isEnabled;

                    // Any selected item marks the parent group for expansion.
                    if ( ddlCtrl.GetSelectedIndices().Count() > 0 )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //dates
            foreach ( DataRow dates in fields.Where( dates => dates.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.DateInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                TextBox txtCtrl = null;
                // Date inputs shown as text in one of three formats, with a default of today, a
                // fixed default text, or blank.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( dates[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( dates[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( dates[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( dates[ "recId" ].ToString() );
                var fParentId = int.Parse( dates[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = dates[ "surfaceFieldName" ].ToString();

                // bool.Parse accepts only "True" or "False" (any case), so a blank
                // defaultToCurrent throws into the catch block.
                var fDefault = bool.Parse( dates[ "defaultToCurrent" ].ToString() );
                var fDefaultValue = dates[ "defaultValue" ].ToString();

                var fDateType = 0;
                int.TryParse( dates[ "surfaceDateTypeId" ].ToString(), out fDateType );

                txtCtrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( txtCtrl != null )
                {
                    // The date type picks the display format: day/month/year by default, full
                    // month name and year, or year only. The same format is used for defaults,
                    // stored values and the expansion check.
                    var dtFormat = "dd/MM/yyyy";

                    if ( fDateType == ( int )pDateType.MonthYear )
                        dtFormat = "MMMM yyyy";
                    else if ( fDateType == ( int )pDateType.Year )
                        dtFormat = "yyyy";

                    // Default order: today's date when defaultToCurrent is set, otherwise the
                    // configured default text shown as is, otherwise blank.
                    if ( fDefault )
                        txtCtrl.Text = DateTime.Now.ToString( dtFormat );
                    else if ( fDefaultValue != "" )
                        txtCtrl.Text = fDefaultValue;
                    else
                        txtCtrl.Text = "";

                    // On a clone, a non-cloneable field keeps its stored date only when it does
                    // not default to today, so clones of such fields show today's date.
                    if ( !this.IsClone || ( this.IsClone && !fDefault ) || ( this.IsClone & allowClone ) )
                    {
                        // Each stored row overwrites the text, so the last row wins. The parent
                        // group is expanded only for a real stored date that differs from both
                        // today's and the item's creation date in this format, so defaulted dates
                        // do not open groups.
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            if ( d[ "surfaceFieldValueDate" ].ToString() != "" )
                            {
                                // The stored date is reparsed and reformatted in the field's
                                // format. The empty-date sentinel compared next is shown as blank.
                                txtCtrl.Text = DateTime.Parse( d[ "surfaceFieldValueDate" ].ToString() ).ToString( dtFormat );

                                if ( DateTime.Parse( d[ "surfaceFieldValueDate" ].ToString() ) == DateTime.Parse( "1900/01/01" ) )
                                    txtCtrl.Text = "";
                            }

                            // Track parents to expand on postback
                            if ( txtCtrl.Text != "" && txtCtrl.Text != DateTime.Now.ToString( dtFormat ) && txtCtrl.Text != _surfaceItem.dateCreated.ToString( dtFormat ) && d[ "surfaceFieldValueDate" ].ToString() != "" && DateTime.Parse( d[ "surfaceFieldValueDate" ].ToString() ) != DateTime.Parse( "1900/01/01" ) && !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                        }
                    }

                    // Enabled state is applied last; date fields have no action that locks them.
                    txtCtrl.Enabled = isEnabled;
                }
            }

            //checkboxes
            foreach ( DataRow boxes in fields.Where( boxes => boxes.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Checkbox ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                CheckBox chkCtrl = null;
                // Checkboxes are unchecked first, then take the first stored Bool value.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean allowClone = false;

                bool.TryParse( boxes[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( boxes[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( boxes[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( boxes[ "recId" ].ToString() );
                var fParentId = int.Parse( boxes[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = boxes[ "surfaceFieldName" ].ToString();

                chkCtrl = ( CheckBox )pnlSurfaceForm.FindControl( fName );

                if ( chkCtrl != null )
                {
                    chkCtrl.Checked = false;

                    if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            // bool.Parse throws if the stored Bool column is blank, which ends
                            // population in the catch block.
                            chkCtrl.Checked = bool.Parse( d[ "surfaceFieldValueBool" ].ToString() );
                            break;
                        }
                    }

                    chkCtrl.Enabled = isEnabled;

                    // Only a checked box expands its group; an unchecked stored value looks the
                    // same as no value.
                    if ( ( chkCtrl.Checked == true ) )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //radiobutton
            foreach ( DataRow radios in fields.Where( radios => radios.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.RadioButton ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                RadioButtonList rdoCtrl = null;
                // Radio lists work like picklists with a reason box. One specific field also
                // toggles two dependent groups.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean fRequired = false;
                Boolean allowClone = false;

                bool.TryParse( radios[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( radios[ "isReadOnly" ].ToString(), out isReadOnly );
                // The required flag decides below whether the reason validator is turned on.
                bool.TryParse( radios[ "required" ].ToString(), out fRequired );
                bool.TryParse( radios[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( radios[ "recId" ].ToString() );
                var fParentId = int.Parse( radios[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = radios[ "surfaceFieldName" ].ToString();
                var fRelational = radios[ "relationalObject" ].ToString();

                var lCategory = 0;
                int.TryParse( radios[ "lookupCategory" ].ToString(), out lCategory );

                rdoCtrl = ( RadioButtonList )pnlSurfaceForm.FindControl( fName );
                var reasonCtrl = ( TextBox )pnlSurfaceForm.FindControl( "reason" + fName );
                var reqCtrl = ( RequiredFieldValidator )pnlSurfaceForm.FindControl( "req" + fName );

                if ( rdoCtrl != null )
                {
                    // Clears the selection so a list with no stored value shows nothing selected.
                    rdoCtrl.SelectedIndex = -1;

                    // The reason box is reset to blank and locked, then shown only if the field's
                    // category offers reason-taking lookups. The stored value below can unlock it.
                    if ( reasonCtrl != null )
                    {
                        reasonCtrl.Text = "";
                        reasonCtrl.Enabled = false;

                        var reasonCats = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "categoryId,wantsReason", lCategory + ",1" );

                        if ( reasonCats != null && reasonCats.Count > 0 )
                            reasonCtrl.Visible = true;
                        else
                            reasonCtrl.Visible = false;
                    }

                    // Stored values are applied unless this is a clone of a non-cloneable field.
                    if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        var parentData = fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) );

                        if ( parentData.Count() > 0 )
                        {
                            // No break here, so with several stored rows each one is applied and
                            // the last one wins.
                            foreach ( var d in parentData.ToList() )
                            {
                                var value = d[ "surfaceFieldValueChar" ].ToString();

                                var valueNum = 0;
                                int.TryParse( d[ "surfaceFieldLookupID" ].ToString(), out valueNum );

                                // Radio values are lookup ids. A blank id parses to 0 and selects
                                // an item only if one has value "0".
                                if ( rdoCtrl.Items.FindByValue( valueNum.ToString() ) != null )
                                    rdoCtrl.SelectedValue = valueNum.ToString();

                                //visibility of the dependent groups is based on the parent selection
                                if ( rdoCtrl.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty" )
                                {
                                    // "Yes" shows the employer group and hides the medical-aid
                                    // group; any other answer or no selection does the reverse.
                                    // These two groups were skipped in the accordion pass under
                                    // one setup so that this pass decides them.
                                    Control pCtrl = pnlSurfaceForm.FindControl( "divfPatientInformation_EmployerDetailsInjuryonDuty" );
                                    if ( pCtrl != null )
                                    {
                                        pCtrl.Visible = rdoCtrl.SelectedItem != null && rdoCtrl.SelectedItem.Text == "Yes" ? true : false;
                                    }

                                    pCtrl = pnlSurfaceForm.FindControl( "divfPatientInformation_MedicalAidIfapplicable" );
                                    if ( pCtrl != null )
                                    {
                                        pCtrl.Visible = rdoCtrl.SelectedItem == null || rdoCtrl.SelectedItem.Text != "Yes" ? true : false;
                                    }

                                    // Both update panels are refreshed so that, during a partial
                                    // postback, the browser receives the new visibility of the two
                                    // groups.
                                    var dCtrl = ( UpdatePanel )pnlSurfaceForm.FindControl( "upPatientInformation_EmployerDetailsInjuryonDuty" );
                                    if ( dCtrl != null )
                                    {
                                        dCtrl.Update();
                                    }

                                    dCtrl = ( UpdatePanel )pnlSurfaceForm.FindControl( "upPatientInformation_MedicalAidIfapplicable" );
                                    if ( dCtrl != null )
                                    {
                                        dCtrl.Update();
                                    }
                                }

                                // The reason box shows the stored Char text for the chosen option.
                                if ( reasonCtrl != null )
                                {
                                    reasonCtrl.Text = "";
                                    reasonCtrl.Text = value;

                                    // Unlike picklists, the category is taken from the chosen
                                    // lookup row rather than from the field's lookupCategory, and
                                    // its reason-taking lookups decide visibility.
                                    var item = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "recId", valueNum.ToString() );
                                    foreach ( oSurfaceLookup lu in item )
                                    {
                                        var reasonCats = xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceLookup ), "categoryId,wantsReason", lu.categoryId + ",1" );

                                        if ( reasonCats != null && reasonCats.Count > 0 )
                                        {
                                            reasonCtrl.Visible = true;

                                            // A reason-taking option unlocks the box. The
                                            // validator targets it only when the radio field is
                                            // required; otherwise it is turned off so an optional
                                            // reason never blocks saving.
                                            if ( lu.wantsReason )
                                            {
                                                reasonCtrl.Enabled = true;

                                                if ( reqCtrl != null )
                                                {
                                                    if ( fRequired )
                                                    {
                                                        reqCtrl.ControlToValidate = reasonCtrl.ID;
                                                        reqCtrl.Enabled = true;
                                                    } else
                                                    {
                                                        reqCtrl.Enabled = false;
                                                    }
                                                }
                                            } else
                                            {
                                                reasonCtrl.Enabled = false;
                                            }
                                        }
                                        else
                                        {
                                            reasonCtrl.Visible = false;
                                        }
                                    }
                                }
                            }
                        }
                        else if ( rdoCtrl.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty" )
                        {
                            // With no stored answer the injury-on-duty field falls back to its
                            // "not Yes" layout: employer group hidden, medical-aid group shown.
                            Control pCtrl = pnlSurfaceForm.FindControl( "divfPatientInformation_EmployerDetailsInjuryonDuty" );
                            if ( pCtrl != null )
                            {
                                pCtrl.Visible = false;
                            }

                            pCtrl = pnlSurfaceForm.FindControl( "divfPatientInformation_MedicalAidIfapplicable" );
                            if ( pCtrl != null )
                            {
                                pCtrl.Visible = true;
                            }

                            var dCtrl = ( UpdatePanel )pnlSurfaceForm.FindControl( "upPatientInformation_EmployerDetailsInjuryonDuty" );
                            if ( dCtrl != null )
                            {
                                dCtrl.Update();
                            }

                            dCtrl = ( UpdatePanel )pnlSurfaceForm.FindControl( "upPatientInformation_MedicalAidIfapplicable" );
                            if ( dCtrl != null )
                            {
                                dCtrl.Update();
                            }
                        }
                    }

                    // Toggles are set before the enabled state, so dependent sections follow the
                    // loaded selection even when the list itself is locked.
                    if ( rdoCtrl.AutoPostBack )
                        SetToggleViewActionVisibilityRadioButtonList( rdoCtrl );

                    // A locked radio list also locks its reason box on the next line.
                    rdoCtrl.Enabled = isEnabled;

                    if ( reasonCtrl != null && rdoCtrl.Enabled == false )
                        reasonCtrl.Enabled = false;

                    if ( rdoCtrl.SelectedItem != null )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //limited text boxes
            foreach ( DataRow limits in fields.Where( limits => limits.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.LimitedTextInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                Boolean isControlled = false;
                // Limited text boxes take no clone flag: stored text is copied for clones too.
                Boolean isReadOnly = false;
                Boolean isRequired = false;

                bool.TryParse( limits[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( limits[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( limits[ "required" ].ToString(), out isRequired );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( limits[ "recId" ].ToString() );
                var fParentId = int.Parse( limits[ "parentId" ].ToString() );
                var fName = limits[ "surfaceFieldName" ].ToString();

                var limitCtrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( limitCtrl != null )
                {
                    limitCtrl.Text = "";

                    // No break, so with several stored rows the last one wins.
                    foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                    {
                        limitCtrl.Text = d[ "surfaceFieldValueChar" ].ToString();
                    }

                    limitCtrl.Enabled = isEnabled;

                    if ( limitCtrl.Text != "" )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }
                }
            }

            //text box short calculation
            foreach ( DataRow calcs in fields.Where( calcs => calcs.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.CalculatedInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                TextBox calcCtrl = null;
                // Calculated inputs: the Lookup action computes from another field, Sum from the
                // database, Divide and Age from stored data, and the UniqueNumber action asks for
                // the next code. Actions tied to known recIds lock the control.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean isRequired = false;
                Boolean allowClone = false;

                bool.TryParse( calcs[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( calcs[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( calcs[ "required" ].ToString(), out isRequired );
                bool.TryParse( calcs[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( calcs[ "recId" ].ToString() );
                var fParentId = int.Parse( calcs[ "parentId" ].ToString() );
                var sId = int.Parse( calcs[ "surfaceId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = calcs[ "surfaceFieldName" ].ToString();
                // Read but not used for calculated fields; only the numeric pass turns
                // controlledValue into a number.
                var fValue = calcs[ "controlledValue" ].ToString();

                var eActionType = 0;
                int.TryParse( calcs[ "actionType" ].ToString(), out eActionType );

                var eAction = 0;
                int.TryParse( calcs[ "action" ].ToString(), out eAction );

                var eActionSource = 0;
                int.TryParse( calcs[ "actionSource" ].ToString(), out eActionSource );

                var eActionValue = calcs[ "actionValue" ].ToString();

                calcCtrl = ( TextBox )pnlSurfaceForm.FindControl( fName );

                if ( calcCtrl != null )
                {
                    calcCtrl.Text = "";

                    // Lookup action: actionSource holds the recId of the source field definition.
                    // That source's Child rows in the stored data provide the input to
                    // CalculateLookup, and the text stays blank when no input could be read.
                    if ( ( eActionType == ( int )pActionType.Numeric ) && ( eAction == actionLookup.recId ) )
                    {
                        var actionSuccess = false;
                        var actionValue = 0m;

                        // Finds the source definition to learn its type. The stored rows are then
                        // matched through surfaceLookupParentRecId, not by field name.
                        foreach ( var d in fields.Where( fd => fd.Field<int>( "recId" ).Equals( eActionSource ) ).ToList() )
                        {
                            var srcFRecId = int.Parse( d[ "recId" ].ToString() );
                            var srcFType = int.Parse( d[ "surfaceFieldTypeId" ].ToString() );

                            // Each matching child row overwrites actionValue and actionSuccess, so
                            // the last row decides.
                            foreach ( var f in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Child ) && fd.Field<int>( "surfaceLookupParentRecId" ).Equals( srcFRecId ) ).ToList() )
                            {
                                var srcValueNum = 0;
                                int.TryParse( f[ "surfaceFieldValueNum" ].ToString(), out srcValueNum );

                                var srcValueDecimal = 0m;
                                decimal.TryParse( f[ "surfaceFieldValueDecimal" ].ToString(), out srcValueDecimal );

                                var srcValueChar = f[ "surfaceFieldValueChar" ].ToString();

                                // The input is read from the column that matches the source type:
                                // Num for integers, Decimal for decimals, and Char parsed as
                                // decimal for anything else. For example, a source integer 5 gives
                                // 5m; a Char of "abc" fails, and nothing is calculated unless a
                                // later row succeeds.
                                if ( srcFType == ( int )pFieldType.NumericInput )
                                {
                                    actionSuccess = decimal.TryParse( srcValueNum.ToString(), out actionValue );
                                }
                                else if ( srcFType == ( int )pFieldType.NumericDecimalInput )
                                {
                                    actionSuccess = true;
                                    actionValue = srcValueDecimal;
                                }
                                else
                                {
                                    actionSuccess = decimal.TryParse( srcValueChar, out actionValue );
                                }
                            }
                        }

                        // CalculateLookup receives the whole field row along with the input, so
                        // its lookup settings are read there.
                        if ( actionSuccess )
                            calcCtrl.Text = CalculateLookup( calcs, actionValue );
                    }
                    else if ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) )
                    {
                        // Same database total as the other Sum fields, formatted as a decimal; a
                        // non-integer actionValue leaves the box blank.
                        var actionSource = 0;

                        //the sum is taken from the database so that changes to downstream controls are included
                        if ( int.TryParse( eActionValue, out actionSource ) )
                        {
                            decimal aggVal = xData.GetSurfaceAggregationSum( actionSource, eActionSource, _surfaceItem.recId );
                            calcCtrl.Text = utils.returnFormattedDecimal( aggVal.ToString() );
                        }
                    }
                    else if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                    {
                        // The remaining calculated fields read their own stored rows unless this
                        // is a clone of a non-cloneable field. The stored row's surfaceItemId
                        // feeds the Age lookup below.
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            var valueChar = d[ "surfaceFieldValueChar" ].ToString();
                            var valueDecimal = 0m;
                            decimal.TryParse( d[ "surfaceFieldValueDecimal" ].ToString(), out valueDecimal );

                            var itemId = int.Parse( d[ "surfaceItemId" ].ToString() );

                            // Divide results are stored already computed as text and shown as is.
                            if ( ( eActionType == ( int )pActionType.Numeric ) && ( eAction == actionDivide.recId ) )
                            {
                                calcCtrl.Text = valueChar;
                            }
                            else if ( ( eActionType == ( int )pActionType.Numeric ) && ( eAction != actionDivide.recId ) )
                            {
                                // Other numeric actions are looked up by id. Only Age is handled
                                // here; any other action leaves the text blank, and the break
                                // after the first match stops the loop.
                                foreach ( oSurfaceAction a in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceAction ), "recId", eAction.ToString() ) )
                                {
                                    //age calc
                                    if ( a.action == "Age" )
                                    {
                                        // Takes the first stored value of the source field for
                                        // this surface and item as the birth date. It stays null
                                        // when no row is found.
                                        DateTime? birthDate = null;

                                        foreach ( oSurfaceFieldData fdata in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceFieldData ), "surfaceId,surfaceItemId,surfaceFieldID", sId + "," + itemId + "," + eActionSource ) )
                                        {
                                            birthDate = fdata.surfaceFieldValueDate;
                                            break;
                                        }

                                        // Without a birth date the loop is left and the box stays
                                        // blank.
                                        if ( !birthDate.HasValue )
                                            break;

                                        // Only whole years of the age are shown, computed from the
                                        // birth date to now by utils.FormatAge.
                                        var age = utils.FormatAge( Convert.ToDateTime( birthDate ), DateTime.Now );

                                        calcCtrl.Text = age.years.ToString();
                                        calcCtrl.Enabled = false;
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // Fallback for plain calculated fields: a non-zero Decimal is
                                // formatted, then a non-empty Char overrides it. For example,
                                // Decimal 3.5 with empty Char shows the formatted 3.5, while Char
                                // "A1" shows "A1".
                                if ( valueDecimal != 0m )
                                    calcCtrl.Text = utils.returnFormattedDecimal( Convert.ToString( valueDecimal ) );

                                if ( valueChar != string.Empty )
                                    calcCtrl.Text = valueChar;
                            }
                        }
                    }

                    //uniqueNumber calc
                    if ( eActionType == ( int )pActionType.UniqueNumber && calcCtrl.Text == "" )
                    {
                        // A UniqueNumber field with no value yet asks the stored procedure for the
                        // next code for the session user, or user id 0 when nobody is logged in.
                        // An existing value is never replaced, so a saved code stays fixed.
                        var userId = 0;

                        if ( utils.verifySession( "user" ) )
                            userId = ( ( oUser )Session[ "user" ] ).recId;

                        var sParams = new List<oDynamicParam>();

                        var p2 = new oDynamicParam();
                        p2.paramDisplayName = "userId";
                        p2.paramObject = userId;
                        sParams.Add( p2 );

                        // The code is read from the first column of the first row as a string.
                        // "-1" means no code is available and leaves the box blank.
                        var dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceItemCode ), "sp_GetNextSurfaceItemCodeByUserId", sParams );

                        if ( dt.Rows.Count > 0 )
                        {
                            calcCtrl.Text = dt.Rows[ 0 ].Field<string>( 0 );

                            if ( calcCtrl.Text == "-1" )
                                calcCtrl.Text = "";
                        }
                        else
                            calcCtrl.Text = "";
                    }

                    // Divide, Lookup and Sum results are always locked; every other calculated
                    // field, Age and UniqueNumber included, takes isEnabled.
                    if ( ( ( eActionType == ( int )pActionType.Numeric ) && ( ( eAction == actionDivide.recId ) || ( eAction == actionLookup.recId ) ) ) || ( ( eActionType == ( int )pActionType.Decimal ) && ( eAction == actionSum.recId ) ) )
                        calcCtrl.Enabled = false;
                    else
                        calcCtrl.Enabled = isEnabled;

                    if ( calcCtrl.Text != "" )
                    {
                        if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                    }

                }
            }

            //address input
            foreach ( DataRow addrFlds in fields.Where( addrFlds => addrFlds.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.AddressInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                var isControlled = false;
                var isReadOnly = false;
                var isRequired = false;
                var allowClone = false;

                bool.TryParse( addrFlds[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( addrFlds[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( addrFlds[ "required" ].ToString(), out isRequired );
                bool.TryParse( addrFlds[ "isCloneable" ].ToString(), out allowClone );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( addrFlds[ "recId" ].ToString() );
                var fParentId = int.Parse( addrFlds[ "parentId" ].ToString() );
                var sId = int.Parse( addrFlds[ "surfaceId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = addrFlds[ "surfaceFieldName" ].ToString();

                // The do-while probes successive line controls and stops at the first missing one
                // or after 50 lines. Every line found is reset before the stored value is applied.
                var nLine = false;
                var count = 0;

                do
                {
                    TextBox nbCtrl = null;
                    DropDownList ddlCtrl = null;

                    nLine = false;
                    count++;

                    if ( count == 2 && lSetup.code == "STUD-1" )
                    {
                        ddlCtrl = ( DropDownList )pnlSurfaceForm.FindControl( fName + count + "dd" );
                        if ( ddlCtrl != null )
                        {
                            nLine = true;

                            ddlCtrl.DataSource = SuburbTable;
                            ddlCtrl.DataValueField = "display";
                            ddlCtrl.DataTextField = "display";

                            ddlCtrl.DataBind();
                            ddlCtrl.Items.Insert( 0, new ListItem( "Select", "0" ) );
                            ddlCtrl.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        nbCtrl = ( TextBox )pnlSurfaceForm.FindControl( fName + count );
                        if ( nbCtrl != null )
                        {
                            nbCtrl.Text = "";
                            nLine = true;

                            if ( count == 4 && lSetup.code == "STUD-1" )
                            {
                                nbCtrl.Text = "Western Cape";
                                nbCtrl.Enabled = false;
                            }
                        }
                    }
                }
                while ( nLine && count < 50 ); //nLine

                // The stored address is a single Char value of line segments separated by "~|~".
                if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                {
                    // This existence check runs the same query that the loop below runs again.
                    if ( fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList().Count() > 0 )
                    {
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            //10111019~|~1|~|~2|~~|~3|test~|~4|test~|~5|2000~|~6|true

                            var newLineData = d[ "surfaceFieldValueChar" ].ToString();

                            count = 0;

                            foreach ( var newLineDatatxt in newLineData.Split( new string[] { "~|~" }, StringSplitOptions.None ) )
                            {
                                TextBox nbCtrl = null;
                                DropDownList ddlCtrl = null;

                                count++;

                                // The line-2 drop-down is rebuilt here and its value taken from
                                // the segment's text after its first three characters. Unlike text
                                // lines, the segment's own line number is not checked.
                                if ( count == 2 && lSetup.code == "STUD-1" )
                                {
                                    ddlCtrl = ( DropDownList )pnlSurfaceForm.FindControl( fName + count + "dd" );
                                    if ( ddlCtrl != null )
                                    {
                                        ddlCtrl.Items.Clear();

                                        if ( SuburbTable.Rows.Count > 0 )
                                        {
                                            ddlCtrl.DataSource = SuburbTable;
                                            ddlCtrl.DataValueField = "display";
                                            ddlCtrl.DataTextField = "display";
                                            ddlCtrl.DataBind();
                                        }

                                        ddlCtrl.Items.Insert( 0, new ListItem( "Select", "0" ) );
                                        ddlCtrl.SelectedIndex = 0;

                                        if ( newLineDatatxt != string.Empty )
                                        {
                                            // Select only a value that exists in the bound list;
                                            // an unknown stored value leaves "Select" chosen.
                                            if ( ddlCtrl.Items.FindByValue( newLineDatatxt.Substring( 3 ) ) != null )
                                                ddlCtrl.SelectedValue = newLineDatatxt.Substring( 3 );
                                        }
                                    }
                                }
                                else
                                {
                                    nbCtrl = ( TextBox )pnlSurfaceForm.FindControl( fName + count );

                                    if ( nbCtrl != null )
                                    {
                                        if ( newLineDatatxt != string.Empty )
                                        {
                                            // A text line is filled only when the segment's
                                            // character at index 1 equals the current line number,
                                            // and its value is everything from index 3 on. A
                                            // non-empty segment shorter than that makes Substring
                                            // throw into the catch block.
                                            if ( newLineDatatxt.Substring( 1, 1 ) == count.ToString() )
                                            {
                                                nbCtrl.Enabled = isEnabled;
                                                nbCtrl.Text = newLineDatatxt.Substring( 3 );

                                                // The fixed line-4 text overrides any stored text
                                                // under that setup.
                                                if ( count == 4 && lSetup.code == "STUD-1" )
                                                {
                                                    nbCtrl.Text = "Western Cape";
                                                    nbCtrl.Enabled = false;
                                                }

                                                if ( nbCtrl.Text != "" )
                                                {
                                                    if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                                                        expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //check box list inputs
            foreach ( DataRow checkblsts in fields.Where( checkblsts => checkblsts.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.CheckBoxListInput ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                var isControlled = false;
                // Checkbox-list inputs appear either as a CheckBoxList or as a panel of single
                // checkboxes with optional text boxes; alternateView selects the CheckBoxList
                // form.
                var isReadOnly = false;
                var isRequired = false;
                var allowClone = false;
                var isListType = false;

                bool.TryParse( checkblsts[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( checkblsts[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( checkblsts[ "required" ].ToString(), out isRequired );
                bool.TryParse( checkblsts[ "isCloneable" ].ToString(), out allowClone );
                // A blank alternateView parses to false, which selects the panel form.
                bool.TryParse( checkblsts[ "alternateView" ].ToString(), out isListType );

                var isEnabled = ( ( !isReadOnly ) && ( !isControlled ) );

                if ( isNew || this.IsClone || this.SurfaceApp.isWizzard && !_surfaceItem.isWizardCompleted )
                {
                    if ( !isControlled ) isEnabled = true; // at this point, this field will only be enabled if its not controlled
                }

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( checkblsts[ "recId" ].ToString() );
                var fParentId = int.Parse( checkblsts[ "parentId" ].ToString() );
                var sId = int.Parse( checkblsts[ "surfaceId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = checkblsts[ "surfaceFieldName" ].ToString();

                if ( isListType )
                {
                    CheckBoxList cblCtrl = null;
                    cblCtrl = ( CheckBoxList )pnlSurfaceForm.FindControl( fName );

                    if ( cblCtrl != null )
                    {
                        // Clears every item before the stored values are re-selected.
                        cblCtrl.SelectedIndex = -1;

                        if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                        {
                            if ( fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList().Count() > 0 )
                            {
                                foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                                {
                                    // Entries are separated by "~|~". Each is a value optionally
                                    // followed by "~R~" and extra text; the list form keeps only
                                    // the value. For example, "4~R~more detail" selects the item
                                    // with value "4".
                                    foreach ( string line in d[ "surfaceFieldValueChar" ].ToString().Split( new string[] { "~|~" }, StringSplitOptions.None ) )
                                    {
                                        var val = "";

                                        if ( line.IndexOf( "~R~" ) >= 0 )
                                            val = line.Substring( 0, line.IndexOf( "~R~" ) );
                                        else
                                            val = line;

                                        if ( cblCtrl.Items.FindByValue( val ) != null )
                                            cblCtrl.Items.FindByValue( val ).Selected = true;
                                    }
                                }
                            }
                        }

                        cblCtrl.Enabled = isEnabled;

                        if ( cblCtrl.Items.GetSelectedItems().Count() > 0 )
                        {
                            if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                        }
                    }
                }
                else
                {
                    // The panel form looks up a Panel carrying the field name as its ID.
                    var pnlCtrl = ( Panel )pnlSurfaceForm.FindControl( fName );

                    if ( pnlCtrl != null )
                    {
                        //hide all
                        foreach ( Control pnlCtrlEntry in pnlCtrl.Controls )
                        {
                            if ( pnlCtrlEntry != null )
                            {
                                if ( pnlCtrlEntry.Controls.Count > 0 )
                                {
                                    Control cbox = pnlCtrlEntry.Controls[ 0 ];

                                    if ( cbox.GetType() == typeof( CheckBox ) )
                                    {
                                        CheckBox chk = ( CheckBox )cbox;
                                        chk.Checked = false;

                                        TextBox mTxt = ( TextBox )pnlCtrlEntry.FindControl( chk.ID + "Text" );
                                        if ( mTxt != null )
                                        {
                                            mTxt.Text = "";
                                            mTxt.Enabled = false;
                                        }
                                    }
                                }
                            }
                        }

                        //update checked
                        if ( ( !this.IsClone ) || ( this.IsClone & allowClone ) )
                        {
                            // Unless this is a clone of a non-cloneable field, each stored entry
                            // checks the box named field name + "_" + value and puts the text
                            // after "~R~" into its companion box. For example, field "Q" with
                            // entry "A~R~more" checks "Q_A" and sets its text to "more".
                            foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                            {
                                foreach ( string line in d[ "surfaceFieldValueChar" ].ToString().Split( new string[] { "~|~" }, StringSplitOptions.None ) )
                                {
                                    var valName = "";
                                    var valText = "";

                                    if ( line.IndexOf( "~R~" ) >= 0 )
                                    {
                                        valName = line.Substring( 0, line.IndexOf( "~R~" ) );
                                        valText = line.Substring( line.IndexOf( "~R~" ) + 3 );
                                    }
                                    else
                                        valName = line;

                                    foreach ( Control pnlCtrlEntry in pnlCtrl.Controls )
                                    {
                                        CheckBox findCbox = ( CheckBox )pnlCtrlEntry.FindControl( fName + "_" + valName );
                                        if ( findCbox != null )
                                        {
                                            findCbox.Checked = true;

                                            // The companion box is unlocked only for a checked
                                            // entry; unchecked entries keep the locked state set
                                            // by the reset above.
                                            TextBox findTxt = ( TextBox )findCbox.Parent.FindControl( findCbox.ID + "Text" );
                                            if ( findTxt != null )
                                            {
                                                findTxt.Text = valText;
                                                findTxt.Enabled = true;
                                            }

                                            if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                                        }
                                    }
                                }
                            }
                        }

                        //events
                        foreach ( Control pnlCtrlEntry in pnlCtrl.Controls )
                        {
                            // Only direct children of the panel that are CheckBoxes and post back
                            // get their visibility toggles applied.
                            if ( pnlCtrlEntry.GetType() == typeof( CheckBox ) )
                            {
                                CheckBox item = ( CheckBox )pnlCtrlEntry;

                                if ( item.AutoPostBack )
                                    SetToggleViewActionVisibilityCheckboxList( item );
                            }
                        }

                        // The panel's enabled state is set last, after the individual text boxes
                        // were unlocked above.
                        pnlCtrl.Enabled = isEnabled;
                    }
                }
            }

            //relationalfields
            var relFields = fields.Where( relFlds => relFlds.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.RelationalSource ) );

            // Each relational source names target fields through relationalFields, which is passed
            // as the recId criteria value. Targets of the state-list type get their state set from
            // this source row.
            foreach ( DataRow relFlds in relFields.ToList() )
            {
                var fRelationalFields = relFlds[ "relationalFields" ].ToString();

                foreach ( oSurfaceField srfc in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceField ), "recId", fRelationalFields ) )
                {
                    if ( srfc.surfaceFieldTypeId == ( int )pFieldType.RelationalTargetStateListControl )
                        SetSurfaceControlState( _surfaceItem, fieldData, relFlds, srfc );
                }
            }

            //state controlled fields
            //controlled fields
            foreach ( DataRow ctrlFlds in fields.Where( ctrlFlds => ctrlFlds.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.RelationalTargetStateListControl ) ).ToList() )
            {
                // Then every state-list field is handled once more by itself with no source, so
                // targets are set both from their sources and on their own, in that order.
                SetSurfaceControlState( _surfaceItem, fieldData, ctrlFlds, null );
            }

            //button popups
            foreach ( DataRow relFlds in relFields.ToList() )
            {
                // Relational sources render as buttons too; only one named button gets special
                // handling, a status caption.
                Boolean isControlled = false;
                Boolean isReadOnly = false;
                Boolean isRequired = false;

                bool.TryParse( relFlds[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( relFlds[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( relFlds[ "required" ].ToString(), out isRequired );

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( relFlds[ "recId" ].ToString() );
                var fParentId = int.Parse( relFlds[ "parentId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = relFlds[ "surfaceFieldName" ].ToString();

                var btnCtrl = ( Button )pnlSurfaceForm.FindControl( fName );

                if ( btnCtrl != null )
                {
                    // The status button reflects the latest visit log for the current item,
                    // ordered by sign-in date descending; only that first log is checked.
                    if ( fName == "PatientProfile_PatientStatus" )
                    {
                        foreach ( oMedicalPatientVisitLog visitLog in xData.GetTypedByCriteriaSpecific( "recId", typeof( oMedicalPatientVisitLog ), "surfaceItemId", SurfaceAppItemId.ToString(), "signInDate DESC" ) )
                        {
                            // A sign-out year after 1900 counts as set and gives the "In Progress"
                            // caption with the success class; otherwise "Pending" with the warning
                            // class. The other two status classes are removed so only one remains.
                            if ( visitLog.signOutDate.Year > 1900 )
                            {
                                btnCtrl.Text = "Status: In Progress";
                                btnCtrl.AddCssClass( "btn-success" );
                                btnCtrl.RemoveCssClass( "btn-warning" );
                                btnCtrl.RemoveCssClass( "btn-danger" );
                            }
                            else
                            {
                                btnCtrl.Text = "Status: Pending";
                                btnCtrl.AddCssClass( "btn-warning" );
                                btnCtrl.RemoveCssClass( "btn-success" );
                                btnCtrl.RemoveCssClass( "btn-danger" );
                            }

                            break;
                        }
                    }
                }
            }

            //image
            foreach ( DataRow imgFlds in fields.Where( imgFlds => imgFlds.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Image ) ).ToList() )
            {
                /*
                 * Control populate
                 */
                var isControlled = false;
                // Image fields show their picture as the background of a div named field name plus
                // "Div".
                var isReadOnly = false;
                var isRequired = false;
                var allowClone = false;
                var isListType = false;

                bool.TryParse( imgFlds[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( imgFlds[ "isReadOnly" ].ToString(), out isReadOnly );
                bool.TryParse( imgFlds[ "required" ].ToString(), out isRequired );
                bool.TryParse( imgFlds[ "isCloneable" ].ToString(), out allowClone );
                bool.TryParse( imgFlds[ "alternateView" ].ToString(), out isListType );

                /*
                 * Populate controls
                 */
                var fRecId = int.Parse( imgFlds[ "recId" ].ToString() );
                var fParentId = int.Parse( imgFlds[ "parentId" ].ToString() );
                var sId = int.Parse( imgFlds[ "surfaceId" ].ToString() );

                /*
                 * Populate controls
                 */
                var fName = imgFlds[ "surfaceFieldName" ].ToString();

                var divCtrl = ( HtmlGenericControl )pnlSurfaceForm.FindControl( fName + "Div" );

                if ( divCtrl != null )
                {
                    // The placeholder image is used when nothing is stored or this is a clone of a
                    // non-cloneable field.
                    var imgValue = "/images/placeholder.png";

                    if ( !this.IsClone || ( this.IsClone & allowClone ) )
                    {
                        foreach ( var d in fieldData.Where( fd => fd.Field<int>( "surfaceFieldLookupTypeId" ).Equals( ( int )pFieldLookupType.Parent ) && fd.Field<string>( "surfaceFieldName" ).Equals( fName ) ).ToList() )
                        {
                            // The stored Char holds a path under the upload folder; the last
                            // stored row wins, and any stored image expands the group.
                            imgValue = "/upload/surface/" + d[ "surfaceFieldValueChar" ].ToString();

                            if ( !expandSurfaceGroupAccordianIds.Contains( "|" + fParentId + "|" ) )
                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + fParentId + "|";
                        }
                    }

                    divCtrl.Style.Add( "background-image", "url(" + imgValue + ")" );
                }
            }

            //grid & compare view
            foreach ( DataRow grids in fields.Where( grids => grids.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Grid ) ).ToList() )
            {
                // Grid fields show the child surface named in relationalSurface, either as a
                // repeater or, when comparable, as a compare view.
                var isControlled = false;
                var isReadOnly = false;

                bool.TryParse( grids[ "isControlled" ].ToString(), out isControlled );
                bool.TryParse( grids[ "isReadOnly" ].ToString(), out isReadOnly );

                /*
                 * Populate controls
                 */
                var sId = int.Parse( grids[ "surfaceId" ].ToString() );
                var fName = grids[ "surfaceFieldName" ].ToString();

                var fRelational = grids[ "relationalSurface" ].ToString();
                var fRelationalValues = grids[ "relationalValues" ].ToString();

                var fDefault = false;
                bool.TryParse( grids[ "defaultToCurrent" ].ToString(), out fDefault );

                var fComparable = false;
                bool.TryParse( grids[ "isComparable" ].ToString(), out fComparable );

                // Three controls are looked up by naming convention: "div" plus name for the
                // wrapper, and panels named from the surface id and field name for the data grid
                // and the compare view. Only the wrapper is required.
                var divCtrl = ( HtmlGenericControl )pnlSurfaceForm.FindControl( "div" + fName );

                var childDataGridCtrl = ( Panel )null;

                if ( pnlSurfaceForm.FindControl( "pnlSurfaceGrid_" + sId.ToString() + "_" + fName ) != null )
                    childDataGridCtrl = ( Panel )pnlSurfaceForm.FindControl( "pnlSurfaceGrid_" + sId.ToString() + "_" + fName );

                var childCompareGridCtrl = ( Panel )null;

                if ( pnlSurfaceForm.FindControl( "pnlSurfaceCompare_" + sId.ToString() + "_" + fName ) != null )
                    childCompareGridCtrl = ( Panel )pnlSurfaceForm.FindControl( "pnlSurfaceCompare_" + sId.ToString() + "_" + fName );

                if ( divCtrl != null )
                {
                    var dt = new DataTable();

                    var child_SurfaceId = 0;
                    oSurface childSurface = new oSurface();

                    // The first surface whose name equals relationalSurface becomes the child;
                    // with no match child_SurfaceId stays 0 and nothing below runs.
                    foreach ( oSurface srf in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurface ), "name", fRelational ) )
                    {
                        child_SurfaceId = srf.recId;
                        childSurface = srf;
                        break;
                    }

                    // relationalValues is parsed as an integer filter passed to the child queries;
                    // a blank value becomes 0.
                    if ( child_SurfaceId > 0 )
                    {
                        var fRelationalValue = 0;
                        int.TryParse( fRelationalValues, out fRelationalValue );

                        // Under this setup, two surface pairs load child rows from their own
                        // stored procedures. The device list is also made read-only by disabling
                        // its grid panel.
                        if ( lSetup.code == "STUD-1" && SurfaceApp.name == "Profiles" && childSurface.name.EndsWith( "DeviceManagement" ) )
                        {
                            var sParams = new List<oDynamicParam>();

                            var p = new oDynamicParam();
                            p.paramDisplayName = "itemId";
                            p.paramObject = SurfaceAppItemId;
                            sParams.Add( p );

                            dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceFieldData ), "sp_STUD1_GetDeviceManagerChildData", sParams );

                            if ( childDataGridCtrl != null )
                                childDataGridCtrl.Enabled = false;
                        }
                        else if ( lSetup.code == "STUD-1" && SurfaceApp.name == "ScholarInformation" && childSurface.name.Contains( "Mentorship" ) )
                        {
                            var sParams = new List<oDynamicParam>();

                            var p = new oDynamicParam();
                            p.paramDisplayName = "ProfilesItemId";
                            p.paramObject = SurfaceAppItemId;
                            sParams.Add( p );

                            var p2 = new oDynamicParam();
                            p2.paramDisplayName = "option";
                            // The option parameter is "2" when the field name contains "MENTEE" in
                            // any case and "1" otherwise, so the same procedure serves both sides
                            // of the relationship.
                            p2.paramObject = fName.ToUpper().Contains( "MENTEE" ) ? "2" : "1";
                            sParams.Add( p2 );

                            dt = xData.GetTypedTableByProc( "recId", typeof( oSurfaceFieldData ), "sp_STUD1_GetMentorshipChildSurfaceData", sParams );
                        }
                        else
                        {
                            // Controlled grids show summarized child data; others show the child
                            // rows linked to SurfaceAppItemId.
                            if ( isControlled )
                            {
                                dt = xData.GetChildSurfaceQueryDataSummarized( child_SurfaceId, SurfaceAppItemId, fRelationalValue );
                            }
                            else
                            {
                                dt = xData.GetChildSurfaceQueryData( child_SurfaceId, SurfaceAppItemId, fRelationalValue );

                                // In effect the fallback runs only when no linked rows came back
                                // and defaultToCurrent is set. Item id 0 and filter 0 are then
                                // passed to the child query.
                                if ( ( dt.Rows.Count == 0 && fDefault ) || ( SurfaceAppItemId == 0 && fDefault && dt.Rows.Count > 0 ) )
                                {
                                    if ( dt.Rows.Count == 0 )
                                    {
                                        dt = xData.GetChildSurfaceQueryData( child_SurfaceId, 0, 0 );
                                    }
                                }
                            }
                        }

                        // Every Repeater directly inside the grid panel is bound. SetAggregates
                        // runs on the table first, and the "childButtons" session entry is
                        // discarded after each bind.
                        if ( childDataGridCtrl != null )
                        {
                            var gridCtrl = ( Repeater )null;
                            foreach ( Control c in childDataGridCtrl.Controls )
                            {
                                if ( c.GetType() == typeof( Repeater ) )
                                {
                                    gridCtrl = ( Repeater )c;
                                    SetAggregates( dt, child_SurfaceId );
                                    gridCtrl.DataSource = dt;
                                    gridCtrl.DataBind();
                                    utils.disposeSession( "childButtons" );
                                }
                            }

                            // A comparable field with a compare panel shows the compare view
                            // instead of the grid, after BindCompareDropdowns fills its selectors.
                            if ( fComparable && childCompareGridCtrl != null )
                            {
                                BindCompareDropdowns( childSurface, fName );

                                childCompareGridCtrl.Visible = true;
                                childDataGridCtrl.Visible = false;

                            }
                            else if ( ( gridCtrl != null ) && ( gridCtrl.Items.Count > 0 ) && ( dt.Rows.Count > 0 ) && ( dt.Columns[ "itemId" ] != null ) && ( !isReadOnly ) && ( !isControlled ) )
                            {
                                //enable edit grid to auto open the first item in edit form! only works if visible item
                                //is displayed (i.e. grid editMode is not just grid view)
                                foreach ( oSurfaceGridOptions item in xData.GetTypedByCriteriaSpecific( "recId", typeof( oSurfaceGridOptions ), "surfaceId", childSurface.recId.ToString() ) )
                                {
                                    // Only the first grid-options row of the child surface is
                                    // checked. When it allows editing in grid mode, the first
                                    // child row opens in the edit form, which needs an itemId
                                    // column and at least one repeater item.
                                    if ( item.allowEdit && item.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Grid )
                                    {
                                        var childItemId = int.Parse( dt.Rows[ 0 ][ "itemId" ].ToString() );
                                        RepeaterItem dgItem = gridCtrl.Items[ 0 ];

                                        EditChild( childItemId, dgItem, false );
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Attachments and notes are rebound for this item after all fields are filled.
            BindSurfaceAttachments( _surfaceItem.recId, false );
            BindSurfaceNotes( _surfaceItem.recId, false );

            //for postback, need to pass all groups with values over to expand
            var expandToggleIds = "";

            // Turns recorded parent ids into client toggle ids. Only controlled Accordian groups
            // whose recId is in the string are listed, as "tog" plus the field name, joined by
            // commas. For example, "|7||9|" with controlled group 7 named "Contact" yields
            // "togContact".
            foreach ( DataRow groups in fields.Where( groups => groups.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Accordian ) ).ToList() )
            {
                var isControlled = false;
                bool.TryParse( groups[ "isControlled" ].ToString(), out isControlled );

                var fRecId = int.Parse( groups[ "recId" ].ToString() );
                var fName = groups[ "surfaceFieldName" ].ToString();

                if ( ( isControlled ) && ( expandSurfaceGroupAccordianIds.Contains( "|" + fRecId + "|" ) ) )
                {
                    if ( expandToggleIds == string.Empty )
                        expandToggleIds = "tog" + fName;
                    else
                        expandToggleIds = expandToggleIds + ",tog" + fName;
                }
            }

            // Kept in ViewState so the expanded groups can be restored on later requests.
            ViewState[ "ExpandSurfaceGroupAccordianIds" ] = expandToggleIds;

            // Only postbacks register the expand script here; the first load relies on whatever
            // reads the ViewState value.
            if ( this.Page.IsPostBack )
                ScriptManager.RegisterStartupScript( this.Page, this.Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + expandToggleIds + "');", true );

            /*
              * wizard
              */
            if ( SurfaceApp.isWizzard )
            {
                // Wizard completion is read from SurfaceAppItem; with no SurfaceAppItem the wizard
                // counts as unfinished.
                if ( SurfaceAppItem != null )
                    completedWizzard = SurfaceAppItem.isWizardCompleted;

                // An unfinished wizard shows the step-by-step buttons to internal users, or to
                // everyone under one setup. The tabs are the active top-level Tab fields in
                // sequence order; with none, the buttons are left as they are.
                if ( !completedWizzard && ( ( user.userType == ( int )pUserType.Internal ) || ( lSetup.code == "GLOB-1" ) ) )
                {
                    var tabRows = fields.Where( tabs => tabs.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Tab ) && tabs.Field<bool>( "isActive" ).Equals( true ) && tabs.Field<int>( "parentId" ).Equals( 0 ) ).OrderBy( tabs => tabs.Field<int>( "sequence" ) );

                    if ( tabRows.Count() > 0 )
                    {
                        var lTabs = utils.ConvertDataTableToList( tabRows.CopyToDataTable(), typeof( oSurfaceField ) );

                        pnlWizzardButtons.Visible = true;
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = false;

                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;

                        // SetLastTabUsed receives the ordered tab list, presumably to return to
                        // the step last used.
                        SetLastTabUsed( lTabs );
                    }
                }
                else
                {
                    // Completed wizards and users not taking the step-by-step path see all tabs,
                    // using the same ordered top-level tab list.
                    var tabRows = fields.Where( tabs => tabs.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Tab ) && tabs.Field<bool>( "isActive" ).Equals( true ) && tabs.Field<int>( "parentId" ).Equals( 0 ) ).OrderBy( tabs => tabs.Field<int>( "sequence" ) );
                    var lTabs = new ArrayList();

                    if ( tabRows.Count() > 0 )
                    {
                        lTabs = utils.ConvertDataTableToList( tabRows.CopyToDataTable(), typeof( oSurfaceField ) );

                        MaintainActiveTab( lTabs, false );
                        SetTabsVisible( lTabs, false );
                    }

                    if ( lSetup.code == "SHOU-1" || lSetup.code == "GLOB-1" )
                    {
                        // Under these setups, for a saved wizard item, the first tab marked hidden
                        // from the wizard that the user can see becomes the starting tab.
                        // showTabIndex counts from 1, so tabs A, B (hidden, level 1), C with a
                        // level-2 user give 2 and store index 1. With no such tab the last tab is
                        // chosen, and with no tabs nothing changes.
                        if ( ( user.userType >= ( int )pUserType.Basic ) && SurfaceApp.isWizzard && ( SurfaceAppItem != null ) && ( SurfaceAppItem.recId != 0 ) )
                        {
                            var showTabIndex = 0;

                            foreach ( oSurfaceField f in lTabs )
                            {
                                showTabIndex++;

                                if ( f.isHiddenFromWizzard && User.userType >= f.accessLevel )
                                    break;
                            }

                            if ( showTabIndex > 0 )
                            {
                                var hfTabIndex = this.Page.Master.FindControl( "hfTabIndex" ) as HiddenField;

                                // The starting tab is set only on the first load; postbacks clear
                                // the hidden field so the current tab is kept.
                                if ( !this.Page.IsPostBack )
                                    hfTabIndex.Value = ( showTabIndex - 1 ).ToString();
                                else
                                    hfTabIndex.Value = "";
                            }
                        }
                    }

                    // Under this setup, users below Basic get a single save button instead of the
                    // full button set and header links.
                    if ( lSetup.code == "SHOU-1" && user.userType < ( int )pUserType.Basic )
                    {
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = true;
                        pnlWizzardButtons.Visible = false;

                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;

                        // Clearing ValidationGroup means the button validates only controls
                        // outside any group, and its client click runs the wizard-tab validation
                        // before posting.
                        btnSaveSingle.ValidationGroup = "";
                        btnSaveSingle.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                    else
                    {
                        // Everyone else gets the full save buttons and header links, each checked
                        // by the same client-side wizard-tab validation.
                        pnlFormButtons.Visible = true;
                        pnlFormButtonsSingleItem.Visible = false;
                        pnlWizzardButtons.Visible = false;

                        lnkSave.Visible = true;
                        lnkRefresh.Visible = true;
                        lnkBack.Visible = true;

                        btnSave.ValidationGroup = "";
                        btnSaveAndNew.ValidationGroup = "";
                        btnSaveBack.ValidationGroup = "";

                        btnSave.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveAndNew.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveBack.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                }
            }
            else
            {
                // Non-wizard surfaces always show the standard buttons and header links.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;

                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;

                var tabRows = fields.Where( tabs => tabs.Field<int>( "surfaceFieldTypeId" ).Equals( ( int )pFieldType.Tab ) && tabs.Field<bool>( "isActive" ).Equals( true ) && tabs.Field<int>( "parentId" ).Equals( 0 ) ).OrderBy( tabs => tabs.Field<int>( "sequence" ) );

                if ( tabRows.Count() > 0 )
                {
                    var lTabs = utils.ConvertDataTableToList( tabRows.CopyToDataTable(), typeof( oSurfaceField ) );
                    // Non-wizard tabs use their own visibility routine, with the same ordered
                    // top-level tab list.
                    SetTabsVisibleNoWizard( lTabs, false );
                }
            }

            // Setup-specific visibility and add-on population run last, so they can override
            // anything set above.
            SetCustomVisible();
            PerformCustomPopulateAddOn();

            // Refreshes the surrounding update panel so a partial postback sends the repopulated
            // form to the browser.
            upSurface.Update();
        }
        catch ( Exception ex )
        {
            // Any failure in any pass is logged with the method name and the session user, and the
            // user is sent to the error page.
            exception.HandleException( "surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[ "user" ], true );
            // Passing false lets the response finish instead of aborting the thread; the redirect
            // still takes effect when the response is sent.
            Response.Redirect( "/error", false );
        }
    }
}
