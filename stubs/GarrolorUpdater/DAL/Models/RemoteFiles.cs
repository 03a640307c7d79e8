// Stand-in for the updater library's server-file models (no registry serves it).
using System;
using System.Collections.Generic;

namespace GarrolorUpdater.DAL.Models
{
    public class DefaultRemoteServer
    {
        public string Server { get; set; }
    }

    /// <summary>
    /// A file of a server (File, relative to Server.Server) and where its copy goes.
    /// </summary>
    public class DefaultRemoteFile
    {
        public DefaultRemoteServer Server { get; set; }
        public string File { get; set; }
        public string LocalLocation { get; set; }
    }

    /// <summary>
    /// Feeds_v3.json: the news pages and the XPath expressions that pick their articles.
    /// </summary>
    public class FeedRoot
    {
        public List<Feed> Feeds { get; set; } = new List<Feed>();
    }

    public class Feed
    {
        public string Url { get; set; }
        public FeedDefinition Definition { get; set; }
    }

    /// <summary>
    /// Body selects the article nodes; the others are relative to an article node.
    /// </summary>
    public class FeedDefinition
    {
        public string Body { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Sockets.json: the notification socket's address.
    /// </summary>
    public class WebSocketConfiguration
    {
        public string WebSocketUrl { get; set; }
    }

    public class WebClientDownloadException : Exception
    {
        public WebClientDownloadException(string i_Message, Exception i_InnerException) : base(i_Message, i_InnerException)
        {
        }
    }
}
