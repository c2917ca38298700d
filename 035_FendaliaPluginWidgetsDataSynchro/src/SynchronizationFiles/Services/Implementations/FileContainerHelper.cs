/*
 * Starts file synchronization without making the caller wait: ProcessFiles hands the envelope's
 * Files to a FileService inside Task.Run and returns a fixed text at once. A failure inside the
 * task is only logged and never reaches the caller.
 */
using System;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;


namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services.Implementations
{
    public sealed class FileContainerHelper
    {
        private readonly IServiceProvider _serviceProvider;

        public FileContainerHelper(IServiceProvider serviceProvider)
        {

            _serviceProvider = serviceProvider;

        }
        public async Task<string> ProcessFiles(EnvelopeFileDTO envelopeFileDTO)
        {

            _ = Task.Run(async () =>
            {
                // The task gets its own scope, disposed when the task ends, so the FileService and
                // what it depends on do not rely on the caller's scope, which may already be gone
                // when the task runs.
                using var scope = _serviceProvider.CreateScope();
                try
                {
                    var fileService = scope.ServiceProvider.GetRequiredService<FileService>();


                    await fileService.ProcessFiles(envelopeFileDTO.Files);

                }
                catch (Exception ex)
                {
                    scope.ServiceProvider.GetService<ILogger<FileContainerHelper>>()?.LogError(ex, "File synchronization job failed.");
                }
            });

            return "Files processing started.";



        }
    }
}
