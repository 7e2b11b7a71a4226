/*
 * Wraps Mono.Nat UPnP discovery in one persistent Unity component: DiscoverDevices restarts the
 * NatUtility search, and DeviceFound stores a discovered router in deviceFound. GetExternalIP,
 * CreatePortMapping and ValidateMapping then talk to that device, and each returns a fixed text or
 * null instead of throwing when it is missing or the router fails. ShutDown detaches the handler
 * and stops searching.
 */
using Mono.Nat;
using System.Threading.Tasks;
using UnityEngine;

public class UPNPSupport : MonoBehaviour
{
    public static UPNPSupport Instance;
    public INatDevice deviceFound; private string proposedGateway = "";

    private void Awake()
    {
        // A second copy destroys its own object, so the first instance stays the one reachable
        // through Instance.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        //else start up
        Instance = this;
        DontDestroyOnLoad(this);
    }

    public bool isDiscovering => NatUtility.IsSearching;

    public async Task<string> GetExternalIP()
    {
        if (deviceFound == null)
        {
            return "No Device Found Yet.";
        }
        try
        {
            var extIP = await deviceFound.GetExternalIPAsync();

            return extIP.ToString();
        }
        catch (System.Exception e)
        {
            Debug.Log("Task Error: " + e.Message);
        }
        // Reached only after the router call threw and the error was logged.
        return "";
    }

    public void DiscoverDevices(string gateway)
    {
        proposedGateway = gateway;
        // Stopping first, and removing the handler before adding it, means repeated calls restart
        // the search with exactly one DeviceFound subscription.
        NatUtility.StopDiscovery();
        NatUtility.DeviceFound -= DeviceFound;
        NatUtility.DeviceFound += DeviceFound;
        NatUtility.StartDiscovery();
    }

    public void ShutDown()
    {
        NatUtility.DeviceFound -= DeviceFound;
        NatUtility.StopDiscovery();
    }

    private void DeviceFound(object sender, DeviceEventArgs args)
    {
        // The device is kept only when the latest DiscoverDevices call passed an empty gateway;
        // any other value leaves deviceFound as it was.
        if (proposedGateway == "")
        {
            deviceFound = args.Device;
        }
    }

    private async Task DeleteMapping(INatDevice device, Mapping mapping)
    {
        try
        {
            await device.DeletePortMapAsync(mapping);
            Debug.Log(string.Format("Deleting Mapping: protocol={0}, public={1}, private={2}",
                mapping.Protocol, mapping.PublicPort, mapping.PrivatePort));
        }
        catch
        {
            Debug.Log("Couldn't delete specific mapping");
        }
    }

    public async Task<Mapping> CreatePortMapping(int internalPort, int externalPort, string description)
    {
        // UDP mapping with 7200 as its lifetime argument; if deviceFound is null or the router
        // refuses, the exception is logged and null is returned.
        Mapping mapping = new(Protocol.Udp, internalPort, externalPort, 7200, description);
        try
        {
            await deviceFound.CreatePortMapAsync(mapping);

            return mapping;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
        return null;
    }

    public async Task<Mapping> ValidateMapping(int port)
    {
        try
        {
            // Any exception, including one from a null deviceFound, becomes a null result.
            return await deviceFound.GetSpecificMappingAsync(Protocol.Udp, port);
        }
        catch
        {
            return null;
        }
    }

    private void OnApplicationQuit()
    {
    }
}
