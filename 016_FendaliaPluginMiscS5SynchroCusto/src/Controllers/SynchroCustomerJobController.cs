/*
 * Exposes two endpoints, both behind BasicAuthFilter: a GET that only confirms the plugin answers,
 * and a POST that takes a JSON list of customers, checks it and passes it to
 * ISynchroCustomerJobService on a background task. The POST replies before synchronisation runs,
 * so its success response means only that the payload was accepted. The service's bool result, or
 * any exception, is written afterwards to the nop logger.
 */
using System;
using System.Linq;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Misc.S5SynchroCore.Filters;
using Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Logging;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Services;
using System.Collections.Generic;
using Nop.Web.Framework.Controllers;


namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Controllers;

[Route("api/[controller]")]
[ApiController]
public class SynchroCustomerJobController : BasePluginController
{
    private readonly ISynchroCustomerJobService _synchroService;
    private readonly ILogger _nopLogger;

    public SynchroCustomerJobController(
        ISynchroCustomerJobService synchroService,
        ILogger nopLogger)
    {
        _synchroService = synchroService;
        _nopLogger = nopLogger;
    }

    [HttpGet("testConnection")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public IActionResult Test()
    {
        return Ok(new { Message = "SynchroCustomerJobPlugin is listening" });
    }

    [HttpPost("syncCustomers")]
    [ServiceFilter(typeof(BasicAuthFilter))]
    public async System.Threading.Tasks.Task<IActionResult> SyncCustomers([FromBody] List<CustomerDTO> customers)
    {

        // Null or empty lists are rejected before model-state validation, so an empty array never
        // reaches the service.
        if (customers == null || customers.Count == 0)
        {
            return BadRequest(new { Success = false, Message = "Customer list cannot be empty." });
        }

        if (!ModelState.IsValid)
        {
            var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage);
            return BadRequest(new { Success = false, Message = "Invalid data format", Errors = errors });
        }

        // The task is discarded and not awaited, so the response goes out at once; exceptions
        // inside are caught and logged because nothing else observes this task.
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                var result = await _synchroService.Execute(customers);
                StaticLogger.ConfigureStaticLoggerForNetStandard("C:\\Weby\\nopdemo.example\\Log");
                await _nopLogger.InformationAsync($"Background sync result: {result}");
            }
            catch (Exception ex)
            {
                await _nopLogger.ErrorAsync($"Background sync failed: {ex.Message}; {ex.StackTrace}");
            }
        });

        return Ok(new { Success = true, Message = "Customers recieved."});
    }
}
