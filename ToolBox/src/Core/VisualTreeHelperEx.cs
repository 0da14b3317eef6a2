using System.Windows;
using System.Windows.Media;

namespace ToolBox.Core
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The first element of type T with the given Name below obj in the visual tree, or null.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && ((T)child).Name == name)
                {
                    return (T)child;
                }
                T found = GetChildObject<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
