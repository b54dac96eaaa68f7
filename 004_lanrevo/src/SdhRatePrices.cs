/*
 * Works out the price of a product type at a venue through a channel on a given date.
 * getRateNameID picks which rate name applies. The getPrice overloads fill unused arguments with
 * defaults and pass them on to the full overload. That overload loads an SdhRate for the date's
 * month and year, walks its RateValues entries and adds up what getRateAmount reads for that day
 * of the month. Every price output starts at zero, so an early exit reports nothing as free.
 */
using System;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Data.Sql;
using System.Security.Principal;
using System.Web.Services.Protocols;


namespace LANREVO
{
    public class SdhRatePrices
    {

        /// <summary>
        /// Returns -1 when SdVenueChannels has no row for the channel and venue, or when the chosen
        /// column is NULL, because SQLGetId maps DBNull to -1.
        /// </summary>
        public static int getRateNameID(int pChannelID, int pVenueID, bool pIsPublicRate)
        {
            int ratenameID = -1;

            SqlConnection con = SdlDB.newConnection();

            try
            {
                string selstr;

                // A public rate reads RateNameID, any other reads CompanyRateNameID; TOP 1 keeps
                // the result to a single row even if several rows match.
                if (pIsPublicRate)
                    selstr = "(SELECT TOP 1 RateNameID FROM SdVenueChannels WHERE ChannelID=" + pChannelID + " AND VenueID=" + pVenueID + ")";
                else
                    selstr = "(SELECT TOP 1 CompanyRateNameID FROM SdVenueChannels WHERE ChannelID=" + pChannelID + " AND VenueID=" + pVenueID + ")";

                con.Open();

                SqlCommand cmd = new SqlCommand(selstr, con);
                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                { ratenameID = SdlDB.SQLGetId(reader, 0); }
                reader.Close();
                con.Close();

                return ratenameID;

            }
            catch (Exception ex)
            {
                // The connection is closed before rethrowing so a failed query does not leave it
                // open; the original error stays as the inner exception.
                con.Close();
                throw new Exception("Could not load the Rate", ex);
            }

        }

        /// <summary>
        /// Same as the next overload, but the three child prices are read into locals and dropped.
        /// </summary>
        public static void getPrice(int rateNameID, int pVenueID, int pChannelID, int pProductTypeID,
            DateTime effectiveDate, out decimal pSinglePrice, out decimal pSharingPrice, out decimal pExtraAdultPrice, out decimal pPerAdultPrice,
            out decimal pUnitPrice, out Int32 pRateType)
        {

            decimal pChild1Price = 0, pChild2Price = 0, pChild3Price = 0;
            getPrice(rateNameID, pVenueID, pChannelID, pProductTypeID, effectiveDate, out pSinglePrice, out pSharingPrice, out pExtraAdultPrice,
                out pPerAdultPrice,
                out pChild1Price, out pChild2Price, out pChild3Price, out pUnitPrice, out pRateType);

        }

        /// <summary>
        /// Passes false for both the book-now and company-rate flags.
        /// </summary>
        public static void getPrice(int rateNameID, int pVenueID, int pChannelID, int pProductTypeID,
            DateTime effectiveDate, out decimal pSinglePrice, out decimal pSharingPrice, out decimal pExtraAdultPrice, out decimal pPerAdultPrice,
            out decimal pChild1Price, out decimal pChild2Price, out decimal pChild3Price,
            out decimal pUnitPrice, out Int32 pRateType)
        {

            getPrice(rateNameID, pVenueID, pChannelID, pProductTypeID, effectiveDate, out pSinglePrice, out pSharingPrice, out pExtraAdultPrice, out  pPerAdultPrice,
                out pChild1Price, out pChild2Price, out pChild3Price,
                out pUnitPrice, out pRateType, false, false);


        }

