/*
 * Passes a format string and one value through to string.Format.
 */
namespace ZenviLin
{
    public static class String
    {
        public static string Format(string format, object content)
        {
            return string.Format(format, content);
        }
    }
}
