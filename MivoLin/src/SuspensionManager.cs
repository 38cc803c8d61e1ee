/*
 * Keeps the session-state dictionary in a JSON file of the app's local folder: SaveAsync writes it
 * when the app is suspended, and RestoreAsync reads it back when a terminated app is launched again.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Windows.Storage;

namespace MivoLin
{
    internal static class SuspensionManager
    {
        private const string sessionStateFilename = "_sessionState.json";
        private static Dictionary<string, object> _sessionState = new Dictionary<string, object>();

        public static async Task SaveAsync()
        {
            MemoryStream sessionData = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Dictionary<string, object>));
            serializer.WriteObject(sessionData, _sessionState);
            await File.WriteAllBytesAsync(StateFile(), sessionData.ToArray());
        }

        /// <summary>
        /// Without a saved file the state stays as it is.
        /// </summary>
        public static async Task RestoreAsync()
        {
            if (!File.Exists(StateFile()))
                return;
            byte[] sessionData = await File.ReadAllBytesAsync(StateFile());
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Dictionary<string, object>));
            _sessionState = (Dictionary<string, object>)serializer.ReadObject(new MemoryStream(sessionData));
        }

        private static string StateFile()
        {
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, sessionStateFilename);
        }
    }
}
