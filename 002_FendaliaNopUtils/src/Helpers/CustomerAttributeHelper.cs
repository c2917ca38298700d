/*
 * Creates a nopCommerce customer attribute by name, or brings an existing one in line with the
 * given control type, required flag and display order. The lookup ignores case. A missing
 * attribute is inserted; a found one is changed in memory field by field and saved only if
 * something differed. The stored or inserted entity is returned.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Fendalia.Nop.Utils.Helpers
{
    public static class CustomerAttributeHelper
        {
            public static async Task<CustomerAttribute> EnsureCustomerAttributeAsync(
                IRepository<CustomerAttribute> customerAttributeRepo,
                string name,
                AttributeControlType controlType = AttributeControlType.TextBox,
                bool isRequired = false,
                int displayOrder = 0)
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentException("Attribute name is required.", nameof(name));

                // Names are only lowercased, not trimmed, so " Ico" does not match a stored "Ico"
                // and leads to a second attribute being inserted.
                var attr = await customerAttributeRepo
                    .Table
                    .Where(a => a.Name.ToLower() == name.ToLower())
                    .FirstOrDefaultAsync();

                if (attr == null)
                {
                    attr = new CustomerAttribute
                    {
                        Name = name,
                        IsRequired = isRequired,
                        AttributeControlTypeId = (int)controlType,
                        DisplayOrder = displayOrder
                    };
                    await customerAttributeRepo.InsertAsync(attr);
                }
                else
                {
                    bool needUpdate = false;

                    // A difference in letter case alone triggers a rename to the caller's
                    // spelling; for example, a stored "ICO" becomes "Ico".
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

                    // When nothing changed, no update is issued, so repeated calls with identical
                    // arguments write nothing.
                    if (needUpdate)
                        await customerAttributeRepo.UpdateAsync(attr);
                }

                return attr;
            }
        }
}
