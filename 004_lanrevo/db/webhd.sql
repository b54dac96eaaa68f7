-- The Clients table of LordaliaWebHD, read by BankClient.

CREATE TABLE Clients (
    ClientID          integer PRIMARY KEY,
    Name              varchar,
    ApplicationID     varchar,
    LiteApplicationID varchar,
    InvoiceText       varchar,
    InvoiceLogoURL    varchar,
    BankingUserGroup  varchar,
    BankingSMS        smallint
);
