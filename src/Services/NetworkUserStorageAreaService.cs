using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;

namespace Telbeno.Lmo.Services
{
    /// <summary>
    /// Stores events in the network user storage area, the folder named by the setting
    /// NetworkUserStorageArea.
    /// </summary>
    public class NetworkUserStorageAreaService
    {
        private static NetworkUserStorageAreaService _currentInstance;

        /// <summary>
        /// Gets the current service, creating it on first use.
        /// </summary>
        public static NetworkUserStorageAreaService Current
        {
            get
            {
                if (_currentInstance == null)
                {
                    _currentInstance = new NetworkUserStorageAreaService();
                }
                return _currentInstance;
            }
        }

        /// <summary>
        /// Stores the events in a new file of the network user storage area. The events are
        /// serialised and the file is created before this returns, so the caller may clear the
        /// collection then; a missing setting or an unreachable area throws here.
        /// </summary>
        /// <param name="events">The events to store.</param>
        /// <param name="parentEventId">The parent event id.</param>
        /// <returns>The writing of the file.</returns>
        public Task InsertEventsAsync(Collection<LmoEvent> events, Guid parentEventId)
        {
            string area = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("NetworkUserStorageArea");
            if (string.IsNullOrEmpty(area))
            {
                throw new ConfigurationErrorsException("The setting NetworkUserStorageArea is missing.");
            }
            byte[] content = JsonSerializer.SerializeToUtf8Bytes(new { ParentEventId = parentEventId, Events = events });
            FileStream file = new FileStream(Path.Combine(area, Guid.NewGuid() + ".json"), FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, true);
            return WriteAsync(file, content);
        }

        private static async Task WriteAsync(FileStream file, byte[] content)
        {
            using (file)
            {
                await file.WriteAsync(content, 0, content.Length);
            }
        }
    }
}
