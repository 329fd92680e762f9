/*
 * Declares Excel's real-time-data COM interfaces for .NET. IRtdServer is implemented by the server
 * and called by Excel, and IRTDUpdateEvent is the callback Excel passes to ServerStart. The GUIDs,
 * dual interface type and DispIds must match the registered COM definitions, or binding fails.
 */
using System;
using System.Runtime.InteropServices;

namespace MelleNix
{
    [ComImport]
    [Guid("EC0E6191-DB51-11D3-8F3E-00C04F3651B8")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRtdServer
    {
        [DispId(10)]
        Int32 ServerStart([In]IRTDUpdateEvent callback);

        [DispId(11)]
        object? ConnectData([In]
            int topicId,
            [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
            ref Array? strings,
            ref bool newValues);

        [DispId(12)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
        Array RefreshData([In][Out] ref int topicCount);

        [DispId(13)]
        void DisconnectData([In]int topicId);

        [DispId(14)]
        int Heartbeat();

        [DispId(15)]
        void ServerTerminate();
    }

    [ComImport]
    [Guid("A43788C1-D91B-11D3-8F39-00C04F3651B8")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRTDUpdateEvent
    {
        void UpdateNotify();
        Int32 HeartbeatInterval { get; set; }
        void Disconnect();
    }
}
