-- The Clients table of LordaliaWebHD, read by BankClient.

CREATE TABLE Clients (
    ClientID          integer PRIMARY KEY,
    Name              citext,
    ApplicationID     citext,
    LiteApplicationID citext,
    InvoiceText       citext,
    InvoiceLogoURL    citext,
    BankingUserGroup  citext,
    BankingSMS        smallint
);

-- The merchant that Banking's App.config names (VenueID 1).
INSERT INTO Clients (ClientID, Name, ApplicationID, BankingUserGroup, BankingSMS)
VALUES (1, 'Lordalia Demo Merchant', '4F2A9C1E-0000-4000-8000-000000000001', 'LordaliaDemo', 0);
