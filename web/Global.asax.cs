/*
 * Maps the site's friendly URLs onto the canvas, error, sign-in and projects pages once at
 * start-up, and sends requests for the bare site root to the home canvas.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace ASP
{
    /// <summary>The application: the routes the screens redirect to and read.</summary>
    public class global_asax : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            RouteCollection routes = RouteTable.Routes;
            // The default fills canvas-title with "home", which canvas_page reads from the route
            // values to pick the home canvas.
            routes.MapPageRoute("home", "home", "~/canvas.aspx", false, new RouteValueDictionary { { "canvas-title", "home" } });
            routes.MapPageRoute("error", "error", "~/error.aspx");
            routes.MapPageRoute("signin", "signin", "~/signin.aspx");
            // Routes match in order, so this must precede "pages/{canvas-title}", or the projects
            // page would be looked up as a canvas named "Admin_Projects.aspx".
            routes.MapPageRoute("projects", "pages/Admin_Projects.aspx", "~/Admin_Projects.aspx");
            routes.MapPageRoute("pages", "pages/{canvas-title}", "~/canvas.aspx");
            // With no canvas-title in the URL, canvas_page falls back to this data token:
            // "/articles/news" shows the "articles" canvas with media-category "news".
            routes.MapPageRoute("articles", "articles/{media-category}", "~/canvas.aspx", false, null, null, new RouteValueDictionary { { "canvas", "articles" } });
            routes.MapPageRoute("article", "articles/item/{media-article}", "~/canvas.aspx", false, null, null, new RouteValueDictionary { { "canvas", "articles" } });
            routes.MapPageRoute("products", "products/{product-category}", "~/canvas.aspx", false, null, null, new RouteValueDictionary { { "canvas", "products" } });
            routes.MapPageRoute("product", "product/{product}", "~/canvas.aspx", false, null, null, new RouteValueDictionary { { "canvas", "products" } });
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            if (Request.Path == "/") Response.Redirect("/home");
        }
    }
}
