/*
 * Creates or reconciles nopCommerce address attributes and their selectable values through the
 * generic repositories. EnsureAddressAttributeAsync finds an attribute by name, ignoring case and
 * surrounding spaces. It inserts the attribute when absent; otherwise it writes back only the
 * settings that differ. EnsureAddressAttributeValuesExistsAsync then adds any named values the
 * attribute lacks, so it needs an attribute whose Id refers to a stored row, such as the one the
 * first method returns.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Fendalia.Nop.Utils.Helpers
{
    public static class AddressAttributeHelper
    {
        public static async Task<AddressAttribute> EnsureAddressAttributeAsync(
            IRepository<AddressAttribute> addressAttributeRepo,
            string name,
            AttributeControlType controlType = AttributeControlType.TextBox,
            bool isRequired = false,
            int displayOrder = 0)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Attribute name is required.", nameof(name));

            // The match trims and lowercases both sides, so " Ico " finds a stored "ICO". If
            // several rows normalise to the same name, the first match wins.
            var attr = await addressAttributeRepo
                .Table
                .Where(a => a.Name.Trim().ToLower() == name.Trim().ToLower())
                .FirstOrDefaultAsync();

            if (attr == null)
            {
                attr = new AddressAttribute
                {
                    Name = name,
                    IsRequired = isRequired,
                    AttributeControlTypeId = (int)controlType,
                    DisplayOrder = displayOrder
                };
                await addressAttributeRepo.InsertAsync(attr);
            }
            else
            {
                bool needUpdate = false;

                // This compare is case-sensitive, after a lookup that ignored case and spaces. A
                // stored "ICO" is therefore renamed to "Ico" when the method is called with "Ico".
                if (!attr.Name.Equals(name, StringComparison.InvariantCulture))
                {
                    attr.Name = name;
                    needUpdate = true;
                }

                if (attr.IsRequired != isRequired)
                {
                    attr.IsRequired = isRequired;
                    needUpdate = true;
                }

                if (attr.AttributeControlTypeId != (int)controlType)
                {
                    attr.AttributeControlTypeId = (int)controlType;
                    needUpdate = true;
                }

                if (attr.DisplayOrder != displayOrder)
                {
                    attr.DisplayOrder = displayOrder;
                    needUpdate = true;
                }

                // UpdateAsync runs only if at least one field changed, so repeated calls with the
                // same arguments cause no writes.
                if (needUpdate)
                    await addressAttributeRepo.UpdateAsync(attr);
            }

            return attr;
        }

        public static async Task EnsureAddressAttributeValuesExistsAsync(IRepository<AddressAttributeValue> addressAttributeValueRepository, AddressAttribute addressAttribute, List<string> values)
        {
            if (addressAttribute == null)
                throw new ArgumentException("Attribute is required.");

            // Loads the attribute's existing values into memory once. Each requested name is then
            // compared against that list after trimming and lowercasing.
            var allAttributevalues = addressAttributeValueRepository.Table.Where(aa => aa.AttributeId == addressAttribute.Id).ToList();
            var newAddressAttributeValues = new List<AddressAttributeValue>();

            foreach (var item in values)
            {
                // Only stored values are checked, not earlier items of this list. So ["A", "a"],
                // with neither stored, inserts both.
                if (allAttributevalues.FirstOrDefault(av => av.Name.Trim().ToLower() == item.Trim().ToLower()) == null)
                {
                    var d1 = new AddressAttributeValue()
                    {
                        AttributeId = addressAttribute.Id,
                        Name = item
                    };
                    newAddressAttributeValues.Add(d1);
                }
            }


            // All new values are inserted in one call after the loop, and the call is made even
            // when nothing was missing.
            await addressAttributeValueRepository.InsertAsync(newAddressAttributeValues);
        }
    }
}
