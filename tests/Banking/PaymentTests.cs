/*
 * Runs two whole payments through BankingHost: one with a card expiring two years ahead, one with
 * a card that expired a year ago. Each test checks the status text that BankControlSide.Pay
 * returns and what LANREVO.Banking.Search finds under the payment's reference. Pay writes the card
 * details to a temporary file and hands its path to the terminal through the MIURA_CARD_FILE
 * environment variable. It then restores the exit code, clears the variable and deletes the file,
 * whether the payment succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests.Banking
{
    // Request Payment with a chip card in the simulated terminal (stubs/InTheHand): device status, BIN list, start transaction,
    // the gateway stand-in's authorisation, complete transaction, and the payment recorded through AddTransaction.
    public class PaymentTests
    {
        [Fact]
        public void ApprovedPaymentIsReportedAndRecorded()
        {
            // The random reference keeps the search to this run's payment, since Search covers all
            // of today and earlier runs stay in the table.
            string pReference = "APPR" + new Random().Next(100000, 999999);
            string pStatus = Pay(DateTime.Today.AddYears(2), pReference);

            Assert.Contains("Transaction Processed Successfully - R 25.50", pStatus);
            List<LANREVO.BankTransaction> pRecorded = Recorded(pReference);
            Assert.Single(pRecorded);
            Assert.Equal(25.50m, pRecorded[0].Amount);
            // The recorded number keeps the PAN's first six and last four digits: 4000123456789010
            // becomes 400012******9010.
            Assert.Equal("400012******9010", pRecorded[0].CardNumber);
        }

        [Fact]
        public void ExpiredCardShowsTheGatewaysDeclineAndRecordsNothing()
        {
            string pReference = "DECL" + new Random().Next(100000, 999999);
            string pStatus = Pay(DateTime.Today.AddYears(-1), pReference);

            Assert.Matches(@"Result Code - 54\s+Result Description - Expired card \(\d{4}\)\s*$", pStatus);
            Assert.DoesNotContain("Successfully", pStatus);
            Assert.Empty(Recorded(pReference));
        }

        private static string Pay(DateTime pExpiry, string pReference)
        {
            string pCard = Path.GetTempFileName();
            int pExitCode = Environment.ExitCode;
            File.WriteAllText(pCard, "PAN=4000123456789010\nExpiry=" + pExpiry.ToString("yyMM") + "\nName=J SMITH\nLabel=VISA CREDIT\nEntry=chip\nPIN=1234\n");
            Environment.SetEnvironmentVariable("MIURA_CARD_FILE", pCard);
            try
            {
                using (BankingHost pHost = new BankingHost())
                    return pHost.Side.Pay(pHost.VenueID, 25.50m, pReference);
            }
            finally
            {
                Environment.ExitCode = pExitCode;       // Process sets 1 on approval
                Environment.SetEnvironmentVariable("MIURA_CARD_FILE", null);
                File.Delete(pCard);
            }
        }

        private static List<LANREVO.BankTransaction> Recorded(string pReference)
        {
            return LANREVO.Banking.Search(0, 0, pReference, "", "", "", "", DateTime.Today, DateTime.Today);
        }
    }
}
