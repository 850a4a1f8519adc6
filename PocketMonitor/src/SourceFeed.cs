/*
 * Holds one feed's ID and display name; Source stores them as a registry value name and its data.
 */
namespace PocketMonitor
{
  public class SourceFeed
  {
    private string IntName;
    private string IntID;
    /// <summary>
    /// Leaves both fields null until they are set.
    /// </summary>
    public SourceFeed()
    {
    }
    public SourceFeed(string Name, string ID)
    {
      IntName = Name;
      IntID = ID;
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
      }
    }
    public string ID
    {
      get
      {
        return IntID;
      }
      set
      {
        IntID = value;
      }
    }
    public override string ToString()
    {
      return IntName;
    }
  }
}
