/*
 * Represents a video source stored under its own registry subkey, which is named by a GUID.
 * Loading fills in defaults for missing values. Setters write straight to the registry, but
 * changes to the feed list are stored only by SaveFeeds. URL parts are parsed from the stored URL
 * when read, and Delete removes the whole subkey tree.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PocketMonitor
{
  public class Source
  {
    private RegistryKey SourceKey = null;
    private string IntID = "";
    private string IntName = "";
    private string IntURL = "";
    private string IntType = "";
    private List<SourceFeed> IntFeeds = new List<SourceFeed>();
    
    public Source()
    {
      // A new GUID gives a fresh subkey, so a new source starts with default values.
      IntID = System.Guid.NewGuid().ToString();
      LoadValues();
    }
    public Source(string ID)
    {
      IntID = ID;
      LoadValues();
    }

    private void LoadValues()
    {
      SourceKey = AppSettings.Settings("Sources\\" + IntID);
      IntName = (string)SourceKey.GetValue("name", "New video source");
      IntURL = (string)SourceKey.GetValue("url", "");
      IntType = (string)SourceKey.GetValue("type", "");
      
      // With no Feeds subkey, OpenSubKey returns null and the resulting exception is swallowed,
      // which leaves the feed list empty.
      try
      {
        RegistryKey FeedKey = SourceKey.OpenSubKey("Feeds");
        foreach (string FeedID in FeedKey.GetValueNames())
        {
          // Each registry value name is a feed ID, and its data is the feed name.
          Feeds.Add(new SourceFeed((string)FeedKey.GetValue(FeedID), FeedID));
        }
        FeedKey.Close();
      }
      catch
      {
      }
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
      set
      {
        IntName = value;
        SourceKey.SetValue("name", IntName);
      }
    }
    
    public string URL
    {
      get
      {
        return IntURL;
      }
      set
      {
        IntURL = value;
        SourceKey.SetValue("url", IntURL);
      }
    }
    public string Username
    {
      get
      {
        try
        {
          return new Uri(IntURL).UserInfo.Split(':')[0];
        }
        catch
        {
          return "";
        }
      }
    }
    public string Password
    {
      get
      {
        try
        {
          // With no colon in the user info, index 1 is out of range, so the password is empty.
          return new Uri(IntURL).UserInfo.Split(':')[1];
        }
        catch
        {
          return "";
        }
      }
    }
    public string Host
    {
      get
      {
        try
        {
          return new Uri(IntURL).Host;
        }
        catch
        {
          return "";
        }
      }
    }
    public int Port
    {
      get
      {
        try
        {
          return new Uri(IntURL).Port;
        }
        catch
        {
          // 80 is the HTTP default, matching SetURL, which leaves out the port when it is 80.
          return 80;
        }
      }
    }
    public string Path
    {
      get
      {
        try
        {
          return new Uri(IntURL).PathAndQuery;
        }
        catch
        {
          return "/";
        }
      }
    }

    public void SetURL(string Username, string Password, string Host, int Port, string Path)
    {
      URL = "http://" + (Username == "" ? "" : Username + ":" + Password + "@") + Host + (Port == 80 ? "" : ":" + Port.ToString() ) + Path;
    }
    
    public string Type
    {
      get
      {
        return IntType;
      }
      set
      {
        IntType = value;
        SourceKey.SetValue("type", IntType);
      }
    }
    public List<SourceFeed> Feeds
    {
      get
      {
        return IntFeeds;
      }
    }
    
    public void SaveFeeds()
    {
      // Old values are cleared first so that feeds removed from the list also leave the registry.
      RegistryKey FeedKey = SourceKey.CreateSubKey("Feeds");
      foreach (string FeedName in FeedKey.GetValueNames())
      {
        FeedKey.DeleteValue(FeedName);
      }
      foreach(SourceFeed Feed in IntFeeds)
      {
        FeedKey.SetValue(Feed.ID, Feed.Name);
      }
      FeedKey.Close();
    }    
    public void Delete()
    {
      SourceKey.Close();
      SourceKey = null;
      RegistryKey SourcesKey = AppSettings.Settings("Sources");
      SourcesKey.SetValue("Deleting", IntID);
      SourcesKey.DeleteSubKeyTree(IntID);
      SourcesKey.Close();
    }
    public override string ToString()
    {
      return IntName;
    }
  }
}
