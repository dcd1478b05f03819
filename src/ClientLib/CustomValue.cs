/*
 * Holds one key and value pair of strings, null until set.
 */
namespace VelneLio.ClientLib {
  public class CustomValue {
    public string Key { get; set; }
    public string Value { get; set; }
  }
}
