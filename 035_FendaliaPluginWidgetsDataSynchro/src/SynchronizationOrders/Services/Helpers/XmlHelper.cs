using Fendalia.Nop.Utils.Logging;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Payments;
using System.Net;
using System.Xml.Linq;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers
{
    /// <summary>
    /// Reads values out of the texts and XML an order keeps: the unit chosen on an order line and
    /// the order's custom values.
    /// </summary>
    public sealed class XmlHelper
    {
        private readonly IRepository<ProductAttribute> _productAttributeRepository;
        private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
        private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;
        private readonly IPaymentService _paymentService;

        /// <summary>
        /// The product attribute that holds the sales units (see ProductUnitHelper).
        /// </summary>
        private readonly string _unitAttributeName = "Jednotka";

        public XmlHelper(IRepository<ProductAttribute> productAttributeRepository,
            IRepository<ProductAttributeMapping> productAttributeMappingRepository,
            IRepository<ProductAttributeValue> productAttributeValueRepository,
            IPaymentService paymentService)
        {
            _productAttributeRepository = productAttributeRepository;
            _productAttributeMappingRepository = productAttributeMappingRepository;
            _productAttributeValueRepository = productAttributeValueRepository;
            _paymentService = paymentService;
        }

        /// <summary>
        /// The unit from an order line's attribute description ("Jednotka: ks", lines joined by
        /// "&lt;br /&gt;"), or null when the line names no unit.
        /// </summary>
        public string? ExtractSelectedUnit(string attributeDescription)
        {
            if (string.IsNullOrEmpty(attributeDescription))
                return null;

            var line = attributeDescription.Split("<br />", StringSplitOptions.TrimEntries)
                .FirstOrDefault(l => l.StartsWith(_unitAttributeName + ":", StringComparison.OrdinalIgnoreCase));
            return line == null ? null : WebUtility.HtmlDecode(line[(_unitAttributeName.Length + 1)..].Trim());
        }

        /// <summary>
        /// The name of the unit value chosen in an order line's attributes XML, or "unknown".
        /// </summary>
        public async Task<string> ExtractSelectedUnitFromXml(string attributesXml, StaticLoggerHelper logger)
        {
            try
            {
                if (!string.IsNullOrEmpty(attributesXml))
                    foreach (var attributeElement in XElement.Parse(attributesXml).Elements("ProductAttribute"))
                    {
                        var mapping = await _productAttributeMappingRepository.GetByIdAsync((int?)attributeElement.Attribute("ID"));
                        var attribute = mapping == null ? null : await _productAttributeRepository.GetByIdAsync(mapping.ProductAttributeId);
                        if (!string.Equals(attribute?.Name, _unitAttributeName, StringComparison.OrdinalIgnoreCase))
                            continue;

                        var value = await _productAttributeValueRepository.GetByIdAsync((int?)attributeElement.Element("ProductAttributeValue")?.Element("Value"));
                        if (value != null)
                            return value.Name;
                    }
            }
            catch (Exception ex)
            {
                logger.LogError($"Error reading the unit from attributes XML: {ex.Message}");
            }

            return "unknown";
        }

        /// <summary>
        /// One value of an order's custom values XML (DictionarySerializer items), or an empty
        /// string when the key is not there.
        /// </summary>
        public string GetCustomValueFromXml(string xml, string key) =>
            _paymentService.DeserializeCustomValues(new Order { CustomValuesXml = xml }).TryGetValue(key, out var value)
                ? value?.ToString() ?? string.Empty
                : string.Empty;
    }
}
