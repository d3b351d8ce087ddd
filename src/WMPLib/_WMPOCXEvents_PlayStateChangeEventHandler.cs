/*
 * Declares a delegate, matched to a COM type by GUID, that receives one integer state value.
 */
namespace WMPLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("6bf52a50-394a-11d3-b153-00c04f79faa6", "WMPLib._WMPOCXEvents_PlayStateChangeEventHandler")]
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler([In] int NewState);
}
