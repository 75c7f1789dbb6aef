#region

using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using LantaVia.Storage;
using LantaVia.Utils;

#endregion

namespace LantaVia.ApiService;

/* This class is used to add the authorization bearer token of every http request the app does.
   In addition it adds the device id and the client headers to every request.
   */

[SuppressMessage("ReSharper", "InconsistentNaming")]
[SuppressMessage("ReSharper", "ConvertTypeCheckToNullCheck")]
internal class TokenHandler : DelegatingHandler
{
    private readonly ISmallDataStorage smallDataStorage;
    private readonly UniqueIdHelper uniqueIdHelper;

    public TokenHandler(HttpMessageHandler innerHandler, ISmallDataStorage smallDataStorage, UniqueIdHelper uniqueIdHelper) : base(innerHandler)
    {
        this.smallDataStorage = smallDataStorage;
        this.uniqueIdHelper = uniqueIdHelper;
    }

    /// <summary>
    /// The main motherboard serial number will be used as device id for individual http requests
    /// depending on the filling of the smallDataStorage variables (see below)
    /// </summary>
    public string getDeviceId()
    {
        return uniqueIdHelper.GetMotherboardSerialNumber();
    }

    public string getProcessorId()
    {
        return uniqueIdHelper.GetProcessorId();
    }

    public bool isValid(string id)
    {
        // Null, empty and whitespace-only ids all count as invalid, and each one demotes its
        // source for good.
        return !string.IsNullOrWhiteSpace(id);
    }

    /// <summary>
    /// This method will be triggered when a other httpclientfactory adds the delegateHandler to the chain on criteria as they
    /// request the httpclient.
    ///
    /// This method here will set the authorization token for the request.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        //Step 1: Find out which devicetype to get in the request
        var deviceId = "";
        // Both flags are read before any lookup, so a processor flag that is already off stays off
        // even if the board lookup fails.
        var doesMotherboardWork = await smallDataStorage.doesMoterboardIdWork();
        var doesProcessorWork = await smallDataStorage.doesProcessorIdWork();

        if (doesMotherboardWork)
        {
            deviceId = getDeviceId();
            if (!isValid(deviceId))
            {
                // Persisting the flag means later requests skip the board lookup and go straight
                // to the next source.
                await smallDataStorage.setDoesMoterboardIdWork(false);
                doesMotherboardWork = false;
                deviceId = "";
            }
        }

        // Runs when the board serial is flagged unusable or was just found blank, so a failed
        // board lookup falls through to the processor id within the same request.
        if (doesProcessorWork && !doesMotherboardWork)
        {
            deviceId = getProcessorId();
            if (!isValid(deviceId))
            {
                await smallDataStorage.setDoesProcessorIdWork(false);
                doesProcessorWork = false;
                deviceId = "";
            }
        }

        // Reached only when both hardware sources are flagged off, so the stored generated id is
        // the last fallback.
        if (!doesMotherboardWork && !doesProcessorWork) deviceId = await uniqueIdHelper.getUUIDInLast(smallDataStorage);

        //Add the authentication heders
        if (!request.RequestUri.ToString().Contains("otp-login/") && !request.RequestUri.ToString().Contains("otp-verify/"))
        {
            var token = await smallDataStorage.GetToken();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        //Add other required headers
        request.Headers.Add("D", deviceId);
        // Headers.Add throws if the same request object is sent through this handler twice, since
        // these names would already be present.
        request.Headers.Add("S", "WC");
        request.Headers.Add("V", "251203");
        //Header to accept json responses in version 1.0
        request.Headers.Add("Accept", "application/json;version=1.0");
        // The headers are set before the inner handler runs, so every request that reaches the
        // network carries them.
        return await base.SendAsync(request, cancellationToken);
    }
}
