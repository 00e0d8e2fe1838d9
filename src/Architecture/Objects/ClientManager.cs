#region using

using System.Collections.Generic;

#endregion using

namespace Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects
{
    /// <summary>
    /// Holds all Display Service clients for this application, so each can get
    /// DS notifications
    /// </summary>
    internal static class ClientManager
    {
        /// <summary>
        /// Dictionary that stores all receiverInstances
        /// </summary>
        private static readonly Dictionary<string, DisplayServiceClient> DictionaryInstances = new Dictionary<string, DisplayServiceClient>();

        /// <summary>
        /// Add a DisplayServiceClient to the dictionary
        /// </summary>
        /// <param name="strEpa">Key for the dictionary</param>
        /// <param name="receiver">The instance of DisplayServiceClient</param>
        internal static void AddClientReceiverInstance(string strEpa, DisplayServiceClient receiver)
        {
            // Dictionary.Add throws if the key is already registered, so each key must be removed
            // before it is added again. Nothing here locks, so concurrent callers must
            // synchronize.
            DictionaryInstances.Add(strEpa, receiver);
        }

        /// <summary>
        /// Remove a DisplayServiceClient from the dictionary
        /// </summary>
        /// <param name="strEpa">Key for the dictionary</param>
        internal static void RemoveClientReceiverInstance(string strEpa)
        {
            // Removing a key that is not present is a no-op.
            DictionaryInstances.Remove(strEpa);
        }

        /// <summary>
        /// Get a DisplayServiceClient from the dictionary
        /// </summary>
        /// <param name="strEpa">Key for the dictionary</param>
        /// <returns>An instance of DisplayServiceClient</returns>
        internal static DisplayServiceClient GetClientReceiverInstance(string strEpa)
        {
            // An unknown key returns null rather than throwing.
            return DictionaryInstances.ContainsKey(strEpa) ? DictionaryInstances[strEpa] : null;
        }
    }
}
