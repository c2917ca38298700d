/*
 * Joins nopCommerce startup as an INopStartup whose Order of 1 places it among the other startups.
 * Configure and ConfigureServices are empty, so it registers nothing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Misc.Invoice.Infrastructure;

public class InvoiceStartup : INopStartup
{
	public int Order => 1;


	public void Configure(IApplicationBuilder application)
	{

	}

	public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
	{

	}
}
