/*
 * Plain settings class holding URLs to initialize a transaction, fetch its data and validate by
 * unique key.
 */
namespace DordaTec.Common.Config
{
    public class PelecardSettings
    {
        public string URL_Init_Transaction { get; set; }
        public string URL_Get_TransactionData { get; set; }

        public string URL_ValidateByUniqueKey { get; set; }

        /// <summary>
        /// Callback URLs come in Good/Bad pairs; there are three pairs, for the general,
        /// PaymentRequest and PaymentFeedback cases.
        /// </summary>
        public string Callback_GoodURL { get; set; }
        public string Callback_BadURL { get; set; }

        public string PaymentRequest_Callback_GoodURL { get; set; }
        public string PaymentRequest_Callback_BadURL { get; set; }

        public string PaymentFeedback_Callback_GoodURL { get; set; }
        public string PaymentFeedback_Callback_BadURL { get; set; }
    }
}
