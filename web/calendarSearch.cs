using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using framework_business;
using framework_library;

/// <summary>
/// The calendar's patient and user search boxes (the markup's script fills hfcalauto from it): the people of calendar
/// calendarId whose name, surname, e-mail or mobile holds term, as JSON [{id, text}], for a signed-in user.
/// </summary>
public class calendarSearch_handler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        int calendarId;
        int.TryParse(context.Request["calendarId"], out calendarId);
        object people = !utils.verifySession("user") ? new object[0]
            : xCalendar.FindUsersForCalendar(calendarId, context.Request["term"]).Cast<oUser>().Select(u => new { id = u.recId, text = (u.name + " " + u.surname + " (" + (u.email != "" ? u.email : u.tel) + ")").Trim() }).ToArray();
        context.Response.ContentType = "application/json";
        context.Response.Write(new JavaScriptSerializer().Serialize(people));
    }
}
