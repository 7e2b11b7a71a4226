// Stand-in for a UPnP router (a device): implements Mono.Nat's INatDevice, keeps port mappings in
// memory and answers the external IP from a setting that points at this machine (GAME_EXTERNAL_IP,
// default the loopback address). Nothing here starts NatUtility discovery or sends any traffic.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mono.Nat;

public class StandInRouter : INatDevice
{
    readonly List<Mapping> mappings = new();
    readonly IPAddress external;

    public StandInRouter(string externalIp = null)
    {
        external = IPAddress.Parse(externalIp ?? Environment.GetEnvironmentVariable("GAME_EXTERNAL_IP") ?? IPAddress.Loopback.ToString());
    }

    public IPEndPoint DeviceEndpoint => new(IPAddress.Loopback, 5000);
    public DateTime LastSeen => DateTime.Now;
    public NatProtocol NatProtocol => NatProtocol.Upnp;

    public Task<Mapping> CreatePortMapAsync(Mapping mapping)
    {
        lock (mappings)
        {
            if (mappings.Any(m => m.Protocol == mapping.Protocol && m.PublicPort == mapping.PublicPort))
                throw new MappingException(ErrorCode.ConflictInMappingEntry, "ConflictInMappingEntry");
            mappings.Add(mapping);
        }
        return Task.FromResult(mapping);
    }

    public Task<Mapping> DeletePortMapAsync(Mapping mapping)
    {
        lock (mappings)
        {
            if (mappings.RemoveAll(m => m.Protocol == mapping.Protocol && m.PublicPort == mapping.PublicPort) == 0)
                throw new MappingException(ErrorCode.SpecifiedArrayIndexInvalid, "NoSuchEntryInArray");
        }
        return Task.FromResult(mapping);
    }

    public Task<Mapping[]> GetAllMappingsAsync() { lock (mappings) return Task.FromResult(mappings.ToArray()); }
    public Task<IPAddress> GetExternalIPAsync() => Task.FromResult(external);

    public Task<Mapping> GetSpecificMappingAsync(Protocol protocol, int publicPort)
    {
        lock (mappings)
        {
            var m = mappings.FirstOrDefault(x => x.Protocol == protocol && x.PublicPort == publicPort);
            if (m == null) throw new MappingException(ErrorCode.SpecifiedArrayIndexInvalid, "NoSuchEntryInArray");
            return Task.FromResult(m);
        }
    }
}
