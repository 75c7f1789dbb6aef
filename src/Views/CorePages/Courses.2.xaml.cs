using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

using Serilog;

using Syncfusion.Maui.Toolkit.Carousel;

using LantaVia.ApiService.NetworkModels;
using LantaVia.Configurations.AppModels;
using LantaVia.Configurations.UserConfiguration;
using LantaVia.Controllers;
using LantaVia.Controllers.WebCommunicationController;
using LantaVia.Controls.PromoAdCards;
using LantaVia.FeatureProviders;
using LantaVia.MobileApp;
using LantaVia.UploadVideo.UploadProgress;
using LantaVia.Views.Cells;
using LantaVia.Views.Cells.CellUtils.New.Promo.DTO;
using LantaVia.Views.Cells.CellUtils.New.Promo.Helper;
using LantaVia.Views.CorePages.PageUtils;
using LantaVia.Views.CorePages.PageUtils.Courses_Utils;

using UraniumUI.Tabs;

using LockedLiveClassJoinTemplate = LantaVia.Views.Templates.LockedCourseTemplate;
using System.Security.Cryptography;
using Microsoft.Maui.Animations;
using LantaVia.Views.Templates;
using LantaVia.Views.Cells.CellUtils.PopupHandlers;
using LantaVia.Views.ApiResponses;


namespace LantaVia.Views.CorePages;

public partial class Courses : ContentPage
{
	
}
