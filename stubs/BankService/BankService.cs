// Stands in for the bank web service's implementation of ServiceReference1.IBankService: merchants and payment records go to
// LANREVO (BankClient.Load, BankTransaction.Save), the BIN list comes from a file beside the program, payments to PaymentGateway.
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using Banking.ServiceReference1;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class BankService : IBankService
    {
        private PaymentGateway mGateway = new PaymentGateway();

        public LANREVO.BankClient LoadClientDetails(int pVenueID)
        {
            try
            {
                LANREVO.BankClient pClient = LANREVO.BankClient.Load(pVenueID);
                Log.Write("LoadClientDetails " + pVenueID + ": " + (String.IsNullOrEmpty(pClient.Name) ? "no such merchant" : pClient.Name + ", user group " + pClient.UserGroup));
                mGateway.RememberMerchant(pClient.ApplicationID, pClient.Name);
                return pClient;
            }
            catch (Exception ex)
            {
                Log.Write("LoadClientDetails " + pVenueID + " failed: " + describe(ex));
                throw new FaultException(describe(ex));
            }
        }

        public bool AddTransaction(LANREVO.BankTransaction pTran, string pMerchant)
        {
            if (pTran == null)
                return false;
            try
            {
                bool ret = pTran.Save();
                Log.Write("AddTransaction for " + pMerchant + " (client " + pTran.ClientID + "): R " + pTran.Amount.ToString("0.00") + " ref " + pTran.Reference
                    + (ret ? " saved as " + pTran.TransactionID : " not saved"));
                return ret;
            }
            catch (Exception ex)
            {
                Log.Write("AddTransaction for " + pMerchant + " failed: " + describe(ex));
                return false;
            }
        }

        public bool GetInputStream(out HttpStatusCode httpStatusCode, out string jsonResponse, string pUserGroup)
        {
            jsonResponse = "";
            if (String.IsNullOrEmpty(pUserGroup))
            {
                httpStatusCode = HttpStatusCode.Unauthorized;
                return false;
            }

            string pFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["BinFile"] ?? "bins.json");
            try
            {
                // Read and checked here so that the caller gets plain JSON: [{"BIN": "...", "IsPinCard": 0|1}, ...]
                JArray pBins = JArray.Parse(File.ReadAllText(pFile));
                jsonResponse = pBins.ToString(Formatting.None);
                httpStatusCode = HttpStatusCode.OK;
                Log.Write("GetInputStream for " + pUserGroup + ": " + pBins.Count + " BINs");
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("GetInputStream for " + pUserGroup + " failed: " + ex.Message);
                httpStatusCode = HttpStatusCode.NotFound;
                return false;
            }
        }

        public bool DoTransaction(out HttpStatusCode httpStatusCode, out string jsonResponse, string pUserGroup, string request)
        {
            bool pWellFormed;
            System.Threading.Thread.Sleep(1000);  // a real gateway takes a second or so to answer
            jsonResponse = mGateway.Process(request, out pWellFormed);
            httpStatusCode = pWellFormed ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
            Log.Write("DoTransaction for " + pUserGroup + ": " + jsonResponse);
            return pWellFormed;
        }

        private static string describe(Exception ex)
        {
            string ret = ex.Message;
            for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                ret += " - " + e.Message;
            return ret;
        }
    }
}
