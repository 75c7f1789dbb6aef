/*
 * Holds a client's API URL, logo file and display name as change-notifying properties generated by
 * the toolkit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Config {
    public partial class ClientConfigs : ObservableObject {
        [ObservableProperty]
        public string apiUrl;
        [ObservableProperty]
        public string clientLogo;
        [ObservableProperty]
        public string clientName;
    }
}
