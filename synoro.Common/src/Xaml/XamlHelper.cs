using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Synoro.Products.Common.Xaml
{
    public static class XamlHelper
    {
        /// <summary>
        /// Depth-first search below parent; parent itself is never tested. It returns the first
        /// descendant of type T whose Name equals childName, or the first T at all when childName
        /// is null or empty. It returns null when nothing matches.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;
            // We'll need to handle two types of elements here: Visual and Visual3D
            if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    // If the child is not of the request child type child
                    T childType = child as T;
                    // The search goes deeper into children that are not T, and also below a T
                    // child whose name does not match.
                    if (childType == null)
                    {
                        // recursively drill down the tree
                        foundChild = FindChild<T>(child, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null) break;
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = child as FrameworkElement;
                        // If the child's name is set for search
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            // if the child's name is of the request name
                            foundChild = (T)child;
                            break;
                        }

                        // recursively drill down the tree
                        foundChild = FindChild<T>(child, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null) break;
                    }
                    else
                    {
                        // child element found.
                        foundChild = (T)child;
                        break;
                    }
                }
            }
            else
            {
                // Any other non-visual parent yields null.
                if (parent is Span)
                {
                    foreach (Inline currentkid in (parent as Span).Inlines)
                    {
                        var innerChild = currentkid as T;
                        // If the child is not of the request child type child
                        if (innerChild == null)
                        {
                            // recursively drill down the tree
                            foundChild = FindChild<T>(currentkid, childName);

                            // If the child is found, break so we do not overwrite the found child. 
                            if (foundChild != null) break;
                        }
                        else if (!string.IsNullOrEmpty(childName))
                        {
                            // Inlines derive from FrameworkContentElement, not FrameworkElement,
                            // so the Name is read through that type.
                            var frameworkElement = currentkid as FrameworkContentElement;
                            // If the child's name is set for search
                            if (frameworkElement != null && frameworkElement.Name == childName)
                            {
                                // if the child's name is of the request name
                                foundChild = innerChild;
                                break;
                            }

                            foundChild = FindChild<T>(currentkid, childName);
                            if (foundChild != null) break;
                        }
                        else
                        {
                            // child element found.
                            foundChild = innerChild;
                            break;
                        }
                    }
                }
            }
            return foundChild;
        }
    }
}
