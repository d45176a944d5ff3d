/*
 * Builds the HTML for a calendar appointment tooltip when the control pre-renders, using the
 * appointment assigned through TargetAppointment. It loads the calendar event records whose recId
 * matches the appointment ID and resolves each event's type, room and status to display names.
 * Location, type, date, time and status go into the title label. Contact or patient details are
 * collected in a StringBuilder and written to the detail literal once all matching events are
 * processed. Every database-sourced value is HTML-encoded before it is concatenated into markup.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Text;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_module_calendarEventToolTip : UserControl {
    #region Private Members
    /// <summary>
    /// Set through TargetAppointment and only read in OnPreRender, so it must be assigned before
    /// pre-render or the first dereference throws.
    /// </summary>
    private Appointment apt = null;
    #endregion

    protected override void OnPreRender(EventArgs e) {
        base.OnPreRender(e);

        int id = 0;
        // A non-numeric appointment ID leaves id at 0, so the lookup runs for recId "0"; an ID of
        // 42 queries recId "42".
        int.TryParse(apt.ID.ToString(), out id);
        
        StringBuilder sb = new StringBuilder();
        // Each matching event overwrites the title label, while detail lines from every match
        // accumulate in sb.
        foreach (oCalendarEvent calendarEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", id.ToString())) {
            string calendarEventType = string.Empty;
            // Only the first matching type is used; with no match the type stays empty.
            foreach (oCalendarEventType ct in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventType), "recId", calendarEvent.calendarEventTypeId.ToString())) {
                calendarEventType = HttpUtility.HtmlEncode(ct.name);
                break;
            }

            string room = string.Empty;
            foreach (oCalendarRoom cr in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarRoom), "recId", calendarEvent.calendarRoomId.ToString())) {
                room = HttpUtility.HtmlEncode(cr.name);
                break;
            }

            string calStatus = string.Empty;
            string calStatusIcon = string.Empty;
            foreach (oCalendarStatus cs in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarStatus), "recId", calendarEvent.statusId.ToString())) {
                calStatus = HttpUtility.HtmlEncode(cs.status);
                // The icon value is attribute-encoded because it sits inside a class attribute
                // rather than element text.
                calStatusIcon = "<i id=\"tipIcon\"  class=\"fa "+HttpUtility.HtmlAttributeEncode(cs.icon)+" big-icon\"></i>";
                break;
            }

            // Date and times are converted from UTC through the appointment's owning scheduler, so
            // the shown hours follow its display time zone and not the stored UTC values.
            lblEventTitle.Text = "Location: " + room + "<br/>"
                + "Type: " + calendarEventType + "<br/>"
                + "Date: " + apt.Owner.UtcToDisplay(apt.Start).ToString("dd-MM-yyyy") + "<br/>"
                + "Time: " + apt.Owner.UtcToDisplay(apt.Start).ToString("HH:mm") + " - " + apt.Owner.UtcToDisplay(apt.End).ToString("HH:mm") + "<br/>"
                + "Status: " + calStatus + " " + calStatusIcon;

            // A non-empty users value means linked users are listed; the new-contact fields are
            // only read when it is empty.
            if (calendarEvent.users != string.Empty) {
                ArrayList users = xCalendar.GetUsersForCalendar(calendarEvent.calendarId, calendarEvent.users);
                // Only when the setup code equals this value is output chosen by the modules
                // attached to the calendar; any other setup gets the plain contact list below.
                if (handler.ReturnSetup().code == "GLOB-1") {

                    // The module id is cast to the enum; modules other than patient and contact
                    // fall through the switch and add nothing.
                    foreach (oCalendarEventModule cem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", calendarEvent.calendarId.ToString())) {
                        switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), cem.moduleId)) {
                            case pNums.Module.patient: {
                                    foreach (oUser user in users) {
                                        // The break at the end of this loop means only the first
                                        // surface-data row per user is rendered.
                                        foreach (DataRow dr in xData.GetSurfaceItemData(cem.entityId, user.recId).Rows) {

                                            // Each field is read only if its column exists, so a
                                            // missing column behaves like an empty value and its
                                            // line is skipped.
                                            string patientNumber = dr.Table.Columns.Contains("PatientInformation_PatientDetails_PatientNumber") ? dr["PatientInformation_PatientDetails_PatientNumber"].ToString() : string.Empty;
                                            if (patientNumber != string.Empty) sb.AppendLine("<p><strong>Patient Number:</strong> " + HttpUtility.HtmlEncode(patientNumber) + "</p>");

                                            sb.AppendLine("<p><strong>Patient:</strong> " + HttpUtility.HtmlEncode(user.surname) + ", " + HttpUtility.HtmlEncode(user.name) + "</p>");

                                            // A missing column, or an empty or malformed value,
                                            // yields MinValue, which the year check then hides.
                                            DateTime dateOfBirth = DateTime.MinValue;
                                            if (dr.Table.Columns.Contains("PatientInformation_PatientDetails_DateofBirth")) DateTime.TryParse(dr["PatientInformation_PatientDetails_DateofBirth"].ToString(), out dateOfBirth);
                                            if (dateOfBirth.Year > 1900) sb.AppendLine("<p><strong>Date of Birth:</strong> " + dateOfBirth.ToString("dd/MM/yyyy") + "</p>");

                                            string cellNumber = dr.Table.Columns.Contains("PatientInformation_PatientDetails_MobileNumber") ? dr["PatientInformation_PatientDetails_MobileNumber"].ToString() : string.Empty;
                                            if (cellNumber != string.Empty) sb.AppendLine("<p><strong>Mobile:</strong> " + HttpUtility.HtmlEncode(cellNumber) + "</p>");

                                            // The rule separates the personal lines above from the
                                            // medical aid lines that follow, and is written even
                                            // when those lines end up empty.
                                            sb.AppendLine("<hr>");

                                            string medicalAid = dr.Table.Columns.Contains("PatientInformation_MedicalAidifapplicable_MedicalAidName") ? dr["PatientInformation_MedicalAidifapplicable_MedicalAidName"].ToString() : string.Empty;
                                            // The stored value is matched against the scheme's
                                            // code, and the scheme name is shown; a code with no
                                            // matching scheme prints nothing.
                                            if (medicalAid != string.Empty)
                                                foreach (oMedicalScheme ms in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", medicalAid)) {
                                                    sb.AppendLine("<p><strong>Medical Aid:</strong> " + HttpUtility.HtmlEncode(ms.name) + "</p>");
                                                    break;
                                                }

                                            string mainMember = dr.Table.Columns.Contains("PatientInformation_MedicalAidifapplicable_MainMembersName") ? dr["PatientInformation_MedicalAidifapplicable_MainMembersName"].ToString() : string.Empty;
                                            if (mainMember != string.Empty) sb.AppendLine("<p><strong>Main Member:</strong> " + HttpUtility.HtmlEncode(mainMember) + "</p>");

                                            // The "Main Member Contact" line takes its number from
                                            // the payment-responsible person's mobile column.
                                            string mainMemberTelephone = dr.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPayment_MobileNumber") ? dr["PatientInformation_PersonResponsibleforAccountPayment_MobileNumber"].ToString() : string.Empty;
                                            if (mainMemberTelephone != string.Empty) {
                                                sb.AppendLine("<p><strong>Main Member Contact:</strong> " + HttpUtility.HtmlEncode(mainMemberTelephone) + "</p>");
                                            }
                                            break;
                                        }
                                    }

                                    break;
                                }
                            case pNums.Module.contact: {
                                    foreach (oUser u in users) {
                                        sb.AppendLine("<p><strong>Contact:</strong> " + HttpUtility.HtmlEncode(u.surname) + ", " + HttpUtility.HtmlEncode(u.name) + "</p>");
                                        if (u.tel != string.Empty) sb.AppendLine("<p><strong>Mobile:</strong> " + HttpUtility.HtmlEncode(u.tel) + "</p>");
                                        if (u.email != string.Empty) sb.AppendLine("<p><strong>Email:</strong> <a href=\"mailto:" + HttpUtility.HtmlAttributeEncode(u.email) + "\">" + HttpUtility.HtmlEncode(u.email) + "</a></p>");
                                    }
                                    break;
                                }
                        }
                    }
                } else {
                    // Renders the same contact block as the contact-module case, for every user
                    // returned by the calendar lookup.
                    foreach (oUser u in users) {
                        sb.AppendLine("<p><strong>Contact:</strong> " + HttpUtility.HtmlEncode(u.surname) + ", " + HttpUtility.HtmlEncode(u.name) + "</p>");
                        if (u.tel != string.Empty) sb.AppendLine("<p><strong>Mobile:</strong> " + HttpUtility.HtmlEncode(u.tel) + "</p>");
                        if (u.email != string.Empty) sb.AppendLine("<p><strong>Email:</strong> <a href=\"mailto:" + HttpUtility.HtmlAttributeEncode(u.email) + "\">" + HttpUtility.HtmlEncode(u.email) + "</a></p>");
                    }
                }
            } else if (calendarEvent.isNewContact) {
                // New-contact details come from fields stored on the event itself rather than from
                // a user record.
                sb.AppendLine("<h4><strong>New Contact</strong></h4>");
                sb.AppendLine("<p><strong>Contact:</strong> " + HttpUtility.HtmlEncode(calendarEvent.newContactSurname) + ", " + HttpUtility.HtmlEncode(calendarEvent.newContactName) + "</p>");
                if (calendarEvent.newContactTel != string.Empty) sb.AppendLine("<p><strong>Mobile:</strong> " + HttpUtility.HtmlEncode(calendarEvent.newContactTel) + "</p>");
                if (calendarEvent.newContactEmail != string.Empty) sb.AppendLine("<p><strong>Email:</strong> <a href=\"mailto:" + HttpUtility.HtmlAttributeEncode(calendarEvent.newContactEmail) + "\">" + HttpUtility.HtmlEncode(calendarEvent.newContactEmail) + "</a></p>");
            }
        }

        // Written once after the loop, so details from every matching event appear together; with
        // no match the literal is set to an empty string.
        litDetail.Text = sb.ToString();
    }

    protected void Page_Load(object sender, EventArgs e) {

    }

    #region Public Members
    /// <summary>
    /// Must be assigned before pre-render, since OnPreRender reads the appointment without a null
    /// check.
    /// </summary>
    public Appointment TargetAppointment { get { return apt; } set { apt = value; } }
    #endregion
}
