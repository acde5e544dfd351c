/*
 * Tracks the steps of a FIDO2 ceremony; every call takes an activity Guid, which ties begin,
 * gesture, applet selection and end to one ceremony.
 */
using System;

namespace TransferService.Core.Interfaces
{
    public interface IFIDO2CeremonyTracker
    {
        void BeginFIDO2Ceremony(Guid activityId);
        void NoteFIDO2UserGesture(Guid activityId);
        void NoteFIDO2AppletSelected(Guid activityId);
        void EndFIDO2Ceremony(Guid activityId);
    }
}
