/*
 * Builds a tab title: the description when FilePath is empty, otherwise the file name, with "*"
 * appended when IsDirty is true, e.g. "a.proj*".
 */
namespace IxviVelStudio2.ViewModels
{
    public static class TabExtension
    {
        public static string CreateTabTitle(this ITabItem tabItem)
        {
            if (string.IsNullOrEmpty(tabItem.FilePath))
            {
                return tabItem.Description;
            }

            string fileName = System.IO.Path.GetFileName(tabItem.FilePath);
            if (tabItem.IsDirty)
            {
                return fileName + "*";
            }
            else
            {
                return fileName;
            }
        }
    }
}
