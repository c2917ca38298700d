/*
 * Reads and writes the plugin's DPD shipping options through the repository, and decides whether
 * an order or a method name belongs to DPD. Most lookups go straight to the repository. The DPD
 * checks compare a shipping method string against the public names of enabled options; the
 * order-based check first loads the order through IOrderService.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Nop.Data;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Orders;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    public class DPDShippingOptionService : IDPDShippingOptionService
    {
        private readonly IRepository<DPDShippingOption> _optionRepository;
        private readonly IOrderService _orderService;

        public DPDShippingOptionService(IRepository<DPDShippingOption> optionRepository,
            IOrderService orderService)
        {
            _optionRepository = optionRepository;
            _orderService = orderService;
        }

        public async Task<IList<DPDShippingOption>> GetAllAsync()
        {
            // Sorted by ascending DisplayOrder; GetAllPublicNamesAsync reuses this, so its names
            // come in the same order and include disabled options.
            return await _optionRepository.GetAllAsync(q => q.OrderBy(x => x.DisplayOrder));
        }

        public async Task<DPDShippingOption?> GetByIdAsync(int id)
        {
            return await _optionRepository.GetByIdAsync(id);
        }

        public async Task<DPDShippingOption?> GetByPublicNameAsync(string publicName)
        {
            // Returns null when no option has exactly this public name; when several share it,
            // only one of them is returned.
            return await _optionRepository.Table
                .FirstOrDefaultAsync(o => o.PublicName == publicName);    
        }

        public async Task<int?> GetIdByPublicNameAsync(string publicName)
        {
            // The cast to int? makes a missing name yield null rather than 0.
            return await _optionRepository.Table
                .Where(o => o.PublicName == publicName)
                .Select(o => (int?)o.Id)
                .FirstOrDefaultAsync();
        }
        public async Task<IList<DPDShippingOption>> GetAllPickupPointOptionsAsync()
        {
            return await _optionRepository.GetAllAsync(q =>
                q.Where(o => o.PickupPoint && o.Enabled)
                 .OrderBy(o => o.DisplayOrder));
        }
        public async Task InsertAsync(DPDShippingOption option)
        {
            await _optionRepository.InsertAsync(option);
        }

        public async Task UpdateAsync(DPDShippingOption option)
        {
            await _optionRepository.UpdateAsync(option);
        }

        public async Task DeleteAsync(DPDShippingOption option)
        {
            await _optionRepository.DeleteAsync(option);
        }

        public async Task<IList<string>> GetAllPublicNamesAsync()
        {
            return (await GetAllAsync()).Select(x => x.PublicName).ToList();
        }

        public async Task<bool> IsPickupPointAsync(string publicName)
        {
            if (string.IsNullOrWhiteSpace(publicName))
                return false;

            // Selecting the bool and taking FirstOrDefault returns false both for an unknown name
            // and for a disabled option.
            return await _optionRepository.Table
                .Where(x => x.PublicName == publicName && x.Enabled == true) 
                .Select(x => x.PickupPoint)
                .FirstOrDefaultAsync();
        }

        public async Task<bool> IsDPDShippingMethodAsync(string shippingMethodName)
        {
            if (string.IsNullOrWhiteSpace(shippingMethodName))
                return false;

            // Names are loaded into memory so the case-insensitive containment test runs in C#.
            // For example, a method name "Fast DPD Box" matches an enabled option named "dpd box".
            var publicMethodNames = await _optionRepository.Table
                .Where(x => x.Enabled == true)
                .Select(x => x.PublicName).ToListAsync();

            return publicMethodNames.Any(name =>
                shippingMethodName.Contains(name, StringComparison.OrdinalIgnoreCase));
        }
        public async Task<bool> IsDPDShippingMethodByOrderIdAsync(int orderId)
        {
            // Ids of zero or below, and orders that are not found, count as non-DPD without any
            // further lookup.
            if (orderId <= 0)
                return false;

            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null)
                return false;

            return await IsDPDShippingMethodAsync(order.ShippingMethod);
        }
    }
}
