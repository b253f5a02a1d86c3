/*
 * Helpers that fill in-memory service data objects from one of three sources: an XML response from
 * a service storage query, an inventory item model, or a customer model. ReadServiceData builds a
 * query URL, runs it through IServiceStorage, checks the reply and copies its modified and
 * brandnew flags, then calls ParseServiceData, which calls the matching ReadScope overload and
 * marks the data as read. Each ReadScope overload clears the target scope first, then sets field
 * values and boolean field attributes such as readonly or masked. The model readers take
 * Preferences and AccessControlList from the shared Autofac context, so that context must be set
 * up before they run. String extensions turn text into numbers, booleans and dates, giving the
 * type's default when parsing fails. MultiSelectReceiver extensions read the Ids of the selected
 * ServiceData items.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

#endregion

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Provides helper methods for working with QBPOS addon data services.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Sets the data of a specified service data navigates the XML document, parses the service XML data 
        /// and applies it to the data object.
        /// </summary>
        /// <param name="xml">An XML object containing the a service response data.</param>
        /// <param name="data">An object storing the service response data in memory. It should match the current XML.</param>
        public static void ParseServiceData(XElement xml, ServiceData data)
        {
            // ServiceData is passed where ReadScope expects a ServiceDataScope, so the XML
            // overload fills the object's own top-level scope. IsRead is set only after ReadScope
            // returns, including when ReadScope returns early because xml is null.
            ReadScope(xml, data);
            data.IsRead = true;
        }

        /// <summary>
        /// Sets the data of a specified service data.
        /// navigates the XML document, parses the service XML data 
        /// and applies it to the data object.
        /// </summary>
        /// <param name="obj">BLObject containing the item details</param>
        /// <param name="data">An object storing the service response data in memory. It should match the current XML.</param>
        public static void ParseServiceData(Intuit.LORVIVIO.BusinessLogic.Model.Inventory obj, ServiceData data)
        {
            // Resolves to the Inventory overload of ReadScope, which fills values from the model's
            // properties instead of parsing XML. IsRead is then set as it is for the XML path.
            ReadScope(obj, data);
            data.IsRead = true;
        }

        /// <summary>
        /// Sets the data of a specified service data.
        /// navigates the XML document, parses the service XML data 
        /// and applies it to the data object.
        /// </summary>
        /// <param name="obj">BLObject containing the customer details</param>
        /// <param name="data">An object storing the service response data in memory. It should match the current XML.</param>
        public static void ParseServiceData(Intuit.LORVIVIO.BusinessLogic.Model.Customer obj, ServiceData data)
        {
            // Resolves to the Customer overload of ReadScope. The data is marked read once every
            // schema field has been filled from the customer model.
            ReadScope(obj, data);
            data.IsRead = true;
        }

        /// <summary>
        /// Sets the data of the specified dictionary listbox.
        /// </summary>
        /// <param name="storage">An object capable of executing service queries.</param>
        /// <param name="query">A query returning the dictionary XML data.</param>
        /// <param name="entryName">A tag name of the entry tag.</param>
        /// <param name="idName">A key tag name.</param>
        /// <param name="infoName">A content tag name.</param>
        /// <returns>An enumerator which allows to iterate through a service XML data.</returns>
        public static IEnumerable<LookupEntry> ReadDictionary(IServiceStorage storage, string query, string entryName, string idName, string infoName)
        {
            // The query runs as soon as this method is called. Only the Select below is deferred,
            // so entries are built each time the caller enumerates the result.
            var dic = storage.ExecuteQuery(query);
            var xml = XElement.Parse(dic);
            // Descendants finds entry elements at any depth, not only direct children. Each entry
            // is expected to hold both an idName and an infoName child element, and their text
            // becomes the LookupEntry key and display text.
            return xml.Descendants(entryName).Select(el => new LookupEntry(el.Element(idName).Value, el.Element(infoName).Value));
        }

        /// <summary>
        /// Lists every record of the schema's entity as a lazy TempServiceData placeholder holding
        /// only its SID, the schema and the storage. It returns null when either argument is null
        /// or when the storage returns no response.
        /// </summary>
        public static List<TempServiceData> ReadDataList(IServiceStorage storage, ServiceSchema schema)
        {
            if (storage == null || schema == null)
                return null;

            // For an entity named "items" the query is "items/idsearch?preset=all". The reply is
            // expected to be a root element with SID child elements.
            var query = String.Format("{0}/idsearch?preset=all", schema.Entity);
            var clientResult = storage.ExecuteQuery(query);
            if (clientResult == null) 
                return null;

            var xmlResult = XElement.Parse(clientResult);
            var result = new List<TempServiceData>();

            // The same variable is reused on each pass. long.TryParse always writes to its out
            // argument, so no value carries over from an earlier element.
            long sid;
            var idList = xmlResult.Elements("SID");
            foreach (var itemSid in idList)
            {
                // A SID that is not a valid long, for example "abc", leaves sid at 0. That case is
                // treated the same as an explicit 0 below.
                long.TryParse(itemSid.Value, out sid);
                // A SID of 0, or one that did not parse, becomes a null id. For example "42" gives
                // Id 42, while "0" or "x" gives a placeholder with no id.
                result.Add(new TempServiceData(sid != 0 ? sid : (long?)null, schema, storage));
            }
            
            return result;
        }

        /// <summary>
        /// Reads a service data and applies them to the specified service data.
        /// </summary>
        /// <param name="storage">An object capable of storing service response data.</param>
        /// <param name="data">An abstract service data object ready to store local copies of server values.</param>
        /// <returns>A Boolean value that indicates whether the service data was successfuly read.</returns>
        public static bool ReadServiceData(IServiceStorage storage, ServiceData data)
        {
            // Returning false here means nothing was read. The data object's flags and fields stay
            // as they were.
            if (storage == null || data == null)
                return false;

            var commaSeparatedList = new StringBuilder();
            // A field list is sent only for subset schemas. For a full schema fieldsString stays
            // empty and the query ends in "fields=" with no value.
            if (data.DataSchema.IsSubset)
            {
                foreach (var field in data.DataSchema.Root.Fields)
                {
                    commaSeparatedList.Append(field.Name);
                    commaSeparatedList.Append(',');
                }
                // Removes the trailing comma left by the loop. Fields "Desc1" and "Cost" give
                // "Desc1,Cost". The length check keeps Remove from running on an empty builder
                // when the root has no fields.
                if(commaSeparatedList.Length > 0)
                    commaSeparatedList.Remove(commaSeparatedList.Length-1, 1);
            }

            var fieldsString = commaSeparatedList.ToString();
          
            // s coded with url encoding to avoid an issue with '\' and '/'
            fieldsString = Uri.EscapeDataString(fieldsString);

            // With a null Id the query asks for the "current" record. For example, entity
            // "inventory" with Id 42 gives "inventory/42?fields=..." and with no Id gives
            // "inventory/current?fields=...".
            var query = String.Format("{0}/{1}?fields={2}", data.Entity, (data.Id == null) ? "current" : data.Id.ToString(), fieldsString);
            var clientResult = storage.ExecuteQuery(query);
            if (clientResult == null)
              return false;

            var xmlResult = XElement.Parse(clientResult);
            // An error reply is raised as a plain Exception whose message is the reply's Response
            // attribute. In that case no flags or fields on data are changed.
            if (xmlResult.AttributeString("Result") == "error")
            {
                throw new Exception(xmlResult.AttributeString("Response"));
            }

            //query to AAO could include query string like limit, foffset etc
            //while sevice data doesn't have translation to these query string parameters
            //so to track interaction with data service the xml returned from service is checked
            //to see if these parameters came with query and were -1 changed to mark it as modified
            var strModified = xmlResult.Attributes("modified").FirstOrDefault();
            // Missing or empty "modified" means not modified. Otherwise the text goes through
            // AsBoolean, so "true" or "True" sets the flag and any other text clears it.
            if (strModified != null)
                data.IsModified = !string.IsNullOrEmpty(strModified.Value) && strModified.Value.AsBoolean();
            else
                data.IsModified = false;

            //same as modified flag above
            var strBrandNew = xmlResult.Attributes("brandnew").FirstOrDefault();
            // brandnew follows the same rule as modified: the flag is set only when the attribute
            // is present and parses as true.
            if (strBrandNew != null)
                data.IsBrandNew = !string.IsNullOrEmpty(strBrandNew.Value) && strBrandNew.Value.AsBoolean();
            else
                data.IsBrandNew = false;

            // The flags are set before parsing. ParseServiceData then replaces the field contents
            // through ReadScope and sets IsRead.
            ParseServiceData(xmlResult, data);
            // ReadCompleted runs only after the fields are filled and IsRead is set, so whatever
            // it does sees the complete data.
            data.ReadCompleted();

            return true;
        }

        

        /// <summary>
        /// Reads a service XML response data and sets the read data to a service data object.
        /// </summary>
        /// <param name="xmlScope">An XML object containing the service response data.</param>
        /// <param name="scopeData">An object which scopes the current service response data.</param>
        private static void ReadScope(XElement xmlScope, ServiceDataScope scopeData)
        {
            // With a null element or scope nothing is cleared or set. The previous contents of the
            // scope stay in place.
            if (xmlScope == null || scopeData == null)
                return;

            //make sure no data remain from the last service response
            scopeData.Clear();

            //iterate through the each response element and set it to a local properti object.
            foreach (var xmlField in xmlScope.Elements())
            {
                //obtaining of the element name
                var fieldName = xmlField.Name.LocalName;
                    
                //by the element name obtaining of a field schema
                var fieldSchema = scopeData.ScopeSchema.GetFieldByName(fieldName);
                // A child element is read as a plain field only when the schema knows its local
                // name. Any other name is tried as an array scope in the else branch.
                if (fieldSchema != null)
                {
                    //obtaining of the field value
                    object fieldValue;
                    // Empty element text, such as <Cost/> or <Cost></Cost>, stores null instead of
                    // a parsed default. XElement.Value joins the text of all descendants, so only
                    // a field element with no text at all counts as empty.
                    if (string.IsNullOrEmpty(xmlField.Value))
                        fieldValue = null;
                    else
                        switch(fieldSchema.FieldType)
                        {
                            case FieldType.Int32:
                                fieldValue = xmlField.Value.AsInt32();
                                break;
                            case FieldType.Int64:
                                fieldValue = xmlField.Value.AsInt64();
                                break;
                            case FieldType.Double:
                                fieldValue = xmlField.Value.AsDouble();
                                break;
                            case FieldType.Boolean:
                                fieldValue = xmlField.Value.AsBoolean();
                                break;
                            case FieldType.Date:
                                fieldValue = xmlField.Value.AsDate();
                                break;
                            // Field types without a case of their own, strings for instance, keep
                            // the raw element text.
                            default:
                                fieldValue = xmlField.Value;
                                break;
                        }
                    //set the obtained field value to a local data
                    scopeData.SetField(fieldName, fieldValue);
                    
                    //iterate throught the each fiel element's attribute
                    //and obtain a field attribute
                    foreach (var xmlAttribute in xmlField.Attributes())
                    {
                        var attrName = xmlAttribute.Name.LocalName;
                        // Only attribute names known to FieldAttributes are copied, and any other
                        // XML attribute is skipped. For example <Qty readonly="true">5</Qty> on an
                        // Int32 field stores 5 and then sets readonly to true, if readonly is a
                        // known attribute name.
                        if (FieldAttributes.GetFieldAttributeIndex(attrName) >= 0)
                        {
                            // Attribute text goes through AsBoolean, so any value other than a
                            // case-insensitive "true" sets the attribute to false rather than
                            // leaving it unset.
                            var attrValue = xmlAttribute.Value.AsBoolean();
                            scopeData.SetFieldAttribute(fieldName, attrName, attrValue);
                        }
                    }

                    continue;
                }
                else
                {
                    //when we cannot find a field, we can try obtaining a scope object from the array
                    var arrayScope = scopeData.GetScopeValue(fieldName);
                    // An element that is neither a schema field nor a known array scope is
                    // ignored.
                    if (arrayScope != null)
                    {
                        //iterate throught the each child element it will represent
                        //a future returned value
                        foreach (var subScope in xmlField.Elements())
                        {
                            //calling the Append method to store the value
                            var returnedScope = arrayScope.Append();
                            // Each child element gets a fresh scope from Append and is read
                            // recursively, so nested arrays are read to any depth. Append happens
                            // before ReadScope, so a child with no matching content still adds an
                            // empty entry.
                            ReadScope(subScope, returnedScope);
                        }
                    }
                }
            }//for
        }

        /// <summary>
        /// Reads a service value and sets the read data to a object.
        /// </summary>
        /// <param name="itemScope">An Object  containing the item response data.</param>
        /// <param name="dataScope">An object which scopes the current service response data.</param>
        private static void ReadScope(Intuit.LORVIVIO.BusinessLogic.Model.Inventory itemScope, ServiceDataScope dataScope)
        {
            var attrComment = string.Empty;
            var attrDisabled = string.Empty;
            var attrReadonly = string.Empty;
            var attrMask = string.Empty;
            var itemTypes = "Inventory";
            object fieldValue = null;

            // Returns before Clear, so a null model or scope leaves any earlier data in place.
            if (itemScope == null || dataScope == null)
                return;

            //make sure no data remain from the last service response
            dataScope.Clear();
            // Preferences gives the tax-code, item-type and price-level lookups. AccessControlList
            // gives the permission bits that decide masking. Both are resolved from the shared
            // context on every call.
            var preferences = ComponentContextProvider.Context.Resolve<Preferences>();
            var airInventory = ComponentContextProvider.Context.Resolve<AccessControlList>();

            //iterate through the each response element and set it to a local properti object.
            foreach (ServiceField dataField in dataScope.ScopeSchema.Fields)
            {
                attrComment = string.Empty;
                attrDisabled = string.Empty;
                attrReadonly = string.Empty;
                attrMask = string.Empty;
                // The per-field state is reset on each pass. A schema field with no matching case
                // below is therefore stored as an empty string with no attributes.
                fieldValue = string.Empty;

                //set the obtained field value to a local data
                switch (dataField.Name)
                {
                    case "ItemSID":                        
                        fieldValue = itemScope.ItemSID;
                        break;
                    case "ItemNum":
                        fieldValue = itemScope.ItemNO;
                        break;
                    // Flag fields read from nullable model values default to false when the model
                    // value is absent. Otherwise they are converted with Convert.ToBoolean.
                    case "Flag":
                        fieldValue = false;
                        if (itemScope.InvenFlag != null)
                            fieldValue = Convert.ToBoolean(itemScope.InvenFlag.Value);
                        break;
                    // When TaxCode is absent the field keeps its empty-string default instead of a
                    // looked-up preference value.
                    case "TaxCd":
                        if (itemScope.TaxCode != null)
                            fieldValue = preferences.GetPreferenceByCode(itemScope.TaxCode.Value);
                        break;
                    // The numeric QBItemType is turned into its name through
                    // preferences.QBItemTypes. The same name decides, for the per-store quantities
                    // below, whether the field is readonly.
                    case "QBItemType":
                        fieldValue = preferences.QBItemTypes[itemScope.QBItemType.Value];
                        break;
                    case "InvnSerialFlg":
                        fieldValue = false;
                        if (itemScope.SerialFlag != null)
                            fieldValue = Convert.ToBoolean(itemScope.SerialFlag.Value);
                        break;
                    case "PrintTags":
                        fieldValue = false;
                        if (itemScope.PrintTag != null)
                            fieldValue = Convert.ToBoolean(itemScope.PrintTag.Value);
                        break;
                    case "IsEcommerce":
                        fieldValue = false;
                        if (itemScope.IsEcommerce != null)
                            fieldValue = Convert.ToBoolean(itemScope.IsEcommerce.Value);
                        // Marked readonly here, so the client gets the readonly attribute set to
                        // true for this field after its value is stored.
                        attrReadonly = "readonly";
                        break;
                    case "OnlineStoreNames":
                        fieldValue = itemScope.OnlineStoreNames;
                        attrReadonly = "readonly";
                        break;
                    // The model stores the opposite sense: a NoCommission of true gives AllwComm
                    // false, and a missing value also gives false.
                    case "AllwComm":
                        fieldValue = false;
                        if (itemScope.NoCommission != null)
                            fieldValue = !Convert.ToBoolean(itemScope.NoCommission.Value);
                        break;
                    case "HasImages":
                        fieldValue = false;
                        if (itemScope.HasImages != null)
                            fieldValue = Convert.ToBoolean(itemScope.HasImages.Value);
                        break;
                    case "AllwRewards":
                        fieldValue = false;
                        if (itemScope.TrackRewards != null)
                            fieldValue = Convert.ToBoolean(itemScope.TrackRewards.Value);
                        break;
                    case "Comments":
                        fieldValue  = itemScope.Comments;
                        break;
                    case "InvnUDF1":
                        fieldValue = itemScope.UDF1;
                        break;
                    case "InvnUDF2":
                        fieldValue = itemScope.UDF2;
                        break;
                    case "InvnUDF3":
                        fieldValue = itemScope.UDF3;
                        break;
                    case "InvnUDF4":
                        fieldValue = itemScope.UDF4;
                        break;
                    case "InvnUDF5":
                        fieldValue = itemScope.UDF5;
                        break;
                    case "UnitOfMeasure":
                        fieldValue = itemScope.UnitOfMeasure;
                        break;
                    case "VendorCode":
                        fieldValue = itemScope.VendCode;
                        attrReadonly = "readonly";
                        break;
                    case "VendorName":
                        fieldValue = itemScope.VendName;
                        break;
                    case "DCS":
                        fieldValue = itemScope.DeptCode;
                        attrReadonly = "readonly";
                        break;
                    case "DCSName":
                        fieldValue = itemScope.DeptName;
                        break;
                    case "Desc1":
                        fieldValue = itemScope.Desc1;
                        break;
                    case "Desc2":
                        fieldValue = itemScope.Desc2;
                        break;
                    case "Attr":
                        fieldValue = itemScope.Attr;
                        break;
                    case "Size":
                        fieldValue = itemScope.Size;
                        break;
                    case "IncomeAccount":
                        fieldValue = itemScope.QBIncomeName;
                        break;
                    case "COGSAccount":
                        fieldValue = itemScope.QBCOGSName;
                        break;
                    case "AssetAccount":
                        fieldValue = itemScope.QBAssetName;
                        break;
                    // UPC is sent as text. A missing UPC gives an empty string rather than null.
                    case "UPC":
                        if (itemScope.UPC != null)
                            fieldValue = itemScope.UPC.ToString();
                        else
                            fieldValue = string.Empty;
                        break;
                    case "ALU":
                        fieldValue = itemScope.ALU;
                        break;
                    case "Manufacturer":
                        fieldValue = itemScope.Manufacturer;
                        break;
                    // Numeric model values are sent through their string form and AsDouble. A
                    // Weight of 2.5 gives 2.5, and a Weight of 0 or less gives
                    // string.Empty.AsDouble(), which is 0.
                    case "Weight":                        
                        fieldValue = (itemScope.Weight > 0) ? itemScope.Weight.ToString().AsDouble() : string.Empty.AsDouble();
                        break;
                    case "Height":
                        // Unlike Weight and Length, Height and Width are converted without a
                        // positivity check, so a negative value passes through unchanged.
                        fieldValue = itemScope.Height.ToString().AsDouble();
                        break;
                    case "Width":
                        fieldValue = itemScope.Width.ToString().AsDouble();
                        break;
                    case "Length":                        
                        fieldValue = (itemScope.Length > 0) ? itemScope.Length.ToString().AsDouble() : string.Empty.AsDouble();
                        break;
                    case "Cost":
                        fieldValue = itemScope.Cost.ToString().AsDouble();
                        break;
                    // Without the purchasing permission bit the value is withheld: null is stored
                    // and the field is marked masked. With the bit set, the last cost is sent.
                    case "OrdCost":
                        if (!airInventory.Scl[(int)SCLPatterns.ScPurchasing] )
                        {
                            fieldValue = null;
                            attrMask = "masked";
                        }
                        else
                            fieldValue = itemScope.LastCost.ToString().AsDouble();
                        break;
                    case "TotOnHnd":
                        fieldValue = itemScope.CompanyOHQty.ToString().AsDouble();
                        attrReadonly = "readonly";
                        break;
                    case "QBQty1":
                        fieldValue = itemScope.QtyStore1.ToString().AsDouble();
                        // Per-store quantities become readonly when the item's type name is not
                        // "Inventory". For example, a type that maps to a service type name gets a
                        // readonly quantity, while an inventory item stays editable.
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty2":
                        fieldValue = itemScope.QtyStore2.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty3":
                        fieldValue = itemScope.QtyStore3.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty4":
                        fieldValue = itemScope.QtyStore4.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty5":
                        fieldValue = itemScope.QtyStore5.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty6":
                        fieldValue = itemScope.QtyStore6.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty7":
                        fieldValue = itemScope.QtyStore7.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty8":
                        fieldValue = itemScope.QtyStore8.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty9":
                        fieldValue = itemScope.QtyStore9.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty10":
                        fieldValue = itemScope.QtyStore10.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty11":
                        fieldValue = itemScope.QtyStore11.ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty12":
                        fieldValue = (itemScope.QtyStore12).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty13":
                        fieldValue = (itemScope.QtyStore13).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty14":
                        fieldValue = (itemScope.QtyStore14).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty15":
                        fieldValue = (itemScope.QtyStore15).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty16":
                        fieldValue = (itemScope.QtyStore16).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty17":
                        fieldValue = (itemScope.QtyStore17).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty18":
                        fieldValue = (itemScope.QtyStore18).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty19":
                        fieldValue = (itemScope.QtyStore19).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "QBQty20":
                        fieldValue = (itemScope.QtyStore20).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    case "AvailQty":
                        fieldValue = (itemScope.AvailQty).ToString().AsDouble();
                        attrReadonly = "readonly";
                        break;  
                    case "MSRP":
                        fieldValue = (itemScope.MSRP).ToString().AsDouble();
                        break;
                    case "QBPrc1":
                        fieldValue = (itemScope.Price1).ToString().AsDouble();
                        break;
                    case "QBPrc2":
                        fieldValue = (itemScope.Price2).ToString().AsDouble();
                        break;
                    case "QBPrc3":
                        fieldValue = (itemScope.Price3).ToString().AsDouble();
                        break;
                    case "QBPrc4":
                        fieldValue = (itemScope.Price4).ToString().AsDouble();
                        break;
                    case "QBPrc5":
                        fieldValue = (itemScope.Price5).ToString().AsDouble();
                        break;
                    case "CmpMin":
                        fieldValue = (itemScope.CmpMin).ToString().AsDouble();
                        break;
                    case "TotOnOrd":
                        fieldValue = (itemScope.TotO_O).ToString().AsDouble();
                        attrReadonly = "readonly";
                        break;
                    case "LRecvD":
                        // The value goes through its string form and AsDate. Text that does not
                        // parse, such as an empty string, gives default(DateTime), which is
                        // DateTime.MinValue.
                        fieldValue = (itemScope.LastRecvd.ToString()).AsDate();
                        attrReadonly = "readonly";
                        break;
                    case "CreationDate":
                        fieldValue = (itemScope.CreationDate.ToString()).AsDate();
                        attrReadonly = "readonly";
                        break;
                    case "IsMobile":
                        fieldValue = false;
                        if (itemScope.IsMobile != null)
                            fieldValue = Convert.ToBoolean(itemScope.IsMobile.Value);
                        break;
                    case "BackOrderQty":
                        fieldValue = (itemScope.BackOrderQty).ToString().AsDouble();                        
                        break;
                    //Statistics  
                    case "Mgn":
                        fieldValue = (itemScope.Mgn).ToString().AsDouble();
                        break;
                    case "MupPrc":
                        // Parsed with AsInt32, so a value whose text has a fractional part, such
                        // as "12.5", does not parse and yields 0.
                        fieldValue = (itemScope.MupPrc).ToString().AsInt32();
                        break;
                    case "MgnPrc":
                        fieldValue = (itemScope.MgnPrc).ToString().AsInt32();
                        break;
                    case "StrQty":
                        fieldValue = (itemScope.StrQty).ToString().AsDouble();
                        if (preferences.QBItemTypes[itemScope.QBItemType.Value] != itemTypes)//if Service item
                            attrReadonly = "readonly";
                        break;
                    // Picks the price property named by the default price level. Index 0 reads
                    // Price1 and index 4 reads Price5. The model must have a property with that
                    // exact name.
                    case "ActivePrice":
                        fieldValue = itemScope.GetType().GetProperty("Price" + (preferences.DefaultPriceLevel.Index + 1)).GetValue(itemScope, null).ToString().AsDouble();
                        break;
                    case "StoreMin1":
                        fieldValue = (itemScope.StoreMin1).ToString().AsDouble();
                        break;
                    case "StoreMin2":
                        fieldValue = (itemScope.StoreMin2).ToString().AsDouble();
                        break;
                    case "StoreMin3":
                        fieldValue = (itemScope.StoreMin3).ToString().AsDouble();
                        break;
                    case "StoreMin4":
                        fieldValue = (itemScope.StoreMin4).ToString().AsDouble();
                        break;
                    case "StoreMin5":
                        fieldValue = (itemScope.StoreMin5).ToString().AsDouble();
                        break;
                    case "StoreMin6":
                        fieldValue = (itemScope.StoreMin6).ToString().AsDouble();
                        break;
                    case "StoreMin7":
                        fieldValue = (itemScope.StoreMin7).ToString().AsDouble();
                        break;
                    case "StoreMin8":
                        fieldValue = (itemScope.StoreMin8).ToString().AsDouble();
                        break;
                    case "StoreMin9":
                        fieldValue = (itemScope.StoreMin9).ToString().AsDouble();
                        break;
                    case "StoreMin10":
                        fieldValue = (itemScope.StoreMin10).ToString().AsDouble();
                        break;
                    case "StoreMin11":
                        fieldValue = (itemScope.StoreMin11).ToString().AsDouble();
                        break;
                    case "StoreMin12":
                        fieldValue = (itemScope.StoreMin12).ToString().AsDouble();
                        break;
                    case "StoreMin13":
                        fieldValue = (itemScope.StoreMin13).ToString().AsDouble();
                        break;
                    case "StoreMin14":
                        fieldValue = (itemScope.StoreMin14).ToString().AsDouble();
                        break;
                    case "StoreMin15":
                        fieldValue = (itemScope.StoreMin15).ToString().AsDouble();
                        break;
                    case "StoreMin16":
                        fieldValue = (itemScope.StoreMin16).ToString().AsDouble();
                        break;
                    case "StoreMin17":
                        fieldValue = (itemScope.StoreMin17).ToString().AsDouble();
                        break;
                    case "StoreMin18":
                        fieldValue = (itemScope.StoreMin18).ToString().AsDouble();
                        break;
                    case "StoreMin19":
                        fieldValue = (itemScope.StoreMin19).ToString().AsDouble();
                        break;
                    case "StoreMin20":
                        fieldValue = (itemScope.StoreMin20).ToString().AsDouble();
                        break;
                    // Rating and Trend are masked without the inventory statistics permission bit.
                    // In both cases the field is readonly.
                    case "Rating":
                        if (!airInventory.Scl[(int)SCLPatterns.ScStatisticsInventory])
                        {
                            fieldValue = null;
                            attrMask = "masked";                           
                        }
                        else
                            fieldValue = InventoryStatistics.GetRating(itemScope);                        
                        attrReadonly = "readonly";
                        break;
                    case "Trend":
                        if (!airInventory.Scl[(int)SCLPatterns.ScStatisticsInventory])
                        {
                            fieldValue = null;
                            attrMask = "masked";
                        }
                        else
                            fieldValue = InventoryStatistics.GetTrend(itemScope);                        
                        attrReadonly = "readonly";
                        break;
                }
                // The value is stored before any attribute, so each attribute applies to the field
                // that has just been set.
                dataScope.SetField(dataField.Name, fieldValue);

                // Only attribute names assigned in this pass are applied. Each one is set to true,
                // and attributes not named stay as Clear left them.
                if (!string.IsNullOrEmpty(attrMask))
                    dataScope.SetFieldAttribute(dataField.Name, attrMask, true);
                if (!string.IsNullOrEmpty(attrReadonly))
                    dataScope.SetFieldAttribute(dataField.Name, attrReadonly, true);
                if (!string.IsNullOrEmpty(attrDisabled))
                    dataScope.SetFieldAttribute(dataField.Name, attrDisabled, true);
                if (!string.IsNullOrEmpty(attrComment))
                    dataScope.SetFieldAttribute(dataField.Name, attrComment, true);
            }            
        }   

        /// <summary>
        /// Reads a service value and sets the read data to a object.
        /// </summary>
        /// <param name="itemScope">An Object  containing the customer response data.</param>
        /// <param name="dataScope">An object which scopes the current service response data.</param>
        private static void ReadScope(Intuit.LORVIVIO.BusinessLogic.Model.Customer itemScope, ServiceDataScope dataScope)
        {
            var attrComment = string.Empty;
            var attrDisabled = string.Empty;
            var attrReadonly = string.Empty;
            var attrMask = string.Empty;
            object fieldValue = null;

            // As in the inventory reader, a null input returns before the scope is cleared.
            if (itemScope == null || dataScope == null)
                return;

            //make sure no data remain from the last service response
            dataScope.Clear();
            // Preferences gives the name order, lookup tables and statistics figures used below.
            // AccessControlList gives the permission bits.
            var preferences = ComponentContextProvider.Context.Resolve<Preferences>();
            var airCustomer = ComponentContextProvider.Context.Resolve<AccessControlList>();

            //iterate through the each response element and set it to a local properti object.
            foreach (ServiceField dataField in dataScope.ScopeSchema.Fields)
            {                
                attrComment = string.Empty;
                attrDisabled = string.Empty;
                attrReadonly = string.Empty;
                attrMask = string.Empty;
                // Schema fields with no case in the switch are stored as an empty string.
                fieldValue = string.Empty;

                //set the obtained field value to a local data
                switch (dataField.Name)
                {
                    case "CustSID":                        
                        fieldValue = itemScope.SID;
                        break;                    
                    case "CredUsed":
                        // A missing credit amount is sent as 0 through the same
                        // string-and-AsDouble route as the inventory numbers.
                        fieldValue = (itemScope.CreditUsed != null) ? (itemScope.CreditUsed.Value).ToString().AsDouble() : 0.ToString().AsDouble();
                        attrReadonly = "readonly";
                        break;
                    case "CredLim":
                        fieldValue = (itemScope.CreditLimit != null) ? (itemScope.CreditLimit.Value).ToString().AsDouble() : 0.ToString().AsDouble();
                        break;
                    case "Phone1":
                        fieldValue = itemScope.Phone1;
                        break;
                    case "Phone2":
                        fieldValue = itemScope.Phone2;
                        break;
                    case "Phone3":
                        fieldValue = itemScope.Phone3;
                        break;
                    case "Phone4":
                        fieldValue = itemScope.Phone4;
                        break;
                    case "UseChargeAccount":
                        fieldValue = false;
                        if (itemScope.UseAccCharge != null)
                            fieldValue = Convert.ToBoolean(itemScope.UseAccCharge.Value);
                        break;
                    case "Addr2":
                        // The schema's Addr2 field is filled from the model's City, and Addr3
                        // below is filled from State.
                        fieldValue = itemScope.City;
                        break;
                    case "Company":
                        fieldValue = itemScope.Company;
                        break;
                    case "Country":
                        fieldValue = itemScope.Country;
                        break;
                    case "CreationDate":
                        fieldValue = (itemScope.CreationDate.ToString()).AsDate();
                        break;
                    case "CustomerID":
                        fieldValue = itemScope.CustomerID;
                        break;
                    case "CustNotes":
                        fieldValue = itemScope.Comments;
                        break;
                    case "CustomerType":
                        fieldValue = itemScope.Type;
                        break;
                    case "EMail":
                        fieldValue = itemScope.Email;
                        break;
                    case "FName":
                        fieldValue = itemScope.FName;
                        break;
                    case "LName":
                        fieldValue = itemScope.LName;
                        break;
                    case "LastSale":
                        fieldValue = (itemScope.LastSale.ToString()).AsDate();
                        attrReadonly = "readonly";
                        break;
                    case "NotifyFlag":
                        fieldValue = false;
                        if (itemScope.EmailNotify != null)
                            fieldValue = Convert.ToBoolean(itemScope.EmailNotify.Value);
                        break;
                    case "QBFSFlag":
                        // QBFSStatus is a key into the preferences.QBFSStatus lookup, and the
                        // resulting entry is stored as a readonly value.
                        fieldValue = preferences.QBFSStatus[itemScope.QBFSStatus.Value];
                        attrReadonly = "readonly";
                        break;
                    case "TrackRewards":
                        fieldValue = false;
                        if (itemScope.TrackRewards != null)
                            fieldValue = Convert.ToBoolean(itemScope.TrackRewards.Value);
                        break;
                    case "CustShipAddr2":
                        fieldValue = itemScope.Address2;
                        attrReadonly = "readonly";
                        break;                    
                    case "ShipAddr2":
                        // Each shipping field falls back to the billing value when its shipping
                        // value is null or empty. For example, ShipCity "" with City "Springfield"
                        // stores "Springfield". All these fields are readonly.
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipCity)) ? itemScope.City : itemScope.ShipCity;
                        attrReadonly = "readonly";
                        break;
                    case "CustShipCompany":
                        fieldValue = itemScope.Company;
                        attrReadonly = "readonly";
                        break;
                    case "ShipCountry":
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipCountry)) ? itemScope.Country : itemScope.ShipCountry;
                        attrReadonly = "readonly";
                        break;
                    case "CustShipFullName":
                        // With no shipping name, the full name is built from the first and last
                        // name in the order set by the sales name-order preference.
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipFullName)) ? itemScope.GetFullName(preferences.Sales.NameOrder) : itemScope.ShipFullName;
                        attrReadonly = "readonly";
                        break;
                    case "ShipAddr3":
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipState)) ? itemScope.State : itemScope.ShipState;
                        attrReadonly = "readonly";
                        break;
                    case "ShipAddr1":
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipAddress)) ? itemScope.Address1 : itemScope.ShipAddress;
                        attrReadonly = "readonly";
                        break;
                    case "ShipZIP":
                        fieldValue = (string.IsNullOrEmpty(itemScope.ShipZIP)) ? itemScope.ZIP : itemScope.ShipZIP;
                        attrReadonly = "readonly";
                        break;
                    case "Addr3":
                        fieldValue = itemScope.State;
                        break;
                    case "Addr1":
                        fieldValue = itemScope.Address1;
                        break;
                    case "Street2":
                        fieldValue = itemScope.Address2;
                        break;
                    case "TaxArea":
                        fieldValue = itemScope.TaxArea;
                        break;
                    case "Title":
                        fieldValue = itemScope.Title;
                        break;
                    case "IsCompany":
                        fieldValue = false;
                        if (itemScope.IsCompany!= null)
                            fieldValue = Convert.ToBoolean(itemScope.IsCompany.Value);
                        break;
                    case "CliAR":
                        fieldValue = false;
                        if (itemScope.AR != null)
                            fieldValue = Convert.ToBoolean(itemScope.AR.Value);
                        break;
                    case "ZIP":
                        fieldValue = itemScope.ZIP;
                        break;
                    case "CustUDF1":
                        fieldValue = itemScope.UDF1;
                        break;
                    case "CustUDF2":
                        fieldValue = itemScope.UDF2;
                        break;
                    case "CustUDF4":
                        fieldValue = itemScope.UDF4;
                        break;
                    case "CustUDF5":
                        fieldValue = itemScope.UDF5;
                        break;
                    case "CustUDF6":
                        fieldValue = itemScope.UDF6;
                        break;
                    case "CustUDF7":
                        fieldValue = itemScope.UDF7;
                        break;
                    case "CustUDF3":
                        fieldValue = itemScope.UDF3;
                        break;
                    case "FullName":                        
                        fieldValue = itemScope.GetFullName(preferences.Sales.NameOrder);
                        attrReadonly = "readonly";
                        break;
                    case "CustDiscType":
                        // DiscType is a key into the preferences.CustomerDiscountType lookup
                        // table.
                        fieldValue = preferences.CustomerDiscountType[itemScope.DiscType.Value];
                        break;
                    case "CreditAvail":
                        fieldValue = itemScope.CreditAvailable;
                        attrReadonly = "readonly";
                        break;
                    case "Rating":
                        // Checks the same inventory statistics permission bit as the inventory
                        // Rating field. When it is not set the rating is masked and null.
                        if (!airCustomer.Scl[(int)SCLPatterns.ScStatisticsInventory])
                        {
                            fieldValue = null;
                            attrMask = "masked";
                        }
                        else
                        {
                            // The rating is computed from the preference statistics: the customer
                            // count, this customer's maximum profit and maximum sale, passed in
                            // that order.
                            var totLines = preferences.Statistics.StatCustCount;
                            var MaxProfit = preferences.Statistics.Data.ThisCustMaxProfit;
                            var MaxDiscount = preferences.Statistics.Data.ThisCustMaxSale;
                            fieldValue = itemScope.GetRating(totLines, MaxProfit, MaxDiscount);
                        }
                        attrReadonly = "readonly";
                        break;
                    case "CustCredOverdue":                        
                        // Overdue credit is worked out by the model, using the past-due day count
                        // from the sales preferences.
                        fieldValue = itemScope.GetCustCredOverdue(preferences.Sales.PastDueDays);
                        attrReadonly = "readonly";
                        break;                    
                }
                // Value first, then the attributes set in this pass, in the same order as the
                // inventory reader.
                dataScope.SetField(dataField.Name, fieldValue);
                
                if (!string.IsNullOrEmpty(attrMask))
                    dataScope.SetFieldAttribute(dataField.Name, attrMask, true);
                if (!string.IsNullOrEmpty(attrReadonly))
                    dataScope.SetFieldAttribute(dataField.Name, attrReadonly, true);
                if (!string.IsNullOrEmpty(attrDisabled))
                    dataScope.SetFieldAttribute(dataField.Name, attrDisabled, true);
                if (!string.IsNullOrEmpty(attrComment))
                    dataScope.SetFieldAttribute(dataField.Name, attrComment, true);
            }//for        
        }

        /// <summary>
        /// Converts string into integer
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns>Conveted integer</returns>
        public static int AsInt32(this string value)
        {
            int result;
            // TryParse sets result to 0 on failure, so null, empty or non-numeric text such as
            // "7a" returns 0. Values outside the int range also return 0.
            int.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Converts string into long
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns>Conveted long</returns>
        public static long AsInt64(this string value)
        {
            long result;
            // Same rule as AsInt32 with long range: text that does not parse gives 0.
            long.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Converts string into double
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns>Conveted double</returns>
        public static double AsDouble(this string value)
        {
            double result;
            // Parses with the current culture, the same culture ToString uses in the model
            // readers, so a round trip such as 2.5 gives 2.5. Text that does not parse gives 0.
            double.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Converts string into boolean
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns>Conveted boolean</returns>
        public static bool AsBoolean(this string value)
        {
            bool result;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace. Any other text, such as "1" or "yes", and null all give false.
            if (!bool.TryParse(value, out result))
            {
                result = (value == "true");
            }
            return result;
        }

        /// <summary>
        /// Converts string into date
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns>Conveted date</returns>
        public static DateTime AsDate(this string value)
        {
            DateTime result;
            // Text that does not parse gives default(DateTime), DateTime.MinValue. Parsing follows
            // the current culture.
            DateTime.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Joins the Ids of the last selection into one string, each followed by a comma. It
        /// returns null when the receiver or its selection is null.
        /// </summary>
        public static string SelectedSIDsToString(this MultiSelectReceiver receiver)
        {
            if (receiver == null || receiver.LastSelection == null)
                return null;

            // Every selected item must be a ServiceData or the cast throws. Ids 3 and 7 give
            // "3,7,", an empty selection gives "", and a null Id adds only a comma.
            return receiver.LastSelection.Cast<object>().Aggregate("", (current, t) => current + ((ServiceData)t).Id + ",");
        }

        /// <summary>
        /// Gives the selected Ids as longs, or null when the receiver or its selection is null.
        /// </summary>
        public static IEnumerable<long> SelectedSIDs(this MultiSelectReceiver receiver)
        {
            // The sequence is lazy, so casting and reading Id.Value happen only when the caller
            // enumerates it. Each selected item is expected to be a ServiceData with an Id.
            return receiver == null || receiver.LastSelection == null ? null : receiver.LastSelection.Cast<object>().Select(x => ((ServiceData)x).Id.Value);
        }
    }
}
