/*
 * Carries one payment record, identified by a Guid, between WCF clients and the ManagePayment and
 * CheckPayment operations.
 */
namespace SELNOLOR.Interface.Basic
{
    public class ManagePayment
    {

        public System.Guid PayId { get; set; }

        public string OrderId { get; set; }

        public string PaymentId { get; set; }

        public string BookingId { get; set; }

        public string Product { get; set; }

        public string PGCode { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// Amount is a decimal, so it keeps exact decimal digits on the wire, unlike the string
        /// amounts used by other operations.
        /// </summary>
        public decimal Amount { get; set; }

        public string PaymentStatus { get; set; }

        public string PaymentStatusCode { get; set; }

        public string ResponseMessage { get; set; }

        public string PaymentMethod { get; set; }

        public string AuthenticationRefNo { get; set; }

        public int CreatedBy { get; set; }
    }
}
