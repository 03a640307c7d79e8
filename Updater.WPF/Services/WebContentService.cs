/*
 * Turns a remote web page into a list of articles, driven by a downloaded feed configuration.
 * LoadFeedConfiguration fetches the feed definition file from the catalog's server into the app
 * data folder and keeps the parsed result in _feeds. GetArticles reads _feeds afterwards, so the
 * configuration must be loaded first for any articles to appear. GetArticles loads the first
 * feed's page, selects one node per article with the feed's body XPath, and evaluates the title,
 * description, image, link and tag expressions against each node, resolving relative image and
 * link paths against the page's site root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.XPath;
using GarrolorUpdater.DAL;
using GarrolorUpdater.DAL.Interfaces;
using GarrolorUpdater.DAL.Models;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using HtmlAgilityPack;
using NLog;
using Updater.WPF.Services;

namespace Updater.WPF.Services
{
    public class WebContentService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until LoadFeedConfiguration runs, and set to an empty FeedRoot when the download
        /// fails; in both cases the null-conditional chain in GetArticles finds no feed and returns
        /// an empty list.
        /// </summary>
        private FeedRoot _feeds;

        public WebContentService()
        {
        }

        /// <summary>
        /// Load feed configuration
        /// </summary>
        /// <param name="i_UpdateService">Updater data layer</param>
        public async Task LoadFeedConfiguration(IUpdaterDal i_UpdateService)
        {
            // With no update manager, no download is attempted and _feeds keeps whatever value it
            // had before.
            if (i_UpdateService.CatalogManager.UpdateManger == null)
                return;

            var service = new IoService(i_UpdateService.HttpService);
            var feedCatalog = new DefaultRemoteFile
            {
                Server = new DefaultRemoteServer
                {
                    Server = i_UpdateService.CatalogManager.Catalog.Server,
                },
                File = "Feeds_v3.json",
                LocalLocation = "Feeds_v3.json".ToAppDataFilename()
            };

            if (!await service.Copy(feedCatalog))
            {
                Logger.Error("  Error downloadig " + feedCatalog.File);
                // A failed download replaces any feeds loaded earlier, so a failed reload clears
                // the articles.
                _feeds = new FeedRoot();
                return;
            }
            _feeds = JsonService.Deserialize<FeedRoot>(feedCatalog);
        }



        public async Task<List<Article>> GetArticles()
        {
            var list = new List<Article>();
            // Parsing runs on a thread pool thread, and the list is returned only after that task
            // finishes. An exception anywhere in loading or selecting is logged, and the articles
            // added so far are returned.
            await Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"Parsing articles");
                    // Only the first configured feed is used.
                    var feed = _feeds?.Feeds?.FirstOrDefault();
                    if (feed == null)
                        return;

                    var loader = new HtmlWeb();
                    Logger.Trace($" Loading {feed.Url.DeTokenize()}");
                    var htmlDocument = loader.Load(feed.Url.DeTokenize());
                    Logger.Trace($" Selecting nodes with XPath({feed.Definition.Body})");
                    var nodes = htmlDocument.DocumentNode.SelectNodes(feed.Definition.Body);
                    Logger.Trace($" Found ({nodes.Count}) nodes");

                    // Only the first node's raw HTML and field values are traced. They are traced
                    // inside their own try, so a failure there does not skip the node.
                    var logNode = true;
                    foreach (var node in nodes)
                    {
                        var nav = node.CreateNavigator();
                        if (logNode)
                        {
                            logNode = false;
                            try
                            {
                                Logger.Trace($" Parsing node with format =\n {nodes.First().InnerHtml}");
                                Logger.Trace($"Title({feed.Definition.Title}) = {System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Title)?.Value).Trim()}");
                                Logger.Trace($"Description({feed.Definition.Description}) = {System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Description)?.Value).Trim()}");
                                Logger.Trace($"Image({feed.Definition.Image}) = {RootRelativeUrl(nav.SelectSingleNode(feed.Definition.Image)?.Value, feed.Url)}");
                                Logger.Trace($"Link({feed.Definition.Link}) = {RootRelativeUrl(nav.SelectSingleNode(feed.Definition.Link)?.Value, feed.Url)}");
                                Logger.Trace($"Tag({feed.Definition.Tag}) = {System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Tag)?.Value).Trim()}");
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug(ex, "Could not parse node");
                            }
                        }
                        try
                        {
                            if (nav != null)
                            {
                                // A missing title, description or tag node makes HtmlDecode yield
                                // null and Trim throw; the handler below logs this and the node is
                                // skipped. A missing image or link leaves a null value, which the
                                // check after the add removes.
                                list.Add(new Article
                                {
                                    Title = System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Title)?.Value).Trim(),
                                    Description = System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Description)?.Value).Trim(),
                                    Image = RootRelativeUrl(nav.SelectSingleNode(feed.Definition.Image)?.Value, feed.Url),
                                    Link = RootRelativeUrl(nav.SelectSingleNode(feed.Definition.Link)?.Value, feed.Url),
                                    Tag = System.Web.HttpUtility.HtmlDecode(nav.SelectSingleNode(feed.Definition.Tag)?.Value).Trim()
                                });

                                if (list.Last().Title == null || list.Last().Image == null || list.Last().Tag == null || list.Last().Link == null)
                                {
                                    list.RemoveAt(list.Count-1);   // Node invalid
                                    Logger.Trace($" Removing article because of missing title, image, tag or link");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, $"Could not create article for node ({node.OuterHtml})");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error building article list");
                }
            });
            return list;
        }

        /// <summary>
        /// Null and absolute URLs pass through unchanged. Anything else is appended to the host
        /// URL's scheme and authority, dropping the host's path, so a relative "img/a.png" found on
        /// a page in a subfolder resolves against the site root rather than that folder.
        /// </summary>
        private string RootRelativeUrl(string i_Url, string i_HostUrl)
        {
            if (i_Url != null && !Uri.TryCreate(i_Url, UriKind.Absolute, out Uri _))
            {
                Uri hostUri = new Uri(i_HostUrl);
                return (hostUri.Scheme + "://" + hostUri.Authority + "/" + i_Url);
            }

            return i_Url;
        }
    }
}
