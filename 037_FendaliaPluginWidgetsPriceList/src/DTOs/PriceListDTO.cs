/*
 * Carries one price list, with its id, name, code, default flag and the prices nested inside it.
 */
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceListDTO
    {
        public Guid PriceListId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public bool IsDefault { get; set; }

        public IEnumerable<PriceListPriceDTO> PriceListPrices { get; set; }

        /// <summary>
        /// The price collection starts as an empty list, so it enumerates as empty rather than null
        /// until a caller replaces it.
        /// </summary>
        public PriceListDTO()
        {
            PriceListPrices = new List<PriceListPriceDTO>();
        }
    }
}
