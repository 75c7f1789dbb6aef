/*
 * Walks up from an element through its parents to find the nearest binding context of the
 * requested type, and returns null when none is found.
 */
using System;
using Microsoft.Maui.Controls;

namespace LantaVia.Extenstions;

public static class ViewExtensions
{
    public static T FindAncestorBindingContext<T>(this Element element, bool skipTabViews = true) where T : class
    {
        var current = element;
        // Limits the walk to 20 elements: the starting element and at most 19 ancestors are
        // checked.
        var maxAttempts = 20; // Safety counter to avoid infinite loops
        var attempt = 0;

        while (current != null && attempt < maxAttempts)
        {
            if (current.BindingContext is T result)
                return result;

            if (skipTabViews && current.GetType().Name.Contains("TabView"))
            {
                current = current.Parent;
                attempt++;
            }
            else
            {
                current = current.Parent;
                attempt++;
            }
        }

        return null;
    }
}
