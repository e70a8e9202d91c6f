// Stand-in for the GeneradorCybersource payment-gateway client library, which is not served here.
// It builds the charge from the members CCTRecibos/Create.cs sets and answers it as a billing
// stand-in: every charge is declined, unless a test's own call sets ApproveCharges.
using System;
using System.Security.Cryptography;

namespace GeneradorCybersource
{
    public class Generador
    {
        /// <summary>Declined (false) unless a test switches it on.</summary>
        public static bool ApproveCharges { get; set; }

        public Configuracion configuracion { get; } = new Configuracion();
        public BillTo billTo { get; } = new BillTo();
        public Item item { get; } = new Item();
        public Card card { get; } = new Card();

        /// <summary>The charge request, ready to be sent.</summary>
        public Cargo GeneraCargo()
        {
            return new Cargo { Configuracion = configuracion, BillTo = billTo, Item = item, Card = card };
        }

        /// <summary>The gateway's card type code from the card number's prefix.</summary>
        public static string getCardType(string accountNumber)
        {
            var number = accountNumber.Replace(" ", "");
            if (number.StartsWith("4")) return "001";
            if (number.StartsWith("5") || number.StartsWith("2")) return "002";
            if (number.StartsWith("34") || number.StartsWith("37")) return "003";
            if (number.StartsWith("6")) return "004";
            return "000";
        }

        /// <summary>Answers the charge: declined, or approved with a new authorization code.</summary>
        public static T SendAsXML<T>(string url, Cargo wrapper, string soapAction) where T : Envelope, new()
        {
            var reply = new ReplyMessage
            {
                MerchantReferenceCode = wrapper.Configuracion.ReferenceCode,
                CcAuthReply = new CcAuthReply
                {
                    Aprobada = ApproveCharges,
                    AuthorizationCode = ApproveCharges ? RandomNumberGenerator.GetInt32(100000, 1000000).ToString() : "DECLINED"
                }
            };
            return new T { Body = new Body { ReplyMessage = reply } };
        }
    }

    public class Cargo
    {
        public Configuracion Configuracion { get; set; }
        public BillTo BillTo { get; set; }
        public Item Item { get; set; }
        public Card Card { get; set; }
    }

    public class Configuracion
    {
        public string Currency { get; set; }
        public string Amount { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }
        public string ReferenceCode { get; set; }
        public string PaySubscriptionCreateService { get; set; }
        public string RecurringSubscriptionInfo { get; set; }
        public string FingerPrint { get; set; }
    }

    public class BillTo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class Item
    {
        public int Id { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
    }

    public class Card
    {
        public string AccountNumber { get; set; }
        public int CCVNumber { get; set; }
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        public string CardType { get; set; }
    }

    public class Envelope
    {
        public Body Body { get; set; }
    }

    public class Body
    {
        public ReplyMessage ReplyMessage { get; set; }
    }

    public class ReplyMessage
    {
        public string MerchantReferenceCode { get; set; }
        public CcAuthReply CcAuthReply { get; set; }
    }

    public class CcAuthReply
    {
        public bool? Aprobada { get; set; }
        public string AuthorizationCode { get; set; }
    }
}
