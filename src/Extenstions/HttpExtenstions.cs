using System.Threading.Tasks;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Utils;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using System.Net;
using Microsoft.Maui.Controls.Shapes;
using Path = System.IO.Path;
using System.Net.Http;
using System.Net.NetworkInformation;
using Microsoft.Maui.Storage;
using System.IO;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using System.Runtime.InteropServices;
using System.Management;

namespace LantaVia.Extenstions;

public static class HttpExtenstions
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int SW_HIDE = 0; // Completely hides the window
    private const int SW_SHOWMINNOACTIVE = 7; // Shows the window but doesn’t activate it

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Used to get user info when login and auth services are not ready yet and customer info is stored in local db.
    /// </summary>
    /// <param name="authService">Requires a valid and active http service</param>
    /// <returns>True if successful request and db save, otherwise false</returns>
    public static async Task<bool> FetchUserInfo(LoginAndAuthService authService, ISmallDataStorage smallDataStorage, DatabaseFactory factory)
    {
        var db = await factory.GetDatabaseInstance();
        var data = await authService.GetPersonalInfo();
        var userInfo = data.Data;

        bool wasSaveSuccessfull = false;

        if (userInfo != null && db != null && data.Status == Status.Success)
        {
            if (userInfo?.personal_info != null && userInfo?.personal_info.mobile != null && userInfo?.personal_info.ck != null)
            {
                smallDataStorage.storePhoneNumber(userInfo.personal_info.mobile);
                smallDataStorage.storeck(userInfo.personal_info.ck);
                wasSaveSuccessfull = await db.SavePersonalInfoAsync(userInfo);
            }
        }

        return wasSaveSuccessfull;
    }

    public static void KillWebView2Processes()
    {
        // Other programs run the same web runtime: only the processes this app started are ended.
        var ownProcessIds = GetOwnChildProcessIds();
        var processes = Process.GetProcessesByName("msedgewebview2").Where(p => ownProcessIds.Contains(p.Id));

        foreach (var process in processes)
        {
            try
            {
                process.Kill();
                
            }
            catch 
            {

            }
        }

        var crashpad = Process.GetProcessesByName("crashpad_handler").Where(p => ownProcessIds.Contains(p.Id));

        foreach (var process in crashpad)
        {
            try
            {
                process.Kill();

            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// The processes this app started and those they started in turn, from WMI's parent ids; none
    /// where WMI is not there.
    /// </summary>
    private static HashSet<int> GetOwnChildProcessIds()
    {
        var ids = new HashSet<int> { Environment.ProcessId };
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT ProcessId, ParentProcessId FROM Win32_Process");
            var parents = searcher.Get().Cast<ManagementObject>()
                .Select(p => (Id: Convert.ToInt32(p["ProcessId"]), Parent: Convert.ToInt32(p["ParentProcessId"]))).ToList();
            int count;
            do
            {
                count = ids.Count;
                ids.UnionWith(parents.Where(p => ids.Contains(p.Parent)).Select(p => p.Id));
            } while (ids.Count > count);
        }
        catch
        {
        }
        ids.Remove(Environment.ProcessId);
        return ids;
    }

    public static void ClearWebData()
    {
        try
        {
            var webViewFolder = Path.Combine(FileSystem.Current.AppDataDirectory, "WebView2");
            if (Directory.Exists(webViewFolder))
            {
                Directory.Delete(webViewFolder, true); // true = recursive
             
            }
            else
            {

            }
        }
        catch (Exception ex)
        {

        }
    }

    /** Methods for checking connectivity **/

    public static async Task<bool> IsInternetAvailable()
    {
        try
        {
            using var client = new HttpClient();
            var response = await client.GetAsync("https://1.1.1.1/");
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsConnectedToInternet(string hostNameOrAddress = "8.8.8.8")
    {
        try
        {
            using var ping = new Ping();
            var reply = ping.Send(hostNameOrAddress, 1000);
            return reply.Status == IPStatus.Success;
        }
        catch (PingException)
        {
            return false;
        }
    }

    public static async Task ClearWebViewCookies()
    {
        var tcs = new TaskCompletionSource<bool>();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
#if WINDOWS
            var webView = new Microsoft.Maui.Controls.WebView();

            var page = new ContentPage { Content = webView };
            var cookieWindow = new Window(page)
            {
                Height = 1,
                Width = 1
            };

            webView.BackgroundColor = Microsoft.Maui.Graphics.Colors.White;
            webView.HandlerChanged += (s, e) =>
            {
                var platformWebView = webView.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.WebView2;
                if (platformWebView != null)
                {
                    platformWebView.DefaultBackgroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255);
                }
            };
            cookieWindow.Created += (s, e) =>
            {
                try
                {
                    if (s is Window mauiWindow &&
                        mauiWindow?.Handler?.PlatformView is Microsoft.UI.Xaml.Window platformWindow)
                    {
                        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(platformWindow);

                        // Hide it from taskbar/alt-tab
                        var exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                        exStyle |= WS_EX_TOOLWINDOW;
                        SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);

                        // Don’t activate it
                        ShowWindow(hwnd, SW_SHOWMINNOACTIVE);
                    }
                }
                catch (Exception ex)
                {

                }
            };

            webView.Loaded += async (sender, args) =>
            {
                var nativeWebView = webView.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.WebView2;
                if (nativeWebView != null)
                {
                    await nativeWebView.EnsureCoreWebView2Async();
                    nativeWebView.CoreWebView2.CookieManager.DeleteAllCookies();
                }

                // Close the window after clearing cookies
                Application.Current?.CloseWindow(cookieWindow);
                tcs.SetResult(true);
            };

            // Show the window
            Application.Current?.OpenWindow(cookieWindow);
#else
            tcs.SetResult(true);
#endif
            
        });

        await tcs.Task;
    }

    public static async Task LogoutUserIfInvalidToken(this HttpResponseMessage? message, ISmallDataStorage smallStorage, DatabaseFactory factory)
    {
        var dbAccessLayer = await factory.GetDatabaseInstance();

        if (message != null && message.StatusCode == HttpStatusCode.Unauthorized)
        {
            smallStorage.ClearStorage();
            await dbAccessLayer.DeleteUserInfoAsync();
            GenericUtils.CloseChildProcesses();
            factory.DeleteInstance();
            await ClearWebViewCookies();
            await Shell.Current.GoToAsync("//MainPage");
        }
    }

    public static string GetLogoutMessage(this HttpResponseMessage message, string altMessage)
    {
        if (message.StatusCode == HttpStatusCode.Unauthorized)
        {
            return "You have been logged out";
        }

        return altMessage;
    }

    public static async Task HandlePreconditionFailed(this ErrorResponse errorString)
    {
        try
        {
            if (errorString?.Code?.Contains("D0001") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false, new Dictionary<string, object>
                    {
                        { "code", errorString.Code }
                    });
            }
            else if (errorString?.Code?.Contains("D0002") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceRegistration"))
                    await Shell.Current.GoToAsync("//DeviceRegistration", false);
            }
            else if (errorString?.Code?.Contains("D0003") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false, new Dictionary<string, object>
                    {
                        { "data", errorString.Data ?? new ErrorData() },
                        { "code", errorString.Code }
                    });
            }
            else if (errorString?.Code?.Contains("D0004") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceMismatch"))
                    await Shell.Current.GoToAsync("//DeviceMismatch", false, new Dictionary<string, object>
                    {
                        { "data", errorString.Data ?? new ErrorData() }
                    });
            }
            else if (errorString?.Code?.Contains("D0005") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("GenericDeviceErrors"))
                    await Shell.Current.GoToAsync("//GenericDeviceErrors", false, new Dictionary<string, object>
                    {
                        { "code", errorString.Code }
                    });
            }
            else if (errorString?.Code?.Contains("S0004") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("DeviceSwitchDetected"))
                    await Shell.Current.GoToAsync("//DeviceSwitchDetected", false, new Dictionary<string, object>
                    {
                        { "data", errorString.Data ?? new ErrorData() }
                    });
            }
            else if (errorString?.Code?.Contains("D0006") ?? false)
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("EditPersonalInfo"))
                    await Shell.Current.GoToAsync("//EditPersonalInfo", false, new Dictionary<string, object>
                    {
                        { "data", errorString.Data ?? new ErrorData() },
                        { "code", errorString.Code }
                    });
            }
            else if ((errorString?.Code?.Contains("V0003") ?? false) || (errorString?.Code?.Contains("V0002") ?? false))
            {
                if (!Shell.Current.CurrentState.Location.OriginalString.Contains("VersionUpgrade"))
                {
                    try
                    {
                        await Shell.Current.GoToAsync("//VersionUpgrade", false, new Dictionary<string, object>
                        {
                            { "data", errorString.Data ?? new ErrorData() },
                            { "code", errorString.Code }
                        });
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                }
                    
            }
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public static bool ShouldMaskError(this string errorString)
    {
        if (errorString?.Contains("D0001") ?? false)
            return true;
        else if (errorString?.Contains("D0002") ?? false)
            return true;
        else if (errorString?.Contains("D0003") ?? false)
            return true;
        else if (errorString?.Contains("D0004") ?? false)
            return true;
        else if (errorString?.Contains("D0005") ?? false)
            return true;
        else if (errorString?.Contains("S0004") ?? false)
            return true;
        else if(errorString?.Contains("V0003") ?? false)
            return true;
        else if(errorString?.Contains("V0002") ?? false)
            return true;

        return false;
    }

    public static class WebViewCleanup
    {
        public static void KillAllWebViews()
        {
            var mainPage = Microsoft.Maui.Controls.Application.Current?.MainPage;
            if (mainPage != null)
            {
                DisposeWebViewsInElement(mainPage);
            }
        }

        private static void DisposeWebViewsInElement(Element element)
        {
            if (element == null)
                return;

            // If this is a WebView, try to kill it
            if (element is WebView webView)
            {
#if WINDOWS
                var platformView = webView.Handler?.PlatformView as Microsoft.UI.Xaml.Controls.WebView2;
                platformView?.Close(); // Kill the WebView2
#endif
                webView.Source = null; // Dereference
            }

            // If this is a Layout, recurse into children
            if (element is Microsoft.Maui.Controls.ILayoutController layout)
            {
                foreach (var child in layout.Children)
                {
                    if (child is Element e)
                        DisposeWebViewsInElement(e);
                }
            }

            // If this is a NavigationPage, dig into the root content
            if (element is Microsoft.Maui.Controls.NavigationPage nav && nav.Navigation != null)
            {
                foreach (var page in nav.Navigation.NavigationStack)
                {
                    DisposeWebViewsInElement(page);
                }
            }

            // A Shell, its items, a page or a content view holds its parts as visual children
            if (element is not Microsoft.Maui.Controls.ILayoutController && element is not Microsoft.Maui.Controls.NavigationPage)
            {
                foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
                {
                    if (child is Element e)
                        DisposeWebViewsInElement(e);
                }
            }
        }
    }
}
