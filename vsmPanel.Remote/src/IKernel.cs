/*
 * Declares what a kernel offers the remote layer: operation permission checks with a matching
 * event, panel identifiers, and callbacks for connection, changeover and configuration changes.
 * Incoming frames, panel pictures, connection messages, tunnelled S101 bytes and encoding flags
 * are dispatched with the S101 identifier they came from. Resources are dispatched by resource id,
 * and several methods cover firmware steps.
 */
using System;
using System.Collections.Generic;
using vsmPanel.Base;
using vsmPanel.Dom;
using vsmPanel.Transport;

namespace vsmPanel.Remote
{
    public interface IKernel
    {
        event EventHandler<OperationPermittedEventArg> OperationPermitted;

        bool CheckOperationPermission(PermissonType permission);
        IEnumerable<PanelIdentifier> GetPanelIdentifiers();
        void HandleConnected(bool changeover);
        void HandleDisconnected(bool changeover);
        void HandleConfigurationLoaded();
        void HandleConfigurationUnloaded();
        void HandleDeviceInfoEnquired(int s101Identifier);
        void DispatchExpress(int s101Identifier, ExpressNode frame);
        void DispatchPanelPicture(int s101Identifier, PanelPicture picture);
        void DispatchConnectionMessage(int s101Identifier, string message);
        void DispatchS101Tunnel(int s101Identifier, byte[] message, int length);
        void DispatchEncodingInfo(int s101Identifier, int encodingFlags);
        void DispatchResource(int resourceId, byte[] rawData);
        void NotifyFirmwareBecomingAvailable();
        void HandleFirmwareErase();
        void HandleFirmwareUpdating();
        void KillDstProcessing();
    }
}
