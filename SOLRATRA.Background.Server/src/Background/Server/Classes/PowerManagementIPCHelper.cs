/*
 * Declares a COM callback interface that reports package execution-state changes, plus the state
 * enum.
 */
using System.Runtime.InteropServices;

namespace SOLRATRA.Background.Server.Classes
{
    [ComImport, Guid("1BB12A62-2AD8-432B-8CCF-0C2C52AFCD5B"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IPackageExecutionStateChangeNotification
    {
        /// <summary>
        /// PreserveSig passes the HRESULT back as the int instead of converting it to an exception.
        /// </summary>
        [PreserveSig()]
        int OnStateChanged([In, MarshalAs(UnmanagedType.LPWStr)] string pszPackageFullName,
                                    [In] PACKAGE_EXECUTION_STATE pesNewState);
    }


    enum PACKAGE_EXECUTION_STATE
    {
        PES_UNKNOWN,
        PES_RUNNING,
        PES_SUSPENDING,
        PES_SUSPENDED,
        PES_TERMINATED
    }

}
