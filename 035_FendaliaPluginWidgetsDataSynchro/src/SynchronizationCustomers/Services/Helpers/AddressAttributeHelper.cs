/*
 * Builds the attribute XML for an address that selects one value of the "Address Type" attribute.
 * It looks up the attribute and then the value by name and passes the value's Id to the attribute
 * parser. Each lookup checks this instance's in-memory lists first, then queries its repository
 * and keeps any row it finds. Later calls on the same helper therefore skip the database. A lookup
 * that finds nothing throws instead of returning null.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Attributes;
using System.Data;
using System.Linq.Expressions;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers
{
    internal sealed class AddressAttributeHelper
    {
        private readonly IRepository<AddressAttribute> _addressAttributeRepository;
        private readonly IRepository<AddressAttributeValue> _addressAttributeValueRepository;
        private readonly IAttributeParser<AddressAttribute, AddressAttributeValue> _attributeParser;
        /// <summary>
        /// Rows are only added, never removed or refreshed, so they stay as first read for the life
        /// of this instance.
        /// </summary>
        private readonly List<AddressAttribute> _addressattributes;
        private readonly List<AddressAttributeValue> _addressAttributeValues;

        public AddressAttributeHelper(IRepository<AddressAttribute> addressAttributeRepository, IRepository<AddressAttributeValue> addressAttributeValueRepository, IAttributeParser<AddressAttribute, AddressAttributeValue> attributeParser)
        {
            _addressAttributeRepository = addressAttributeRepository;
            _addressAttributeValueRepository = addressAttributeValueRepository;
            _attributeParser = attributeParser;
            _addressattributes = new();
            _addressAttributeValues = new();
        }

        /// <summary>
        /// The attribute is always looked up under the fixed name "Address Type". The name of the
        /// value comes from the getter, which may run several times in one call.
        /// </summary>
        public string GenerateAddressAttributeXml(string addressAttributeName, Func<string> attributeValueNameGetter)
        {
            string result = "";
            var addressAttribute = GetAddressAttributeByName("Address Type");
            if (addressAttribute != null)
            {
                var addressAttributeValue = GetAddressAttributeValueByName(addressAttribute, attributeValueNameGetter);
                if (addressAttributeValue != null)
                {
                    // The value is stored by its Id, so a value whose Id is 5 is written into the
                    // XML as "5".
                    result = PrepareAddressAttributes(addressAttribute, addressAttributeValue.Id.ToString());
                }
            }
            return result;
        }

        private string PrepareAddressAttributes(AddressAttribute addressAttribute, string value)
        {
            var xml = "";

            // Starting from an empty string means the returned XML holds only this one attribute.
            return _attributeParser.AddAttribute(xml, addressAttribute, value);
        }

        private AddressAttribute? GetAddressAttributeByName(string name)
        {
            var staticResult = _addressattributes.Where(aa => aa.Name == name).FirstOrDefault();
            if (staticResult != null)
                return staticResult;

            var result = _addressAttributeRepository.Table.FirstOrDefault(aa => aa.Name == name);
            if (result != null)
            {
                _addressattributes.Add(result);
                return result;
            }

            // Because of this throw, a missing attribute escapes to the caller instead of
            // producing an empty result.
            throw new Exception($"Address attribute with name '{name}' was not found.");
        }

        private AddressAttributeValue? GetAddressAttributeValueByName(AddressAttribute addressAttribute, Func<string> attributeValueNameGetter)
        {
            // The getter is called once for each cached value whose AttributeId matches, so it
            // should return the same name every time.
            var staticResult = _addressAttributeValues.Where(aav => aav.AttributeId == addressAttribute.Id && aav.Name == attributeValueNameGetter()).FirstOrDefault();
            if (staticResult != null)
                return staticResult;

            // Written as an expression tree so that FirstOrDefault filters through the
            // repository's queryable Table.
            Expression<Func<AddressAttributeValue, bool>> filterPredicate = aav => aav.AttributeId == addressAttribute.Id && aav.Name == attributeValueNameGetter();
            var result = _addressAttributeValueRepository.Table.FirstOrDefault(filterPredicate);
            if (result != null)
            {
                _addressAttributeValues.Add(result);
                return result;
            }

            // The getter runs again here to put the name into the message.
            throw new Exception($"Address attribute value with name '{attributeValueNameGetter()}' was not found.");
        }
    }
}
