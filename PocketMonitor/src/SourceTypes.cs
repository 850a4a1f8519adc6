/*
 * Lists the supported source types, each with a snapshot path template, and gets the feed lists
 * for types that have several feeds. The list of types is built on first use and cached in a
 * static dictionary keyed by type code. GetSourceFeeds shows a wait cursor while it runs. For ICC
 * it downloads the feed list as XML and reports the count in a message box, for AXS it makes four
 * fixed ports, and for any other type it returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.Xml;

namespace PocketMonitor
{
  public static class SourceTypes
  {
    static Dictionary<string, SourceType> Types = null;
    public static Dictionary<string, SourceType> GetSourceTypes()
    {
      if (Types == null)
      {
        Types = new Dictionary<string, SourceType>();
        // Only the ICC and AXS paths carry a {0} placeholder, and they are the two types
        // GetSourceFeeds returns feeds for.
        Types.Add("ICC", new SourceType("ICC", "i-Catcher Console", "/image.jpg?feed={0}&width=320"));
        Types.Add("ICS", new SourceType("ICS", "i-Catcher Sentry", "/image.jpg?width=320"));
        Types.Add("AXC", new SourceType("AXC", "Axis camera", "/axis-cgi/jpg/image.cgi?resolution=320x240"));
        Types.Add("AXMC", new SourceType("AXMC", "Axis megapixel camera", "/axis-cgi/jpg/image.cgi?resolution=320x180"));
        Types.Add("AXS", new SourceType("AXS", "Axis video server", "/axis-cgi/jpg/image.cgi?camera={0}&resolution=320x240"));
        Types.Add("PANC", new SourceType("PANC", "Panasonic camera", "/SnapshotJPEG?mode=Refresh&Resolution=320x240"));
        Types.Add("SONYC", new SourceType("SONYC", "Sony camera", "/oneshotimage.jpg"));
      }
      return Types;
    }
    public static SourceType GetSourceType(string ID)
    {
      // An unknown ID throws KeyNotFoundException from the indexer.
      return GetSourceTypes()[ID];
    }
    public static List<SourceFeed> GetSourceFeeds(string ID, string URL)
    {
      List<SourceFeed> Feeds = new List<SourceFeed>();
      Cursor.Current = Cursors.WaitCursor;
      // Lets the wait cursor appear before the blocking download.
      Application.DoEvents();
      switch(ID)
      {
        case "ICC":
          HttpWebResponse WebResp = null;
          try
          {
            WebResp = HTTP.GetResource(URL + "/feedlist.xml");
            Stream SourceStream = WebResp.GetResponseStream();
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.Load(SourceStream);
            // Each child of the root element gives one feed from its name and id attributes; a
            // missing attribute gives an empty string.
            foreach (XmlElement ChildNode in XmlDoc.DocumentElement.ChildNodes)
            {
              Feeds.Add(new SourceFeed(ChildNode.GetAttribute("name"), ChildNode.GetAttribute("id")));
            }
            Cursor.Current = Cursors.Default;
            MessageBox.Show(String.Format("Imported {0} feeds.", Feeds.Count), "Feeds", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
          }
          catch(WebException)
          {
            Cursor.Current = Cursors.Default;
            MessageBox.Show("Failed to get the feed list", "Feed list", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          }
          finally
          {
            if (WebResp != null)
            {
              WebResp.Close();
            }
          }
          break;
        case "AXS":
          // Four fixed feeds, with IDs 1 to 4, named Port 1 to Port 4.
          for (int n = 1; n <= 4; n+=1)
          {
            Feeds.Add(new SourceFeed("Port "+n.ToString(), n.ToString()));
          }
          break;
      }
      // Resets the cursor for the branches that did not already do so.
      Cursor.Current = Cursors.Default;
      return Feeds;
    }
  }
  public class SourceType
  {
    private string IntID;
    private string IntName;
    private string IntPath;
    public SourceType(string ID, string Name, string Path)
    {
      IntID = ID;
      IntName = Name;
      IntPath = Path;
    }
    public string ID
    {
      get
      {
        return IntID;
      }
    }
    
    public string Name
    {
      get
      {
        return IntName;
      }
    }
    
    public string Path
    {
      get
      {
        return IntPath;
      }
    }
    public override string ToString()
    {
      return IntName;
    }
  }
}
