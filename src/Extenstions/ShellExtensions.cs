/*
 * Helpers for a MAUI Shell: one empties the shell's navigation stack, and the other replaces
 * server errors about failed connections with a fixed message for the user.
 */
using Microsoft.Maui.Controls;
using System.Linq;

namespace LantaVia.Extenstions;

public static class ShellExtensions
{
    public static void ClearBackStack(this Shell shellInstance)
    {
        // The stack is copied to a list first, so pages can be removed without changing the
        // collection being enumerated.
        var pages = shellInstance.Navigation.NavigationStack.ToList();

        foreach (var page in pages)
        {
            if (page != null)
            {
                shellInstance.Navigation.RemovePage(page);
            }

        }
    }

    public static string ModifyServerError(this string errorString)
    {
        // Matching is case-sensitive, and a null string throws here.
        if (errorString.Contains("msecure") || errorString.Contains("Failed to connect"))
        {
            return "Failed to connect to server. Please check your internet connection";
        }
        else
        {
            return errorString;
        }
    }
}
