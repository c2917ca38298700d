/*
 * A customer-list row, also used for the company name on the return button.
 */
namespace Fendalia.Plugin.Widgets.CustomerOZ.Models
{
    public class CustomerOzModel
    {
        public int Id { get; set; }
        public string Email { get; set; }

        public string CompanyName { get; set; }
    }
}
