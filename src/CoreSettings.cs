/*
 * JSON shape of the main settings entry: the two payment type ids, the every-N counter and the
 * first-order flag.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    public class CoreSettings
    {
        public Guid defaultPaymentGuid { get; set; }
        public Guid cheatPaymentGuid { get; set; }
        public int fiscalEveryNCheck { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool fiscalFirstClientOrder { get; set; }
        
    }

}
