using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

namespace PocketMonitor
{
  /// <summary>
  /// Lists the stored video sources and shows the snapshot of the chosen source and feed.
  /// </summary>
  public class MainForm : Form
  {
    internal ListBox SourceList = new ListBox();
    internal ComboBox FeedList = new ComboBox();
    internal Button AddButton = new Button();
    internal Button EditButton = new Button();
    internal Button DeleteButton = new Button();
    internal Button ShowButton = new Button();
    internal PictureBox Snapshot = new PictureBox();
    internal Label StatusLabel = new Label();

    public MainForm()
    {
      Text = "PocketMonitor";
      ClientSize = new Size(560, 300);

      SourceList.SetBounds(8, 8, 200, 220);
      SourceList.SelectedIndexChanged += new EventHandler(SourceList_SelectedIndexChanged);
      FeedList.SetBounds(8, 236, 200, 24);
      FeedList.DropDownStyle = ComboBoxStyle.DropDownList;
      AddButton.SetBounds(8, 268, 48, 24);
      AddButton.Text = "Add";
      AddButton.Click += new EventHandler(AddButton_Click);
      EditButton.SetBounds(60, 268, 48, 24);
      EditButton.Text = "Edit";
      EditButton.Click += new EventHandler(EditButton_Click);
      DeleteButton.SetBounds(112, 268, 48, 24);
      DeleteButton.Text = "Delete";
      DeleteButton.Click += new EventHandler(DeleteButton_Click);
      ShowButton.SetBounds(164, 268, 48, 24);
      ShowButton.Text = "Show";
      ShowButton.Click += new EventHandler(ShowButton_Click);
      Snapshot.SetBounds(216, 8, 336, 252);
      Snapshot.SizeMode = PictureBoxSizeMode.Zoom;
      StatusLabel.SetBounds(216, 268, 336, 24);
      Controls.AddRange(new Control[] { SourceList, FeedList, AddButton, EditButton, DeleteButton, ShowButton, Snapshot, StatusLabel });

      LoadSources();
    }

    /// <summary>
    /// A Source for each key under Sources.
    /// </summary>
    internal void LoadSources()
    {
      // Cleared first, as every add, edit and delete reloads the whole list from the registry.
      SourceList.Items.Clear();
      using (Microsoft.Win32.RegistryKey SourcesKey = AppSettings.Settings("Sources"))
      {
        foreach (string SourceID in SourcesKey.GetSubKeyNames())
        {
          SourceList.Items.Add(new Source(SourceID));
        }
      }
    }

    private void SourceList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Cleared before the null check, so losing the selection also empties the feed list.
      FeedList.Items.Clear();
      Source SelectedSource = SourceList.SelectedItem as Source;
      if (SelectedSource == null)
      {
        return;
      }
      FeedList.Items.AddRange(SelectedSource.Feeds.ToArray());
      if (FeedList.Items.Count > 0)
      {
        // The first feed is chosen so Show works without a pick; a source with no feeds leaves
        // SelectedItem null.
        FeedList.SelectedIndex = 0;
      }
    }

    private void AddButton_Click(object sender, EventArgs e)
    {
      Source NewSource = new Source();
      // The source is made before the dialog and deleted again unless the dialog ends with OK. The
      // list is reloaded either way.
      if (new SourceForm(NewSource).ShowDialog(this) != DialogResult.OK)
      {
        NewSource.Delete();
      }
      LoadSources();
    }

    private void EditButton_Click(object sender, EventArgs e)
    {
      Source SelectedSource = SourceList.SelectedItem as Source;
      // The dialog opens only with a selection, and the list reloads only after OK.
      if (SelectedSource != null && new SourceForm(SelectedSource).ShowDialog(this) == DialogResult.OK)
      {
        LoadSources();
      }
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
      Source SelectedSource = SourceList.SelectedItem as Source;
      if (SelectedSource != null)
      {
        SelectedSource.Delete();
        LoadSources();
      }
    }

    /// <summary>
    /// Fetches the source's URL plus its type's snapshot path, with the feed ID in place of {0}.
    /// </summary>
    internal void ShowButton_Click(object sender, EventArgs e)
    {
      Source SelectedSource = SourceList.SelectedItem as Source;
      if (SelectedSource == null)
      {
        return;
      }
      SourceFeed SelectedFeed = FeedList.SelectedItem as SourceFeed;
      try
      {
        SourceType Type = SourceTypes.GetSourceType(SelectedSource.Type);
        // With no feed, {0} becomes empty. Example: a Path of "/snap?cam={0}" and feed ID 3 append
        // "/snap?cam=3" to the URL.
        string URL = SelectedSource.URL + string.Format(Type.Path, SelectedFeed == null ? "" : SelectedFeed.ID);
        using (HttpWebResponse WebResp = HTTP.GetResource(URL))
        {
          Snapshot.Image = Image.FromStream(WebResp.GetResponseStream());
        }
        // Set only after the image has loaded; any failure above goes to the catch instead.
        StatusLabel.Text = SelectedSource.Name + (SelectedFeed == null ? "" : " - " + SelectedFeed.Name);
      }
      catch (Exception Ex)
      {
        // The old picture is cleared so it is not shown next to the error message.
        Snapshot.Image = null;
        StatusLabel.Text = Ex.Message;
      }
    }
  }
}
