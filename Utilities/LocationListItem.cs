/*
 * Holds one location entry with a password, id, notes and remarks, and shows it in lists by its
 * Location text. Equals, ==, != and GetHashCode all use only Location. Two items with the same
 * location but different passwords therefore compare equal and hash alike.
 */
using System;
using System.Windows.Forms;

namespace Utilities
{
    public class LocationListItem
    {
        public String Location = "";
        public String Password = "";
        public String Id = "";
        public String Note1 = "";
        public String Note2 = "";
        public String Remarks = "";


        public LocationListItem()
        {
        }


        public override String ToString()
        {
            return Location;
        }


        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise only the Location strings
        /// are compared.
        /// </summary>
        public static Boolean operator == (LocationListItem lh, LocationListItem rh)
        {
            if (ReferenceEquals(lh, null) || ReferenceEquals(rh, null))
            {
                return ReferenceEquals(lh, rh);
            }

            return lh.Location == rh.Location;
        }


        public static Boolean operator !=(LocationListItem lh, LocationListItem rh)
        {
            return !(lh == rh);
        }


        public override int GetHashCode()
        {
            return Location.GetHashCode();
        }


        /// <summary>
        /// A null argument, or one that is not a LocationListItem, ends in the catch and returns
        /// false, which agrees with == for null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            bool same = true;

            try
            {
                if (obj == null)
                {
                    throw(new Exception());
                }

                LocationListItem rh = (LocationListItem)obj;

                same = this.Location == rh.Location;
            }
            catch (Exception)
            {
                same = false;
            }

            return same;
        }
    }
}
