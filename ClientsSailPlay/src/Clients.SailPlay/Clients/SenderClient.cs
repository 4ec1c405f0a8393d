namespace Clients.SailPlay.Clients
{
    using System;
    using global::Clients.General.Extensions;
    using global::Clients.SailPlay.Base;
    using global::Clients.SailPlay.Extensions;
    using global::Clients.SailPlay.Interfaces;
    using global::Clients.SailPlay.Models;
    using global::Clients.SailPlay.ResponceContent;
    using LazyCache;
    using RestSharp;
    using Serilog;

    /// <summary>
    /// Sends SMS codes. Nothing is cached, so every call reaches the server.
    /// </summary>
    public class SenderClient : BaseClient, ISenderClient
    {
        /// <summary>
        /// The URL path to variable request for sending SMS with code.
        /// </summary>
        private const string UriPathForSendSmsCode = "api/v2/sender/messages/send/sms-code";

        /// <summary>
        /// The name of the parameter with the SMS message text.
        /// </summary>
        private const string NameParamText = "text";

        /// <summary>
        /// The name of the phone number parameter.
        /// </summary>
        private const string NameParamPhone = "phone";

        /// <summary>
        /// SMS Message.
        /// </summary>
        private const string SmsText = "$[sms_code]";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SenderClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
            : base(loginClient, sailPlayConfig, logger, appCache)
        {
        }

        #region Methods

        /// <summary>
        /// Send an SMS with a code by phone.
        /// </summary>
        /// <param name="phone">Phone Number.</param>
        /// <returns>Information about the sent SMS.</returns>
        public RestResponse<SmsCodeResponceContent> SendSmsCode(string phone)
        {
            try
            {
                // The text parameter is always the fixed template "$[sms_code]"; the code itself
                // is never produced in this client. A null phone goes through
                // AddParameterIfNotNull like any optional value. Timeout is 10 seconds.
                var request = new RestRequest
                {
                    Resource = UriPathForSendSmsCode,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }
                    .AddParameterIfNotNull(NameParamText, SmsText)
                    .AddParameterIfNotNull(NameParamPhone, phone);

                return RestClient.Execute<SmsCodeResponceContent>(request, Logger);
            }
            catch (Exception exception)
            {
                // Errors are logged and returned in the response, so callers must check
                // ErrorException rather than catch.
                Logger.Error(exception, "An error occurred while sending SMS: {ErrorMessage}", exception.Message);
                return new RestResponse<SmsCodeResponceContent> { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        #endregion
    }
}
