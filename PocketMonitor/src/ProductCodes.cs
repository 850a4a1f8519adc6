/*
 * Numeric product codes for the demo, trial and full editions.
 */
namespace PocketMonitor
{
  public enum ProductCodes {
    Demo = 0,
    Trial = 40,
    Full = 41
  }
}
