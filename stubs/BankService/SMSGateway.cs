// Stands in for the Nux SMS gateway web service (LANREVO.SMSService.NuxSMSWebService calls it): takes SOAP 1.1
// SendSMS requests over HTTP, writes each message (recipient mobile, text) to the log and answers an empty SendSMSResponse.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace BankService
{
    public class SMSGateway
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ServiceNs = "http://tempuri.org/";

        private HttpListener mListener = new HttpListener();
        private Thread mThread;
        private int mCount = 0;

        public SMSGateway(string pUrl)
        {
            mListener.Prefixes.Add(pUrl.EndsWith("/") ? pUrl : pUrl + "/");
        }

        public void Start()
        {
            mListener.Start();
            mThread = new Thread(listen);
            mThread.IsBackground = true;
            mThread.Start();
        }

        public void Stop()
        {
            try { mListener.Stop(); } catch { }
        }

        private void listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext pContext;
                try { pContext = mListener.GetContext(); }
                catch { return; }

                try { answer(pContext); }
                catch (Exception ex) { Log.Write("SMS request failed: " + ex.Message); }
            }
        }

        private void answer(HttpListenerContext pContext)
        {
            HttpListenerResponse pResponse = pContext.Response;
            XElement pOperation = null;

            if (pContext.Request.HttpMethod == "POST")
            {
                XDocument pDoc = XDocument.Load(pContext.Request.InputStream);
                XElement pBody = pDoc.Root == null ? null : pDoc.Root.Element(XName.Get("Body", SoapNs));
                pOperation = pBody == null ? null : pBody.Elements().FirstOrDefault();
            }

            if (pOperation == null || pOperation.Name.LocalName != "SendSMS")
            {
                Log.Write("SMS gateway: not a SendSMS request (" + pContext.Request.HttpMethod + " " + pContext.Request.RawUrl + ")");
                write(pResponse, 500, envelope(new XElement(XName.Get("Fault", SoapNs),
                    new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Expected a SendSMS request"))));
                return;
            }

            // SendSMS(SMSMessage message): the text is message/Data, each recipient message/Recipient/SMSRecipient/Mobile.
            XElement pMessage = pOperation.Elements().FirstOrDefault(e => e.Name.LocalName == "message") ?? pOperation;
            XElement pData = pMessage.Elements().FirstOrDefault(e => e.Name.LocalName == "Data");
            string pText = pData == null ? "" : pData.Value;
            string[] pMobiles = pMessage.Descendants().Where(e => e.Name.LocalName == "Mobile").Select(e => e.Value.Trim()).ToArray();

            // Nothing is sent to a phone: a message to several recipients gives one log line per
            // mobile number, each with its own running number from mCount.
            foreach (string pMobile in pMobiles)
            {
                int pNo = Interlocked.Increment(ref mCount);
                Log.Write("SMS " + pNo + " to " + pMobile + ": " + pText.Replace("\r\n", " | ").Replace("\n", " | "));
            }
            if (pMobiles.Length == 0)
                Log.Write("SMS without a recipient: " + pText);

            write(pResponse, 200, envelope(new XElement(XName.Get("SendSMSResponse", ServiceNs))));
        }

        private static XDocument envelope(XElement pContent)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(XName.Get("Envelope", SoapNs),
                    new XAttribute(XNamespace.Xmlns + "soap", SoapNs),
                    new XElement(XName.Get("Body", SoapNs), pContent)));
        }

        private static void write(HttpListenerResponse pResponse, int pStatus, XDocument pDoc)
        {
            byte[] pBytes = Encoding.UTF8.GetBytes(pDoc.Declaration + pDoc.ToString(SaveOptions.DisableFormatting));
            pResponse.StatusCode = pStatus;
            pResponse.ContentType = "text/xml; charset=utf-8";
            pResponse.ContentLength64 = pBytes.Length;
            pResponse.OutputStream.Write(pBytes, 0, pBytes.Length);
            pResponse.Close();
        }
    }
}
