/*
 * Chart stream choice: Both (value 0, the default), Down, Up or None.
 */
namespace NLClientApp.TrafficChart2
{
    public enum ChartStreamType
    {
        Both,
        Down,
        Up,
        None,
    }
}
