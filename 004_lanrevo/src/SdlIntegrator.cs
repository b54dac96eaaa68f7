/*
 * Reads integrator records from SdIntegrators into SdlIntegrator objects and deletes them by ID.
 * The mIntegrators property calls loadAll on every read, so each lookup queries the table again,
 * first counting its rows and then selecting them ordered by name. loadAll sizes its array from
 * that count and fills it from the reader, replacing database nulls with empty strings, zero or
 * today's date.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace LANREVO
{
    [Serializable]
    public class SdlIntegrators
    {
        /// <summary>
        /// No backing field: every get runs loadAll, a row count plus a full select, and the setter
        /// discards the value.
        /// </summary>
        public static SdlIntegrator[] mIntegrators
        {
            get { return loadAll(); }
            set { ;}
        }

        /// <summary>
        /// A linear search by ID that returns null for an ID of zero or less, an empty table or no
        /// match. The null check and the foreach each read mIntegrators, so one call loads the
        /// table twice.
        /// </summary>
        public static SdlIntegrator getIntegrator(int integratorID)
        {
            if (mIntegrators!=null && integratorID >0)
            {
                foreach (SdlIntegrator integrator in mIntegrators)
                            if (integratorID == integrator.IntegratorID) return integrator;
            }
            return null;
        }

        /// <summary>
        /// The caller provides a closed connection that this method opens and closes. An ID of 0
        /// passes the check here, unlike getIntegrator. It returns true when at least one row was
        /// deleted.
        /// </summary>
        public static bool delete(int integratorID, SqlConnection conn)
        {
            bool retVal = false;
            conn.Open();

            if (integratorID >= 0)
            {
                string queryString = "DELETE FROM SdIntegrators WHERE IntegratorID = " + integratorID.ToString();
                SqlCommand cmd = new SqlCommand(queryString, conn);
                retVal = ( cmd.ExecuteNonQuery() > 0);
            }

            conn.Close();
            return retVal;
        }

        /// <summary>
        /// Returns null when the table has no rows.
        /// </summary>
        private static SdlIntegrator[] loadAll()
        {
            int val = 0, j = 0, tmpId;
            string queryString = "";
            SqlCommand cmd;
            SqlDataReader reader;
            SqlConnection conn = SdlDB.newConnection();
            SdlIntegrator[] integrators = null;

            try
            {

                // The count is taken before the select, so the j < val check drops rows added in
                // between, and rows removed in between leave null slots at the end of the array.
                val = SdlDB.countRows("SdIntegrators", "", conn);

                if (val > 0)
                {
                    integrators = new SdlIntegrator[val];

                    queryString = "SELECT IntegratorID,Name,APIName,CommPerc,CommAmount,CommCurrency,CommencementDate,PostalAddress,PostalProv,PostalCode,PostalCity,PostalCountryID,PhysicalAddress,PhysicalProv,PhysicalCode,PhysicalCity,PhysicalCountryID,AdminLastname,AdminFirstname,AdminCell,AdminTell,AdminFax,AdminEmail,TechicalLastname,TechicalFirstname,TechicalCell,TechicalTell,TechicalFax,TechicalEmail FROM SdIntegrators ORDER BY Name";
                    conn.Open();
                    cmd = new SqlCommand(queryString, conn);
                    reader = cmd.ExecuteReader();

                    j = 0;
                    while (reader.Read())
                    {
                        if (j < val)
                        {
                            tmpId = SdlDB.SQLGetId(reader, 0);
                            
                            integrators[j] = new SdlIntegrator();

                            integrators[j].IntegratorID = tmpId;
                            integrators[j].Name = ((reader.IsDBNull(1)) ? "" : reader.GetString(1));
                            integrators[j].APIName = ((reader.IsDBNull(2)) ? "" : reader.GetString(2));
                            // GetFloat expects a single-precision real column.
                            integrators[j].CommPerc = ((reader.IsDBNull(3)) ? 0 : reader.GetFloat(3));
                            integrators[j].CommAmount = ((reader.IsDBNull(4)) ? 0 : reader.GetDecimal(4));
                            integrators[j].CommCurrency = SdlDB.SQLGetId(reader, 5);
                            // A null commencement date becomes today's date at load time.
                            integrators[j].CommencementDate = ((reader.IsDBNull(6)) ? System.DateTime.Today : reader.GetDateTime(6));
                            integrators[j].PostalAddress = ((reader.IsDBNull(7)) ? "" : reader.GetString(7));
                            integrators[j].PostalProv = ((reader.IsDBNull(8)) ? "" : reader.GetString(8));
                            integrators[j].PostalCode = ((reader.IsDBNull(9)) ? "" : reader.GetString(9));
                            integrators[j].PostalCity = ((reader.IsDBNull(10)) ? "" : reader.GetString(10));
                            integrators[j].PostalCountryID = SdlDB.SQLGetId(reader, 11);
                            integrators[j].PhysicalAddress = ((reader.IsDBNull(12)) ? "" : reader.GetString(12));
                            integrators[j].PhysicalProv = ((reader.IsDBNull(13)) ? "" : reader.GetString(13));
                            integrators[j].PhysicalCode = ((reader.IsDBNull(14)) ? "" : reader.GetString(14));
                            integrators[j].PhysicalCity = ((reader.IsDBNull(15)) ? "" : reader.GetString(15));
                            integrators[j].PhysicalCountryID = SdlDB.SQLGetId(reader, 16);
                            integrators[j].AdminLastname = ((reader.IsDBNull(17)) ? "" : reader.GetString(17));
                            integrators[j].AdminFirstname = ((reader.IsDBNull(18)) ? "" : reader.GetString(18));
                            integrators[j].AdminCell = ((reader.IsDBNull(19)) ? "" : reader.GetString(19));
                            integrators[j].AdminTell = ((reader.IsDBNull(20)) ? "" : reader.GetString(20));
                            integrators[j].AdminFax = ((reader.IsDBNull(21)) ? "" : reader.GetString(21));
                            integrators[j].AdminEmail = ((reader.IsDBNull(22)) ? "" : reader.GetString(22));
                            integrators[j].TechicalLastname = ((reader.IsDBNull(23)) ? "" : reader.GetString(23));
                            integrators[j].TechicalFirstname = ((reader.IsDBNull(24)) ? "" : reader.GetString(24));
                            integrators[j].TechicalCell = ((reader.IsDBNull(25)) ? "" : reader.GetString(25));
                            integrators[j].TechicalTell = ((reader.IsDBNull(26)) ? "" : reader.GetString(26));
                            integrators[j].TechicalFax = ((reader.IsDBNull(27)) ? "" : reader.GetString(27));
                            integrators[j].TechicalEmail = ((reader.IsDBNull(28)) ? "" : reader.GetString(28));

                            // Negative currency IDs are stored as 0.
                            if (integrators[j].CommCurrency < 0) integrators[j].CommCurrency = 0;
                            ++j;
                        }       
                        else
                        {
                            break;
                        }
                    }

                    reader.Close();
                    conn.Close();
                }
            }
            catch (Exception ee)
            {
                conn.Close();
                // Any read or conversion error is rethrown with this message and the original as
                // InnerException.
                throw new Exception("SdlIntegrator : Error in Integrators table, could not load Integrators...", ee);
            }

            return integrators;
        }
    }
}
