/*
 * Drives the app's sidebar. It holds the ordered navigation entries and a separate logout entry.
 * On each navigation, changeSelectedItemColors recomputes which entries are shown from the current
 * user's feature flags, then marks the entry matching the new route as selected. The same call
 * starts two background jobs without awaiting them: picking the fastest video mirror through
 * LatencyChecker, and uploading compressed logs once the configured interval has passed. A
 * one-slot semaphore guards the log job so overlapping navigations do not start parallel uploads.
 * User data always comes from the IUserInfoContainer passed in, and the view model keeps no copy
 * of it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.MiscField;
using LantaVia.MiscField.Interfaces;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.ViewSpecificModels;

#nullable disable

namespace LantaVia.ViewModels
{
    public partial class NavigationViewModel:ObservableObject
    {
        [ObservableProperty]
        public Config.Configs appConfig =new Config.Configs();
        [ObservableProperty]
        public string appVersion = "251203";

        /// <summary>
        /// Ordered sidebar entries. The four entries that start with IsVisible=false stay hidden
        /// until the matching Toggle method finds the user's flag set. The Toggle methods find
        /// entries by Title text, and Store by Route, so renaming a Title or Route here breaks that
        /// lookup. Each Toggle method also skips the last entry in the list, so a toggled entry
        /// must not be moved to the end.
        /// </summary>
        [ObservableProperty]
        public ObservableCollection<SidebarItems> routesList =
            new ObservableCollection<SidebarItems>()
            {
                 new SidebarItems { Route = "//Course", Title = "Home", ImageName = "course_gray.png", SelectedImage="home_blue.png", UnselectedImage="home_gray.png"},

                new SidebarItems { Route = "//LiveClasses", Title = "Live Classes", ImageName = "live_classes_gray.png",SelectedImage="live_classes_blue.png",UnselectedImage="live_classes_gray.png",IsVisible=false},

                new SidebarItems { Route = "//MainsTest", Title = "Mains Test", ImageName = "main_test_series_gray.png",SelectedImage="main_test_series_blue.png",UnselectedImage="main_test_series_gray.png",IsVisible=false},
                 new SidebarItems { Route = "//PrelimsTest", Title = "Prelims Test", ImageName = "prelims_test_series_gray.png",SelectedImage="prelims_test_series_blue.png",UnselectedImage="prelims_test_series_gray.png",IsVisible=false},

                new SidebarItems { Route = "//Store", Title = "Store", ImageName = "shop_gray.png",SelectedImage="shop_blue.png",UnselectedImage="shop_gray.png" ,IsVisible=false},

                new SidebarItems { Route = "//Chat", Title = "Chat", ImageName = "chat_gray.png", SelectedImage="chat_blue.png", UnselectedImage="chat_gray.png" },
                new SidebarItems { Route = "//Notifications", Title = "Notifications", ImageName = "notification_gray.png", SelectedImage="notification_blue.png", UnselectedImage="notification_gray.png" },
                new SidebarItems { Route = "//NoticeBoard", Title = "Notice Board", ImageName = "notice_board_gray.png", SelectedImage="notice_board_blue.png", UnselectedImage="notice_board_gray.png" },

                new SidebarItems { Route="//RegisteredDevices", Title="Device Registration", ImageName="device_registration_gray.png", SelectedImage="device_registration_blue.png", UnselectedImage="device_registration_gray.png"},
                new SidebarItems { Route = "//CustomerSupport", Title = "Customer Support", ImageName = "customer_support.png", SelectedImage="customer_support.png", UnselectedImage="customer_support.png" },
                new SidebarItems { Route = "//Mentoring", Title = "Mentoring", ImageName = "mentoring_gray.png", SelectedImage="mentoring_blue.png", UnselectedImage="mentoring_gray.png" },

                new SidebarItems { Route = "//Faq", Title = "FAQ", ImageName = "faq.png", SelectedImage="faq.png", UnselectedImage="faq.png" },

                new SidebarItems { Route = "//MyAccount", Title = "My Account", ImageName = "my_account_gray.png", SelectedImage="my_account_blue.png", UnselectedImage="my_account_gray.png" },

                new SidebarItems { Route = "//UploadLogs", Title = "Upload Logs", ImageName = "download_white_outline.png", SelectedImage="upload_black_outline.png", UnselectedImage="upload_black_outline.png" },

                new SidebarItems { Route = "//Settings", Title = "Settings", ImageName = "settings_gray.png", SelectedImage="settings_blue.png", UnselectedImage="settings_gray.png" },
            };

        /// <summary>
        /// Kept out of RoutesList, so changeSelectedItemColors never selects it and the Toggle
        /// methods never touch it.
        /// </summary>
        [ObservableProperty]
        SidebarItems logoutTab = new SidebarItems { Route = "//Logout", Title = "Logout", ImageName = "logout_black.png", SelectedImage = "logout_black.png", UnselectedImage = "logout_black.png" };


   
        public required LatencyChecker latencyChecker;

        public required ServerLogger serverLogger;

        public required LogFileCompressor logFileCompressor;

        public required UserLogApiService logApiService;

        public required ISmallDataStorage smallStorage;

        /// <summary>
        /// One-slot gate used only by changeSelectedItemColors: a log send that finds it taken is
        /// skipped, not queued.
        /// </summary>
        readonly SemaphoreSlim logSendGate = new SemaphoreSlim(1, 1);

        public NavigationViewModel(LatencyChecker latencyChecker,ServerLogger serverLogger, 
             LogFileCompressor logFileCompressor,UserLogApiService logApiService,ISmallDataStorage smallDataStorage) 
        {
            this.latencyChecker = latencyChecker;
            this.serverLogger = serverLogger;
            this.logFileCompressor = logFileCompressor;
            this.logApiService = logApiService;
            this.smallStorage = smallDataStorage;
        }

        /// <summary>
        /// Uploads compressed logs when they are due, and does nothing when user info is null. A
        /// send is due when no last-sent time is stored, when personal_info or its interval is
        /// missing, or when more hours than server_log_file_send_interval have passed. For example,
        /// with an interval of 4 and a last send 5 hours ago, 5h &gt; 4h and the upload runs.
        /// </summary>
        public async Task SendLogToServer(IUserInfoContainer infoContainer)
        {
            var userInfo = infoContainer.getUserInfo();
            
            if (userInfo != null)
            {
                var lastLogSentTime = await smallStorage.getLastLogSent();
                bool sendLog = false;

                if (lastLogSentTime != null && userInfo.personal_info!=null && userInfo.personal_info.server_log_file_send_interval.HasValue)
                {
                    // Both sides are local time, because the stored value is written with
                    // DateTime.Now below.
                    TimeSpan? timeSpan = DateTime.Now - lastLogSentTime;
                    TimeSpan configTimeSpan = TimeSpan.FromHours(userInfo.personal_info.server_log_file_send_interval ?? 4);

                    if (timeSpan > configTimeSpan)
                    {
                        sendLog = true;
                    }
                }
                else
                {
                    sendLog = true; //No last log time so send it
                }

                
                    try
                    {
                        // The archive is named from the user's mobile number, or "Default" when
                        // that is absent, and Silent mode is passed through to the compressor.
                        if (logFileCompressor != null && sendLog)
                        {
                            var logFilePath = await logFileCompressor.CompressAndSaveLatestLogsAndReturnPath(userInfo?.personal_info?.mobile ?? "Default", LogFileCompressor.CompressLogMode.Silent);
                            // A fresh presigned URL is fetched for each send, and the archive is
                            // uploaded to it.
                            var getPresignedUrl = await logApiService.GetFileUploadPresignedUrl();
                            if (getPresignedUrl != null && getPresignedUrl.Data != null && getPresignedUrl.Status == Status.Success)
                            {
                                var uploadResource = await logApiService.UploadLogFiles(logFilePath, getPresignedUrl.Data.Url);

                                if (uploadResource.Status == Status.Success)
                                {
                                    // The time is stored only after a successful upload, so a
                                    // failed send is tried again on the next navigation instead of
                                    // waiting a full interval.
                                    await smallStorage.storeLastLogSent(DateTime.Now);
                                    File.Delete(logFilePath);
                                }
                                else
                                {
                                    // The local archive is removed on this failure path as well,
                                    // and the server's message is logged.
                                    File.Delete(logFilePath);
                                    await serverLogger.LogNormalMessage("sending log file to server failed:" + uploadResource.Message);
                                }
                            }
                            else
                            {
                                // Without a usable presigned URL nothing is uploaded, and the
                                // last-sent time stays unchanged.
                                await serverLogger.LogError("Error whille sending logs", getPresignedUrl?.Message ?? "", null);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from compression, the API calls or file deletion is
                        // logged, not rethrown, so the background caller does not receive it.
                        await serverLogger.LogError("Error whille sending logs", ex?.Message ?? "", ex?.StackTrace);
                    }
                
            }
        }



        /// <summary>
        /// Returns the preferred video mirror URL, or null when user info, personal_info or
        /// burl_config is missing. A mirror result already held by the container is returned as is.
        /// Otherwise every mirror is latency-tested and the checker's pick is returned.
        /// </summary>
        public async Task<string?> GetBestVideoUrlAsync(IUserInfoContainer infoContainer)
        {

            
            if (infoContainer.getUserInfo() == null)
            {
                return null;
            }

            var userInfo = infoContainer.getUserInfo();



            // Each alternate_burl_list host becomes a test URL: the https scheme is put in front
            // and test_path is appended after it.
            if (userInfo != null && userInfo?.personal_info != null && userInfo?.personal_info.burl_config!=null)
            {

                // Build full URLs
                var mirrors = userInfo.personal_info.burl_config.alternate_burl_list
                .Select(url => "https://" + url + userInfo.personal_info.burl_config.test_path)
                .ToList();
                // Pass logging callback + mirrors

                if (infoContainer.getUserInfo() != null && infoContainer.getMirrorTestInfo() != null)
                {
                    // While the container holds a mirror result, the latency test is not run
                    // again.
                    return infoContainer.getMirrorTestInfo()?.BestUrl;
                }

               // The callback receives (logTextError, jsonText, message) and reorders them into
               // LogError(message, logTextError, jsonText). The log_to_server and
               // min_latency_in_ms values go straight to the checker.
               await latencyChecker.LogBestVideoUrlAsync(mirrors, userInfo.personal_info.burl_config.log_to_server,
               userInfo.personal_info.burl_config.min_latency_in_ms, async (string logTextError, string jsonText, string message) =>
               {

                   await serverLogger.LogError(message, logTextError, jsonText);

               });
               
                // Read only after the awaited test has finished.
                return latencyChecker.GetBestUrl();
            }
            else
            {
                return null;
            }
            

        }


        /// <summary>
        /// Keeps the Course entry highlighted on course-detail pages reached from either the Home
        /// or the Course stack. Parent //Course with child //Home/CourseDetails or
        /// //Course/CourseDetails gives true, and any other pair gives false. The comparisons are
        /// exact and case-sensitive.
        /// </summary>
        public bool isNestedSpecialCase(string parentRoute,string childRoute)
        {
            if (parentRoute.Equals("//Course") && childRoute.Equals("//Home/CourseDetails"))
            {
                return true;
            }
            else if(parentRoute.Equals("//Course") && childRoute.Equals("//Course/CourseDetails"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows Mains Test only when personal_info.mains_test is true, and a null container, user
        /// or flag hides it. The lookup takes the first Title containing the text, and the index
        /// &lt; Count - 1 condition leaves the last list entry untouched.
        /// </summary>
        private void ToggleMainTest(IUserInfoContainer infoContainer)
        {
            int index = -1;
            var userInfo = infoContainer?.getUserInfo();
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (RoutesList[i].Title.Contains("Mains Test"))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1 && index < RoutesList.Count - 1 && (userInfo?.personal_info?.mains_test ?? false))
            {
                RoutesList[index].IsVisible = true;
            }
            if (index != -1 && index < RoutesList.Count - 1 && !(userInfo?.personal_info?.mains_test ?? false))
            {
                RoutesList[index].IsVisible = false;
            }
        }

        /// <summary>
        /// Shows Prelims Test only when mcq_test_integration_type equals the client-wrapper
        /// integration constant, so any other value or missing data hides it.
        /// </summary>
        private void TogglePrelimsTest(IUserInfoContainer infoContainer)
        {
            int index = -1;
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (RoutesList[i].Title.Contains("Prelims Test"))
                {
                    index = i;
                    break;
                }
            }
            var userInfo = infoContainer?.getUserInfo();
            bool initTestSeries = userInfo?.personal_info?.mcq_test_integration_type==AppConstants.INEGRATION_TYPE_CLIENT_WRAPPER ;
            if (index != -1 && index < RoutesList.Count - 1 && initTestSeries)
            {
                RoutesList[index].IsVisible = true;
            }
            if (index != -1 && index < RoutesList.Count - 1 && !initTestSeries)
            {
                RoutesList[index].IsVisible = false;
            }
        }

        /// <summary>
        /// Same pattern as ToggleMainTest, keyed on personal_info.chat.
        /// </summary>
        private void ToggleChat(IUserInfoContainer infoContainer)
        {
            int index = -1;
            var userInfo = infoContainer?.getUserInfo();
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (RoutesList[i].Title.Contains("Chat"))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1 && index < RoutesList.Count - 1 && (userInfo?.personal_info?.chat ?? false))
            {
                RoutesList[index].IsVisible = true;
            }
            if (index != -1 && index < RoutesList.Count - 1 && !(userInfo?.personal_info?.chat ?? false))
            {
                RoutesList[index].IsVisible = false;
            }
        }

        /// <summary>
        /// Same pattern as ToggleMainTest, keyed on personal_info.mentoring.
        /// </summary>
        private void ToggleMentoring(IUserInfoContainer infoContainer)
        {
            int index = -1;
            var userInfo = infoContainer?.getUserInfo();
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (RoutesList[i].Title.Contains("Mentoring"))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1 && index < RoutesList.Count - 1 && (userInfo?.personal_info?.mentoring ?? false))
            {
                RoutesList[index].IsVisible = true;
            }
            if (index != -1 && index < RoutesList.Count - 1 && !(userInfo?.personal_info?.mentoring ?? false))
            {
                RoutesList[index].IsVisible = false;
            }
        }

        /// <summary>
        /// Same pattern as ToggleMainTest, keyed on personal_info.live_class.
        /// </summary>
        private void ToggleLiveClasses(IUserInfoContainer infoContainer)
        {
            int index = -1;
            var userInfo = infoContainer?.getUserInfo();
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (RoutesList[i].Title.Contains("Live Classes"))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1 && index < RoutesList.Count - 1 && (userInfo?.personal_info?.live_class ?? false))
            {
                RoutesList[index].IsVisible = true;
            }
            if (index != -1 && index < RoutesList.Count - 1 && !(userInfo?.personal_info?.live_class ?? false))
            {
                RoutesList[index].IsVisible = false;
            }

           
        }

        /// <summary>
        /// Unlike the other toggles, this one does nothing when user info is null and leaves the
        /// Store entry as it was. It first renames the entry to all_courses_tab_name when that name
        /// is longer than one character and differs from the current Title. It then sets visibility
        /// from all_courses.
        /// </summary>
        private void ToggleStore(IUserInfoContainer infoContainer)
        {
            int index = -1;

            var userInfo=infoContainer?.getUserInfo();
            if (userInfo!=null)
            {
				for (int k = 0; k < RoutesList.Count; k++)
				{
					if (RoutesList[k].Route.Contains("//Store"))
					{
						if (userInfo.personal_info!=null && userInfo.personal_info.all_courses_tab_name != null && (userInfo.personal_info.all_courses_tab_name.Length > 1) &&
                            !(userInfo.personal_info.all_courses_tab_name.Equals(RoutesList[k].Title)))
						{
							RoutesList[k].Title = userInfo.personal_info.all_courses_tab_name;
						}
					}
				}


				// Located by Route, because the loop above may have replaced the Title.
				for (int i = 0; i < RoutesList.Count; i++)
				{
					if (RoutesList[i].Route.Contains("Store"))
					{
						index = i;
						break;
					}
				}

				if (index != -1 && index < RoutesList.Count - 1 && (userInfo?.personal_info?.all_courses ?? false))
				{
					RoutesList[index].IsVisible = true;
				}
				if (index != -1 && index < RoutesList.Count - 1 && !(userInfo?.personal_info?.all_courses ?? false))
				{
					RoutesList[index].IsVisible = false;
				}
			}

           
        }

        /// <summary>
        /// Called on each navigation with the new route. The visibility toggles run first and
        /// synchronously. The two Task.Run jobs are started but not awaited, so navigation does not
        /// wait on network work.
        /// </summary>
        public void changeSelectedItemColors(string route, IUserInfoContainer infoContainer)
        {
          
            ToggleMainTest(infoContainer);
            TogglePrelimsTest(infoContainer);
            ToggleLiveClasses(infoContainer);
            ToggleStore(infoContainer);
            ToggleChat(infoContainer);
            ToggleMentoring(infoContainer);
            // GetBestVideoUrlAsync returns early once the container holds a mirror result, so
            // repeated navigations do not repeat the latency test.
            Task.Run(async () =>
            {
                await GetBestVideoUrlAsync(infoContainer);
            }).FireAndForgetSafeAsync();

            Task.Run(async () =>
            {
                // A send still running from an earlier navigation makes this one skip, so two
                // never pass the interval check together.
                if (!await logSendGate.WaitAsync(0))
                    return;
                try
                {
                    await SendLogToServer(infoContainer);
                }
                finally
                {
                    logSendGate.Release();
                }

            }).FireAndForgetSafeAsync();

            // Entries that match the route directly or through isNestedSpecialCase are selected,
            // and all others are cleared. For example, //Course/CourseDetails selects Course. A
            // route that matches nothing, such as //Logout, clears every entry.
            for (int i = 0; i < RoutesList.Count; i++)
            {
                if (route.Equals(RoutesList[i].Route)|| isNestedSpecialCase(RoutesList[i].Route,route))
                {
                    RoutesList[i].IsSelected = true;
                   
                }
                else
                {
                    RoutesList[i].IsSelected = false;
                }
            }

           
            return;
            
           
        }

        
    }
}
