/*
 * Interop enums and sequential structs for Windows process creation, token handling and service
 * control, laid out to match their native definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain.Implementation
{
  internal enum SECURITY_IMPERSONATION_LEVEL { 
    SecurityAnonymous, 
    SecurityIdentification, 
    SecurityImpersonation, 
    SecurityDelegation }

  /// <summary>
  /// TokenPrimary starts at 1, so TokenImpersonation is 2, unlike SECURITY_IMPERSONATION_LEVEL
  /// above, which counts from 0.
  /// </summary>
  internal enum TOKEN_TYPE { 
    TokenPrimary = 1, 
    TokenImpersonation }

  [StructLayout(LayoutKind.Sequential)]
  internal struct SECURITY_ATTRIBUTES
  {
    public int Length;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
  }

  /// <summary>
  /// CharSet.Ansi marshals the three string fields as ANSI string pointers; cb holds the struct's
  /// marshaled size, as the native STARTUPINFO expects.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  internal struct STARTUPINFO
  {
    public Int32 cb;
    public string lpReserved;
    public string lpDesktop;
    public string lpTitle;
    public Int32 dwX;
    public Int32 dwY;
    public Int32 dwXSize;
    public Int32 dwYSize;
    public Int32 dwXCountChars;
    public Int32 dwYCountChars;
    public Int32 dwFillAttribute;
    public Int32 dwFlags;
    public Int16 wShowWindow;
    public Int16 cbReserved2;
    public IntPtr lpReserved2;
    public IntPtr hStdInput;
    public IntPtr hStdOutput;
    public IntPtr hStdError;
  }

  public struct PROCESS_INFORMATION
  {
    public IntPtr hProcess;
    public IntPtr hThread;
    public Int32 dwProcessID;
    public Int32 dwThreadID;
  }

  public enum SERVICE_STATUS
  {
    STOPPED = 0x00000001,
    START_PENDING = 0x00000002,
    STOP_PENDING = 0x00000003,
    RUNNING = 0x00000004,
    CONTINUE_PENDING = 0x00000005,
    PAUSE_PENDING = 0x00000006,
    PAUSED = 0x00000007,
  }

  /// <summary>
  /// Bit flags that can be combined; the combined member is 0x01 | 0x04 | 0x40 = 0x45.
  /// </summary>
  public enum SERVICE_CONTROLS_ACCEPTED
  {
    STOP = 0x00000001,
    SHUTDOWN = 0x00000004,
    POWEREVENT = 0x00000040,
    STOP_SHUTDOWN_AND_POWEREVENT = STOP | SHUTDOWN | POWEREVENT
  }

  /// <summary>
  /// Control codes rather than flags: SHUTDOWN is 5 and POWEREVENT is 13 here, while the
  /// accepted-controls flags use 4 and 0x40.
  /// </summary>
  public enum SERVICE_CONTROL
  {
    STOP = 0x00000001,
    SHUTDOWN = 0x00000005,
    POWEREVENT = 0x0000000D,
  }
}
