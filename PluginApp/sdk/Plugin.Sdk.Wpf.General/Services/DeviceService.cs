/*
 * Reads the id of the terminal the host runs on through the iiko operation service, and turns any
 * failure into a logged error and Guid.Empty, so callers never get an exception from it.
 */
using System;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.Sdk.Services
{
    /// <inheritdoc />
    internal sealed class DeviceService : IDeviceService
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public DeviceService(IOperationService operationService, ILogger logger)
        {
            _operationService = operationService;
            _logger = logger;
        }

        /// <inheritdoc />
        public Guid TryGetDeviceGuid()
        {
            try
            {
                return _operationService.GetHostTerminal().Id;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to get the terminal id: {Message}", e.Message);
                // Guid.Empty marks a failed lookup, so callers must check for it rather than treat
                // it as a real terminal id.
                return Guid.Empty;
            }
        }
    }
}
