/*
 * Handles taps and clicks on the course details page. It deletes a downloaded study material file,
 * reloads the course folder listing and opens a video access request popup. It also launches a
 * live class, opens the mains test copy submission popup and navigates to the MCQ test page. The
 * handlers share the page's view model, storage, logger and popup fields, and most of them catch
 * their own exceptions and log or display them.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.ViewModels;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using LantaVia.Popups;
using Microsoft.Maui.Networking;
using LantaVia.Utils;
using LantaVia.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;


namespace LantaVia.Views.CorePages.CourseDetails;

public partial class CourseDetails : ContentPage
{
    public async void DeleteStudyMaterial(object sender, EventArgs e)
    {
        // The connectivity check runs before the confirmation dialog, so an offline user gets only
        // the warning and is never asked to confirm.
        bool isInternet = await Microsoft.Maui.Networking.Connectivity.Current.IsInternetReachableQuickCascadingAsync(true);
        if (!isInternet)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.DisplayAlert("Warning", "Check your Internet connection", "OK");
            });
            return;
        }

        var response = await Shell.Current.DisplayAlert("Clear Study Material", "Are you sure you want to clear this Study Material Data?", "Yes", "no");
        // Deletion goes ahead only when the tap carried a DownloadableFile and the user answered
        // Yes; in any other case the handler returns without doing anything.
        if (((TappedEventArgs)e).Parameter is DownloadableFile file && response)
        {
            try
            {
                await viewModel.DeleteDownloadedStudyMaterial(file.Id);
                var phoneNumber = await storage.getPhoneNumber();
                // First() throws if CourseDetailsList is empty, and the catch below logs that as a
                // warning.
                var courseId = viewModel.CourseDetailsList.First().Course_id;
                // The total course size is recomputed on a thread-pool thread after the delete
                // completes, using "default" when no phone number is stored.
                await Task.Run(() =>
                {
                    viewModel.ComputeTotalCourseSize(courseId, phoneNumber ?? "default");
                    return true;
                });
            }catch(Exception ex)
            {
                logger.LogWarning(ex, ": while deleting study material file");
            }
        }


    }


    private async void OnRefreshClicked(object sender, TappedEventArgs e)
    {
        // Any exception that escapes GetCourseFolderDetails is not caught in this handler.
        await GetCourseFolderDetails();
    }


    private async void OnRequestVideoAccessClicked(object sender, EventArgs e)
    {
        if (((TappedEventArgs)e).Parameter is not CourseFolderItem item) return;
        try
        {
            // The popup opens only when GetCourseExpiry returns true; a false result or any
            // exception leaves the page unchanged.
            bool response = await viewModel.GetCourseExpiry(item.Id);
            if (response)
            {
                requestVideoAccessPopup = new RequestVideoAccessPopup(viewModel, item.Id, logger);
                this.ShowPopup(requestVideoAccessPopup);
            }
        }
        catch(Exception)
        {
            return;
        }
    }


    private async void LiveClassJoinHorizontalCourseItemTemplate_AttendClicked(object sender, EventArgs e)
    {
        if (sender is not View view ||  view.BindingContext is not CourseFolderItem item)
            return;

        try {
            bool doesMotherboardWork = await storage.doesMoterboardIdWork();
            // The device identifier comes from the motherboard serial number when storage reports
            // that it works, and from the processor ID otherwise.
            string allowedDeviceId = doesMotherboardWork ? uniqueIdHelper.GetMotherboardSerialNumber() : uniqueIdHelper.GetProcessorId();
            var token = await storage.GetToken();

            // The launch needs both a stored token and user info that has personal_info; if either
            // is missing, the tap does nothing.
            if (token != null)
            {
                UserInfo userInfo = infoContiner.getUserInfo();

                if(userInfo != null && userInfo.personal_info != null)
                {
                    LiveClassLauncher launcher = new LiveClassLauncher(serverLogger, logger, storage, uniqueIdHelper);
                    // Any missing id, mobile or name is passed to the launcher as an empty string.
                    await launcher.LaunchLiveClass(item.Data.Id, token, "YOUR_LIVE_CLASS_APP_ID", userInfo?.personal_info?.id ?? "", userInfo?.personal_info?.mobile ?? "", userInfo?.personal_info?.name ?? "");


                }
                
            }
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, ":issue while opening live class");
        }
    }

    private void TabbedMainsTestPractice_OnSubmitCopyClicked(object sender, EventArgs e)
    {
        // Each tap creates a new popup instance and stores it in the field, replacing the previous
        // one.
        submitMainsTestPopup = new SubmitMainsTestPracticeCopyPopup(viewModel);
        this.ShowPopup(submitMainsTestPopup);
    }

    private async void McqTestItemTemplate_ViewDetailsClicked(object sender, CourseFolderItem e)
    {

        // The sender's binding context is only type-checked here, while the route values are read
        // from the event argument e.
        if (sender is not View view || view.BindingContext is not CourseFolderItem)
            return;

        try
        {
            var routeParams = new Dictionary<string, object>
            {
                {"course_item_id",e.Id },
                {"course_name", e.Data.Title },
                {"slug", e.Data.Slug ?? "" },

            };

            await Shell.Current.GoToAsync("McqTestPage", routeParams);


        }
        catch (Exception ex)
        {
            // A navigation failure is shown to the user as an alert containing the exception
            // message.
            await Shell.Current.DisplayAlert("warning", ex.Message, "OK");
        }



    }
}
