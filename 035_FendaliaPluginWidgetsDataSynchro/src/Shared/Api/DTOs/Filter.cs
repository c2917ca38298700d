/*
 * Paging and id criteria posted as the body by Get(Filter) and GetSingle(Filter).
 */
using System;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs
{
    public class Filter
    {
        public Guid? MS5ID { get; set; }
        public int? Take { get; set; }
        public int? Skip { get; set; }
        public Filter()
        {
            Take = null;
            Skip = 0;
        }

        public Filter(int? take, int? skip, Guid? mS5ID = null)
        {
            // Both are set or neither is: Filter(10, null) leaves Take and Skip null, unlike the
            // default constructor's Skip 0.
            if (take != null && skip != null)
            {
                this.Take = take;
                this.Skip = skip;
            }
            MS5ID = mS5ID;
        }
    }
}
