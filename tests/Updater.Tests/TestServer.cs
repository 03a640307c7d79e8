// Shared test helper: a local HTTP server for the tests' server files, and a fresh app-data folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Updater.Tests
{
    /// <summary>
    /// Serves the files under Root at http://127.0.0.1:8765/ (404 when missing) while started.
    /// </summary>
    public static class TestServer
    {
        public static readonly string Root = NewFolder();
        /// <summary>
        /// Every request received: "METHOD path body" (a gzip body unpacked).
        /// </summary>
        public static readonly List<string> Requests = new List<string>();
        private static HttpListener _listener;

        /// <summary>
        /// Points local application data (XDG_DATA_HOME under Mono) at a fresh folder before any test runs.
        /// Mono's System.Web, on its first HTML decode (as in WebContentService), swaps the process
        /// configuration for a web one without this App.config; decode once here and put it back.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object appConfig = system?.GetValue(null);
            Type.GetType("System.Web.HttpUtility, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a").GetMethod("HtmlDecode", new[] { typeof(string) }).Invoke(null, new object[] { "&amp;" });
            system?.SetValue(null, appConfig);
        }

        public static void Start()
        {
            if (_listener == null)
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:8765/");
                _listener.Start();
                _ = Serve(_listener);
            }
        }

        public static void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        private static async Task Serve(HttpListener i_Listener)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = await i_Listener.GetContextAsync();
                    string file = Path.Combine(Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                    context.Response.KeepAlive = false;
                    Stream body = context.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
                    lock (Requests)
                    {
                        Requests.Add($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {new StreamReader(body).ReadToEnd()}");
                    }

                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = data.Length;
                        try
                        {
                            context.Response.OutputStream.Write(data, 0, data.Length);
                        }
                        catch (Exception) when (i_Listener.IsListening)
                        {
                            // The client hung up (a cancelled download): serve the next request.
                            context.Response.Abort();
                            continue;
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }

                    context.Response.Close();
                }
            }
            catch (Exception) when (!i_Listener.IsListening)
            {
                // Stop closed the listener.
            }
        }
    }
}
