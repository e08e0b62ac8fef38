/*
 * Options item ids: None is 0, the default, and Activity is 1.
 */
namespace NLClientApp.Options
{
  public enum OptionsItemId
  {
    None,
    Activity,
  }
}
