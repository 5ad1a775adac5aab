/*
 * Handles the admin system-warning event: it asks the injected plugin service for a message and,
 * when that message has text, appends one warning to the event's list, made of the plugin system
 * name, a dash and the message.
 */
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Subscriber to system warning created event
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        #region Fields

        private readonly TestDataPlugin _systemWarningService;

        #endregion

        #region Ctor

        public SystemWarningCreatedEventConsumer(TestDataPlugin vsn)
        {
            this._systemWarningService = vsn;
        }

        #endregion

        #region Methods

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var settingsActiveVersion = await _systemWarningService.GetMessageAboutLicenceAsync();

            // A null or empty message adds nothing, so the event's warning list stays as it was.
            if (string.IsNullOrEmpty(settingsActiveVersion)) return;

            // DontEncode makes the warnings page output the text without HTML encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName} - " + settingsActiveVersion,
                DontEncode = true
            });
        }

        #endregion
    }
}
