/*
 * Declares an empty LocationHandler class in LantaVia.Utils.
 */
using Microsoft.Maui.Devices.Sensors;

namespace LantaVia.Utils;

public class LocationHandler
{
}
