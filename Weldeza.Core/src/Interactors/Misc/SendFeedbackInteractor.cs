/*
 * Sends user feedback, optionally with attached files, to the API for the stored user. It loads
 * the user from the local database, builds a UserFeedback with subject, message and current time
 * plus diagnostic key-value pairs from the user, the app and the platform, then sends it under the
 * user's email. The send result is returned; an exception becomes false when the error handling
 * service treats it as a deprecation error and is rethrown otherwise.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Services;
using Weldeza.Networking;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Misc
{
    internal class SendFeedbackInteractor : InteractorBase<Task<bool>>
    {
        private readonly IWeldezaApi api;
        private readonly IDatabaseQueryFactory dbQueryFactory;
        private readonly string subject;
        private readonly string message;
        private readonly string userAgent;
        private readonly string[] filesPaths;
        /// <summary>
        /// Called once per execution to stamp the feedback with the time it is built.
        /// </summary>
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly ReleaseChannel releaseChannel;
        private readonly IErrorHandlingService errorHandlingService;
        private readonly IPlatformInfo platformInfo;

        public SendFeedbackInteractor(
            ILog log,
            string subject,
            string message,
            string[] filesPaths,
            CurrentTimeProvider getCurrentTime,
            IDatabaseQueryFactory dbQueryFactory,
            IWeldezaApi api,
            IPlatformInfo platformInfo,
            string userAgent,
            ReleaseChannel releaseChannel,
            IErrorHandlingService errorHandlingService)
            : base(log)
        {
            this.getCurrentTime = getCurrentTime;
            this.dbQueryFactory = dbQueryFactory;
            this.api = api;
            this.subject = subject;
            this.message = message;
            this.userAgent = userAgent;
            this.filesPaths = filesPaths;
            this.platformInfo = platformInfo;
            this.releaseChannel = releaseChannel;
            this.errorHandlingService = errorHandlingService;
        }

        protected override async Task<bool> ExecuteInteractor()
        {
            var user = await dbQueryFactory.User.Get().Execute();
            // Without a stored user there is no email or server id to send, so execution stops
            // before any feedback is built or sent.
            if (user == null)
                throw new LoggedOutException();

            // The builder chain adds files first and then one value per key; every value is a
            // string, so enums and the server id are converted with ToString.
            var feedback = new UserFeedback(subject, message, getCurrentTime())
                .WithFiles(filesPaths)
                .WithValue("user_id", user.ServerId.ToString())
                .WithValue("weldeza_version", userAgent)
                .WithValue("update_channel", releaseChannel.ToString())
                .WithValue("user_timezone", user.Timezone ?? "")
                .WithValue("device_timezone", platformInfo.TimezoneIdentifier)
                .WithValue("operating_system", platformInfo.OperatingSystem)
                .WithValue("mode", platformInfo.InstallationType.ToString());

            try
            {
                return await api.Feedback.Send(user.Email, feedback);
            }
            catch (Exception e)
            {
                // A true result from TryHandleDeprecationError turns the failure into a false
                // return value.
                if (errorHandlingService.TryHandleDeprecationError(e))
                    return false;

                // Any other exception is rethrown with its original stack trace by the bare throw.
                throw;
            }
        }
    }
}