        public static void getPrice(int rateNameID, int pVenueID, int pChannelID, int pProductTypeID,
            DateTime effectiveDate, out decimal pSinglePrice, out decimal pSharingPrice, out decimal pExtraAdultPrice, out decimal pPerAdultPrice,
            out decimal pChild1Price, out decimal pChild2Price, out decimal pChild3Price,
            out decimal pUnitPrice, out Int32 pRateType, bool pFromBookNow, bool pIsCompanyRate)
        {

            decimal single = 0, sharing = 0, extraAdult = 0, adult = 0, child1 = 0, child2 = 0, child3 = 0, unit = 0;

            // These defaults are what callers receive on every early return: rate type Sliding and
            // all prices zero.
            pRateType = (int)SdlDB.RateTypeConsts.Sliding;
            pUnitPrice = 0;
            pChild3Price = pChild2Price = pChild1Price = pPerAdultPrice = pExtraAdultPrice = pSharingPrice = pSinglePrice = 0;

            // A product type of zero or less is treated as "no product" and yields zero prices
            // without touching the database.
            if (pProductTypeID <= 0) return;

            SdhRate rateInfo = new SdhRate(pVenueID, pChannelID, effectiveDate.Month, effectiveDate.Year, rateNameID, pIsCompanyRate, pFromBookNow);

            if (rateInfo == null) return;
            if (rateInfo.mRateVals == null) return;
            if (rateInfo.mRateVals.Length <= 0) return;

            // Entries for any other month or year are ignored, even though the SdhRate was built
            // for the same month and year.
            for (int i = 0; i < rateInfo.mRateVals.Length; i++)
            {
                if (rateInfo.mRateVals[i].mMonth == effectiveDate.Month && rateInfo.mRateVals[i].mYear == effectiveDate.Year)
                {
                    // The entry for the requested product type sets the rate type and adds its
                    // amounts. If that entry is not a package, the method returns at once, so any
                    // later entries in the array are never read.
                    if (rateInfo.mRateVals[i].mProductTypeID > 0 && rateInfo.mRateVals[i].mProductTypeID == pProductTypeID)
                    {
                        pRateType = rateInfo.mRateVals[i].mRateType;

                        getRateAmount(effectiveDate, rateInfo.mRateVals[i], out single, out sharing, out extraAdult, out adult, out child1, out child2, out child3, out unit);
                        pSinglePrice += single;
                        pSharingPrice += sharing;
                        pExtraAdultPrice += extraAdult;
                        pPerAdultPrice += adult;
                        pChild1Price += child1;
                        pChild2Price += child2;
                        pChild3Price += child3;
                        pUnitPrice += unit;

                        //If not package rate, dont Bother about inclusions
                        if (!rateInfo.mRateVals[i].mIsPackage) return;

                    }

                    //ONLY WANT COST OF PACKAGES & INCLUSIONS - NOT THE SINGLE ROOM RATECOST
                    if (rateInfo.mRateVals[i].mIsPackage == true && rateInfo.mRateVals[i].mProductID > 0)
                    {
                        if (rateInfo.mRateVals[i].mRateType != (int)SdlDB.RateTypeConsts.Sliding)
                        {
                            getRateAmount(effectiveDate, rateInfo.mRateVals[i], out single, out sharing, out extraAdult, out adult, out child1, out child2, out child3, out unit);
                            pSinglePrice += single;
                            pSharingPrice += sharing;
                            pExtraAdultPrice += extraAdult;
                            pPerAdultPrice += adult;
                            pChild1Price += child1;
                            pChild2Price += child2;
                            pChild3Price += child3;
                            pUnitPrice += unit;
                        }

                    }
                }

            }

        }


        /// <summary>
        /// Reads one day's amounts from a RateValues entry. The day of the month, less one, is the
        /// array index, so the arrays must hold at least as many slots as the month has days. Only
        /// the fields that belong to the entry's rate type are set; any other rate type value
        /// leaves all eight outputs at zero.
        /// </summary>
        private static void getRateAmount(DateTime effectiveDate, SdhRate.RateValues rateInfo, out decimal pSinglePrice, out decimal pSharingPrice, out decimal pExtraAdultPrice,
            out decimal pPerAdultPrice, out decimal pChild1Price, out decimal pChild2Price, out decimal pChild3Price,
        out decimal pUnitPrice)
        {

            pUnitPrice = 0;
            pChild3Price = pChild2Price = pChild1Price = pPerAdultPrice = pExtraAdultPrice = pSharingPrice = pSinglePrice = 0;

            if (rateInfo.mRateType == (Int32)SdlDB.RateTypeConsts.Sliding)
            {
                // Example: 15 March reads index 14 of each Sliding array.
                pSinglePrice = rateInfo.mSingle[effectiveDate.Day - 1];
                pSharingPrice = rateInfo.mSharing[effectiveDate.Day - 1];
                pExtraAdultPrice = rateInfo.mExtraAdult[effectiveDate.Day - 1];
                pChild1Price = rateInfo.mChild1[effectiveDate.Day - 1];;
                pChild2Price = rateInfo.mChild2[effectiveDate.Day - 1];;
                pChild3Price = rateInfo.mChild3[effectiveDate.Day - 1];;
            }

            else if (rateInfo.mRateType == (Int32)SdlDB.RateTypeConsts.perPerson)
            {
                // Per-person rates use the separate pp arrays and leave single, sharing and
                // extra-adult at zero.
                pPerAdultPrice = rateInfo.mAdultpp[effectiveDate.Day - 1];
                pChild1Price = rateInfo.mChild1pp[effectiveDate.Day - 1];;
                pChild2Price = rateInfo.mChild2pp[effectiveDate.Day - 1];;
                pChild3Price = rateInfo.mChild3pp[effectiveDate.Day - 1];;
            }

            else if (rateInfo.mRateType == (Int32)SdlDB.RateTypeConsts.perUnit)
            {
                // A per-unit rate gives only a unit price, with no split by guest.
                pUnitPrice = rateInfo.mUnit[effectiveDate.Day - 1];
            }
        }



    }



}
