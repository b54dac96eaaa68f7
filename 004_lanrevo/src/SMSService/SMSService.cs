/*
 * A SOAP 1.1 client for one operation: NuxSMSWebService posts SendSMS, document/literal and
 * wrapped, to the URL in the NuxSMSWebService app setting, with an SMSMessage and its SMSRecipient
 * array as the XML-serialized argument.
 */
using System;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// web reference to Nux's SMS web service (SendSMS), used by BankTransaction.sendSMS
namespace LANREVO.SMSService
{
    [WebServiceBinding(Name = "NuxSMSWebServiceSoap", Namespace = "http://tempuri.org/")]
    public class NuxSMSWebService : SoapHttpClientProtocol
    {
        public NuxSMSWebService()
        {
            Url = ConfigurationManager.AppSettings["NuxSMSWebService"];
        }

        [SoapDocumentMethod("http://tempuri.org/SendSMS", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SendSMS(SMSMessage message)
        {
            // Invoke serializes the message into the request body; the operation returns nothing,
            // and a SOAP fault from the service comes back as a thrown SoapException.
            Invoke("SendSMS", new object[] { message });
        }
    }

    [Serializable()]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class SMSMessage
    {
        public string CustomerID;
        public string SenderName;
        public string SenderEMail;
        public string SenderID;
        public string SMSCID;
        public string Password;
        public string AppName;
        public string AppVersion;
        public string AppBuild;
        public int Type;
        public DateTime ToSendDate;
        public string DataHeader;
        public string DataEncoding;
        public string DataClass;
        public int TTL;
        public string Data;
        /// <summary>
        /// With no array attributes, XmlSerializer writes this as a Recipient element holding one
        /// SMSRecipient element per entry.
        /// </summary>
        public SMSRecipient[] Recipient;
    }

    [Serializable()]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class SMSRecipient
    {
        public string Name;
        public string Mobile;
        public int Seq_No;
    }
}
