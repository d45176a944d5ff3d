/*
 * Checks content pages through a signed-in Site session, with Db seeding rows first and reading
 * results back afterwards. The tests cover unsubscribing by email or SMS, the featured products
 * list and its links, article lists and detail routes, and the body map. Each test tags its rows
 * with fresh GUID or random text so they stand apart from rows that other runs left behind. It
 * then asserts on rendered text, the current URL and stored columns.
 */
using System;
using Xunit;

/// <summary>Unsubscribe, featured products, articles and the body map, on their canvases.</summary>
public class ContentTests
{
    [Fact]
    public void UnsubscribeByEmailDeactivatesTheFirstActiveSubscriber()
    {
        // Eight hex characters of a new GUID make the address unique, so the count below sees only
        // this test's two rows.
        string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        long first = Db.Exec("INSERT INTO pal_Subscriber (email, isActive) VALUES (@0, 1)", email);
        // Two active rows share the address, and the later assertions show that only the row
        // inserted first is deactivated.
        long second = Db.Exec("INSERT INTO pal_Subscriber (email, isActive) VALUES (@0, 1)", email);
        Site site = Site.SignedIn().Get("/pages/unsubscribe");

        // Submitting while the email box is still empty must leave both rows active, as the next
        // count confirms.
        site.Click("btnUnsubscribe");
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Subscriber WHERE email=@0 AND isActive=1", email)));

        site.Set("txbEmail", email).Click("btnUnsubscribe");
        Assert.Equal("You have been unsubscribed successfully.", site.Text("lblResult"));
        Assert.False(Convert.ToBoolean(Db.Scalar("SELECT isActive FROM pal_Subscriber WHERE recId=@0", first)));
        Assert.True(Convert.ToBoolean(Db.Scalar("SELECT isActive FROM pal_Subscriber WHERE recId=@0", second)));
    }

    [Fact]
    public void UnsubscribeBySmsDeactivatesTheSubscriberWithThatNumber()
    {
        // A random seven-digit tail after 082 gives a ten-character number that is unlikely to
        // match rows from earlier runs.
        string mobile = "082" + new Random().Next(1000000, 9999999);
        long id = Db.Exec("INSERT INTO pal_SubscriberSMS (mobile, isActive) VALUES (@0, 1)", mobile);
        Site site = Site.SignedIn().Get("/pages/unsubscribe");

        site.Set("txbMobile", mobile).Click("btnunsubscribeSMS");

        Assert.Equal("You have been unsubscribed successfully.", site.Text("lblResultSMS"));
        Assert.False(Convert.ToBoolean(Db.Scalar("SELECT isActive FROM pal_SubscriberSMS WHERE recId=@0", id)));
    }

    [Fact]
    public void FeaturedProductsListAndLinkToTheirCategoryAndPage()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        long category = Db.Exec("INSERT INTO pal_ProductCategory (name) VALUES (@0)", "Chairs" + tag);
        // The three products share one category, but only the first is both featured and active,
        // so it is the only one the page should list.
        long product = Db.Exec("INSERT INTO pal_Product (name, categoryId, isFeatured, isActive) VALUES (@0, @1, 1, 1)", "Oak Chair " + tag, category);
        Db.Exec("INSERT INTO pal_Product (name, categoryId, isFeatured, isActive) VALUES (@0, @1, 0, 1)", "Plain Chair " + tag, category);
        Db.Exec("INSERT INTO pal_Product (name, categoryId, isFeatured, isActive) VALUES (@0, @1, 1, 0)", "Old Chair " + tag, category);
        Site site = Site.SignedIn().Get("/pages/products");

        Assert.Contains("Oak Chair " + tag, site.Html);
        Assert.DoesNotContain("Plain Chair " + tag, site.Html);
        Assert.DoesNotContain("Old Chair " + tag, site.Html);

        string productLink = site.Targets("lnkViewProduct")[0];
        site.PostBack(productLink);
        // The product route lowercases the name and escapes its spaces, so Oak Chair plus the tag
        // becomes oak%20chair%20 plus the tag, and the tag is lowercase hex already.
        Assert.Equal("/product/oak%20chair%20" + tag, site.Url);

        // The page is loaded again first because the postback above left the site on the product
        // page.
        site.Get("/pages/products").PostBack(site.Targets("lnkViewRange")[0]);
        Assert.Equal("/products/chairs" + tag, site.Url);
    }

    [Fact]
    public void ArticlesShowByCanvasCategoryAndArticleRoute()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        long type = Db.Exec("INSERT INTO pal_MediaType (mediaType) VALUES (@0)", "news" + tag);
        Db.Exec("INSERT INTO pal_Media (name, title, introduction, detail, mediaType, mediaTypeName, isActive, mediaDate) VALUES (@0, @1, 'Intro', 'Full text', @2, @3, 1, '2024-03-05')",
            "story" + tag, "Story " + tag, type, "news" + tag);
        // This row uses type 1 and has no type name or date, so it shows on the general list but
        // not under the tagged type's route.
        Db.Exec("INSERT INTO pal_Media (name, title, mediaType, isActive) VALUES (@0, @1, 1, 1)", "blogpost" + tag, "Blog post " + tag);

        Site site = Site.SignedIn().Get("/pages/articles");
        Assert.Equal("Articles", site.Text("lblMediaListTitle"));
        Assert.Contains("Story " + tag, site.Html);
        Assert.Contains("Blog post " + tag, site.Html);

        // The category route filters by the type name and puts that name in the list title.
        site.Get("/articles/news" + tag);
        Assert.Equal("news" + tag, site.Text("lblMediaListTitle"));
        Assert.Contains("Story " + tag, site.Html);
        Assert.DoesNotContain("Blog post " + tag, site.Html);

        site.Get("/articles/item/story" + tag);
        Assert.Equal("Story " + tag, site.Text("lblMediaTitle"));
        // The detail label shows the stored mediaDate day first, after the text Date:.
        Assert.Equal("Date: 05/03/2024", site.Text("lblMediaDate"));
        Assert.Equal("Full text", site.Text("lblMediaDetail"));
    }

    [Fact]
    public void ReadMoreOpensTheArticleAndBackReturnsToTheBlog()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        // The test opens the first Read more link rather than one picked by title, so it relies on
        // the sequence of -1 to put this article first.
        Db.Exec("INSERT INTO pal_Media (name, title, detail, mediaType, isActive, sequence) VALUES (@0, @1, 'Body text', 1, 1, -1)", "first" + tag, "First " + tag);
        Site site = Site.SignedIn().Get("/pages/articles");

        site.PostBack(site.Targets("lnkReadMore")[0]);
        Assert.Equal("First " + tag, site.Text("lblMediaTitle"));
        // A null text here means the list panel is not rendered while an article is open.
        Assert.Null(site.Text("pnlMediaList"));

        // The back link is posted by its plain name rather than by a target found in the page.
        site.PostBack("lnkBackToMediaList");
        Assert.Equal("/articles/blog", site.Url);
        Assert.Equal("blog", site.Text("lblMediaListTitle"));
    }

    [Fact]
    public void BodyMapShowsOnItsCanvas()
    {
        Site site = Site.SignedIn().Get("/pages/bodymap");
        Assert.Contains("aria-label=\"Body map\"", site.Html);
    }
}
