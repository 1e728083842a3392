/*
 * The other half of NeuraviewEventMarker: its TTL value, kept in step with the TTL string.
 */
using System;

namespace Cyriza
{
    public partial class NeuraviewEventMarker
    {
        /// <summary>
        /// Setting it also sets EventMarkerTTLString to the value in binary,
        /// NumDigitsBinaryTTLString digits long, e.g. 5 gives "0000000000000101".
        /// </summary>
        public UInt16 EventMarkerTTL
        {
            get
            {
                return mEventMarkerTTL;
            }
            set
            {
                EventMarkerTTLString = Convert.ToString(value, 2).PadLeft((int)NumDigitsBinaryTTLString, '0');
                if (mEventMarkerTTL != value)
                {
                    mEventMarkerTTL = value;
                    OnPropertyChanged("EventMarkerTTL");
                }
            }
        }
    }
}
