/*
 * Decides whether a client address is allowed from accept and deny ranges and single addresses.
 * init must run first: it parses the text addresses into bytes, and it turns single addresses into
 * a sorted list of hex strings for binary search. If any accept entry exists, only accepted
 * addresses pass and the deny entries are ignored; otherwise anything not denied passes.
 */
using System;
using System.Net;
using System.Collections.Generic;
using TalriVia;

namespace TalriVia
{
public class FB_IP_RANGE {

    // IP address ranges, example:
    //
    // 203.0.113.1 - 203.0.113.254
    // ::1 - ::ffff
    //
    public string start_address = String.Empty;
    public string stop_address = String.Empty;

    byte[] start_address_bytes;
    byte[] stop_address_bytes;

    public void init () {
        if (start_address != null && start_address != String.Empty) {
            start_address_bytes = IPAddress.Parse (start_address).GetAddressBytes ();
        }

        if (stop_address != null && stop_address != String.Empty) {
            stop_address_bytes = IPAddress.Parse (stop_address).GetAddressBytes ();
        }
    }

    public static void init (FB_IP_RANGE ip_range) {
        if (ip_range != null) {
            ip_range.init ();
        }
    }

    /// <summary>
    /// Equal-length arrays compare byte by byte like big-endian numbers; different lengths return
    /// the length difference, so a 4-byte IPv4 address compared with a 16-byte IPv6 bound gives -12
    /// and is never in range.
    /// </summary>
    public static int compare (byte[] src, byte[] dst) {
        if (src.Length == dst.Length) {
            for (int i = 0; i < src.Length; i++) {
                int dif = src[i] - dst[i];
                if (dif != 0) {
                    return dif;
                }
            }
        } else {
            return src.Length - dst.Length;
        }

        return 0;
    }

    public bool in_range (byte[] ip_address) {
        return
            compare (ip_address, start_address_bytes) >= 0 &&
            compare (ip_address, stop_address_bytes) <= 0;
    }
}

public class FB_IP_FILTER {

    public FB_IP_RANGE[] accept_ranges;
    public FB_IP_RANGE[] deny_ranges;

    public string[] accept_addresses;
    public string[] deny_addresses;

    public void init () {
        if (accept_addresses != null && accept_addresses.Length > 0) {
            accept_addresses_list = new List<string> ();
            foreach (string s in accept_addresses) {
                accept_addresses_list.Add(BitConverter.ToString(IPAddress.Parse(s).GetAddressBytes()));
            }
            // Sorting with the default string comparer is required because BinarySearch uses the
            // same comparer.
            accept_addresses_list.Sort();
        }
        if (deny_addresses != null && deny_addresses.Length > 0) {
            deny_addresses_list = new List<string> ();
            foreach (string s in deny_addresses) {
                deny_addresses_list.Add(BitConverter.ToString(IPAddress.Parse(s).GetAddressBytes()));
            }
            deny_addresses_list.Sort();
        }

        if (accept_ranges != null) {
            foreach (FB_IP_RANGE ip_range in accept_ranges) {
                ip_range.init ();
            }
        }

        if (deny_ranges != null) {
            foreach (FB_IP_RANGE ip_range in deny_ranges) {
                ip_range.init ();
            }
        }
    }

    public static void init (FB_IP_FILTER ip_filter) {
        if (ip_filter != null) {
            ip_filter.init ();
        }
    }

    List<string> accept_addresses_list;
    List<string> deny_addresses_list;

    public bool is_ip_address_allowed (byte[] ip_address) {

        // An accept_ranges array that is empty, with no accept addresses, does not switch to
        // accept mode, so the deny checks apply.
        if ((accept_ranges != null && accept_ranges.Length > 0) || accept_addresses_list != null) {
            if (accept_ranges != null) {
                foreach (FB_IP_RANGE accept_range in accept_ranges) {
                    if (accept_range.in_range (ip_address)) {
                        return true;
                    }
                }
            }

            if (accept_addresses_list != null && accept_addresses_list.BinarySearch(BitConverter.ToString(ip_address)) >= 0) {
                return true;
            }

            return false;
        }

        if (deny_ranges != null) {
            foreach (FB_IP_RANGE deny_range in deny_ranges) {
                if (deny_range.in_range (ip_address)) {
                    return false;
                }
            }
        }

        if (deny_addresses_list != null && deny_addresses_list.BinarySearch(BitConverter.ToString(ip_address)) >= 0) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null filter allows every address.
    /// </summary>
    public static bool is_ip_address_allowed (FB_IP_FILTER ip_filter, byte[] ip_address) {
        return
            ip_filter == null ||
            ip_filter.is_ip_address_allowed (ip_address);
    }
}

}
