// Tests of the news: the feed read from the server and scraped into articles, and the headline slideshow.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarrolorUpdater.Models;
using Updater.WPF.Services;
using Updater.WPF.Views.NewsView;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Checks the news path end to end against the local test server. The constructor writes a feed
    /// catalog and one HTML page before each case. Articles loads the update catalog, then the feed
    /// configuration and the scraped articles, through a WebContentService, and the first two cases
    /// judge its results. The slideshow case runs two NewsViewModels over one update service made
    /// without WPF, and reads their headline index after a wait.
    /// </summary>
    public class NewsTests
    {
        /// <summary>
        /// TestServer.Start only starts the listener once, so every case shares one server. The
        /// files are rewritten for each case, because FailedFeedDownloadLeavesNoArticles deletes
        /// the feed catalog.
        /// </summary>
        public NewsTests()
        {
            TestServer.Start();
            // Body is an XPath that picks each article div. The other fields are evaluated inside
            // that div, so "img/@src" reads the src of the div's own img.
            File.WriteAllText(Path.Combine(TestServer.Root, "Feeds_v3.json"), @"{ ""Feeds"": [ { ""Url"": ""http://127.0.0.1:8765/news.html"",
                ""Definition"": { ""Body"": ""//div[@class='article']"", ""Title"": ""h2"", ""Description"": ""p"", ""Image"": ""img/@src"", ""Link"": ""a/@href"", ""Tag"": ""span"" } } ] }");
            // There are four articles. The first has an entity and padded title with relative
            // addresses, and the second has absolute addresses. The third has no h2 and the fourth
            // no link; the first case expects only the first two, so neither of those becomes an
            // article.
            File.WriteAllText(Path.Combine(TestServer.Root, "news.html"), @"<html><body>
<div class=""article""><h2> Tips &amp; tricks </h2><p>First</p><img src=""img/1.png""><a href=""news.html#1"">More</a><span>Release</span></div>
<div class=""article""><h2>Second</h2><p>Elsewhere</p><img src=""http://example.org/2.png""><a href=""http://example.org/2"">More</a><span>Blog</span></div>
<div class=""article""><p>No title</p><img src=""img/3.png""><a href=""news.html#3"">More</a><span>Release</span></div>
<div class=""article""><h2>No link</h2><p>Fourth</p><img src=""img/4.png""><span>Release</span></div>
</body></html>");
        }

        [Fact]
        public async Task FeedPageGivesArticlesWithAbsoluteAddresses()
        {
            var articles = await Articles(new WebContentService());

            // The title "Tips &amp; tricks" comes back entity-decoded and without its surrounding
            // spaces.
            Assert.Equal(new[] { "Tips & tricks", "Second" }, articles.Select(i_X => i_X.Title));
            Assert.Equal(new[] { "First", "Release", "http://127.0.0.1:8765/img/1.png", "http://127.0.0.1:8765/news.html#1" },
                new[] { articles[0].Description, articles[0].Tag, articles[0].Image, articles[0].Link });
            // Addresses that are already absolute pass through unchanged, even on another host.
            Assert.Equal(new[] { "http://example.org/2.png", "http://example.org/2" }, new[] { articles[1].Image, articles[1].Link });
        }

        [Fact]
        public async Task FailedFeedDownloadLeavesNoArticles()
        {
            var service = new WebContentService();
            // The same service is loaded twice, so the second load shows whether articles from a
            // successful load survive a failed one.
            Assert.NotEmpty(await Articles(service));

            // With the catalog gone the server answers 404, and the reload must give an empty
            // list, not the earlier articles.
            File.Delete(Path.Combine(TestServer.Root, "Feeds_v3.json"));
            Assert.Empty(await Articles(service));
        }

        [Fact]
        public async Task SlideshowShowsThePickedHeadlineAndAdvancesOnlyWhilePlaying()
        {
            var service = ViewModelTests.NewUpdateService();
            // Three headlines give indexes 0 to 2, so moving on from 2 can only wrap to 0.
            service.HeadlineArticles = new List<Article> { new Article(), new Article(), new Article() };
            var playing = new NewsViewModel(service, null);
            var paused = new NewsViewModel(service, null);

            // The command parameter is the index as a string.
            playing.SetCurrentCommand.Execute("2");
            Assert.Equal(2, playing.CurrentArticleIndex);
            // The first toggle turns AutoPlaySlideShow off, so it starts on, and the second toggle
            // turns it back on.
            playing.ToggleAutoPlayCommand.Execute(null);
            Assert.False(playing.AutoPlaySlideShow);
            playing.ToggleAutoPlayCommand.Execute(null);
            Assert.True(playing.AutoPlaySlideShow);
            // The paused view model is loaded and then switched off, so it never moves from index
            // 0.
            paused.Load();
            paused.ToggleAutoPlayCommand.Execute(null);

            // After the wait, the playing view model has left index 2 and sits at 0, while the
            // paused one is still at 0.
            await Task.Delay(6000);
            playing.UnLoad();
            Assert.Equal(0, playing.CurrentArticleIndex);
            Assert.Equal(0, paused.CurrentArticleIndex);
        }

        /// <summary>
        /// Loads the catalog, then the feed and its articles, as Refresh does.
        /// </summary>
        private static async Task<List<Article>> Articles(WebContentService i_Service)
        {
            // Item1 is the UpdaterDal from LoadCatalog. The feed configuration is read through it,
            // so the catalog files must be on the server first.
            await i_Service.LoadFeedConfiguration((await ViewModelTests.LoadCatalog()).Item1);
            return await i_Service.GetArticles();
        }
    }
}
