/*
 * Loads the rate names of one channel, optionally limited to one venue, as SdhRateName objects
 * sorted by name. One SELECT is run and each row becomes a new object filled by column position.
 * Any error closes the connection and is rethrown wrapped.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Generic;
namespace LANREVO {
	public class SdhRateNames {
		public static SdhRateName[] LoadAll(int pVenueID, int pChannelID) {
			// A channel ID of zero or less returns null rather than an empty array, so callers
			// must handle null. A valid channel with no rows gives an empty array.
			if (!(pChannelID > 0)) return null;
			var retval = new List<SdhRateName>();
			SdhRateName lastInstance = new SdhRateName();
			string SQLstr;
			SqlCommand cmd;
			SqlDataReader dtr;
			SqlConnection Dcon = SdlDB.newConnection();
			try {
				SQLstr = "SELECT RateNameID,VenueID,Name,IsActive,IsPackage,IsInternet,HasChanged,Description,WebGUIDno,IsMonthRate,ConfOnlyRate,ChannelID,Row_RateNameID FROM SdRateNames WHERE ChannelID=" + pChannelID;
				// A venue ID of zero or less leaves out the venue filter, returning the channel's
				// rate names for every venue.
				if (pVenueID > 0) SQLstr += " AND VenueID=" + pVenueID;
				SQLstr += " ORDER BY Name";
				cmd = new SqlCommand(SQLstr, Dcon);
				Dcon.Open();
				dtr = cmd.ExecuteReader();
				while (dtr.Read()) {
					lastInstance = new SdhRateName();
					// The ordinals must follow the SELECT list order. For example, 8 is WebGUIDno
					// and 12 is Row_RateNameID.
					lastInstance.RateNameID = SdlDB.SQLGetId(dtr, 0);
					lastInstance.VenueID = SdlDB.SQLGetId(dtr, 1);
					lastInstance.Name = SdlDB.SQLGetString(dtr, 2);
					// NULL bit columns are read as false here and in the flags below.
					lastInstance.IsActive = (!dtr.IsDBNull(3) && dtr.GetBoolean(3));
					lastInstance.IsPackage = (!dtr.IsDBNull(4) && dtr.GetBoolean(4));
					lastInstance.IsInternet = (!dtr.IsDBNull(5) && dtr.GetBoolean(5));
					lastInstance.HasChanged = (!dtr.IsDBNull(6) && dtr.GetBoolean(6));
					lastInstance.Description = SdlDB.SQLGetString(dtr,7);
					// A NULL WebGUIDno becomes Guid.Empty, which save would then write back as
					// that value.
					lastInstance.WebGUID = (dtr.IsDBNull(8)?Guid.Empty:dtr.GetGuid(8));
					lastInstance.IsMonthRate = (!dtr.IsDBNull(9) && dtr.GetBoolean(9));
					lastInstance.ConfOnlyRate = (!dtr.IsDBNull(10) && dtr.GetBoolean(10));
					lastInstance.ChannelID = SdlDB.SQLGetId(dtr,11);
					lastInstance.Row_RateNameID = SdlDB.SQLGetId(dtr,12);
					retval.Add(lastInstance);
				}
				dtr.Close();
				Dcon.Close();
			} catch (Exception ex) {
				Dcon.Close();
				throw new Exception("Could not load the Rate Names!", ex);
			}
			return retval.ToArray();
		}
	}
}
