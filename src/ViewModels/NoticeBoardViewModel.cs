/*
 * Backs the notice board: FetchAnnouncements loads announcements from HomePageApiService into a
 * bindable collection, and OpenUrlAsync opens a given link in the browser after SanitizeUrl has
 * cleaned it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;

namespace LantaVia.ViewModels;

public partial class NoticeBoardViewModel : ObservableObject
{
    readonly HomePageApiService homePageApiService;public NoticeBoardViewModel(HomePageApiService homeApiService)=> homePageApiService = homeApiService;

    [ObservableProperty]
    public ObservableCollection<Announcements> announcementsData;

    /// <summary>
    /// Returns an empty string for blank input. Percent-escapes are decoded first, and the
    /// whitespace they produce is removed in step 4, so "a%20b" becomes "ab".
    /// </summary>
    string SanitizeUrl(string rawUrl)
    {
        if (string.IsNullOrWhiteSpace(rawUrl))
            return string.Empty;

        // 1. URL decode ('+' stays, as in a URL it is no space)
        var decoded = Uri.UnescapeDataString(rawUrl);

        // 2. HTML decode (&amp; → &)
        decoded = System.Net.WebUtility.HtmlDecode(decoded);

        // 3. Replace hidden unicode characters
        decoded = decoded
            .Replace('\u00A0', ' ')  // non-breaking space
            .Replace('\u200B', ' ')  // zero width
            .Replace('\uFEFF', ' '); // BOM

        // 4. Remove newline/tab and ALL spaces
        decoded = System.Text.RegularExpressions.Regex.Replace(decoded, @"\s+", "");

        // 5. Final trim (removes hidden leftover whitespace)
        decoded = decoded.Trim();

        return decoded;
    }

    /// <summary>
    /// The toolkit generator exposes this to bindings as OpenUrlCommand. Blank input opens nothing.
    /// </summary>
    [RelayCommand]
    public async Task OpenUrlAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return;

        await Browser.Default.OpenAsync(
            SanitizeUrl(url),
            Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred);
    }

    /// <summary>
    /// Declared async void, so callers cannot await it or see its errors. The collection is
    /// replaced only on a successful response with data, and on any failure the previous
    /// announcements remain.
    /// </summary>
    public async void FetchAnnouncements()
    {
        try
        {
            Resource<OnlyAnnouncements> response = await homePageApiService.GetAnnouncementData();

            if (response.Status == Status.Success && response.Data != null)
            {
                AnnouncementsData = new ObservableCollection<Announcements>(response.Data.Announcements);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

    }




}
