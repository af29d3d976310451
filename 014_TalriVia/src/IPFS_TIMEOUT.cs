/*
 * Measures elapsed time against Environment.TickCount masked to 31 bits, so comparisons keep
 * working after the counter wraps. A value holds a start tick and a limit in milliseconds: reset
 * restarts both, while timeout and get_elapsed_ticks compare the current tick with the start.
 */
using System;

namespace TalriVia
{
/// <summary>
/// As a struct it is copied on assignment, so reset on a copy does not restart the original. A
/// default instance has start 0 and limit 0, so its timeout() is always true.
/// </summary>
public struct IPFS_TIMEOUT
  {
  int timeout_start_ticks; // set with ctor or reset
  public int timeout_ms;   // can be reset to different value
  public IPFS_TIMEOUT(int timeout_ms)
    {
    timeout_start_ticks = IPFS_TIMEOUT.get_current_tick_count();
    this.timeout_ms = timeout_ms;
    }
  public void reset(int timeout_ms)
    {
    timeout_start_ticks = IPFS_TIMEOUT.get_current_tick_count();
    this.timeout_ms = timeout_ms;
    }
  public bool timeout()
    {
    return timeout(IPFS_TIMEOUT.get_current_tick_count());
    }

  /// <summary>
  /// Both ticks lie in 0..int.MaxValue, so masking the difference gives the true elapsed time after
  /// a wrap: a start of 2147483640 and a current tick of 5 give 13 ms. Results hold only for
  /// intervals shorter than about 24.8 days.
  /// </summary>
  public bool timeout(int current_tick_count)
    {
    // masking with int.MaxValue handles tick count rollover
    return ((
    (current_tick_count - timeout_start_ticks)
    & int.MaxValue)     
    >= timeout_ms);
    }

  public int get_elapsed_ticks()
    {
    return IPFS_TIMEOUT.get_current_tick_count() - timeout_start_ticks & 
      int.MaxValue;
    
    }
  
  public int get_elapsed_ticks(int current_tick_count)
    {
    return current_tick_count - timeout_start_ticks & int.MaxValue;
    }
  public static int get_current_tick_count()
    {
    return System.Environment.TickCount & int.MaxValue;
    }
  } // IPFS_TIMEOUT

}
