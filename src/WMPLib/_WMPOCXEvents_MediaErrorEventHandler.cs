/*
 * Declares a delegate, matched to a COM type by GUID, taking one IDispatch-marshalled object.
 */
namespace WMPLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("6bf52a50-394a-11d3-b153-00c04f79faa6", "WMPLib._WMPOCXEvents_MediaErrorEventHandler")]
    public delegate void _WMPOCXEvents_MediaErrorEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object pMediaObject);
}
