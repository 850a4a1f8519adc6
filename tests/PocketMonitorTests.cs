using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PocketMonitor;
using Stubs.Console;
using Xunit;

namespace dorraNo.Tests
{
    public class PocketMonitorTests
    {
        private static string ConsoleURL(out ConsoleStandIn console)
        {
            int port = Net.FreePort();
            string folder = Recording.NewFolder();
            Recording.AddDay(folder, new DateTime(2026, 7, 1), Recording.T(9, 0, 0), Recording.T(9, 30, 0));
            console = new ConsoleStandIn(port, folder, folder);
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Runs the call while closing each message box it shows, and gives their captions and
        /// texts.
        /// </summary>
        private static List<string> ClosingMessageBoxes(Action call)
        {
            List<string> captions = new List<string>();
            Timer closer = new Timer() { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
                {
                    captions.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                    form.Close();
                }
            };
            closer.Start();
            call();
            closer.Stop();
            return captions;
        }

        [Fact]
        public void ASourceSurvivesAReloadAndSaveFeedsDropsRemovedFeeds()
        {
            Source source = new Source();
            source.Name = "Yard";
            source.Type = "AXS";
            source.SetURL("admin", "secret", "cam.example", 8080, "");
            source.Feeds.Add(new SourceFeed("Gate", "1"));
            source.Feeds.Add(new SourceFeed("Shed", "2"));
            source.SaveFeeds();
            source.Feeds.RemoveAt(0);
            source.SaveFeeds();

            Source reloaded = new Source(source.ID);
            Assert.Equal("Yard", reloaded.Name);
            Assert.Equal("AXS", reloaded.Type);
            Assert.Equal("http://admin:secret@cam.example:8080", reloaded.URL);
            Assert.Equal(new[] { "2:Shed" }, reloaded.Feeds.Select(feed => feed.ID + ":" + feed.Name));

            reloaded.Delete();
            using (RegistryKey sources = AppSettings.Settings("Sources"))
            {
                Assert.DoesNotContain(source.ID, sources.GetSubKeyNames());
            }
        }

        [Fact]
        public void TheURLIsBuiltAndReadBackInParts()
        {
            Source source = new Source();
            source.SetURL("", "ignored", "host.example", 80, "/base");
            Assert.Equal("http://host.example/base", source.URL);
            Assert.Equal("", source.Username);
            Assert.Equal("", source.Password);
            Assert.Equal(80, source.Port);
            Assert.Equal("/base", source.Path);

            source.SetURL("user", "pw", "host.example", 81, "");
            Assert.Equal("http://user:pw@host.example:81", source.URL);
            Assert.Equal("user", source.Username);
            Assert.Equal("pw", source.Password);
            Assert.Equal("host.example", source.Host);
            Assert.Equal(81, source.Port);

            source.URL = "not a url";
            Assert.Equal("", source.Username);
            Assert.Equal("", source.Host);
            Assert.Equal(80, source.Port);
            Assert.Equal("/", source.Path);
            source.Delete();
        }

        [Fact]
        public void SourceTypesGiveFeedsAndRejectUnknownTypes()
        {
            Gui.Run(() =>
            {
                Assert.Throws<KeyNotFoundException>(() => SourceTypes.GetSourceType("XYZ"));
                Assert.Equal(new[] { "Port 1", "Port 2", "Port 3", "Port 4" }, SourceTypes.GetSourceFeeds("AXS", "http://unused").Select(feed => feed.Name));
                Assert.Empty(SourceTypes.GetSourceFeeds("SONYC", "http://unused"));
            });
        }

        [Fact]
        public void IccFeedsComeFromTheConsoleFeedList()
        {
            Gui.Run(() =>
            {
                ConsoleStandIn console;
                string url = ConsoleURL(out console);
                using (console)
                {
                    List<SourceFeed> feeds = null;
                    Assert.Equal(new[] { "Feeds: Imported 2 feeds." }, ClosingMessageBoxes(() => feeds = SourceTypes.GetSourceFeeds("ICC", url)));
                    Assert.Equal(new[] { "1", "2" }, feeds.Select(feed => feed.ID));

                    Assert.Equal(new[] { "Feed list: Failed to get the feed list" }, ClosingMessageBoxes(() => feeds = SourceTypes.GetSourceFeeds("ICC", url + "/missing")));
                    Assert.Empty(feeds);
                }
            });
        }

        [Fact]
        public void GetResourceNamesTheStatusOfAFailedRequest()
        {
            ConsoleStandIn console;
            string url = ConsoleURL(out console);
            using (console)
            {
                WebException error = Assert.Throws<WebException>(() => HTTP.GetResource(url + "/nothing.here"));
                Assert.Equal("NotFound: Not Found", error.Message);
            }
        }

        [Fact]
        public void TheSourceDialogSavesASourceWithItsImportedFeeds()
        {
            Gui.Run(() =>
            {
                ConsoleStandIn console;
                string url = ConsoleURL(out console);
                Source source = new Source();
                using (console)
                using (SourceForm form = new SourceForm(source))
                {
                    Assert.Equal("New video source", form.NameBox.Text);
                    form.NameBox.Text = "Recorder";
                    form.TypeList.SelectedItem = SourceTypes.GetSourceType("ICC");
                    form.UserBox.Text = "viewer";
                    form.PasswordBox.Text = "pw";
                    form.HostBox.Text = "127.0.0.1";
                    form.PortBox.Value = new Uri(url).Port;
                    ClosingMessageBoxes(() => form.ImportButton_Click(null, EventArgs.Empty));
                    Assert.Equal(2, form.FeedList.Items.Count);
                    form.FeedList.Items.RemoveAt(0);
                    form.OKButton_Click(null, EventArgs.Empty);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                Source saved = new Source(source.ID);
                Assert.Equal("Recorder", saved.Name);
                Assert.Equal("ICC", saved.Type);
                Assert.Equal("http://viewer:pw@127.0.0.1:" + new Uri(url).Port, saved.URL);
                Assert.Equal(new[] { "2" }, saved.Feeds.Select(feed => feed.ID));
                saved.Delete();
            });
        }

        [Fact]
        public void TheMainWindowListsSourcesAndShowsASnapshot()
        {
            Gui.Run(() =>
            {
                ConsoleStandIn console;
                string url = ConsoleURL(out console);
                Source source = new Source();
                using (console)
                {
                    source.Name = "Console";
                    source.Type = "ICC";
                    source.URL = url;
                    source.Feeds.Add(new SourceFeed("Front", "2"));
                    source.SaveFeeds();

                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Source listed = form.SourceList.Items.Cast<Source>().Single(item => item.ID == source.ID);
                        form.SourceList.SelectedItem = listed;
                        Assert.Equal("Front", form.FeedList.Text);
                        form.ShowButton_Click(null, EventArgs.Empty);
                        Assert.Equal(new Size(32, 24), form.Snapshot.Image.Size);
                        Assert.Equal("Console - Front", form.StatusLabel.Text);

                        listed.Type = "SONYC";
                        form.ShowButton_Click(null, EventArgs.Empty);
                        Assert.Null(form.Snapshot.Image);
                        Assert.Equal("NotFound: Not Found", form.StatusLabel.Text);
                    }
                }
                source.Delete();
            });
        }
    }
}
