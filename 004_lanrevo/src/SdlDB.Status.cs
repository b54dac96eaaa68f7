/*
 * Each constant is the matching ReservationStatusConsts member cast to int, so it keeps that
 * member's value and an int status can be switched on without casting every label.
 */
using System;

namespace LANREVO
{
    public partial class SdlDB
    {
        // reservation status codes as constants (case labels), mirroring ReservationStatusConsts
        public const int RSvStatusProvisional = (int)ReservationStatusConsts.Provisional;
        public const int RSvStatusConfirmed = (int)ReservationStatusConsts.Confirmed;
        public const int RSvStatusInHouse = (int)ReservationStatusConsts.InHouse;
        public const int RSvStatusCheckedOut = (int)ReservationStatusConsts.CheckedOut;
        public const int RSvStatusActiveOut = (int)ReservationStatusConsts.ActiveOut;
        public const int RSvStatusBlockedRoom = (int)ReservationStatusConsts.Blocked;
    }
}
