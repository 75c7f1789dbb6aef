/*
 * Exposes one observable ClientConfigs, defaulting to an empty API URL with a fixed logo and
 * client name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.Config {
    public partial class Configs : ObservableObject {
        [ObservableProperty]
        ClientConfigs appConfig = new ClientConfigs {
            ApiUrl = "",
            ClientLogo = "understand_logo.png",
            ClientName = "Civic Prep Academy"
        };
    }
}
