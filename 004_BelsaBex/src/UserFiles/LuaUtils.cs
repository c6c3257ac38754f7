/*
 * Returns true when the string, once trimmed, begins with '{' and ends with '}'; null, empty or
 * whitespace-only input returns false.
 */
namespace BelsaBex.UserFiles
{
    public static class LuaUtils
    {
        public static bool ContainsLua(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            return value.Trim().StartsWith("{") && value.Trim().EndsWith("}");
        }
    }
}
