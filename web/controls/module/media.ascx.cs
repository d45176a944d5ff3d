/*
 * Renders a media list and a single media article from the routed request, using records read
 * through xData queries. On a first load, Page_Load calls HandleDisplay, which reads the routed
 * values, sets the list title, binds rptMediaList through BindMedia and, for an article, fills the
 * detail labels through PopulateArticle. TogglePanels then shows one of the two panels. A "read
 * more" link in the list shows another article on postback without rebinding the list. Each method
 * catches its exceptions, passes them to exception.HandleException and redirects to /error without
 * ending the response.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using framework_library;
using framework_business;
using System.Reflection;

public class controls_module_media : ICanvasBase
{
    protected Label lblMediaListTitle;
    protected Repeater rptMediaList;
    protected Panel pnlMediaList;
    protected LinkButton lnkBackToMediaList;
    protected Label lblMediaTitle;
    protected Label lblAuthor;
    protected Label lblMediaDate;
    protected Image imgMediaTumb;
    protected Label lblIntroduction;
    protected Label lblMediaDetail;
    protected Image imgBanner;
    protected Panel pnlMediaItem;
    protected UpdatePanel upMedia;

    #region Global helper methods
    /// <summary>
    /// Shows one of the two panels by its ID; any other name leaves both panels as they are.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        try
        {
            switch (panelName)
            {
                case "pnlMediaList":
                    pnlMediaList.Visible = true;
                    pnlMediaItem.Visible = false;
                    break;
                case "pnlMediaItem":
                    pnlMediaList.Visible = false;
                    pnlMediaItem.Visible = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("media:", MethodInfo.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The routed values are tried in a fixed order (canvas title, then media category, then
    /// article), and the first non-empty one decides the view; if none is present, nothing is bound
    /// and the panels stay as the markup sets them.
    /// </summary>
    private void HandleDisplay()
    {
        string _routedCategory = string.Empty;
        string _routedArticle = string.Empty;
        string _canvasName = string.Empty;
        try
        {
            // Checking for a routed page or articles category
            _canvasName = handler.GetRoutedData("canvas-title");

            if (_canvasName != string.Empty)
            {
                // Every matching canvas overwrites the title, so with several matches the last one
                // wins; the list then holds all active media.
                foreach (oCanvas oCan in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name", _canvasName, "", "pal_", false))
                {
                    lblMediaListTitle.Text = oCan.display;
                }

                BindMedia(0);
                TogglePanels(pnlMediaList.ID);
                return;
            }

            _routedCategory = handler.GetRoutedData("media-category");

            if (_routedCategory != string.Empty)
            {
                // Only the first matching media type is used; if the name matches none, the method
                // still returns with no list bound.
                foreach (oMediaType mtype in xData.GetTypedByCriteriaSpecific("recId", typeof(oMediaType), "mediaType", _routedCategory, "", "pal_", false))
                {
                    lblMediaListTitle.Text = mtype.mediaType;
                    BindMedia(mtype.recId);
                    TogglePanels(pnlMediaList.ID);
                    break;
                }
                return;
            }
            
            _routedArticle = handler.GetRoutedData("media-article");

            if (_routedArticle != string.Empty)
            {
                // An article shows its own details next to the list of its media type, and the
                // list is titled with that type's name.
                foreach (oMedia media in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedia), "name", _routedArticle, "", "pal_", false))
                {
                    PopulateArticle(media);
                    lblMediaListTitle.Text = media.mediaTypeName;
                    BindMedia(media.mediaType);
                    TogglePanels(pnlMediaItem.ID);
                    break;
                }
                return;
            }
            
        }
        catch (Exception ex)
        {
            exception.HandleException("media:", MethodInfo.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Optional parts are hidden rather than filled: the date shows only when its year is after
    /// 1901, so unset dates stay blank, and the author line shows only when an author is given.
    /// </summary>
    private void PopulateArticle(oMedia _article)
    {
        try
        {
            if (_article.mediaDate.Year > 1901) { lblMediaDate.Text = "Date: " + _article.mediaDate.ToString("dd/MM/yyyy"); }

            lblIntroduction.Text = _article.introduction;

            if (_article.mediaAuthor != string.Empty) { lblAuthor.Text = "By " + _article.mediaAuthor; }

            lblMediaDetail.Text = _article.detail;
            lblMediaTitle.Text = _article.title;

            // Image files sit under a folder named after the media type, so a banner "top.jpg" of
            // type "News" becomes "~/upload/media/News/top.jpg"; an empty name or "none" in any
            // letter case hides the image instead.
            if (_article.mediaBanner != string.Empty && _article.mediaBanner.ToLower() != "none") { imgBanner.ImageUrl = "~/upload/media/" + _article.mediaTypeName + "/" + _article.mediaBanner; } else { imgBanner.Visible = false; }
            if (_article.mediathumb != string.Empty && _article.mediathumb.ToLower() != "none") { imgMediaTumb.ImageUrl = "~/upload/media/" + _article.mediaTypeName + "/" + _article.mediathumb; } else { imgMediaTumb.Visible = false; }

        }
        catch (Exception ex)
        {
            exception.HandleException("featured products:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A positive type filters on two fields whose names and values are passed as matching
    /// comma-separated lists, so type 3 sends "isActive,mediaType" with "1,3" and sorts by
    /// sequence, then newest mediaDate; zero or less lists all active items sorted by sequence,
    /// then newest dateAdded.
    /// </summary>
    private void BindMedia(int mediaType)
    {
        try
        {
            ArrayList articles = new ArrayList();
            if (mediaType > 0)
                articles = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedia), "isActive,mediaType", "1," + mediaType, "sequence, mediaDate DESC", "pal_", false);
            else
                articles = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedia), "isActive", "1", "sequence, dateAdded DESC", "pal_", false);

            rptMediaList.DataSource = articles;
            rptMediaList.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("featured products:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    #region Event handling

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Only the first request reads the route and binds; postbacks keep the bound controls
            // and panel state from view state.
            if (!Page.IsPostBack)
            {
                HandleDisplay();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("media:", MethodInfo.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkBackToMediaList_Click(object sender, EventArgs e)
    {
        try
        {
            Response.Redirect("/articles/blog", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("media:", MethodInfo.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkReadMore_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // The link's CommandArgument carries the record id; a non-numeric value makes
                // int.Parse throw, which ends in the /error redirect.
                int _articleId = int.Parse(((LinkButton)(sender)).CommandArgument);
                if (_articleId > 0)
                {
                    // Only the detail panel is filled and shown; the list title and the bound list
                    // stay as they were.
                    foreach (oMedia media in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedia), "recId", _articleId.ToString(), "", "pal_", false))
                    {
                        PopulateArticle(media);
                        TogglePanels(pnlMediaItem.ID);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Medias:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    

}
