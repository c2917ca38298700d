/*
 * A scheduled task that runs one pass of email processing through EmailProcessorService.
 */
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Services.Implementations;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Tasks
{
    public class PaymentEmailConfirmationTask : IScheduleTask
    {
        private readonly EmailProcessorService _emailProcessorService;
        private readonly ILogger _logger;

        public PaymentEmailConfirmationTask(
            EmailProcessorService emailProcessorService,
            ILogger logger)
        {
            _emailProcessorService = emailProcessorService;
            _logger = logger;
        }

        /// <summary>
        /// Any exception from the processing pass is logged with its details and then swallowed, so
        /// it never reaches the scheduler that called this method.
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                await _emailProcessorService.ProcessEmailsAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("PaymentEmailConfirmationPlugin: Error occurred during PaymentEmailConfirmationTask execution: ", ex);
            }
        }
    }
}
