/*
 * A generic add, edit and remove list for one calendar table, where subclasses supply only the row
 * type and sort column. Reflection maps each public property other than recId and calendarId to a
 * form control by name. ShowItem copies a row into the form, and btnSave_Click copies the form
 * back into a new instance. ReloadControl must run first to store the calendar id, which the list
 * query and every save take from ViewState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// A list of a calendar's rows of one table (event types, rooms, statuses), shown in the calendar's modal for it, where rows
/// are added, edited and removed. The form's inputs are named after the row's columns: txt + Column for text and numbers,
/// chk + Column for flags. The calendar and the row being edited are kept in ViewState.
/// </summary>
public abstract class controls_module_calendarList : UserControl
{
    protected Repeater rptItems;

    protected abstract Type ItemType { get; }
    protected abstract string OrderBy { get; }

    /// <summary>
    /// Unset reads as 0, so until ReloadControl stores a calendar, the list queries calendarId 0
    /// and saves carry 0.
    /// </summary>
    private int CalendarId { get { return (int)(ViewState["calendarId"] ?? 0); } set { ViewState["calendarId"] = value; } }
    private int ItemId { get { return (int)(ViewState["itemId"] ?? 0); } set { ViewState["itemId"] = value; } }

    private IEnumerable<PropertyInfo> Columns
    {
        // The public properties are listed on each call, and every column other than the two keys
        // is moved between the row and the form.
        get { return ItemType.GetProperties().Where(p => p.Name != "recId" && p.Name != "calendarId"); }
    }

    /// <summary>
    /// For example, bool isActive maps to chkIsActive and string name maps to txtName. A column
    /// with no such control gives null, which both copy loops skip.
    /// </summary>
    private Control Input(PropertyInfo p) { return FindControl((p.PropertyType == typeof(bool) ? "chk" : "txt") + char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1)); }

    public void ReloadControl(int calendarId)
    {
        CalendarId = calendarId;
        // A fresh instance has recId 0, so this clears the form to a new row. The row type needs a
        // parameterless constructor.
        ShowItem(Activator.CreateInstance(ItemType));
        BindItems();
    }

    private void BindItems()
    {
        rptItems.DataSource = xData.GetTypedByCriteriaSpecific("recId", ItemType, "calendarId", CalendarId.ToString(), OrderBy, "pal_", false);
        rptItems.DataBind();
    }

    private void ShowItem(object item)
    {
        // recId must be an int property, since the cast unboxes it directly.
        ItemId = (int)ItemType.GetProperty("recId").GetValue(item);
        foreach (PropertyInfo p in Columns)
        {
            Control input = Input(p);
            // A new row (ItemId 0) ticks every checkbox, so new rows start active. A saved row
            // shows its own flag.
            if (input is CheckBox) ((CheckBox)input).Checked = ItemId == 0 || (bool)p.GetValue(item);
            else if (input is TextBox) ((TextBox)input).Text = Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture);
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            object item = Activator.CreateInstance(ItemType);
            // The keys come from ViewState and never from the form, so an edit updates the row
            // that was opened.
            ItemType.GetProperty("recId").SetValue(item, ItemId);
            ItemType.GetProperty("calendarId").SetValue(item, CalendarId);
            foreach (PropertyInfo p in Columns)
            {
                Control input = Input(p);
                if (input is CheckBox) p.SetValue(item, ((CheckBox)input).Checked);
                else if (input is TextBox)
                {
                    string text = ((TextBox)input).Text.Trim();
                    // A blank number becomes "0", so a blank interval saves as 0, while a blank
                    // string stays empty. Text that does not convert, such as "abc" in an int
                    // column, throws, and the catch redirects to /error.
                    p.SetValue(item, Convert.ChangeType(text == "" && p.PropertyType != typeof(string) ? "0" : text, p.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            if (ItemId > 0) xData.UpdateTyped("recId", ItemId.ToString(), ItemType, item, "pal_", false);
            else xData.SaveTyped("recId", ItemType, item, "pal_", false);
            ShowItem(Activator.CreateInstance(ItemType));
            BindItems();
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNew_Click(object sender, EventArgs e)
    {
        ShowItem(Activator.CreateInstance(ItemType));
    }

    protected void lnkEdit_Command(object sender, CommandEventArgs e)
    {
        foreach (object item in xData.GetTypedByCriteriaSpecific("recId", ItemType, "recId", e.CommandArgument.ToString(), "", "pal_", false))
            ShowItem(item);
    }

    protected void lnkRemove_Command(object sender, CommandEventArgs e)
    {
        xData.DeleteTyped("recId", e.CommandArgument.ToString(), ItemType, "pal_", false);
        BindItems();
    }
}

/// <summary>The calendar's event types (name, colour, interval in minutes, sequence, active).</summary>
public class controls_module_calendarEventType : controls_module_calendarList
{
    protected override Type ItemType { get { return typeof(oCalendarEventType); } }
    protected override string OrderBy { get { return "sequence"; } }
}

/// <summary>The calendar's rooms (name, active).</summary>
public class controls_module_calendarRoom : controls_module_calendarList
{
    protected override Type ItemType { get { return typeof(oCalendarRoom); } }
    protected override string OrderBy { get { return "name"; } }
}

/// <summary>The calendar's event statuses (status, icon class, active).</summary>
public class controls_module_calendarStatus : controls_module_calendarList
{
    protected override Type ItemType { get { return typeof(oCalendarStatus); } }
    protected override string OrderBy { get { return "status"; } }
}
