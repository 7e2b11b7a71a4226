using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// Small shared helpers.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// The address text when the input is an IPv4 address in dotted form or an IPv6 address, otherwise
    /// null.
    /// </summary>
    public static string ParseIP(string ip)
    {
        if (string.IsNullOrWhiteSpace(ip)) return null;
        ip = ip.Trim();
        if (!IPAddress.TryParse(ip, out IPAddress address)) return null;
        // IPAddress also accepts shorthand such as "1" for 0.0.0.1, which is not what a player means.
        if (address.AddressFamily == AddressFamily.InterNetwork && ip.Split('.').Length != 4) return null;
        return address.ToString();
    }

    /// <summary>
    /// '1' is true, '-' means no change (null), anything else is false.
    /// </summary>
    public static bool? SymbolToNullableBool(char symbol)
    {
        if (symbol == '-') return null;
        return symbol == '1';
    }

    public static Vector3 SetVectorY(Vector3 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    public static bool AlmostEquals(float a, float b) => Mathf.Abs(a - b) < 0.0001f;

    /// <summary>
    /// Drops the entries whose Unity object key has been destroyed.
    /// </summary>
    public static void DestroyNullKeys<TKey, TValue>(Dictionary<TKey, TValue> dictionary) where TKey : Object
    {
        foreach (TKey key in dictionary.Keys.Where(k => k == null).ToList())
        {
            dictionary.Remove(key);
        }
    }
}
