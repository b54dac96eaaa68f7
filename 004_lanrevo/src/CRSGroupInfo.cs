using System;

namespace LANREVO
{
    // a PMS group and the CRS group it becomes (SdlReservation.CreateGroupFromPMS)
    [Serializable]
    public struct CRSGroupInfo
    {
        /// <summary>
        /// As a struct, each assignment copies all three IDs independently.
        /// </summary>
        public int CRSGroupID;
        public int PMSGroupID;
        public int VenueID;
    }
}
