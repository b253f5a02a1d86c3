/*
 * Builds a POSCollections of SalesReceipt objects from a dynamic payload, reading each entry under
 * Receipts.Receipt in order and keeping that order. Scalar fields and metadata are copied
 * directly, while the header and line list are converted through JToken.ToObject. A receipt whose
 * conversion throws is still returned, carrying only its error message and the fields set before
 * the failure.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.WebStorage.Model;
using Newtonsoft.Json.Linq;
using RestSharp.Deserializers;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class SalesReceiptDeserializer : JsonDeserializer<SalesReceipt>
    {
        public SalesReceiptDeserializer()
        {
            // These two names are assigned to the JsonDeserializer base on construction.
            this.RootElement = "receipt";
            this.ResourceName = "receipts";
        }

        public override POSCollections<SalesReceipt> GetData(dynamic data)
        {
            var receipts = new POSCollections<SalesReceipt>();
            // A missing Receipts or Receipt node, or an empty list, returns an empty collection.
            if (data != null && data.Receipts != null && data.Receipts.Receipt != null && data.Receipts.Receipt.Count > 0)
            {
                for (var i = 0; i < data.Receipts.Receipt.Count; i++)
                {
                    var receipt = new SalesReceipt();
                    var json = data.Receipts.Receipt[i];
                    // Each receipt is converted on its own; a failed one keeps its Error and is still added.
                    try
                    {
                        receipt.Id = json.Id;
                        receipt.SyncToken = json.SyncToken;
                        receipt.Type = json.Type;
                        receipt.ExternalKey = json.ExternalKey;
                        receipt.MetaData = new MetaData
                        {
                            CreateTime = json.Metadata != null ? json.Metadata.CreateTime : null,
                            ServerLastUpdatedTime = json.Metadata != null ? json.Metadata.ServerLastUpdatedTime : null,
                            LastUpdatedTime = json.Metadata != null && json.Metadata.LastUpdatedTime != null
                                ? Convert.ToDateTime(json.Metadata.LastUpdatedTime).ToUniversalTime() : null
                        };
                        // Header and lines carry the model's own field names.
                        receipt.SalesReceiptHeader = json.SalesReceiptHeader != null
                            ? ((JToken)json.SalesReceiptHeader).ToObject<SalesReceiptHeader>() : null;
                        // A Line node whose shape does not fit List<Line> throws here, after Id,
                        // header and metadata are already set.
                        receipt.Lines = json.Line != null ? ((JToken)json.Line).ToObject<List<Line>>() : null;
                    }
                    catch (Exception ex)
                    {
                        receipt.Error = ex.Message;
                        // The logged Id is whatever was assigned before the exception, so it can
                        // be unset if reading Id itself failed.
                        Logger.Debug(string.Format(" An Error occured while syncing receipt, receipt id # {0} with error {1}", receipt.Id, ex.Message));
                    }
                    receipts.Add(receipt);
                }
            }
            return receipts;
        }
    }
}
