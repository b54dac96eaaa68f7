-- LANREVO's stored procedures DeleteVenue, GetActivityFirstAvailDate and DepositReport as PostgreSQL functions.

CREATE FUNCTION DeleteVenue(venueid integer) RETURNS void LANGUAGE sql AS $$
    DELETE FROM SsOpenReservations WHERE Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE VenueID = $1);
    DELETE FROM SxReservationContacts WHERE Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE VenueID = $1);
    DELETE FROM SdExtraProducts WHERE Row_ReservationID IN (SELECT Row_ReservationID FROM SdReservations WHERE VenueID = $1);
    DELETE FROM SdReservationRates WHERE VenueID = $1;
    DELETE FROM SdAvailability WHERE VenueID = $1;
    DELETE FROM SdUndownloadables WHERE VenueID = $1;
    DELETE FROM SxInvoiceTransaction WHERE VenueID = $1;
    DELETE FROM SdInvoices WHERE VenueID = $1;
    DELETE FROM SdTransactions WHERE VenueID = $1;
    DELETE FROM SdReservations WHERE VenueID = $1;
    DELETE FROM SdBilkers WHERE VenueID = $1;
    DELETE FROM SdContacts WHERE VenueID = $1;
    DELETE FROM SxUserRooms WHERE UserID IN (SELECT UserID FROM SdUsers WHERE VenueID = $1);
    DELETE FROM SsLoggedInUsers WHERE VenueID = $1;
    DELETE FROM SdUsers WHERE VenueID = $1;
    DELETE FROM SdAllocations WHERE VenueID = $1;
    DELETE FROM SdMonthRates WHERE VenueID = $1;
    DELETE FROM SxAccountRateNames WHERE VenueID = $1;
    DELETE FROM SdRateNames WHERE VenueID = $1;
    DELETE FROM SdAccounts WHERE VenueID = $1;
    DELETE FROM SdRooms WHERE VenueID = $1;
    DELETE FROM SdRoomTypes WHERE VenueID = $1;
    DELETE FROM SdProducts WHERE VenueID = $1;
    DELETE FROM SdProductTypes WHERE VenueID = $1;
    DELETE FROM SdContactText1s WHERE VenueID = $1;
    DELETE FROM SdContactText2s WHERE VenueID = $1;
    DELETE FROM SdReservationTexts WHERE VenueID = $1;
    DELETE FROM TempRoom WHERE BookID IN (SELECT BookID FROM TempReservation WHERE VenueID = $1);
    DELETE FROM TempReservation WHERE VenueID = $1;
    DELETE FROM SdVenueChannels WHERE VenueID = $1;
    DELETE FROM SsSequences WHERE VenueID = $1;
    DELETE FROM SdVenues WHERE VenueID = $1;
$$;

CREATE FUNCTION GetActivityFirstAvailDate(date timestamp, venueid integer, guests integer, maxpax integer, next smallint)
RETURNS TABLE (FirstAvailDate timestamp) LANGUAGE sql AS $$
    SELECT (SELECT min(d.Day)
            FROM generate_series(date_trunc('day', $1) + CASE WHEN $5 = 1 THEN 1 ELSE 0 END * interval '1 day',
                                 date_trunc('day', $1) + interval '366 days', interval '1 day') AS d(Day)
            WHERE EXISTS (SELECT 1
                          FROM SdRooms AS r
                          WHERE r.VenueID = $2
                          GROUP BY r.ProductTypeID
                          HAVING count(*) - (SELECT count(*)
                                             FROM SdReservations AS s
                                             WHERE s.VenueID = $2 AND s.IsActive = 1 AND s.IsTempStorage = 0 AND s.NoShow = 0
                                               AND s.DateArrival <= d.Day AND s.DateDeparture > d.Day
                                               AND s.ProductID IN (SELECT p.ProductID FROM SdRooms AS p
                                                                   WHERE p.VenueID = $2 AND p.ProductTypeID = r.ProductTypeID)) >= $3
                             AND ($4 <= 0 OR $3 <= $4)));
$$;

CREATE FUNCTION DepositReport(venueid integer, channelid integer, venuedepositperc double precision, islitechannel smallint)
RETURNS TABLE (Row_ReservationID integer, ReservationID integer, DateCreated timestamp, DateArrival timestamp, DateDeparture timestamp,
               Guest citext, BookedByName citext, GroupName citext, RoomNum citext, Total numeric, DepositPerc double precision,
               DepositDue numeric, Paid numeric, Outstanding numeric, DueDate timestamp)
LANGUAGE sql AS $$
    SELECT x.Row_ReservationID, x.ReservationID, x.DateCreated, x.DateArrival, x.DateDeparture, x.Guest, x.BookedByName, x.GroupName, x.RoomNum,
           x.Total, x.Perc, round(x.Total * x.Perc::numeric / 100, 2), x.Paid, round(x.Total * x.Perc::numeric / 100, 2) - x.Paid,
           CASE WHEN x.FromCreated = 0 THEN x.DateArrival - x.DueDays * interval '1 day' ELSE x.DateCreated + x.DueDays * interval '1 day' END
    FROM (SELECT r.Row_ReservationID, r.ReservationID, r.DateCreated, r.DateArrival, r.DateDeparture,
                 (SELECT trim(coalesce(c.FirstName, '') || ' ' || coalesce(c.LastName, '')) FROM SdContacts AS c WHERE c.Row_ContactID = r.CRSContactID)::citext AS Guest,
                 r.BookedByName, r.GroupName,
                 (SELECT m.ProductName FROM SdRooms AS m WHERE m.VenueID = r.VenueID AND m.ProductID = r.ProductID LIMIT 1) AS RoomNum,
                 coalesce(nullif((SELECT sum(t.Amount) FROM SdTransactions AS t
                                  WHERE t.Row_ReservationID = r.Row_ReservationID AND t.Cancel_TransactionID IS NULL
                                    AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL), 0), r.AccommodationTotal, 0) AS Total,
                 -coalesce((SELECT sum(t.Amount) FROM SdTransactions AS t
                            WHERE t.Row_ReservationID = r.Row_ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL), 0) AS Paid,
                 CASE WHEN $4 = 1 THEN $3
                      ELSE coalesce((SELECT vc.DepositPerc FROM SdVenueChannels AS vc WHERE vc.VenueID = r.VenueID AND vc.ChannelID = $2 LIMIT 1), $3) END AS Perc,
                 coalesce(CASE WHEN $4 = 1 THEN v.DepositDueDays ELSE ch.DepositDueDays END, 7) AS DueDays,
                 coalesce(CASE WHEN $4 = 1 THEN v.DepositDueFromDateCreated ELSE ch.DepositDueFromDateCreated END, 1) AS FromCreated
          FROM SdReservations AS r
          LEFT JOIN SdVenues AS v ON v.VenueID = r.VenueID
          LEFT JOIN SdChannels AS ch ON ch.ChannelID = $2
          WHERE r.VenueID = $1 AND ($4 = 1 OR r.ChannelID = $2)
            AND r.IsActive = 1 AND r.IsTempStorage = 0 AND r.NoShow = 0 AND r.ReservationStatusID IN (0, 1)
            AND r.DateArrival >= current_date) AS x
    WHERE round(x.Total * x.Perc::numeric / 100, 2) - x.Paid > 0
    ORDER BY 15, x.DateArrival, x.Row_ReservationID;
$$;
