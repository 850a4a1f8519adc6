using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketMonitor
{
  /// <summary>
  /// Adds or edits a video source: its name, type, address and feeds.
  /// </summary>
  public class SourceForm : Form
  {
    private Source IntSource;
    internal TextBox NameBox = new TextBox();
    internal ComboBox TypeList = new ComboBox();
    internal TextBox UserBox = new TextBox();
    internal TextBox PasswordBox = new TextBox();
    internal TextBox HostBox = new TextBox();
    internal NumericUpDown PortBox = new NumericUpDown();
    internal ListBox FeedList = new ListBox();
    internal Button ImportButton = new Button();
    internal Button OKButton = new Button();

    public SourceForm(Source EditSource)
    {
      IntSource = EditSource;
      Text = "Video source";
      ClientSize = new Size(320, 330);
      FormBorderStyle = FormBorderStyle.FixedDialog;

      string[] Labels = { "Name", "Type", "User", "Password", "Host", "Port" };
      Control[] Fields = { NameBox, TypeList, UserBox, PasswordBox, HostBox, PortBox };
      // Labels and Fields pair by index. Row n sits at y = 8 + 28n, so Port (n = 5) is at 148 and
      // the feed list starts below it at 176.
      for (int n = 0; n < Fields.Length; n++)
      {
        Controls.Add(new Label() { Text = Labels[n], Bounds = new Rectangle(8, 10 + n * 28, 70, 20) });
        Fields[n].SetBounds(80, 8 + n * 28, 232, 24);
        Controls.Add(Fields[n]);
      }
      TypeList.DropDownStyle = ComboBoxStyle.DropDownList;
      TypeList.Items.AddRange(new System.Collections.Generic.List<SourceType>(SourceTypes.GetSourceTypes().Values).ToArray());
      PasswordBox.UseSystemPasswordChar = true;
      // Set before the port is loaded below, since the default Maximum of 100 would make assigning
      // 8080 to PortBox.Value throw. A port outside 1 to 65535 still throws there.
      PortBox.Maximum = 65535;
      PortBox.Minimum = 1;
      FeedList.SetBounds(80, 176, 232, 110);
      ImportButton.SetBounds(8, 176, 64, 24);
      ImportButton.Text = "Import";
      ImportButton.Click += new EventHandler(ImportButton_Click);
      OKButton.SetBounds(156, 296, 75, 24);
      OKButton.Text = "OK";
      OKButton.Click += new EventHandler(OKButton_Click);
      Button CancelButton = new Button() { Text = "Cancel", Bounds = new Rectangle(237, 296, 75, 24), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { FeedList, ImportButton, OKButton, CancelButton });
      AcceptButton = OKButton;
      this.CancelButton = CancelButton;

      NameBox.Text = IntSource.Name;
      // Only a known type is selected; an unknown or empty type leaves nothing selected, and OK
      // then stores "".
      if (SourceTypes.GetSourceTypes().ContainsKey(IntSource.Type))
      {
        TypeList.SelectedItem = SourceTypes.GetSourceType(IntSource.Type);
      }
      UserBox.Text = IntSource.Username;
      PasswordBox.Text = IntSource.Password;
      HostBox.Text = IntSource.Host;
      PortBox.Value = IntSource.Port;
      FeedList.Items.AddRange(IntSource.Feeds.ToArray());
    }

    /// <summary>
    /// The source's base address, without a trailing slash, as the feed import and the snapshot
    /// paths expect.
    /// </summary>
    private void SaveURL()
    {
      IntSource.SetURL(UserBox.Text, PasswordBox.Text, HostBox.Text, (int)PortBox.Value, "");
    }

    internal void ImportButton_Click(object sender, EventArgs e)
    {
      SourceType Type = TypeList.SelectedItem as SourceType;
      if (Type == null)
      {
        return;
      }
      // Saved first so the feeds are fetched from the address now typed, not the stored one.
      SaveURL();
      FeedList.Items.Clear();
      FeedList.Items.AddRange(SourceTypes.GetSourceFeeds(Type.ID, IntSource.URL).ToArray());
    }

    internal void OKButton_Click(object sender, EventArgs e)
    {
      IntSource.Name = NameBox.Text;
      SourceType Type = TypeList.SelectedItem as SourceType;
      IntSource.Type = Type == null ? "" : Type.ID;
      SaveURL();
      // The source's feeds become exactly the listed ones, in list order, before SaveFeeds.
      IntSource.Feeds.Clear();
      foreach (SourceFeed Feed in FeedList.Items)
      {
        IntSource.Feeds.Add(Feed);
      }
      IntSource.SaveFeeds();
      // Closes the modal dialog with OK; Enter does the same, since OKButton is the AcceptButton.
      DialogResult = DialogResult.OK;
    }
  }
}
